/*
 * Tests the spoken hints of GuidedHelpController on a real form. Host records each text it is
 * asked to say and runs posted actions at once. Focus focuses a button that carries a hint, then
 * pumps messages for up to a second until something is said.
 */
using AjudaGuiada;
using FalaNativa;

namespace Xadrez.Tests;

public class GuidedHelpTests {
    sealed class Host : INativeSpeechHost {
        public readonly List<string> Said = [];
        public bool SpeechActive => true;
        public void Say(string text, bool interrupt) => Said.Add(text);
        public void StopSpeech() { }
        public void PostAction(Action action) => action();
        public void ReadFocus(Control control) { }
        public bool CanHandleSpeechKey(Keys key, Keys modifiers, bool insert) => false;
        public bool HandleSpeechKey(Keys key, Keys modifiers, bool insert, bool repeat) => false;
    }

    /// <summary>Focuses a button with the hint and returns what was said within a second.</summary>
    static List<string> Focus(string hint, bool enabled = true, bool cancel = false) {
        var host = new Host();
        var help = new GuidedHelpController(host);
        help.Options.Enabled = enabled;
        // A 100 ms delay lets the hint arrive well within the one-second wait below.
        help.Options.DelayMilliseconds = 100;
        using var form = new Form();
        var button = new Button();
        form.Controls.AddRange([new TextBox(), button]);
        help.AttachForm(form);
        help.SetHint(button, hint);
        form.Show();
        button.Focus();
        if (cancel) help.CancelPendingHint();
        // The loop stops at the first utterance, so tests that expect silence wait the full second
        // before passing.
        for (var end = DateTime.Now.AddSeconds(1); host.Said.Count == 0 && DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
        return host.Said;
    }

    [Fact]
    public void HintIsSaidAfterDelay() => Assert.Equal(["Mova com as setas."], Focus("Mova com as setas."));

    [Fact]
    public void EmptyHintSaysNothing() => Assert.Empty(Focus(""));

    [Fact]
    public void DisabledHelpSaysNothing() => Assert.Empty(Focus("Mova com as setas.", enabled: false));

    [Fact]
    public void CancelDropsPendingHint() => Assert.Empty(Focus("Mova com as setas.", cancel: true));
}
