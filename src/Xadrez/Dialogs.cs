/*
 * Builds and shows the program's modal Windows Forms dialogs: credits, player name, options, the
 * beginner lesson, save description, the saved-game catalog, a generic choice list, new-game setup
 * and a plain text viewer. Each dialog is created in a using block, hooked to the speech
 * controller and, in most cases, the guided-help controller through AttachForm, and then shown
 * with ShowDialog over the owner. Results come back as return values (a trimmed string, a record
 * id, a level and color tuple or a bool), with null or false meaning cancelled. Options is the
 * exception: it writes into Preferences and the speech and help options and then calls the
 * caller's save action.
 */
namespace Xadrez;

/// <summary>
/// Holds no state between calls; every dialog takes its inputs from parameters, and its controls
/// are released when its form is disposed.
/// </summary>
internal static class Dialogs
{
    /// <summary>
    /// Shows the read-only credits text above a column of links and a close button, and returns
    /// once the user closes it, with nothing to report.
    /// </summary>
    public static void About(Form owner, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        using var form = new Form
        {
            Text = "Sobre o Xadrez Acessível",
            Width = 820,
            Height = 700,
            MinimumSize = new Size(650, 550),
            StartPosition = FormStartPosition.CenterParent
        };
        var text = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill,
            AccessibleName = "Autoria, propósito e créditos",
            Font = new Font("Segoe UI", 11),
            Text = """
            Xadrez Acessível 1.2.2
            Autor: Rafael Teixeira Lima.

            Propósito: proporcionar acessibilidade a enxadristas e incentivar iniciantes a aprender e praticar xadrez.

            O adversário e as sugestões utilizam IA especializada do motor Stockfish, executado localmente. Aprendiz e Básico incluem erros deliberados; Hard e GP utilizam configurações de maior força. Não é uma partida contra outro jogador humano.

            Créditos: Stockfish, equipe e colaboradores; Gera.Chess, Sviatoslav Harasymchuk; Microsoft .NET/Windows Forms; Inno Setup, Jordan Russell e Martijn Laan. Fala Nativa e Ajuda Guiada são bibliotecas dos programas de Rafael Teixeira Lima. Logotipo criado com auxílio de geração de imagens; peças vetoriais e sons com fontes de geração incluídos.

            O modo GP é uma homenagem; não representa associação ou endosso de um jogador. Licenças e fontes dos componentes acompanham a distribuição.

            Use Tab para acessar os links e Enter para abrir.
            """
        };
        // TopDown without wrapping, plus AutoSize, keeps the links in one vertical column whose
        // height grows with each link added.
        var links = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(12), AccessibleName = "Links do autor e dos créditos" };
        // Local helper that captures form, links and help. Each call adds one tabbable link whose
        // accessible name carries both the label and the address, so a screen reader announces
        // where Enter will go.
        void Link(string label, string url)
        {
            var link = new LinkLabel { Text = label, AccessibleName = $"{label}: {url}", AutoSize = true, TabStop = true, Margin = new Padding(0, 3, 0, 3) };
            // The click goes through OpenWebsite, which reports a failure in a message box owned
            // by this form instead of letting it escape the event handler.
            link.LinkClicked += (_, _) => OpenWebsite(form, url);
            help.SetHint(link, "Enter abre este endereço no navegador padrão. Tab vai ao próximo link.");
            links.Controls.Add(link);
        }
        Link("Site de Rafael Teixeira Lima", "https://autor.example/");
        Link("Blog de Rafael Teixeira Lima", "https://blog.autor.example/");
        Link("Stockfish — motor de IA", "https://github.com/official-stockfish/Stockfish");
        Link("Gera.Chess — regras do xadrez", "https://github.com/Geras1mleo/Chess");
        Link("Microsoft .NET", "https://dotnet.microsoft.com/");
        Link("Inno Setup", "https://jrsoftware.org/");
        Link("SQLite — banco local de partidas", "https://www.sqlite.org/");
        Link("Microsoft.Data.Sqlite — acesso ao banco", "https://learn.microsoft.com/dotnet/standard/data/sqlite/");
        // With DialogResult Cancel and the CancelButton assignment below, both this button and
        // Escape close the dialog.
        Button close = new() { Text = "&Fechar", Dock = DockStyle.Bottom, Height = 40, DialogResult = DialogResult.Cancel };
        // Docked controls are laid out from the last added to the first, so the close button takes
        // the bottom edge, the links sit above it and the text fills the remaining space.
        form.Controls.Add(text);
        form.Controls.Add(links);
        form.Controls.Add(close);
        form.CancelButton = close;
        speech.AttachForm(form);
        help.AttachForm(form);
        // Puts focus in the text and collapses the selection to the start, so reading begins at
        // the top with nothing highlighted.
        void AnnounceAbout()
        {
            text.Focus();
            text.Select(0, 0);
        }
        // Deferred to Shown because Focus has no effect on a control whose form is not yet
        // visible.
        form.Shown += (_, _) => AnnounceAbout();
        form.ShowDialog(owner);
    }
    /// <summary>
    /// Asks for a name that applies to one game only. Returns the trimmed name, or null when
    /// cancelled.
    /// </summary>
    public static string? AskName(Form owner, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        using var form = new Form { Text = "Nome do jogador", Width = 540, Height = 230, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
        var name = new TextBox { Left = 20, Top = 57, Width = 480, MaxLength = 80, AccessibleName = "Nome para esta partida" };
        // No DialogResult here, so clicking does not close the form by itself; the Click handler
        // below decides.
        var ok = new Button { Text = "&Continuar", Left = 270, Top = 115, Width = 110 };
        var cancel = new Button { Text = "&Cancelar", Left = 390, Top = 115, Width = 110, DialogResult = DialogResult.Cancel };
        form.Controls.AddRange([new Label { Text = "Qual é seu nome? Vale só para esta partida.", Left = 20, Top = 20, Width = 480, Height = 30 }, name, ok, cancel]);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        // A blank or whitespace-only name shows a warning and returns focus to the field. Only a
        // non-blank name sets OK, which closes the dialog. Enter also arrives here through
        // AcceptButton.
        ok.Click += (_, _) => { if (string.IsNullOrWhiteSpace(name.Text)) { MessageBox.Show(form, "Informe um nome ou apelido.", "Nome do jogador"); name.Focus(); return; } form.DialogResult = DialogResult.OK; };
        speech.AttachForm(form);
        help.AttachForm(form);
        help.SetHint(name, "Informe seu nome ou apelido. Como o nome em Opções, Geral está vazio, o jogo pergunta a cada nova partida. Para memorizar, configure o nome lá.");
        form.Shown += (_, _) => name.Focus();
        // Trim applies only to the result, so "  x  " returns as "x".
        return form.ShowDialog(owner) == DialogResult.OK ? name.Text.Trim() : null;
    }

    /// <summary>
    /// Edits preferences on five tabs. Nothing is written while the dialog is open. Only Save
    /// copies control values into prefs, speech.Options and help, and then calls save. Cancel
    /// discards all changes, though the voice and sound tests may already have played.
    /// </summary>
    public static void Options(Form owner, Preferences prefs, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help, Action save)
    {
        // A separate SAPI output object used only by the voice test, so unsaved voice settings are
        // tried without going through speech.Output. It is disposed when the method returns.
        using var preview = new FalaNativa.SapiSpeechOutput();
        using var form = new Form { Text = "Opções", Width = 780, Height = 680, MinimumSize = new Size(680, 620), StartPosition = FormStartPosition.CenterParent };
        var tabs = new TabControl { Dock = DockStyle.Fill, AccessibleName = "Categorias de opções" };
        // Adds a tab page holding a scrollable two-column table, 40 percent for labels and 60 for
        // controls, and returns the table for Field to fill.
        TableLayoutPanel NewTab(string title)
        {
            var page = new TabPage(title);
            tabs.TabPages.Add(page);
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(16), ColumnCount = 2, RowCount = 0 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            page.Controls.Add(panel);
            return panel;
        }

        var general = NewTab("Geral");
        var name = new TextBox { AccessibleName = "Nome do jogador; vazio pergunta sempre", Text = prefs.PlayerName, MaxLength = 80 };
        Field(general, "&Nome do jogador:", name);
        var level = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Nível padrão" };
        level.Items.AddRange(["Perguntar sempre ao iniciar jogo", "Aprendiz", "Básico", "Intermediário", "Hard", "Modo GP"]);
        // The combo index is DefaultLevel shifted by one: -1 (ask every time) becomes index 0, and
        // levels 0 to 4 become indices 1 to 5. Out-of-range values are clamped; for example, a
        // stored 9 shows index 5.
        level.SelectedIndex = Math.Clamp(prefs.DefaultLevel + 1, 0, 5);
        Field(general, "Nível &padrão:", level);
        var color = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Cor das suas peças" };
        color.Items.AddRange(["Perguntar sempre", "Brancas", "Pretas", "Sortear a cada partida"]);
        // Here the index equals ColorChoice: 0 ask, 1 white, 2 black, 3 random. NewGame switches
        // on the same codes.
        color.SelectedIndex = Math.Clamp(prefs.ColorChoice, 0, 3);
        Field(general, "&Cor das peças:", color);
        var sounds = new AccessibleCheckBox { Text = "Sons de montagem, movimento e captura", Checked = prefs.Sounds };
        // Check boxes get a 56-pixel row instead of Field's default 48.
        Field(general, "&Sons:", sounds, 56);
        var showIntroduction = new AccessibleCheckBox { Text = "Apresentar a aula inicial no Aprendiz", Checked = prefs.ShowIntroduction };
        Field(general, "&Apresentação:", showIntroduction, 56);
        var explainSelections = new AccessibleCheckBox { Text = "Explicar a peça ao selecionar no Aprendiz", Checked = prefs.ExplainSelections };
        Field(general, "&Seleção de peça:", explainSelections, 56);
        var detailedHints = new AccessibleCheckBox { Text = "Dicas detalhadas com caminho e capturas", Checked = prefs.DetailedHints };
        Field(general, "&Detalhes das dicas:", detailedHints, 56);
        help.SetHint(name, "Deixe em branco para perguntar o nome antes de cada nova partida. Preencha para usar sempre esse nome. O nome também é salvo na partida e exportado em PGN.");
        help.SetHint(level, "Perguntar sempre abre a escolha de nível em cada nova partida. Um nível fixo dispensa essa pergunta. Não altera a partida atual.");
        help.SetHint(showIntroduction, "No Aprendiz, apresenta tabuleiro, suas peças, peças do computador e movimentos antes do primeiro lance. A apresentação pode ser reaberta no menu Ajuda.");

        var display = NewTab("Aparência e sons");
        var names = new AccessibleCheckBox { Text = "Mostrar os nomes junto aos desenhos das peças", Checked = prefs.ShowPieceNames };
        Field(display, "&Nomes no tabuleiro:", names, 64);
        // The stored volume is clamped before assignment, because a NumericUpDown throws when
        // Value is outside Minimum to Maximum.
        var volume = new NumericUpDown { AccessibleName = "Volume dos efeitos, em porcentagem", Minimum = 0, Maximum = 100, Value = Math.Clamp(prefs.SoundVolume, 0, 100), Increment = 5 };
        Field(display, "&Volume dos efeitos:", volume);
        Button listen = new() { Text = "&Ouvir efeito de captura", AccessibleName = "Testar efeito sonoro no volume selecionado" };
        Field(display, "&Testar som:", listen);
        // A dedicated Sounds instance. Its Volume is set from the spinner on each click, so the
        // test uses the value not yet saved.
        var effectPreview = new Sounds();
        // The button stays disabled while the capture sound plays, so clicks cannot overlap. The
        // finally re-enables it even if playback fails, but skips a button already disposed
        // because the dialog closed during the await.
        listen.Click += async (_, _) => { listen.Enabled = false; effectPreview.Volume = (int)volume.Value; try { await effectPreview.Play("captura"); } finally { if (!listen.IsDisposed) listen.Enabled = true; } };
        help.SetHint(names, "Os leitores de tela sempre recebem o nome completo da peça e da casa. Esta opção acrescenta um rótulo visual aos desenhos, quando há espaço.");
        help.SetHint(volume, "De zero a cem por cento. O volume vale para os efeitos do jogo e para a abertura e o fechamento do programa. Sons do jogo, na guia Geral, desliga todos esses efeitos.");

        var speechTab = NewTab("Fala nativa");
        var enabled = new AccessibleCheckBox { Text = "Ativar fala nativa (F2)", Checked = speech.Options.Enabled };
        Field(speechTab, "&Ativar:", enabled);
        var voices = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Voz" };
        // This first entry stands for the system default voice and has an empty Id. A saved voice
        // that matches nothing falls back to it.
        voices.Items.Add(new FalaNativa.SpeechVoice { Id = "", Name = "Voz padrão do Windows" });
        foreach (var voice in speech.Output.Voices()) voices.Items.Add(voice);
        voices.SelectedIndex = 0;
        // Selects the entry whose Id equals the saved voice. If none matches, index 0 remains; if
        // several match, the last one wins.
        for (var i = 0; i < voices.Items.Count; i++) if (((FalaNativa.SpeechVoice)voices.Items[i]).Id == speech.Options.Voice) voices.SelectedIndex = i;
        Field(speechTab, "&Voz:", voices);
        // Rate and pitch come straight from the options, so their stored values must lie within
        // -10..10 and -5..5, or the assignment throws.
        var rate = new NumericUpDown { AccessibleName = "Velocidade da fala", Minimum = -10, Maximum = 10, Value = speech.Options.Rate };
        Field(speechTab, "&Velocidade:", rate);
        var pitch = new NumericUpDown { AccessibleName = "Tonalidade da fala", Minimum = -5, Maximum = 5, Value = speech.Options.Pitch };
        Field(speechTab, "&Tonalidade:", pitch);
        var echo = new AccessibleCheckBox { Text = "Falar palavras digitadas", Checked = speech.Options.EchoWords };
        Field(speechTab, "&Eco de palavras:", echo);
        Button test = new() { Text = "&Testar voz", AccessibleName = "Testar voz com os valores selecionados" };
        Field(speechTab, "&Teste:", test);
        help.SetHint(test, "Reproduz uma frase com a voz, velocidade e tonalidade selecionadas, sem precisar salvar. Este teste é explícito e funciona mesmo se a fala automática estiver desligada.");
        // Stops the controller's own speech first, so the sample does not mix with a focus
        // announcement. It then resets the preview output and speaks with the unsaved voice, rate
        // and pitch. A false return from Speak shows an error that points to the installed SAPI
        // voices.
        test.Click += (_, _) =>
        {
            speech.StopSpeech();
            preview.Reset();
            if (!preview.Speak("Olá! Este é o teste de voz do Xadrez Acessível. Use as setas para conhecer o tabuleiro e Enter para confirmar sua jogada.", ((FalaNativa.SpeechVoice)voices.SelectedItem!).Id, (int)rate.Value, (int)pitch.Value, true))
                MessageBox.Show(form, "Não foi possível reproduzir essa voz. Confira as vozes SAPI instaladas no Windows.", "Testar voz");
        };

        var guided = NewTab("Ajuda guiada");
        var guidedEnabled = new AccessibleCheckBox { Text = "Ativar ajuda guiada (F4)", Checked = help.Options.Enabled };
        Field(guided, "&Ativar:", guidedEnabled);
        // Allowed range is 100 to 5000 ms in steps of 100. A stored delay outside that range makes
        // the Value assignment throw.
        var delay = new NumericUpDown { AccessibleName = "Atraso da ajuda em milissegundos", Minimum = 100, Maximum = 5000, Increment = 100, Value = help.Options.DelayMilliseconds };
        Field(guided, "&Atraso (ms):", delay);
        help.SetHint(delay, "Tempo entre a mudança de foco e a orientação. De 100 a 5000 milissegundos.");
        Field(guided, "", new Label { Text = "F4 controla a ajuda dos botões e campos. As explicações do Aprendiz e as dicas F1/F7 são recursos independentes.", AutoSize = true }, 100);

        var updates = NewTab("Atualizações");
        var autoUpdates = new AccessibleCheckBox { Text = "Procurar atualizações automaticamente", Checked = prefs.AutomaticUpdates };
        Field(updates, "&Verificar:", autoUpdates, 56);
        // Maps combo indices to day counts: 0 on every start, 1 daily, 7 weekly, 30 monthly. A
        // stored value missing from the array, such as 14, gives IndexOf -1. Max turns that into
        // index 0, and saving then stores 0.
        int[] DayChoices = [0, 1, 7, 30];
        var updateDays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Frequência de verificação" };
        updateDays.Items.AddRange(["Ao iniciar o programa", "Diariamente", "Semanalmente", "Mensalmente"]);
        updateDays.SelectedIndex = Math.Max(0, Array.IndexOf(DayChoices, prefs.UpdateDays));
        Field(updates, "&Frequência:", updateDays);
        Field(updates, "", new Label { Text = "A procura automática ocorre no menu inicial. O jogo pede confirmação antes de baixar e aplicar uma atualização, e oferece salvar a partida antes de reiniciar. Você também pode procurar pelo menu Ajuda.", AutoSize = true }, 140);
        // RightToLeft puts Cancel, added first, at the right edge and Save to its left.
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        var cancel = new Button { Text = "&Cancelar", DialogResult = DialogResult.Cancel, AutoSize = true };
        var ok = new Button { Text = "&Salvar", DialogResult = DialogResult.OK, AutoSize = true };
        buttons.Controls.AddRange([cancel, ok]);
        form.Controls.Add(tabs);
        form.Controls.Add(buttons);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        speech.AttachForm(form);
        help.AttachForm(form);
        // Blocks until the dialog closes. Any test voice or controller speech still talking is
        // stopped afterwards, whatever the result.
        var result = form.ShowDialog(owner);
        preview.Stop();
        speech.StopSpeech();
        // Cancel or closing the window leaves every preference and option untouched.
        if (result != DialogResult.OK) return;
        prefs.ShowPieceNames = names.Checked;
        prefs.SoundVolume = (int)volume.Value;
        prefs.PlayerName = name.Text.Trim();
        // The inverse of the shift used on load: index 0 stores -1, which NewGame treats as asking
        // for the level.
        prefs.DefaultLevel = level.SelectedIndex - 1;
        prefs.ColorChoice = color.SelectedIndex;
        prefs.Sounds = sounds.Checked;
        prefs.ShowIntroduction = showIntroduction.Checked;
        prefs.ExplainSelections = explainSelections.Checked;
        prefs.DetailedHints = detailedHints.Checked;
        prefs.AutomaticUpdates = autoUpdates.Checked;
        prefs.UpdateDays = DayChoices[updateDays.SelectedIndex];
        speech.Options.Enabled = enabled.Checked;
        // Set to true on every save, whether the enable box is checked or not.
        speech.Options.ActivationAsked = true;
        speech.Options.Voice = ((FalaNativa.SpeechVoice)voices.SelectedItem!).Id;
        speech.Options.Rate = (int)rate.Value;
        speech.Options.Pitch = (int)pitch.Value;
        speech.Options.EchoWords = echo.Checked;
        // Reset runs on the main output after its options change, and only then does the
        // controller persist them.
        speech.Output.Reset();
        speech.Save();
        help.Options.DelayMilliseconds = (int)delay.Value;
        // Enablement goes through SetEnabled, while the delay is a plain option assignment.
        help.SetEnabled(guidedEnabled.Checked);
        // The caller's save action runs last, once prefs holds every new value.
        save();
    }

    /// <summary>
    /// Appends one row to a two-column table, with the label in column 0 and the control filling
    /// column 1. RowCount++ returns the old count as the new row index: the first call uses row 0
    /// and raises RowCount to 1. That index also becomes the control's TabIndex, so Tab follows row
    /// order. An empty label still takes the left cell, as the notes on the help and update tabs
    /// use it.
    /// </summary>
    static void Field(TableLayoutPanel p, string label, Control field, int height = 48)
    {
        var row = p.RowCount++;
        p.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        p.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 8, 3, 3) }, 0, row);
        field.Dock = DockStyle.Fill;
        field.TabIndex = row;
        p.Controls.Add(field, 1, row);
    }

    /// <summary>
    /// Steps through the lesson pages from Teaching.Introduction with Previous, Repeat and Next,
    /// narrating each page through announce. Returns true when the user starts playing (Next on the
    /// last page or Pular e jogar) and false otherwise; speech is stopped either way. The page
    /// array must not be empty, since the first Show reads pages[0].
    /// </summary>
    public static bool Introduction(Form owner, Game game, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help, Action<string> announce)
    {
        using var form = new Form { Text = "Aprender xadrez", Width = 850, Height = 650, MinimumSize = new Size(650, 500), StartPosition = FormStartPosition.CenterParent };
        var pages = Teaching.Introduction(game);
        // Shared by Show and every button handler. It stays within 0..pages.Length-1 because
        // Previous is disabled at 0 and Next on the last page closes the dialog instead of
        // incrementing.
        var index = 0;
        Label heading = new() { Dock = DockStyle.Top, Height = 52, Font = new Font("Segoe UI", 14), Padding = new Padding(10) };
        TextBox body = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AccessibleName = "Etapa da apresentação", Font = new Font("Segoe UI", 12) };
        FlowLayoutPanel buttons = new() { Dock = DockStyle.Bottom, Height = 90, AutoScroll = true, Padding = new Padding(6) };
        Button previous = new() { Text = "&Anterior", AutoSize = true };
        Button repeat = new() { Text = "&Repetir", AutoSize = true };
        Button next = new() { Text = "&Próximo", AutoSize = true };
        Button start = new() { Text = "&Pular e jogar", AutoSize = true, DialogResult = DialogResult.OK };
        Button cancel = new() { Text = "Voltar ao &menu", AutoSize = true, DialogResult = DialogResult.Cancel };
        buttons.Controls.AddRange([previous, repeat, next, start, cancel]);
        // Body is added first with Fill, so it is laid out last and takes the space left between
        // the heading and the buttons.
        form.Controls.Add(body);
        form.Controls.Add(heading);
        form.Controls.Add(buttons);
        form.CancelButton = cancel;
        speech.AttachForm(form);
        help.AttachForm(form);
        // For index 2 of 7 pages this announces "Etapa 3 de 7." followed by that page's title and
        // text.
        void PlayCurrent() => announce($"Etapa {index + 1} de {pages.Length}. {pages[index].Title}. {pages[index].Text}");
        // Used as a one-shot delay. Being declared after form, it is disposed first when the
        // method ends.
        using var narration = new System.Windows.Forms.Timer { Interval = 400 };
        narration.Tick += (_, _) =>
        {
            // Stopped at once, so each Start yields exactly one tick.
            narration.Stop();
            // Skips narration when a pending tick arrives after the dialog has been disposed.
            if (form.IsDisposed) return;
            help.CancelPendingHint();
            // The focused control, or Next when nothing is focused, is read first, and the page
            // text follows, so both are heard in that order.
            speech.ReadFocus(form.ActiveControl ?? next);
            PlayCurrent();
        };
        // Each page change or Repeat schedules a fresh narration 400 ms later, and quick successive
        // clicks narrate only the last page.
        void RestartNarration()
        {
            narration.Stop();
            narration.Start();
        }
        void Show()
        {
            // Cancels any queued hint and refreshes heading, body and buttons for the current
            // index. On the last page Next is relabelled Começar a jogar, where its handler closes
            // with OK.
            help.CancelPendingHint();
            heading.Text = $"{index + 1} de {pages.Length}: {pages[index].Title}";
            body.Text = pages[index].Text;
            body.Select(0, 0);
            previous.Enabled = index > 0;
            next.Text = index == pages.Length - 1 ? "&Começar a jogar" : "&Próximo";
            RestartNarration();
        }
        previous.Click += (_, _) => { index--; Show(); };
        repeat.Click += (_, _) => RestartNarration();
        next.Click += (_, _) => { if (index == pages.Length - 1) form.DialogResult = DialogResult.OK; else { index++; Show(); } };
        help.SetHint(body, "Leia com as setas. Tab vai aos botões Anterior, Repetir e Próximo. Nada no tabuleiro se move enquanto essa apresentação estiver aberta.");
        help.SetHint(start, "Encerra a apresentação e começa a partida. Você pode reabrir a aula pelo menu Ajuda.");
        help.SetHint(previous, "");
        help.SetHint(repeat, "");
        help.SetHint(next, "");
        // Focus goes to Next before the first Show, so the first narration reads that button and
        // then page one.
        form.Shown += (_, _) => { next.Focus(); Show(); };
        var started = form.ShowDialog(owner) == DialogResult.OK;
        speech.StopSpeech();
        return started;
    }

    /// <summary>
    /// Returns the trimmed description on Save, which may be an empty string when the field is left
    /// blank, and null only on cancel. The import in SavedGames tests for null to abort.
    /// </summary>
    public static string? SaveDescription(Form owner, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        using var form = new Form { Text = "Salvar partida", Width = 660, Height = 300, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, FormBorderStyle = FormBorderStyle.FixedDialog };
        var prompt = new Label { Text = "A data e a hora serão registradas automaticamente. Cada salvamento preserva os anteriores.\r\n&Descrição opcional (pode deixar em branco):", Dock = DockStyle.Top, Height = 65, Padding = new Padding(12) };
        // AcceptsReturn keeps its false default, so Enter in this multiline box triggers Salvar
        // instead of adding a line.
        var description = new TextBox { Multiline = true, MaxLength = 1000, Dock = DockStyle.Fill, AccessibleName = "Descrição opcional da partida", ScrollBars = ScrollBars.Vertical };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 50, Padding = new Padding(8) };
        var save = new Button { Text = "&Salvar", AutoSize = true, DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "&Cancelar", AutoSize = true, DialogResult = DialogResult.Cancel };
        buttons.Controls.AddRange([save, cancel]);
        // Description is added first with Fill, so it takes the space between the prompt above and
        // the buttons below.
        form.Controls.Add(description);
        form.Controls.Add(prompt);
        form.Controls.Add(buttons);
        form.AcceptButton = save;
        form.CancelButton = cancel;
        speech.AttachForm(form);
        help.AttachForm(form);
        help.SetHint(description, "Escreva uma anotação, se quiser. Não é nome de arquivo. Deixe em branco para identificar pela data e hora. Tab vai ao botão Salvar. Escape cancela.");
        form.Shown += (_, _) => description.Focus();
        return form.ShowDialog(owner) == DialogResult.OK ? description.Text.Trim() : null;
    }

    /// <summary>
    /// Lists stored games in the order store.List returns them, supports deletion with confirmation
    /// and import of older files, and returns the Id of the selected entry when recovery is
    /// confirmed. Returns null on cancel.
    /// </summary>
    public static long? SavedGames(Form owner, SavedGameStore store, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        using var form = new Form { Text = "Recuperar partida salva", Width = 1000, Height = 580, MinimumSize = new Size(650, 350), StartPosition = FormStartPosition.CenterParent };
        var label = new Label { Text = "&Partidas salvas, da mais recente para a mais antiga. Selecione com as setas e pressione Enter para recuperar.", Dock = DockStyle.Top, Height = 55, Padding = new Padding(12) };
        var list = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, AccessibleName = "Partidas salvas: data, hora, descrição, jogador, nível, cor e situação", IntegralHeight = false };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 55, Padding = new Padding(8) };
        var recover = new Button { Text = "&Recuperar", AutoSize = true };
        var delete = new Button { Text = "&Excluir (Del)…", AutoSize = true };
        var import = new Button { Text = "&Importar arquivo antigo…", AutoSize = true };
        var cancel = new Button { Text = "&Cancelar", DialogResult = DialogResult.Cancel, AutoSize = true };
        buttons.Controls.AddRange([recover, delete, import, cancel]);
        form.Controls.Add(list);
        form.Controls.Add(label);
        form.Controls.Add(buttons);
        // Recover has no DialogResult, so Enter reaches its Click handler, which closes only when
        // an entry is selected.
        form.AcceptButton = recover;
        form.CancelButton = cancel;
        delete.Click += (_, _) => DeleteCurrent();
        list.KeyDown += (_, e) =>
        {
            // Only an unmodified Delete counts. SuppressKeyPress keeps the key from reaching the
            // list as ordinary input.
            if (e.KeyCode != Keys.Delete || e.Modifiers != Keys.None) return;
            e.Handled = true;
            e.SuppressKeyPress = true;
            DeleteCurrent();
        };

        // Deletes the selected entry after confirmation, reloads the list, and keeps the selection
        // close to where it was.
        void DeleteCurrent()
        {
            if (list.SelectedItem is not SavedGameEntry entry) return;
            var confirmation = MessageBox.Show(form,
                "Excluir definitivamente esta partida salva?\r\n\r\n" + entry,
                "Excluir partida salva",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2);
            if (confirmation != DialogResult.Yes)
            {
                list.Focus();
                return;
            }

            // Captured before the reload, which resets the selection.
            var position = list.SelectedIndex;
            try
            {
                store.Delete(entry.Id);
                // Reloads from the store. With no id to select, Show picks index 0, which the next
                // lines replace.
                Show(null);
                if (list.Items.Count > 0)
                {
                    // With 5 items, deleting index 4 leaves 4 and Min(4, 3) selects the new last
                    // item; deleting index 1 keeps index 1, now the former third entry.
                    list.SelectedIndex = Math.Min(position, list.Items.Count - 1);
                    list.Focus();
                }
                else
                    import.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(form, "Não foi possível excluir a partida.\r\n" + ex.Message, "Excluir partida", MessageBoxButtons.OK, MessageBoxIcon.Error);
                list.Focus();
            }
        }
        // Rebuilds the list from store.List inside BeginUpdate and EndUpdate, so the box redraws
        // once. It selects the entry whose Id equals select; FindIndex gives -1 when select is
        // null or absent, and Max turns that into 0. Recover and Delete are enabled only when
        // something is listed, and the header text changes to match.
        void Show(long? select = null)
        {
            var entries = store.List();
            list.BeginUpdate();
            try
            {
                list.Items.Clear();
                foreach (var entry in entries) list.Items.Add(entry);
                if (list.Items.Count > 0) list.SelectedIndex = Math.Max(0, entries.ToList().FindIndex(e => e.Id == select));
            }
            finally { list.EndUpdate(); }
            recover.Enabled = delete.Enabled = list.Items.Count > 0;
            label.Text = entries.Count == 0 ? "Nenhuma partida salva. Você pode importar um arquivo .xadrez das versões anteriores." : "&Partidas salvas: Enter recupera e retira do banco; Del exclui com confirmação.";
        }
        // Closes with OK only when an entry is selected.
        recover.Click += (_, _) => { if (list.SelectedItem is SavedGameEntry) form.DialogResult = DialogResult.OK; };
        import.Click += (_, _) =>
        {
            using var dialog = new OpenFileDialog { Filter = "Partida antiga (*.xadrez)|*.xadrez", Title = "Importar partida antiga para o banco" };
            if (dialog.ShowDialog(form) != DialogResult.OK) return;
            try
            {
                // Files over 2,000,000 bytes are rejected before being read. The exception lands
                // in the catch below like any parse error.
                if (new FileInfo(dialog.FileName).Length > 2_000_000) throw new InvalidDataException("Arquivo grande demais.");
                var game = Game.Import(File.ReadAllText(dialog.FileName));
                // Opens a nested description dialog owned by this form. Cancelling it returns
                // null, and the import stops without saving.
                var description = SaveDescription(form, speech, help);
                if (description == null) return;
                // Save returns the new record's id, and Show(id) reloads the list with that entry
                // selected.
                var id = store.Save(game, description);
                Show(id);
                list.Focus();
            }
            catch (Exception ex) { MessageBox.Show(form, "Não foi possível importar a partida. O arquivo original foi preservado.\r\n" + ex.Message, "Importar partida", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        };
        speech.AttachForm(form);
        help.AttachForm(form);
        help.SetHint(list, "Setas percorrem os salvamentos. Enter recupera e retira do banco; salve novamente para guardar a continuação. Del exclui o selecionado após confirmação. Tab acessa os botões.");
        help.SetHint(delete, "Exclui somente a partida selecionada após confirmação. Não é a opção padrão da pergunta. Escape cancela a pergunta.");
        help.SetHint(import, "Importa uma partida .xadrez das versões anteriores para este catálogo sem apagar o arquivo original.");
        Show();
        form.Shown += (_, _) => { if (list.Items.Count > 0) list.Focus(); else import.Focus(); };
        // A non-null result needs both OK and a selected entry.
        return form.ShowDialog(owner) == DialogResult.OK && list.SelectedItem is SavedGameEntry entry ? entry.Id : null;
    }
    /// <summary>
    /// choices must contain at least one item, since setting SelectedIndex to 0 on an empty list
    /// throws. The list is DropDownList, so only listed strings can come back, or null on cancel.
    /// </summary>
    public static string? Choose(Form owner, string title, string label, string[] choices, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        using var form = new Form { Text = title, Width = 510, Height = 225, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
        var prompt = new Label { Text = label, AutoSize = true, Left = 15, Top = 15 };
        var options = new ComboBox { Left = 15, Top = 45, Width = 460, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = label };
        options.Items.AddRange(choices);
        options.SelectedIndex = 0;
        var ok = new Button { Text = "&Confirmar", Left = 260, Top = 112, Width = 100, DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "&Cancelar", Left = 370, Top = 112, Width = 100, DialogResult = DialogResult.Cancel };
        form.Controls.AddRange([prompt, options, ok, cancel]);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        speech.AttachForm(form);
        help.AttachForm(form);
        help.SetHint(options, "Use as setas para escolher; Enter confirma, Escape cancela.");
        form.Shown += (_, _) => options.Focus();
        return form.ShowDialog(owner) == DialogResult.OK ? options.SelectedItem!.ToString() : null;
    }
    /// <summary>
    /// Works out level and side from preferences, and shows a dialog only for what is set to "ask".
    /// Returns null only when that dialog is cancelled.
    /// </summary>
    public static (Level Level, bool HumanWhite)? NewGame(Form owner, Preferences prefs, FalaNativa.WinFormsSpeechController speech, AjudaGuiada.GuidedHelpController help)
    {
        // DefaultLevel -1 means ask for the level; ColorChoice 0 means ask for the color.
        var askLevel = prefs.DefaultLevel < 0;
        var askColor = prefs.ColorChoice == 0;
        // -1 clamps to 0 here. This value is used only when no level box is shown.
        var level = (Level)Math.Clamp(prefs.DefaultLevel, 0, 4);
        // 1 is white and 2 is black. 3 draws once per call: Next(2) returns 0 or 1 with equal
        // odds. Any other code, 0 included, uses the stored HumanWhite.
        var humanWhite = prefs.ColorChoice switch { 1 => true, 2 => false, 3 => Random.Shared.Next(2) == 0, _ => prefs.HumanWhite };
        // With both fixed, no form is created and the values return at once.
        if (!askLevel && !askColor) return (level, humanWhite);
        using var form = new Form { Text = "Nova partida", Width = 535, Height = 300, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
        var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(16), WrapContents = false };
        form.Controls.Add(panel);
        ComboBox? levelBox = null, colorBox = null;
        if (askLevel)
        {
            panel.Controls.Add(new Label { Text = "&Nível:", AutoSize = true });
            levelBox = new ComboBox { Width = 470, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Nível" };
            levelBox.Items.AddRange(["1. Aprendiz — aprende enquanto joga", "2. Básico", "3. Intermediário", "4. Hard", "5. Modo GP"]);
            // Preselects prefs.Level clamped to 0..4. The item order matches the Level cast used
            // on return.
            levelBox.SelectedIndex = Math.Clamp(prefs.Level, 0, 4);
            panel.Controls.Add(levelBox);
            help.SetHint(levelBox, "Use as setas. Aprendiz apresenta as peças e ensina durante o jogo. Em Geral você pode fixar um nível ou pedir esta pergunta sempre.");
        }
        if (askColor)
        {
            panel.Controls.Add(new Label { Text = "Suas &peças:", AutoSize = true });
            colorBox = new ComboBox { Width = 470, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Suas peças" };
            colorBox.Items.AddRange(["Brancas: você começa", "Pretas: o computador começa"]);
            // Preselects the side from the stored HumanWhite.
            colorBox.SelectedIndex = prefs.HumanWhite ? 0 : 1;
            panel.Controls.Add(colorBox);
            help.SetHint(colorBox, "Brancas começam. A orientação do tabuleiro é fixa: brancas embaixo. Em Geral você pode fixar a cor ou sortear.");
        }
        var buttons = new FlowLayoutPanel { Width = 470, Height = 45 };
        var start = new Button { Text = "&Começar", DialogResult = DialogResult.OK, AutoSize = true };
        var cancel = new Button { Text = "&Cancelar", DialogResult = DialogResult.Cancel, AutoSize = true };
        buttons.Controls.AddRange([start, cancel]);
        panel.Controls.Add(buttons);
        form.AcceptButton = start; form.CancelButton = cancel;
        speech.AttachForm(form);
        help.AttachForm(form);
        return form.ShowDialog(owner) == DialogResult.OK
            ? ((Level)(levelBox?.SelectedIndex ?? (int)level), colorBox?.SelectedIndex == 0 || (colorBox == null && humanWhite))
            : null;
    }
    /// <summary>
    /// Shows read-only text with a close button. Only speech is attached here.
    /// </summary>
    public static void Text(Form owner, string title, string text, FalaNativa.WinFormsSpeechController speech)
    {
        using var form = new Form { Text = title, Width = 780, Height = 580, StartPosition = FormStartPosition.CenterParent };
        // Line endings are normalized to CRLF, which a multiline TextBox needs to break lines.
        // "a\rb\nc\r\nd" first becomes "a\nb\nc\nd", then "a\r\nb\r\nc\r\nd". Collapsing first
        // keeps existing CRLFs from doubling.
        var box = new TextBox { Text = text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n"), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AccessibleName = title, Font = new Font("Segoe UI", 12) };
        var close = new Button { Text = "&Fechar", Dock = DockStyle.Bottom, Height = 40, DialogResult = DialogResult.Cancel };
        form.Controls.Add(box); form.Controls.Add(close); form.CancelButton = close;
        speech.AttachForm(form);
        form.Shown += (_, _) => { box.Focus(); box.Select(0, 0); };
        form.ShowDialog(owner);
    }

    /// <summary>
    /// UseShellExecute hands the address to the shell, which opens it with the default handler. Any
    /// exception is shown in a message box instead of propagating.
    /// </summary>
    static void OpenWebsite(IWin32Window owner, string address)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(address) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show(owner, ex.Message, "Abrir link");
        }
    }
}
