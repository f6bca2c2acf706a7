using System.Security;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using Xadrez;

namespace FalaNativa;

public sealed class SpeechVoice {
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public override string ToString() => Name;
}

public sealed class SpeechOptions : ISpeechSettings {
    public bool Enabled { get; set; }
    public bool ActivationAsked { get; set; }
    /// <summary>Voice Id; empty means the system default voice.</summary>
    public string Voice { get; set; } = "";
    public int Rate { get; set; }
    public int Pitch { get; set; }
    public bool EchoWords { get; set; }
    public int Parameter { get; set; }
}

/// <summary>
/// Speaks focus changes, typed words and announcements of the attached forms through an
/// ISpeechOutput while native speech is on; F2 switches it in any attached form.
/// </summary>
public sealed class WinFormsSpeechController : INativeSpeechHost {
    internal const string FileName = "FalaNativa.xml";
    readonly List<Form> forms = [];

    public WinFormsSpeechController(ISpeechOutput output) {
        Output = output;
        // Out-of-range values would make the Options dialog's NumericUpDown throw.
        Options.Rate = Math.Clamp(Options.Rate, -10, 10);
        Options.Pitch = Math.Clamp(Options.Pitch, -5, 5);
    }

    public SpeechOptions Options { get; } = Files.Load<SpeechOptions>(FileName);
    public ISpeechOutput Output { get; }
    public bool SpeechActive => Options.Enabled;

    public void Save() => Files.Save(FileName, Options);

    public void AttachForm(Form form) {
        forms.Add(form);
        form.FormClosed += (_, _) => forms.Remove(form);
        form.KeyPreview = true;
        form.KeyDown += (_, e) => {
            if (CanHandleSpeechKey(e.KeyCode, e.Modifiers, false) && HandleSpeechKey(e.KeyCode, e.Modifiers, false, false))
                e.Handled = e.SuppressKeyPress = true;
        };
        Hook(form);
    }

    void Hook(Control control) {
        control.GotFocus += (_, _) => ReadFocus(control);
        // Selection and state changes made with the keyboard are read too, e.g. arrows in a list.
        EventHandler changed = (_, _) => { if (control.ContainsFocus) Say(Value(control), true); };
        switch (control) {
            case TextBoxBase box:
                box.KeyPress += (_, e) => {
                    // The separator is not in the text yet, so the word is the one before the caret.
                    if (Options.EchoWords && !box.ReadOnly && (char.IsWhiteSpace(e.KeyChar) || char.IsPunctuation(e.KeyChar)))
                        Say(Regex.Match(box.Text.Substring(0, box.SelectionStart), @"\w*$").Value, true);
                };
                break;
            case ListControl list: list.SelectedValueChanged += changed; break;
            case TabControl tabs: tabs.SelectedIndexChanged += changed; break;
            case NumericUpDown number: number.ValueChanged += changed; break;
            case CheckBox box: box.CheckedChanged += changed; break;
        }
        control.ControlAdded += (_, e) => Hook(e.Control);
        // The edit box inside a NumericUpDown raises the NumericUpDown's own GotFocus.
        if (control is not UpDownBase) foreach (Control child in control.Controls) Hook(child);
    }

    /// <summary>Says name, kind and value, e.g. "Velocidade da fala, campo numérico, 2".</summary>
    public void ReadFocus(Control control) =>
        Say(string.Join(", ", new[] { Name(control), Kind(control), Value(control) }.Where(part => part != "")), true);

    static string Name(Control control) {
        if (!string.IsNullOrEmpty(control.AccessibleName)) return control.AccessibleName;
        if (control is ButtonBase or Label) return Plain(control.Text);
        // Otherwise the label added just before the control, as in Dialogs.Field.
        var siblings = control.Parent?.Controls;
        var index = siblings?.IndexOf(control) ?? 0;
        return index > 0 && siblings![index - 1] is Label label ? Plain(label.Text) : "";
    }

    /// <summary>
    /// Drops mnemonic ampersands and a final colon: "&amp;Velocidade:" becomes "Velocidade", "&amp;&amp;" "&amp;".
    /// </summary>
    static string Plain(string text) => Regex.Replace(text, "&(.)", "$1").Trim().TrimEnd(':');

    static string Kind(Control control) => control switch {
        Button => "botão",
        CheckBox => "caixa de seleção",
        RadioButton => "botão de opção",
        ComboBox => "caixa de combinação",
        ListBox => "lista",
        NumericUpDown => "campo numérico",
        TextBoxBase { ReadOnly: true } => "texto somente leitura",
        TextBoxBase => "caixa de texto",
        TabControl => "guias",
        LinkLabel => "link",
        ProgressBar => "barra de progresso",
        _ => ""
    };

    static string Value(Control control) => control switch {
        CheckBox box => box.Checked ? "marcado" : "não marcado",
        RadioButton radio => radio.Checked ? "selecionado" : "não selecionado",
        ComboBox combo => combo.Text,
        ListBox list => list.SelectedItem?.ToString() ?? "nenhum item selecionado",
        NumericUpDown number => number.Value.ToString(),
        TextBoxBase box => box.Text == "" ? "vazio" : box.Text,
        TabControl tabs => tabs.SelectedTab?.Text ?? "",
        ProgressBar bar => bar.Value + " por cento",
        _ => ""
    };

    public void Say(string text, bool interrupt) {
        if (!Options.Enabled || text.Trim() == "") return;
        // A saved voice that was uninstalled falls back to the default voice.
        if (!Output.Speak(text, Options.Voice, Options.Rate, Options.Pitch, interrupt) && Options.Voice != "")
            Output.Speak(text, "", Options.Rate, Options.Pitch, interrupt);
    }

    public void StopSpeech() => Output.Stop();

    public void PostAction(Action action) {
        var form = forms.LastOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
        if (form is null) action(); else form.BeginInvoke(action);
    }

    public bool CanHandleSpeechKey(Keys key, Keys modifiers, bool insert) => key == Keys.F2 && modifiers == Keys.None;

    public bool HandleSpeechKey(Keys key, Keys modifiers, bool insert, bool repeat) {
        if (!CanHandleSpeechKey(key, modifiers, insert)) return false;
        if (repeat) return true;
        // "Desativada" is said before switching off, "ativada" after switching on.
        Say("Fala nativa desativada", true);
        Options.Enabled = !Options.Enabled;
        Say("Fala nativa ativada", true);
        Save();
        return true;
    }
}

/// <summary>SAPI voices through System.Speech; speaks without blocking.</summary>
public sealed class SapiSpeechOutput : ISpeechOutput {
    SpeechSynthesizer? synthesizer;
    string voice = "";

    /// <summary>False when the voice cannot be used, e.g. it was uninstalled or disabled.</summary>
    public bool Speak(string text, string voice, int rate, int pitch, bool interrupt) {
        try {
            if (voice != this.voice) Reset();
            if (synthesizer is null) {
                synthesizer = new SpeechSynthesizer();
                if (voice != "") synthesizer.SelectVoice(synthesizer.GetInstalledVoices().First(v => v.VoiceInfo.Id == voice).VoiceInfo.Name);
                this.voice = voice;
            }
            if (interrupt) synthesizer.SpeakAsyncCancelAll();
            synthesizer.Rate = Math.Clamp(rate, -10, 10);
            // The prompt takes the voice's language so SAPI does not switch to another voice.
            var prompt = new PromptBuilder(synthesizer.Voice.Culture);
            prompt.AppendSsmlMarkup($"<prosody pitch=\"{Math.Clamp(pitch, -5, 5) * 10:+0;-0;+0}%\">{SecurityElement.Escape(text)}</prosody>");
            synthesizer.SpeakAsync(prompt);
            return true;
        } catch (Exception) {
            Reset();
            return false;
        }
    }

    public void Stop() => synthesizer?.SpeakAsyncCancelAll();

    /// <summary>Drops the synthesizer so the next utterance starts from fresh voice settings.</summary>
    public void Reset() {
        synthesizer?.Dispose();
        synthesizer = null;
    }

    public SpeechVoice[] Voices() {
        using var synthesizer = new SpeechSynthesizer();
        return synthesizer.GetInstalledVoices().Where(v => v.Enabled).Select(v => new SpeechVoice { Id = v.VoiceInfo.Id, Name = v.VoiceInfo.Name }).ToArray();
    }

    public void Dispose() => Reset();
}
