namespace Xadrez;

/// <summary>
/// Vector drawings of the pieces in a 100 by 100 space, as SVG paths for VisualTheme.PathOf.
/// The art is missing: each piece holds a blank placeholder, so only the shared pedestal is drawn.
/// </summary>
static class PieceArt {
    public sealed record Drawing(string Body, string Details, string Eye);

    public static readonly Dictionary<char, Drawing> Drawings = "kqrbnp".ToDictionary(c => c, _ => new Drawing("", "", ""));
}
