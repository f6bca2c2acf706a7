using System.Diagnostics;

namespace Xadrez;

/// <summary>
/// Stockfish over UCI: one process, started on first use and reused for every move and hint.
/// </summary>
sealed class Engine : IDisposable {
    Process? process;
    readonly SemaphoreSlim gate = new(1, 1);

    /// <summary>
    /// Skill Level 0..20 and thinking time per level; null asks for the best move, as hints do.
    /// </summary>
    static (int Skill, int Milliseconds) Strength(Level? level) => level switch {
        Level.Aprendiz => (0, 100),
        Level.Básico => (3, 200),
        Level.Intermediário => (8, 400),
        Level.Hard => (15, 800),
        Level.GP => (20, 1500),
        _ => (20, 700)
    };

    public async Task<string> BestMove(IReadOnlyList<string> moves, Level? level) {
        await gate.WaitAsync();
        try {
            return await Task.Run(() => {
                var (skill, time) = Strength(level);
                Send($"setoption name Skill Level value {skill}");
                Send("position startpos" + (moves.Count > 0 ? " moves " + string.Join(" ", moves) : ""));
                Send($"go movetime {time}");
                return Until("bestmove").Split(' ')[1];
            });
        } finally { gate.Release(); }
    }

    void Send(string command) {
        if (process is null || process.HasExited) {
            // Looks beside the program first, then on PATH (Debian puts it in /usr/games).
            var local = new[] { "stockfish.exe", "stockfish" }.Select(n => Path.Combine(AppContext.BaseDirectory, n)).FirstOrDefault(File.Exists);
            process = Process.Start(new ProcessStartInfo(local ?? "stockfish") {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true
            })!;
            process.StandardInput.WriteLine("uci");
            Until("uciok");
        }
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    string Until(string prefix) {
        while (true) {
            var line = process!.StandardOutput.ReadLine() ?? throw new IOException("O Stockfish foi encerrado.");
            if (line.StartsWith(prefix)) return line;
        }
    }

    public void Dispose() {
        try { if (process is { HasExited: false }) { process.StandardInput.WriteLine("quit"); process.WaitForExit(1000); } } catch (IOException) { }
        process?.Dispose();
    }
}
