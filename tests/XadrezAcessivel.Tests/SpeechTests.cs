using FalaNativa;

namespace Xadrez.Tests;

public sealed class SpeechTests : IDisposable {
    internal sealed class Output : ISpeechOutput {
        public readonly List<string> Said = [];
        public bool Speak(string text, string voice, int rate, int pitch, bool interrupt) { Said.Add(text); return true; }
        public void Stop() { }
        public void Reset() { }
        public SpeechVoice[] Voices() => [];
        public void Dispose() { }
    }

    static readonly string file = Path.Combine(Files.Data, WinFormsSpeechController.FileName);
    readonly byte[]? saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
    readonly Output output = new();

    public void Dispose() {
        if (saved is null) File.Delete(file); else File.WriteAllBytes(file, saved);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void FocusIsReadOnlyWhenEnabled(bool enabled) {
        var speech = new WinFormsSpeechController(output);
        speech.Options.Enabled = enabled;
        using var form = new Form();
        var box = new TextBox { AccessibleName = "Nome", Text = "Ana" };
        form.Controls.AddRange([new Button(), box]);
        speech.AttachForm(form);
        form.Show();
        box.Focus();
        Application.DoEvents();
        Assert.Equal(enabled, output.Said.Contains("Nome, caixa de texto, Ana"));
    }

    [Fact]
    public void F2SwitchesSpeechOn() {
        var speech = new WinFormsSpeechController(output);
        speech.Options.Enabled = false;
        Assert.True(speech.HandleSpeechKey(Keys.F2, Keys.None, false, false));
        Assert.Equal(["Fala nativa ativada"], output.Said);
        Assert.True(new WinFormsSpeechController(output).Options.Enabled);
    }

    [Fact]
    public void OptionsAreReadBack() {
        var speech = new WinFormsSpeechController(output);
        speech.Options.Voice = "TTS_PT-BR_DANIEL";
        speech.Options.Rate = 3;
        speech.Options.Pitch = -2;
        speech.Options.EchoWords = true;
        speech.Save();
        var options = new WinFormsSpeechController(output).Options;
        Assert.Equal(("TTS_PT-BR_DANIEL", 3, -2, true), (options.Voice, options.Rate, options.Pitch, options.EchoWords));
    }
}
