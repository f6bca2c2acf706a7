namespace Xadrez;

sealed class MainForm : Form {
}
