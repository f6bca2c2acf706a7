/*
 * Runs the main window: a start menu panel and a game panel that replace each other, the
 * keyboard-driven board grid, the status line and the Jogo and Ajuda menus. Every spoken message
 * goes through Announce, which writes the status label and interrupts the speech controller. Keys
 * on the board arrive through BoardGrid.Command and move a cursor, select a piece and confirm
 * moves; after each human move ComputerMove asks the Engine for a reply. The current Game is held
 * in one field, and async engine calls capture it first and compare it afterwards, so a reply that
 * arrives after the game was left or replaced is dropped.
 */
using Chess;

namespace Xadrez;

/// <summary>
/// The main window: the start menu, the keyboard board and the game against Stockfish. It creates
/// the program's parts and joins them; the dialogs, Teaching and the store do the rest.
/// </summary>
sealed class MainForm : Form {
    /// <summary>
    /// Name of the preferences file handled by Files.Load and Files.Save, beside the speech and
    /// guided help files.
    /// </summary>
    const string PreferencesFile = "preferencias.xml";
    /// <summary>
    /// Shown by Ajuda, Teclas do tabuleiro; the text must follow the keys handled in Command and
    /// the F2 and F4 handlers of the two controllers.
    /// </summary>
    const string KeyboardHelp = """
        Tabuleiro:
        Setas: movem o cursor. Direita e esquerda mudam a coluna; cima e baixo mudam a fila. A fila 8 fica no alto e a coluna a à esquerda, mesmo jogando com pretas.
        Enter: seleciona uma peça sua; no destino, confirma o lance. Enter na origem cancela a seleção.
        F1: sugestão detalhada até o Intermediário, com o caminho das setas.
        F7: sugestão curta.
        F8: destinos legais da peça sob o cursor.
        F9: regra da peça sob o cursor.
        Ctrl+S: salva a partida.
        Escape: pergunta se deseja salvar e volta ao menu inicial.

        Em todas as janelas:
        F2: liga ou desliga a fala nativa.
        F4: liga ou desliga a ajuda guiada.
        """;

    readonly Preferences prefs = Files.Load<Preferences>(PreferencesFile);
    /// <summary>
    /// The same controller is passed to every dialog, so F2 and the speech settings act the same in
    /// all windows.
    /// </summary>
    readonly FalaNativa.WinFormsSpeechController speech = new(new FalaNativa.SapiSpeechOutput());
    /// <summary>
    /// Set in the constructor because it needs the speech field, which a field initializer cannot
    /// use.
    /// </summary>
    readonly AjudaGuiada.GuidedHelpController help;
    readonly SavedGameStore store = new(Path.Combine(Files.Data, "partidas.db"));
    readonly Sounds sounds = new();
    readonly Updater updater = new();
    readonly Engine engine = new();
    readonly SmoothPanel menu = new() { Dock = DockStyle.Fill };
    /// <summary>
    /// Hidden until a game starts; ShowMenu and StartGame switch Visible on this panel and the menu
    /// together.
    /// </summary>
    readonly Panel table = new() { Dock = DockStyle.Fill, Visible = false };
    /// <summary>
    /// Grid column is the file from the left and grid row 0 is rank 8, whichever colour the player
    /// has.
    /// </summary>
    readonly BoardGrid board = new() { Dock = DockStyle.Fill, AccessibleName = "Tabuleiro" };
    readonly Label status = new() { Dock = DockStyle.Bottom, Height = 60, Padding = new Padding(8), AccessibleName = "Último anúncio" };
    readonly Button newGame = new() { Text = "&Nova partida", Width = 320, Height = 48 };
    /// <summary>
    /// Null while the menu is shown; it is set back to null on leaving a game and on closing the
    /// window so pending engine replies see that their game is gone.
    /// </summary>
    internal Game? game;
    /// <summary>
    /// Zero-based board coordinates, x the file and y the rank counted from White's side; StartGame
    /// puts the cursor back on the player's king-file pawn rank.
    /// </summary>
    int cursorX = 4, cursorY = 1;
    /// <summary>
    /// Square name of the selected piece's origin, in Position.ToString form, or null when nothing
    /// is selected.
    /// </summary>
    string? selected;
    /// <summary>
    /// thinking is true while an engine call is running and blocks moves and hints; autoChecked
    /// limits the automatic update check to one per start.
    /// </summary>
    bool thinking, autoChecked;

    public MainForm() {
        help = new AjudaGuiada.GuidedHelpController(speech);
        Text = "Xadrez Acessível";
        Width = 900; Height = 820; MinimumSize = new Size(640, 640);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = VisualTheme.Paper; ForeColor = VisualTheme.Navy;
        // Sound settings are applied before anything can play, including the opening sound in
        // Shown.
        ApplySounds();

        var strip = new MenuStrip();
        var gameMenu = new ToolStripMenuItem("&Jogo");
        var helpMenu = new ToolStripMenuItem("A&juda");
        // Focus goes back to the board after each entry, so the keys keep reaching it.
        void Item(ToolStripMenuItem parent, string text, Action action) =>
            parent.DropDownItems.Add(text, null, (_, _) => { action(); if (table.Visible) board.Focus(); });
        Item(gameMenu, "&Nova partida", NewGame);
        Item(gameMenu, "&Recuperar partida salva…", Recover);
        Item(gameMenu, "&Salvar partida (Ctrl+S)", () => SaveGame());
        Item(gameMenu, "&Exportar PGN…", ExportPgn);
        Item(gameMenu, "&Opções…", ShowOptions);
        Item(gameMenu, "&Voltar ao menu", LeaveGame);
        Item(gameMenu, "Sai&r", Close);
        // With no game open, the lesson gets a new Aprendiz game with the saved name, or "jogador"
        // when no name is saved.
        Item(helpMenu, "&Aula de introdução", () => Dialogs.Introduction(this, game ?? new Game(prefs.PlayerName.Length > 0 ? prefs.PlayerName : "jogador", Level.Aprendiz, prefs.HumanWhite), speech, help, text => speech.Say(text, false)));
        Item(helpMenu, "&Teclas do tabuleiro", () => Dialogs.Text(this, "Teclas do tabuleiro", KeyboardHelp, speech));
        // true marks a manual check, which reports "already up to date" and errors in message
        // boxes.
        Item(helpMenu, "&Procurar atualizações", () => _ = CheckUpdates(true));
        Item(helpMenu, "&Sobre", () => Dialogs.About(this, speech, help));
        strip.Items.AddRange([gameMenu, helpMenu]);

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(280, 16, 0, 0) };
        var logo = new PictureBox { Image = VisualTheme.Logo(), SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Top, Height = 220, AccessibleName = "Logotipo do Xadrez Acessível" };
        var recover = new Button { Text = "&Recuperar partida salva", Width = 320, Height = 48 };
        var options = new Button { Text = "&Opções", Width = 320, Height = 48 };
        var exit = new Button { Text = "&Sair", Width = 320, Height = 48 };
        VisualTheme.Button(newGame, true);
        foreach (var button in new[] { recover, options, exit }) VisualTheme.Button(button);
        newGame.Click += (_, _) => NewGame();
        recover.Click += (_, _) => Recover();
        options.Click += (_, _) => ShowOptions();
        exit.Click += (_, _) => Close();
        buttons.Controls.AddRange([newGame, recover, options, exit]);
        menu.Controls.Add(buttons);
        // The logo is added after the button panel, so it is docked first and takes the top strip
        // before the Fill panel takes the rest.
        menu.Controls.Add(logo);

        board.AllowUserToAddRows = board.AllowUserToResizeRows = board.AllowUserToResizeColumns = false;
        board.ColumnCount = 8; board.RowCount = 8;
        board.ReadOnly = true; board.MultiSelect = false; board.SelectionMode = DataGridViewSelectionMode.CellSelect;
        board.RowHeadersVisible = board.ColumnHeadersVisible = false;
        board.ScrollBars = ScrollBars.None;
        board.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        // Rows are kept at one eighth of the grid's height, never below 10 pixels, so the eight
        // ranks fill it without scrolling.
        board.Resize += (_, _) => { foreach (DataGridViewRow row in board.Rows) row.Height = Math.Max(10, board.ClientSize.Height / 8); };
        board.CellPainting += PaintSquare;
        board.Command = Command;
        table.Controls.Add(board);
        table.Controls.Add(status);
        Controls.Add(table);
        Controls.Add(menu);
        // The menu strip is added last, so it is docked first, across the top, and the Fill panels
        // take the space below it.
        Controls.Add(strip);
        MainMenuStrip = strip;

        // Both controllers are attached after the control tree is built, so their walk over the
        // children reaches the menu buttons and the grid at once.
        speech.AttachForm(this);
        help.AttachForm(this);
        help.SetHint(newGame, "Escolhe nível e cor, conforme as Opções, e monta o tabuleiro.");
        help.SetHint(recover, "Abre o catálogo de partidas salvas. Enter recupera e retira do banco.");
        help.SetHint(options, "Nome, nível, cor, sons, fala nativa, ajuda guiada e atualizações.");
        help.SetHint(board, "Setas movem o cursor; Enter seleciona e confirma. F1 e F7 sugerem, F8 lista destinos, F9 explica a peça. Escape volta ao menu.");

        // The speech question is asked only once: ActivationAsked is saved with the answer, so
        // later starts go straight to the menu.
        Shown += (_, _) => {
            _ = sounds.Play("abertura");
            if (!speech.Options.ActivationAsked) {
                speech.Options.Enabled = MessageBox.Show(this, "Deseja ativar a fala nativa? Ela lê o foco e os anúncios do jogo. F2 liga e desliga a qualquer momento.", "Fala nativa", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                speech.Options.ActivationAsked = true;
                speech.Save();
            }
            ShowMenu();
        };
        // Clearing game makes a running ComputerMove drop its reply; the closing sound gets at
        // most three seconds before the engine process and the updater are disposed.
        FormClosed += (_, _) => {
            // A move the computer is still thinking about is dropped without a message.
            game = null;
            Task.Run(() => sounds.Play("fechamento")).Wait(3000);
            engine.Dispose();
            updater.Dispose();
        };
    }

    void ApplySounds() { sounds.Enabled = prefs.Sounds; sounds.Volume = prefs.SoundVolume; }
    void SavePreferences() => Files.Save(PreferencesFile, prefs);

    /// <summary>
    /// Every game message goes to both the visible status label and speech, and it interrupts
    /// whatever is being said.
    /// </summary>
    void Announce(string text) {
        status.Text = text;
        speech.Say(text, true);
    }

    void ShowMenu() {
        table.Visible = false; menu.Visible = true;
        newGame.Focus();
        // The automatic check runs once a start, when the interval chosen in Options has passed.
        if (autoChecked || !prefs.AutomaticUpdates || (prefs.UpdateDays > 0 && DateTime.UtcNow - prefs.LastUpdateCheckUtc < TimeSpan.FromDays(prefs.UpdateDays))) return;
        autoChecked = true;
        // The time is saved before the check runs, so a failed check also waits out the full
        // interval.
        prefs.LastUpdateCheckUtc = DateTime.UtcNow;
        SavePreferences();
        _ = CheckUpdates(false);
    }

    void NewGame() {
        // Leaves without change when the dialog gives no level and colour.
        if (Dialogs.NewGame(this, prefs, speech, help) is not var (level, white)) return;
        // The name is asked only when none is saved; a cancelled question leaves the menu as it
        // was.
        var name = prefs.PlayerName.Length > 0 ? prefs.PlayerName : Dialogs.AskName(this, speech, help);
        if (name is null) return;
        var next = new Game(name, level, white);
        // The chosen level and colour become the defaults for the next new game.
        prefs.Level = (int)level; prefs.HumanWhite = white;
        SavePreferences();
        // For Aprendiz the introduction runs first when enabled, and a false result from it
        // cancels the new game.
        if (level == Level.Aprendiz && prefs.ShowIntroduction && !Dialogs.Introduction(this, next, speech, help, text => speech.Say(text, false))) return;
        _ = sounds.Play("montagem");
        StartGame(next);
    }

    /// <summary>
    /// Resets the selection, cursor and thinking flag for the given game; a recovered game may be
    /// at any point, including over or with the computer to move.
    /// </summary>
    internal void StartGame(Game next) {
        game = next; selected = null; thinking = false;
        cursorX = 4; cursorY = next.HumanWhite ? 1 : 6;
        menu.Visible = false; table.Visible = true;
        board.Focus();
        ShowBoard();
        Announce($"Partida de {next.PlayerName}, nível {next.Level}. {next.Status()}");
        // Nothing is started for a finished game; when the player has Black, or the recovered
        // position has the computer to move, the engine is asked right away.
        if (!next.Over && !next.HumanTurn) _ = ComputerMove();
    }

    void Recover() {
        try {
            if (Dialogs.SavedGames(this, store, speech, help) is not long id) return;
            StartGame(store.Take(id));
        } catch (Exception ex) {
            MessageBox.Show(this, "Não foi possível recuperar a partida. Ela continua no catálogo.\r\n" + ex.Message, "Recuperar partida", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Returns true only when the game was stored, which LeaveGame uses to decide whether to go on
    /// to the menu.
    /// </summary>
    bool SaveGame() {
        if (game is null) return false;
        var description = Dialogs.SaveDescription(this, speech, help);
        if (description is null) return false;
        try {
            store.Save(game, description);
            Announce("Partida salva.");
            return true;
        } catch (Exception ex) {
            MessageBox.Show(this, "Não foi possível salvar a partida.\r\n" + ex.Message, "Salvar partida", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    void LeaveGame() {
        if (game is not null) {
            var answer = MessageBox.Show(this, "Deseja salvar a partida antes de voltar ao menu?", "Voltar ao menu", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Cancel, or a Yes whose save was cancelled or failed, keeps the player in the game.
            if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveGame())) return;
        }
        game = null;
        ShowMenu();
    }

    void ExportPgn() {
        if (game is null) { Announce("Não há partida aberta para exportar."); return; }
        using var dialog = new SaveFileDialog { Filter = "Partida PGN (*.pgn)|*.pgn", FileName = "partida.pgn", Title = "Exportar partida em PGN" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        Files.Write(dialog.FileName, game.Pgn());
        Announce("Partida exportada em PGN.");
    }

    void ShowOptions() {
        // The dialog is given SavePreferences to store the changes; afterwards the sounds are
        // applied again and the grid is repainted for the ShowPieceNames setting.
        Dialogs.Options(this, prefs, speech, help, SavePreferences);
        ApplySounds();
        board.Invalidate();
    }

    /// <summary>
    /// Converts grid coordinates to the library's square name; the same form is used to compare
    /// with selected and with move positions.
    /// </summary>
    static string Square(int x, int y) => new Position(x, y).ToString();
    string Describe(int x, int y) => game?.Board[x, y] is Piece piece ? $"{Square(x, y)}, {Portuguese.Piece(piece)}" : $"{Square(x, y)}, vazia";

    /// <summary>
    /// Cell values hold the text description of each square, row 7 - y putting rank 8 on top; the
    /// current cell follows the cursor, and PaintSquare draws the picture.
    /// </summary>
    void ShowBoard() {
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++) board[x, 7 - y].Value = Describe(x, y);
        board.CurrentCell = board[cursorX, 7 - cursorY];
        board.Invalidate();
    }

    void PaintSquare(object? sender, DataGridViewCellPaintingEventArgs e) {
        if (e.RowIndex < 0 || e.ColumnIndex < 0 || game is null) return;
        // Converts back from grid to board coordinates: row 0 is y = 7, rank 8.
        int x = e.ColumnIndex, y = 7 - e.RowIndex;
        var bounds = e.CellBounds;
        // (x + y) even gives the dark colour, so the corner square at x = 0, y = 0 is dark.
        using (var brush = new SolidBrush((x + y) % 2 == 0 ? VisualTheme.DarkSquare : VisualTheme.LightSquare)) e.Graphics!.FillRectangle(brush, bounds);
        if (game.Board[x, y] is Piece piece) {
            VisualTheme.Piece(e.Graphics!, piece, new RectangleF(bounds.X + 4, bounds.Y + 4, bounds.Width - 8, bounds.Height - 8));
            // Names are drawn only on squares at least 60 pixels wide, so small boards show the
            // pieces alone.
            if (prefs.ShowPieceNames && bounds.Width >= 60)
                TextRenderer.DrawText(e.Graphics, Portuguese.Type(piece.Type), Font, bounds, VisualTheme.Navy, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
        }
        // The cursor square gets a 3 pixel gold frame and the selected origin a 6 pixel one; where
        // they coincide, the thicker frame is drawn.
        if ((x == cursorX && y == cursorY) || Square(x, y) == selected)
            using (var pen = new Pen(VisualTheme.Gold, Square(x, y) == selected ? 6 : 3)) e.Graphics!.DrawRectangle(pen, bounds.X + 2, bounds.Y + 2, bounds.Width - 5, bounds.Height - 5);
        // Marking the event handled stops the grid from drawing the cell's value text over the
        // painted square.
        e.Handled = true;
    }

    bool Command(Keys key) {
        if (game is null) return false;
        switch (key) {
            case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                // Each coordinate is clamped to 0..7, so an arrow at the edge keeps the cursor
                // where it is and repeats its description.
                cursorX = Math.Clamp(cursorX + (key == Keys.Right ? 1 : key == Keys.Left ? -1 : 0), 0, 7);
                cursorY = Math.Clamp(cursorY + (key == Keys.Up ? 1 : key == Keys.Down ? -1 : 0), 0, 7);
                ShowBoard();
                Announce(Describe(cursorX, cursorY) + (Square(cursorX, cursorY) == selected ? ", selecionada" : ""));
                return true;
            case Keys.Enter: Confirm(); return true;
            // The detailed hint is given only up to Intermediário and when DetailedHints is on;
            // other cases fall back to the short hint.
            case Keys.F1: _ = Hint(game.Level <= Level.Intermediário && prefs.DetailedHints); return true;
            case Keys.F7: _ = Hint(false); return true;
            case Keys.F8: Destinations(); return true;
            case Keys.F9:
                Announce(game.Board[cursorX, cursorY] is Piece piece ? $"{Portuguese.Type(piece.Type)}: {Portuguese.Rule(piece.Type)}" : "Casa vazia. F9 explica a peça sob o cursor.");
                return true;
            // The key value combines the modifier with the key, so only Ctrl+S matches, not S
            // alone.
            case Keys.Control | Keys.S: SaveGame(); return true;
            case Keys.Escape: LeaveGame(); return true;
        }
        // Keys not listed return false so the grid handles them as usual.
        return false;
    }

    /// <summary>
    /// Returns a reason the player can't move now, or null when it is the player's turn.
    /// </summary>
    string? Blocked() => game!.Over ? "A partida terminou. " + game.Status() : thinking || !game.HumanTurn ? "Aguarde a jogada do computador." : null;

    /// <summary>
    /// Enter works in three steps: the first press selects one of the player's pieces, Enter on the
    /// same square cancels, and Enter on another square tries the move from selected to there.
    /// </summary>
    void Confirm() {
        var game = this.game!;
        if (Blocked() is string reason) {
            Announce(reason);
            // When no engine call is running but it is still the computer's turn, as after a
            // failed engine call, Enter asks the engine again.
            if (!thinking && !game.Over) _ = ComputerMove();
            return;
        }
        var square = Square(cursorX, cursorY);
        var piece = game.Board[cursorX, cursorY];
        if (selected is null) {
            // An empty square gives a null colour, so mine is false for it as well as for the
            // computer's pieces.
            var mine = piece?.Color == (game.HumanWhite ? PieceColor.White : PieceColor.Black);
            if (mine) selected = square;
            Announce(piece is not null && !mine ? "Essa peça é do computador. Selecione uma peça sua."
                : game.Level == Level.Aprendiz && prefs.ExplainSelections ? Teaching.Selection(game, square)
                : mine ? $"Selecionado: {Portuguese.Piece(piece!)} em {square}. Leve o cursor ao destino e pressione Enter." : "Casa vazia. Selecione uma peça sua.");
        } else if (selected == square) {
            selected = null;
            Announce("Seleção cancelada.");
        } else {
            // More than one legal move between the same two squares happens only with a promotion,
            // one move per possible piece.
            var moves = game.Legal().Where(m => m.OriginalPosition.ToString() == selected && m.NewPosition.ToString() == square).ToArray();
            if (moves.Length == 0) { Announce($"O lance de {selected} para {square} não é legal. Enter na origem cancela a seleção."); return; }
            var move = moves[0];
            if (moves.Length > 1) {
                var choice = Dialogs.Choose(this, "Promoção", "Escolha a peça da promoção:", moves.Select(m => Portuguese.Type(m.Promotion!.Type)).ToArray(), speech, help);
                if (choice is null) { Announce("Promoção cancelada. A peça continua selecionada."); return; }
                // The chosen Portuguese name is matched back to its move, so the names offered
                // must be unique.
                move = moves.First(m => Portuguese.Type(m.Promotion!.Type) == choice);
            }
            selected = null;
            // Played shows the board.
            Played(game.Play(Game.Uci(move)), "");
            // The engine reply is started only when the human move did not end the game.
            if (!game.Over) _ = ComputerMove();
            return;
        }
        // Reached only after selecting or cancelling, to redraw the selection frame.
        ShowBoard();
    }

    void Played(Move move, string who) {
        _ = sounds.Play(move.CapturedPiece is null ? "movimento" : "captura");
        ShowBoard();
        // Aprendiz games also get Teaching's description of the piece's path before the status
        // sentence.
        Announce(who + Portuguese.Move(move) + " " + (game!.Level == Level.Aprendiz ? Teaching.Travel(move).TrimEnd() + " " : "") + game.Status());
    }

    /// <summary>
    /// thinking stays true for the whole engine call; the finally block clears it even when the
    /// call fails or the game was left.
    /// </summary>
    async Task ComputerMove() {
        var game = this.game!;
        thinking = true;
        try {
            var uci = await engine.BestMove(game.UciMoves, game.Level);
            // The reply is applied only to the game it was asked for; Play throws on a move that
            // is not legal, and that reaches the warning below.
            if (this.game == game) Played(game.Play(uci), "O computador jogou: ");
        } catch (Exception ex) {
            // The warning is skipped for a game that was already left or replaced.
            if (this.game == game) MessageBox.Show(this, "Não foi possível usar o Stockfish. A partida continua aberta; Enter tenta de novo.\r\n" + ex.Message, "Computador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        } finally { thinking = false; }
    }

    async Task Hint(bool detailed) {
        var game = this.game!;
        // Hints follow the same rule as moves: none while the game is over or the computer is to
        // move.
        if (Blocked() is string reason) { Announce(reason); return; }
        thinking = true;
        try {
            // A null level asks the engine for its full-strength move regardless of the game's
            // level.
            var uci = await engine.BestMove(game.UciMoves, null);
            // First throws when the engine's move is not among the legal ones, which is reported
            // as a failed hint.
            var move = game.Legal().First(m => Game.Uci(m) == uci);
            if (this.game == game) Announce(detailed ? Teaching.Suggestion(game, move, Square(cursorX, cursorY), selected!) : "Sugestão: " + Portuguese.Move(move));
        } catch (Exception ex) {
            Announce("Não foi possível obter uma sugestão do Stockfish. " + ex.Message);
        } finally { thinking = false; }
    }

    void Destinations() {
        var game = this.game!;
        var square = Square(cursorX, cursorY);
        if (game.Board[cursorX, cursorY] is not Piece piece) { Announce("Casa vazia. F8 lista os destinos da peça sob o cursor."); return; }
        // Distinct keeps a promotion square to one entry, though several promotion moves lead to
        // it.
        var targets = game.Legal().Where(m => m.OriginalPosition.ToString() == square).Select(m => m.NewPosition.ToString()).Distinct().ToArray();
        Announce(targets.Length == 0 ? $"Sem movimento legal agora para {Portuguese.Piece(piece)} em {square}." : $"Destinos legais de {Portuguese.Piece(piece)} em {square}: {string.Join(", ", targets)}.");
    }

    /// <summary>
    /// Automatic checks stay silent when there is no update and when the check fails; manual ones
    /// report both.
    /// </summary>
    async Task CheckUpdates(bool manual) {
        try {
            var manifest = await updater.Client.CheckAsync(CancellationToken.None);
            if (manifest is null) { if (manual) MessageBox.Show(this, $"Você já usa a versão mais recente, {Updater.Current.ToString(3)}.", "Atualizações"); return; }
            if (MessageBox.Show(this, $"Há uma nova versão, {manifest.Version}.\r\n\r\n{manifest.Notes}\r\n\r\nBaixar e instalar agora?", "Atualizações", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The player may save the open game before the download, since a successful installer
            // start closes the window.
            if (game is not null && MessageBox.Show(this, "O programa vai reiniciar. Deseja salvar a partida antes?", "Atualizações", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) SaveGame();
            var setup = await Updater.Download(this, updater.Client, manifest, speech, help, Announce, CancellationToken.None);
            // A null setup ends the update without closing the program.
            if (setup is null) return;
            Updater.StartInstaller(setup, manifest);
            Close();
        } catch (Exception ex) {
            if (manual) MessageBox.Show(this, "Não foi possível procurar atualizações.\r\n" + ex.Message, "Atualizações", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
