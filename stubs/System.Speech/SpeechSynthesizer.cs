// Stand-in for System.Speech, which Mono does not ship; built only off Windows, with just the members
// FalaNativa.SapiSpeechOutput calls. It plays no audio: each utterance it is given is written once to
// standard error as "[fala] <text without markup>", and it offers two fixed Portuguese voices.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;

namespace System.Speech.Synthesis;

public class VoiceInfo {
    internal VoiceInfo(string id, string name) { Id = id; Name = name; }
    public string Id { get; }
    public string Name { get; }
    public CultureInfo Culture { get; } = new("pt-BR");
}

public class InstalledVoice {
    internal InstalledVoice(VoiceInfo voice) => VoiceInfo = voice;
    public VoiceInfo VoiceInfo { get; }
    public bool Enabled { get; set; } = true;
}

public class PromptBuilder {
    internal string Text = "";
    public PromptBuilder(CultureInfo culture) { }
    public void AppendSsmlMarkup(string ssmlMarkup) => Text += XElement.Parse("<s>" + ssmlMarkup + "</s>").Value;
}

public sealed class SpeechSynthesizer : IDisposable {
    static readonly InstalledVoice[] voices = [new(new("TTS_PT-BR_MARIA", "Stand-in Maria (pt-BR)")), new(new("TTS_PT-BR_DANIEL", "Stand-in Daniel (pt-BR)"))];
    public VoiceInfo Voice { get; private set; } = voices[0].VoiceInfo;
    public int Rate { get; set; }
    public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() => new(voices);
    public void SelectVoice(string name) => Voice = voices.FirstOrDefault(v => v.Enabled && v.VoiceInfo.Name == name)?.VoiceInfo
        ?? throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
    public void SpeakAsync(PromptBuilder promptBuilder) => Console.Error.WriteLine("[fala] " + promptBuilder.Text);
    public void SpeakAsyncCancelAll() { }
    public void Dispose() { }
}
