/*
 * Defines three speech contracts: a host that speaks or stops, runs posted actions, reads a
 * focused control and handles speech keys; an output engine that speaks with a voice, rate and
 * pitch, stops, resets and lists voices; and the stored speech settings.
 */
using System.Windows.Forms;

namespace FalaNativa;

public interface INativeSpeechHost {
    bool SpeechActive { get; }
    void Say(string text, bool interrupt);
    void StopSpeech();
    void PostAction(Action action);
    void ReadFocus(Control control);
    bool CanHandleSpeechKey(Keys key, Keys modifiers, bool insert);
    bool HandleSpeechKey(Keys key, Keys modifiers, bool insert, bool repeat);
}

public interface ISpeechOutput : IDisposable {
    bool Speak(string text, string voice, int rate, int pitch, bool interrupt);
    void Stop();
    void Reset();
    SpeechVoice[] Voices();
}

public interface ISpeechSettings {
    string Voice { get; set; }
    int Rate { get; set; }
    int Pitch { get; set; }
    bool EchoWords { get; set; }
    int Parameter { get; set; }
}
