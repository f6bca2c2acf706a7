// SKELETON (to be replaced)
namespace FalaNativa;

public sealed class SpeechVoice {
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public override string ToString() => Name;
}

public sealed class SpeechOptions : ISpeechSettings {
    public bool Enabled { get; set; }
    public bool ActivationAsked { get; set; }
    public string Voice { get; set; } = "";
    public int Rate { get; set; }
    public int Pitch { get; set; }
    public bool EchoWords { get; set; }
    public int Parameter { get; set; }
}

public sealed class WinFormsSpeechController : INativeSpeechHost {
    public WinFormsSpeechController(ISpeechOutput output) { Output = output; }
    public SpeechOptions Options { get; } = new();
    public ISpeechOutput Output { get; }
    public bool SpeechActive => Options.Enabled;
    public void AttachForm(Form form) { }
    public void Save() { }
    public void Say(string text, bool interrupt) { Console.Error.WriteLine("[fala] " + text); }
    public void StopSpeech() { }
    public void PostAction(Action action) => action();
    public void ReadFocus(Control control) { }
    public bool CanHandleSpeechKey(Keys key, Keys modifiers, bool insert) => false;
    public bool HandleSpeechKey(Keys key, Keys modifiers, bool insert, bool repeat) => false;
}

public sealed class SapiSpeechOutput : ISpeechOutput {
    public bool Speak(string text, string voice, int rate, int pitch, bool interrupt) => true;
    public void Stop() { }
    public void Reset() { }
    public SpeechVoice[] Voices() => [];
    public void Dispose() { }
}
