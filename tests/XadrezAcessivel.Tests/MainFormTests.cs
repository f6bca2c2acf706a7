/*
 * Drives the main window through its menus, board keys and dialogs, one test at a time. Open saves
 * fresh preferences, marks speech activation as asked, shows a MainForm and installs Here so that
 * continuations return to that form's thread. Until pumps messages until a condition holds or 30
 * seconds pass. WhenShown answers a dialog from a timer, which keeps ticking while the dialog
 * runs.
 */
using System.Diagnostics;

// Windows Forms tests share the data folder, and under Mono forms built on two test threads at once
// can crash libgdiplus's font setup: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xadrez.Tests;

/// <summary>
/// Mono's WindowsFormsSynchronizationContext posts to a control of the first thread that used
/// WinForms, which another test may own; this one posts to a form of the current thread.
/// </summary>
sealed class Here(Control control) : SynchronizationContext {
    /// <summary>
    /// BeginInvoke queues the callback on the form's message loop, which Until and DoEvents pump.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state) => control.BeginInvoke(d, state);
}

public class MainFormTests {
    /// <summary>
    /// Depth-first search: it returns the root when the root matches, otherwise the first match
    /// among its children, or null when there is none.
    /// </summary>
    static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
        root is T found && match(found) ? found : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c is not null)!;

    static void Until(Func<bool> done) {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30)) { Application.DoEvents(); Thread.Sleep(20); }
        // Checking again after the loop turns a timeout into a failed assertion.
        Assert.True(done());
    }

    /// <summary>
    /// Answers the next window with that title (null: any dialog) as a user would, once it is shown.
    /// </summary>
    static System.Windows.Forms.Timer WhenShown(string? title, Action<Form> answer) {
        var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
        timer.Tick += (_, _) => {
            // A null title compares f.Text with itself, so any visible form other than MainForm
            // matches.
            if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => (title ?? f.Text) == f.Text && f is not MainForm && f.Visible) is not Form dialog) return;
            timer.Dispose();
            answer(dialog);
        };
        return timer;
    }

    static MainForm Open(bool fresh = true) {
        // Passing fresh as false keeps the preferences an earlier window saved, which
        // OptionsAreKeptAfterARestart relies on.
        if (fresh) Files.Save("preferencias.xml", new Preferences { DefaultLevel = 1, ColorChoice = 1, PlayerName = "Ana", Sounds = false, AutomaticUpdates = false });
        var speech = new FalaNativa.WinFormsSpeechController(new FalaNativa.SapiSpeechOutput());
        speech.Options.ActivationAsked = true;
        speech.Save();
        var form = new MainForm();
        form.Show();
        // Set for the rest of the test: the computer's move and the hints resume through it.
        SynchronizationContext.SetSynchronizationContext(new Here(form));
        Application.DoEvents();
        return form;
    }

    static void Press(BoardGrid board, params Keys[] keys) {
        foreach (var key in keys) Assert.True(board.Command!(key));
    }

    [Fact]
    public void NewGameFromTheMenuPlaysAMoveAndStockfishAnswers() {
        using var form = Open();
        Find<Button>(form, b => b.Text == "&Nova partida").PerformClick();
        var board = Find<BoardGrid>(form, _ => true);
        Assert.Equal(("Ana", Level.Básico, true), (form.game!.PlayerName, form.game.Level, form.game.HumanWhite));
        // Enter picks up the piece and two Ups then Enter play it two ranks higher; the expected
        // e2e4 means the cursor starts on e2.
        Press(board, Keys.Enter, Keys.Up, Keys.Up, Keys.Enter);
        Assert.Equal("e2e4", form.game.UciMoves[0]);
        // The computer's reply arrives through the context set in Open.
        Until(() => form.game.UciMoves.Count == 2);
        var status = Find<Label>(form, l => l.AccessibleName == "Último anúncio");
        Press(board, Keys.F9);
        Assert.Contains(Portuguese.Rule(Chess.PieceType.Pawn), status.Text);
        Press(board, Keys.F7);
        Until(() => status.Text.StartsWith("Sugestão: "));
        form.Close();
    }

    [Fact]
    public void BoardCancelsRefusesAndPromotes() {
        using var form = Open();
        var game = new Game("Ana", Level.Básico, true);
        // White's h-pawn captures up to h7, from where it can take the knight on g8 and promote.
        foreach (var move in "h2h4 g7g5 h4g5 h7h6 g5h6 f8g7 h6h7 e7e6".Split(' ')) game.Play(move);
        form.StartGame(game);
        var board = Find<BoardGrid>(form, _ => true);
        var status = Find<Label>(form, l => l.AccessibleName == "Último anúncio");
        // From e2 the cursor reaches h7; pressing Enter twice on the same square selects the pawn
        // and then cancels.
        Press(board, Keys.Right, Keys.Right, Keys.Right, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Enter, Keys.Enter);
        Assert.StartsWith("Seleção cancelada", status.Text);
        // The pawn cannot move to h8 because the black rook stands there, so the move count stays
        // at eight.
        Press(board, Keys.Enter, Keys.Up, Keys.Enter);
        Assert.Contains("não é legal", status.Text);
        Assert.Equal(8, game.UciMoves.Count);
        Press(board, Keys.Down, Keys.F8);
        Assert.EndsWith("h7: g8.", status.Text);
        // The answer is registered before the keys are pressed, because the promotion dialog opens
        // during Press.
        WhenShown("Promoção", dialog => {
            Find<ComboBox>(dialog, _ => true).SelectedItem = "Cavalo";
            ((Button)dialog.AcceptButton!).PerformClick();
        });
        Press(board, Keys.Left, Keys.Up, Keys.Enter);
        Assert.Equal("h7g8n", game.UciMoves[8]);
        form.Close();
    }

    [Fact]
    public void OptionsAreKeptAfterARestart() {
        // The first window saves the name and closes. Open(false) then reads the name back without
        // writing fresh preferences.
        using (var form = Open()) {
            WhenShown("Opções", dialog => {
                Find<TextBox>(dialog, t => t.AccessibleName == "Nome do jogador; vazio pergunta sempre").Text = "Bia";
                ((Button)dialog.AcceptButton!).PerformClick();
            });
            Find<Button>(form, b => b.Text == "&Opções").PerformClick();
            form.Close();
        }
        using var again = Open(false);
        Find<Button>(again, b => b.Text == "&Nova partida").PerformClick();
        Assert.Equal("Bia", again.game!.PlayerName);
        again.Close();
    }

    [Fact]
    public void HelpMenuOpensLessonKeysAndAbout() {
        using var form = Open();
        var seen = new List<string>();
        // Each Help item except the update check must open a dialog, whose title is collected
        // before its cancel button closes it.
        foreach (var item in ((ToolStripMenuItem)form.MainMenuStrip!.Items[1]).DropDownItems.Cast<ToolStripItem>().Where(i => i.Text != "&Procurar atualizações")) {
            using var close = WhenShown(null, dialog => {
                seen.Add(dialog.Text);
                ((Button)dialog.CancelButton!).PerformClick();
            });
            item.PerformClick();
        }
        Assert.Equal(["Aprender xadrez", "Teclas do tabuleiro", "Sobre o Xadrez Acessível"], seen);
        form.Close();
    }
}
