/*
 * Grid that offers each command key to Command first; a true result consumes it, otherwise normal
 * grid handling runs.
 */
using System.Windows.Forms;

namespace Xadrez;

sealed class BoardGrid : DataGridView {
    public Func<Keys, bool>? Command;
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
        if (Command?.Invoke(keyData) == true) return true;
        return base.ProcessCmdKey(ref msg, keyData);
    }
}
