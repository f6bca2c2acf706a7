/*
 * Supplies the visual style: palette colors that switch to system colors under high contrast, a
 * button styler, a logo loader, and a piece painter. The painter parses a small subset of SVG path
 * syntax into GDI+ paths and draws each piece from a 100-by-100 design box scaled to the target
 * bounds. SmoothPanel is a double-buffered panel that repaints on resize.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Xadrez;

static class VisualTheme {
    /// <summary>
    /// Each color is evaluated on every read, so a change in high contrast shows on the next read.
    /// </summary>
    public static Color Navy => SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(24, 49, 63);
    public static Color Paper => SystemInformation.HighContrast ? SystemColors.Window : Color.FromArgb(246, 243, 235);
    public static Color Gold => SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(176, 130, 55);
    public static Color LightSquare => SystemInformation.HighContrast ? SystemColors.Window : Color.FromArgb(239, 225, 195);
    public static Color DarkSquare => SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(130, 159, 157);

    public static void Button(Button button, bool primary = false) {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 1;
        // Under high contrast, primary buttons lose their navy fill and look like the others.
        button.BackColor = primary && !SystemInformation.HighContrast ? Navy : Paper;
        button.ForeColor = primary && !SystemInformation.HighContrast ? Color.White : Navy;
        button.FlatAppearance.BorderColor = Gold;
        button.Padding = new Padding(10, 3, 10, 3);
        button.Cursor = Cursors.Hand;
    }

    public static Image? Logo() {
        var path = Path.Combine(AppContext.BaseDirectory, "docs", "arte", "logotipo.png");
        if (!File.Exists(path)) return null;
        // Copying into a new Bitmap lets the loaded image, which keeps its file locked, be
        // disposed at once; the caller owns the copy.
        using var image = Image.FromFile(path); return new Bitmap(image);
    }

    // Interpreta o subconjunto simples (M, L, C, Z) dos caminhos SVG
    // e os converte em um caminho GDI+.
    public static GraphicsPath PathOf(string svg) {
        // The caller owns and disposes the returned path; empty or whitespace input yields an
        // empty one.
        var path = new GraphicsPath();
        if (string.IsNullOrWhiteSpace(svg)) return path;
        // Tokens are uppercase commands or signed decimals, so M10,20 L30 40 gives M, 10, 20, L,
        // 30, 40; other characters are skipped, and a number met where a command is expected
        // reaches the default case and throws.
        string[] tokens = Regex.Matches(svg, "[MLCZ]|-?\\d+(?:\\.\\d+)?")
            .Cast<Match>().Select(m => m.Value).ToArray();
        int index = 0;
        // Each call consumes one token; a command with too few numbers runs past the array and
        // throws.
        float Number() => float.Parse(tokens[index++], CultureInfo.InvariantCulture);
        // Starts at the origin, so an L before any M draws from (0,0).
        PointF current = default;
        while (index < tokens.Length) {
            string command = tokens[index++];
            switch (command) {
                case "M":
                    // C# evaluates the arguments left to right, so x is read before y.
                    current = new PointF(Number(), Number());
                    path.StartFigure();
                    break;
                case "L": {
                    var point = new PointF(Number(), Number());
                    path.AddLine(current, point);
                    current = point;
                    break;
                }
                case "C": {
                    var first = new PointF(Number(), Number());
                    var second = new PointF(Number(), Number());
                    var point = new PointF(Number(), Number());
                    path.AddBezier(current, first, second, point);
                    current = point;
                    break;
                }
                case "Z":
                    // Closing leaves current unchanged; the next command should start with M.
                    path.CloseFigure();
                    break;
                default:
                    throw new InvalidDataException("Comando de desenho desconhecido.");
            }
        }
        return path;
    }

    public static void Piece(Graphics graphics, Chess.Piece piece, RectangleF bounds) {
        var drawing = PieceArt.Drawings[piece.Type.AsChar];
        // Save and Restore keep the transform and smoothing from leaking to the caller.
        var state = graphics.Save();
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.TranslateTransform(bounds.X, bounds.Y);
        // Maps the 100-unit design box onto bounds: a 50-pixel square scales by 0.5.
        graphics.ScaleTransform(bounds.Width / 100f, bounds.Height / 100f);
        bool white = piece.Color == Chess.PieceColor.White;
        Color light = white ? Color.FromArgb(255, 248, 230) : Color.FromArgb(35, 55, 68);
        Color dark = white ? Color.FromArgb(38, 57, 69) : Color.FromArgb(242, 227, 196);
        if (SystemInformation.HighContrast) { light = white ? Color.White : Color.Black; dark = white ? Color.Black : Color.White; }
        // Every body gets the same two-tier pedestal appended in design coordinates.
        using var body = PathOf(drawing.Body + " M28 78 L72 78 L76 84 L76 88 L24 88 L24 84 Z M22 89 L78 89 L80 94 L20 94 Z");
        using var details = PathOf(drawing.Details);
        using var eye = PathOf(drawing.Eye);
        using var shadow = new SolidBrush(Color.FromArgb(35, 0, 0, 0));
        graphics.FillEllipse(shadow, 19, 91, 64, 6);
        // The diagonal gradient runs from the top left to the base; under high contrast both ends
        // share one color.
        using var fill = new LinearGradientBrush(new PointF(20, 10), new PointF(80, 94),
            SystemInformation.HighContrast ? light : white ? Color.White : Color.FromArgb(60, 80, 91), light);
        using var outline = new Pen(dark, 1.7f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        graphics.FillPath(fill, body);
        graphics.DrawPath(outline, body);
        graphics.DrawPath(outline, details);
        // The eye is filled only when its drawing yields points.
        if (eye.PointCount > 0) using (var brush = new SolidBrush(dark)) graphics.FillPath(brush, eye);
        graphics.Restore(state);
    }
}

// Painel com buffer duplo que se redesenha ao ser redimensionado.
sealed class SmoothPanel : Panel {
    public SmoothPanel() { DoubleBuffered = true; ResizeRedraw = true; }
}
