namespace Xadrez;

/// <summary>
/// What newer .NET generates for Program.Main; on .NET Framework it is written out here.
/// </summary>
static class ApplicationConfiguration {
    public static void Initialize() {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
