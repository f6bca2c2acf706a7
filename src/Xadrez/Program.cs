/*
 * Entry point: configures WinForms, then runs MainForm until it closes.
 */
using System.Windows.Forms;

namespace Xadrez;

static class Program {
    [STAThread]
    static void Main() {
        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }
}
