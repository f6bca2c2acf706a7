/*
 * Drives updates. An Updater owns one HttpClient, tagged with the app version as its user agent,
 * and shares it with an UpdateClient. Download shows a modal progress dialog while that client
 * fetches the installer, then checks the installer's file version against the manifest.
 * StartInstaller writes a JSON request and launches a PowerShell helper script with it. Disposing
 * the Updater releases the HttpClient.
 */
using System.Diagnostics;
using System.Text.Json;

namespace Xadrez;

sealed class Updater : IDisposable {
    /// <summary>
    /// The infinite timeout lifts the 100-second default, so long downloads stop only through
    /// cancellation tokens.
    /// </summary>
    readonly HttpClient http = new() { Timeout = Timeout.InfiniteTimeSpan };
    public static Version Current => typeof(Updater).Assembly.GetName().Version!;
    public UpdateClient Client { get; }

    public Updater() {
        // ToString(3) keeps major.minor.build, for example 1.4.2.
        http.DefaultRequestHeaders.UserAgent.ParseAdd("XadrezAcessivel/" + Current.ToString(3));
        Client = new UpdateClient(http);
    }

    public static void StartInstaller(string setup, UpdateManifest manifest) {
        var directory = Path.GetDirectoryName(setup)!;
        var helper = Path.Combine(directory, "AplicarAtualizacao.ps1");
        // The helper script is copied next to the installer, overwriting any earlier copy.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "docs", "AplicarAtualizacao.ps1"), helper, true);
        var request = Path.Combine(directory, "pedido.json");
        // An unset ProgramW6432 is passed as an empty string; only the value portable is singled
        // out below.
        var scope = InstallationScope.Detect(AppContext.BaseDirectory, [
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            Environment.GetEnvironmentVariable("ProgramW6432") ?? ""]);
        // Hands the helper the running process id, the install folder without a trailing
        // separator, the installer path, the expected size and SHA-256, and the manifest's
        // version.
        var payload = new {
            process = Environment.ProcessId,
            target = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory),
            setup,
            app = Path.Combine(AppContext.BaseDirectory, "XadrezAcessivel.exe"),
            portable = scope == "portable",
            scope,
            size = manifest.Size,
            hash = manifest.Sha256,
            version = manifest.ParsedVersion.ToString()
        };
        File.WriteAllText(request, JsonSerializer.Serialize(payload));
        // PowerShell is started by its full path under the system folder rather than through a
        // PATH lookup.
        var startInfo = new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
            "WindowsPowerShell", "v1.0", "powershell.exe")) {
            UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = directory
        };
        // ArgumentList quotes each argument on its own, so paths containing spaces stay whole.
        foreach (var argument in new[] { "-NoProfile", "-ExecutionPolicy", "Bypass", "-File", helper, "-Request", request })
            startInfo.ArgumentList.Add(argument);
        // Only the local Process handle is disposed; the helper keeps running. A null start result
        // becomes an IOException.
        using var _ = Process.Start(startInfo) ?? throw new IOException("Não foi possível iniciar o aplicador da atualização.");
    }

    /// <summary>
    /// Returns the path of a downloaded installer whose version matched the manifest, or null after
    /// cancellation or any failure.
    /// </summary>
    public static async Task<string?> Download(Form owner, UpdateClient client, UpdateManifest manifest,
        FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help,
        Action<string> announce, CancellationToken ct) {
        // Linked so that either the caller's token or the dialog's Cancel button stops the
        // download.
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(ct);
        using var form = new Form { Text = "Baixando atualização", Width = 580, Height = 250, StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
        var bar = new ProgressBar { Dock = DockStyle.Top, Height = 28, AccessibleName = "Download em porcentagem" };
        var label = new TextBox { Text = "Preparando download da versão " + manifest.Version, ReadOnly = true, Multiline = true,
            Dock = DockStyle.Top, Height = 65, AccessibleName = "Progresso da atualização" };
        var cancelButton = new Button { Text = "&Cancelar", Dock = DockStyle.Bottom, Height = 40 };
        form.Controls.Add(bar); form.Controls.Add(label); form.Controls.Add(cancelButton); form.CancelButton = cancelButton;
        speech.AttachForm(form); help.AttachForm(form);
        help.SetHint(cancelButton, "Interrompe o download. Sua partida e a versão atual permanecem abertas.");
        // spoken holds the last announced ten-percent band; -1 lets the first report at 0 percent
        // be announced.
        string? downloaded = null; bool finished = false; int spoken = -1;
        cancelButton.Click += (_, _) => cancel.Cancel();
        // Before the download ends, closing only requests cancellation and keeps the dialog open;
        // the finally block below sets finished and then really closes it.
        form.FormClosing += (_, e) => { if (!finished) { cancel.Cancel(); e.Cancel = true; } };
        // Work starts once the dialog is visible; Progress is built here on the UI thread, so its
        // reports run there too.
        form.Shown += async (_, _) => {
            try {
                // A fresh GUID folder per attempt keeps downloads apart.
                var folder = Path.Combine(Path.GetTempPath(), "XadrezAcessivel-Atualizacao", Guid.NewGuid().ToString("N"));
                // Reports arrive in tenths of a percent: 457 gives 45 percent and band 4,
                // announced only if spoken was below 4, so 480 in the same band stays silent.
                var progress = new Progress<int>(tenths => { var percent = tenths / 10;
                    if (form.IsDisposed || finished) return;
                    bar.Value = Math.Clamp(percent, 0, 100);
                    label.Text = $"Baixando versão {manifest.Version}: {percent} por cento. Aguarde a conferência de integridade.";
                    if (percent / 10 > spoken) { spoken = percent / 10; announce("Atualização: " + percent + " por cento."); }
                });
                downloaded = await client.DownloadAsync(manifest, folder, progress, cancel.Token);
                var version = FileVersionInfo.GetVersionInfo(downloaded);
                // All four file-version parts must equal the manifest version; a mismatch goes to
                // the general catch below and returns null.
                if (new Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart) != manifest.ParsedVersion)
                    throw new InvalidDataException("A versão do instalador não corresponde aos metadados. Ele não será executado.");
                announce("Atualização baixada e conferida.");
            } catch (OperationCanceledException) {
                announce("Download cancelado."); downloaded = null;
            } catch (Exception ex) {
                downloaded = null;
                MessageBox.Show(form, ex.Message, "Falha na atualização", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } finally {
                // finished is set before Close, so FormClosing no longer cancels the close.
                finished = true; form.DialogResult = downloaded is null ? DialogResult.Cancel : DialogResult.OK; form.Close();
            }
        };
        // ShowDialog blocks until the Shown handler closes the dialog, so downloaded is final when
        // returned.
        form.ShowDialog(owner);
        return downloaded;
    }

    public void Dispose() => http.Dispose();
}
