// SKELETON (to be replaced)
namespace AjudaGuiada;

public sealed class GuidedHelpOptions {
    public bool Enabled { get; set; } = true;
    public int DelayMilliseconds { get; set; } = 1000;
}

public sealed class GuidedHelpController {
    public GuidedHelpController(FalaNativa.INativeSpeechHost host) { }
    public GuidedHelpOptions Options { get; } = new();
    public void AttachForm(Form form) { }
    public void SetHint(Control control, string text) { }
    public void CancelPendingHint() { }
    public void SetEnabled(bool enabled) { Options.Enabled = enabled; }
}
