using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using AjudaGuiada;
using FalaNativa;

namespace Xadrez.Tests;

public class UpdateTests {
    const string Url = "https://download.example/XadrezAcessivel-Setup.exe", Mirror = "https://mirror.example/~xadrez/XadrezAcessivel-Setup.exe";

    sealed class Server(Func<string, HttpContent?> answer) : HttpMessageHandler {
        public readonly List<string> Asked = [];
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) {
            Asked.Add(request.RequestUri!.ToString());
            var content = answer(request.RequestUri.ToString());
            // A null answer becomes a 500, which makes the client move on to its next source.
            return Task.FromResult(new HttpResponseMessage(content == null ? HttpStatusCode.InternalServerError : HttpStatusCode.OK) { Content = content });
        }
    }

    /// <summary>
    /// Yields on every read, as a network would, so the download's steps queue behind the progress
    /// callbacks and the last percentage is read before the dialog finishes.
    /// </summary>
    sealed class Slow(byte[] body) : MemoryStream(body) {
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) {
            await Task.Yield();
            return Read(buffer, offset, count);
        }
    }

    static UpdateManifest Manifest(string version, byte[] body, string url = Url) =>
        new(version, url, Mirror, body.Length, BitConverter.ToString(SHA256.Create().ComputeHash(body)).Replace("-", ""), "");

    static (UpdateClient, Server) Client(Func<string, HttpContent?> answer) {
        var server = new Server(answer);
        return (new UpdateClient(new HttpClient(server)), server);
    }

    [Theory]
    [InlineData("9.0", true), InlineData("1.2.2", false)]
    public async Task CheckReturnsOnlyNewerManifest(string version, bool newer) {
        var (client, server) = Client(_ => JsonContent.Create(Manifest(version, [1])));
        Assert.Equal(newer, await client.CheckAsync(default) != null);
        Assert.Single(server.Asked);
    }

    [Fact]
    public async Task CheckAsksMirrorWhenFirstSourceFails() {
        var (client, server) = Client(url => url.Contains("mirror") ? JsonContent.Create(Manifest("9.0", [1])) : null);
        Assert.NotNull(await client.CheckAsync(default));
        Assert.Equal(UpdateClient.Sources, server.Asked);
    }

    [Fact]
    public async Task CheckRefusesManifestOffAllowedHosts() {
        // The host only begins with download.example, so an exact host match must reject it.
        var (client, _) = Client(_ => JsonContent.Create(Manifest("9.0", [1], "https://download.example.org/XadrezAcessivel-Setup.exe")));
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.CheckAsync(default));
        Assert.IsType<InvalidDataException>(error.InnerException);
    }

    [Fact]
    public async Task DownloadWithWrongHashLeavesNoInstaller() {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var (client, server) = Client(_ => new ByteArrayContent([1, 2, 3]));
        await Assert.ThrowsAsync<InvalidDataException>(() => client.DownloadAsync(Manifest("9.0", [1, 2, 4]), folder, null, default));
        // Both sources serve the mismatching bytes, so the mirror is tried after the first hash
        // failure.
        Assert.Equal([Url, Mirror], server.Asked);
        using var cancel = new CancellationTokenSource();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Client(_ => new StreamContent(new Cancels(cancel))).Item1
            .DownloadAsync(Manifest("9.0", [1, 2, 3]), folder, null, cancel.Token));
        // Files are listed before deleting and asserted after, so a failure still removes the
        // folder.
        var left = Directory.GetFiles(folder);
        Directory.Delete(folder, true);
        Assert.Empty(left);
    }

    /// <summary>The user cancels once the download has begun.</summary>
    sealed class Cancels(CancellationTokenSource cancel) : MemoryStream(new byte[3]) {
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) {
            cancel.Cancel();
            return base.ReadAsync(buffer, offset, count, ct);
        }
    }

    /// <summary>
    /// Runs the real dialog: the program's own file is served, so the installer version check passes
    /// and the dialog closes itself. Fails if DownloadAsync and the dialog disagree on the unit.
    /// </summary>
    [Fact]
    public async Task DownloadDialogSpeaksPercent() {
        var body = File.ReadAllBytes(typeof(Updater).Assembly.Location);
        var said = new List<string>();
        var speech = new WinFormsSpeechController(new SpeechTests.Output());
        using var owner = new Form();
        // Reading Handle creates the window now; WinForms cannot marshal calls to a form before
        // its handle exists.
        _ = owner.Handle;
        var previous = SynchronizationContext.Current;
        // With AutoInstall off, creating forms cannot swap in a fresh WinForms context over the
        // one set next. Both are restored in the finally so later tests are unaffected.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(new Here(owner));
        string? setup;
        try {
            setup = await Updater.Download(owner, Client(_ => new StreamContent(new Slow(body))).Item1, Manifest("1.2.2", body), speech,
                new GuidedHelpController(speech), said.Add, default);
        } finally {
            SynchronizationContext.SetSynchronizationContext(previous);
            WindowsFormsSynchronizationContext.AutoInstall = true;
        }
        Directory.Delete(Path.GetDirectoryName(setup!)!, true);
        // The last percentage spoken must be the final 100.
        Assert.Equal("Atualização: 100 por cento.", said.Last(s => s.Contains("por cento")));
    }

    [Fact]
    public void ScopeIsPortableMachineOrUser() {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Xadrez")).FullName;
        var parent = Path.GetDirectoryName(folder)!;
        // The empty root is skipped. An upper-cased root with a trailing separator still matches,
        // so the comparison ignores case and the trailing separator.
        Assert.Equal("machine", InstallationScope.Detect(folder, ["", parent.ToUpperInvariant() + Path.DirectorySeparatorChar]));
        // A path cut two characters short is only a string prefix of the folder, and a subfolder
        // lies below it. Neither counts as containing the folder, so the scope falls back to user.
        Assert.Equal("user", InstallationScope.Detect(folder, ["", folder.Substring(0, folder.Length - 2), Path.Combine(folder, "Jogo")]));
        File.WriteAllText(Path.Combine(folder, "portable.flag"), "");
        // The flag file outranks a root that would otherwise give machine.
        Assert.Equal("portable", InstallationScope.Detect(folder, [parent]));
        Directory.Delete(parent, true);
    }
}
