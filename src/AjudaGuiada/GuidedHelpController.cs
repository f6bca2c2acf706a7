using System.Runtime.CompilerServices;
using FalaNativa;
using Xadrez;

namespace AjudaGuiada;

public sealed class GuidedHelpOptions {
    public bool Enabled { get; set; } = true;
    public int DelayMilliseconds { get; set; } = 1000;
}

/// <summary>
/// Says a control's hint through the speech host once focus has rested on it for the delay; F4
/// switches guided help in any attached form.
/// </summary>
public sealed class GuidedHelpController {
    const string FileName = "AjudaGuiada.xml";
    readonly INativeSpeechHost host;
    readonly System.Windows.Forms.Timer timer = new();
    // Weak keys, so hints do not keep closed dialogs alive.
    readonly ConditionalWeakTable<Control, string> hints = new();
    string pending = "";

    public GuidedHelpController(INativeSpeechHost host) {
        this.host = host;
        Options.DelayMilliseconds = Math.Clamp(Options.DelayMilliseconds, 100, 5000);
        timer.Tick += (_, _) => { timer.Stop(); host.Say(pending, false); };
    }

    public GuidedHelpOptions Options { get; } = Files.Load<GuidedHelpOptions>(FileName);

    public void AttachForm(Form form) {
        form.KeyPreview = true;
        form.KeyDown += (_, e) => {
            if (e.KeyCode != Keys.F4 || e.Modifiers != Keys.None) return;
            e.Handled = e.SuppressKeyPress = true;
            SetEnabled(!Options.Enabled);
            host.Say(Options.Enabled ? "Ajuda guiada ativada" : "Ajuda guiada desativada", true);
        };
        form.FormClosed += (_, _) => CancelPendingHint();
        Hook(form);
    }

    void Hook(Control control) {
        control.GotFocus += (_, _) => {
            if (!Options.Enabled || !hints.TryGetValue(control, out var hint) || hint == "") return;
            pending = hint;
            timer.Stop();
            timer.Interval = Options.DelayMilliseconds;
            timer.Start();
        };
        control.LostFocus += (_, _) => CancelPendingHint();
        control.ControlAdded += (_, e) => Hook(e.Control);
        foreach (Control child in control.Controls) Hook(child);
    }

    /// <summary>An empty text keeps the control silent.</summary>
    public void SetHint(Control control, string text) {
        hints.Remove(control);
        hints.Add(control, text);
    }

    public void CancelPendingHint() => timer.Stop();

    /// <summary>Applies and saves the on/off state together with Options.DelayMilliseconds.</summary>
    public void SetEnabled(bool enabled) {
        Options.Enabled = enabled;
        if (!enabled) CancelPendingHint();
        Files.Save(FileName, Options);
    }
}
