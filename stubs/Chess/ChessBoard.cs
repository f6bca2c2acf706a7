// Stand-in for the outside chess rules library (namespace Chess), written for this program from its
// callers only: legal moves, castling, en passant, promotion, check, checkmate and stalemate.
using System.Text;

namespace Chess;

/// <summary>
/// Only None is defined here, whereas the library's flags enum also names automatic draw rules such
/// as insufficient material, repetition and the fifty-move rule.
/// </summary>
public enum AutoEndgameRules { None }

public sealed class PieceColor {
    public static readonly PieceColor White = new(), Black = new();
    public PieceColor OppositeColor() => this == White ? Black : White;
}

public sealed class PieceType {
    public static readonly PieceType King = new('k'), Queen = new('q'), Rook = new('r'), Bishop = new('b'), Knight = new('n'), Pawn = new('p');
    internal static readonly PieceType[] All = { King, Queen, Rook, Bishop, Knight, Pawn };
    PieceType(char c) { AsChar = c; }
    public char AsChar { get; }
}

public sealed class Piece(PieceColor color, PieceType type) {
    public PieceColor Color { get; } = color;
    public PieceType Type { get; } = type;
}

public sealed class Position(int x, int y) {
    public int X { get; } = x;
    public int Y { get; } = y;
    public char File() => (char)('a' + X);
    public char Rank() => (char)('1' + Y);
    public override string ToString() => $"{File()}{Rank()}";
}

public sealed class Move {
    public Position OriginalPosition { get; set; } = null!;
    public Position NewPosition { get; set; } = null!;
    public Piece Piece { get; set; } = null!;
    public Piece? CapturedPiece { get; set; }
    public Piece? Promotion { get; set; }
    public bool IsCastling { get; set; }
    public bool IsEnPassant { get; set; }
    /// <summary>True when the move gives check.</summary>
    public bool IsCheck { get; set; }
}

public sealed class ChessBoard {
    // Directions as (dx, dy) pairs: 0-3 straight, 4-7 diagonal, 8-15 knight jumps.
    static readonly int[] D = { 1, 0, -1, 0, 0, 1, 0, -1, 1, 1, 1, -1, -1, 1, -1, -1, 1, 2, 2, 1, -1, 2, -2, 1, 1, -2, 2, -1, -1, -2, -2, -1 };
    Piece?[,] sq = new Piece?[8, 8];
    string castle;
    Position? ep;
    int half, full;

    public ChessBoard() : this("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1") { }
    ChessBoard(string fen) {
        var f = (fen ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var rows = f.Length > 0 ? f[0].Split('/') : new string[0];
        if (rows.Length != 8) throw new ArgumentException("Invalid FEN.");
        for (int y = 0; y < 8; y++) {
            int x = 0;
            foreach (char c in rows[7 - y]) {
                int t = "kqrbnp".IndexOf(char.ToLowerInvariant(c));
                if (c is >= '1' and <= '8') x += c - '0';
                else if (t < 0 || x > 7) throw new ArgumentException("Invalid FEN.");
                else sq[x++, y] = new(char.IsUpper(c) ? PieceColor.White : PieceColor.Black, PieceType.All[t]);
            }
            if (x != 8) throw new ArgumentException("Invalid FEN.");
        }
        Turn = f.Length > 1 && f[1] == "b" ? PieceColor.Black : PieceColor.White;
        castle = f.Length > 2 ? new string(f[2].Where(c => "KQkq".IndexOf(c) >= 0).ToArray()) : "";
        ep = f.Length > 3 && f[3].Length == 2 && f[3][0] is >= 'a' and <= 'h' && f[3][1] is '3' or '6' ? new(f[3][0] - 'a', f[3][1] - '1') : null;
        half = f.Length > 4 ? int.Parse(f[4]) : 0;
        full = f.Length > 5 ? int.Parse(f[5]) : 1;
    }
    /// <summary>
    /// The rules argument is ignored here, so no automatic draw is ever declared; in the library it
    /// turns those draw checks on.
    /// </summary>
    public static ChessBoard LoadFromFen(string fen, AutoEndgameRules rules) => new(fen);

    public Piece? this[int x, int y] => sq[x, y];
    public Piece? this[string square] => sq[square[0] - 'a', square[1] - '1'];
    /// <summary>When true castling is written as the king's two-square move (e1g1), otherwise as the king taking its rook (e1h1).</summary>
    public bool StandardiseCastlingPositions { get; set; }
    /// <summary>The side to move.</summary>
    public PieceColor Turn { get; private set; }
    /// <summary>True when the side to move is in check.</summary>
    public bool IsCheck => InCheck(Turn);
    /// <summary>True on checkmate or stalemate: the side to move has no legal move.</summary>
    public bool IsEndGame => Moves().Length == 0;

    public string ToFen() {
        var s = new StringBuilder();
        for (int y = 7; y >= 0; y--) {
            int e = 0;
            for (int x = 0; x < 8; x++) {
                var p = sq[x, y];
                if (p == null) { e++; continue; }
                if (e > 0) s.Append(e);
                e = 0;
                s.Append(p.Color == PieceColor.White ? char.ToUpperInvariant(p.Type.AsChar) : p.Type.AsChar);
            }
            if (e > 0) s.Append(e);
            if (y > 0) s.Append('/');
        }
        return $"{s} {(Turn == PieceColor.White ? 'w' : 'b')} {(castle == "" ? "-" : castle)} {ep?.ToString() ?? "-"} {half} {full}";
    }

    /// <summary>Every legal move of the side to move.</summary>
    public Move[] Moves(bool allowAmbiguousCastle = false, bool generateSan = true) {
        // Both arguments are ignored in this stub and no SAN text is made for any move, unlike the
        // library, which fills in each move's SAN when generateSan is true.
        var list = new List<Move>();
        var enemy = Turn.OppositeColor();
        for (int i = 0; i < 64; i++) {
            int x = i % 8, y = i / 8;
            if (sq[x, y] is not { } p || p.Color != Turn) continue;
            char c = p.Type.AsChar;
            if (c == 'p') {
                int d = Turn == PieceColor.White ? 1 : -1;
                if (y + d is < 0 or > 7) continue;
                if (sq[x, y + d] == null) {
                    Add(list, p, x, y, x, y + d, null);
                    if (y == (d > 0 ? 1 : 6) && sq[x, y + 2 * d] == null) Add(list, p, x, y, x, y + 2 * d, null);
                }
                for (int tx = x - 1; tx <= x + 1; tx += 2) {
                    if (tx is < 0 or > 7) continue;
                    if (sq[tx, y + d] is { } t && t.Color == enemy) Add(list, p, x, y, tx, y + d, t);
                    else if (ep != null && ep.X == tx && ep.Y == y + d && sq[tx, y] is { } e && e.Color == enemy && e.Type == PieceType.Pawn) Add(list, p, x, y, tx, y + d, e, enPassant: true);
                }
                continue;
            }
            int from = c == 'b' ? 4 : c == 'n' ? 8 : 0, to = c == 'r' ? 4 : c == 'n' ? 16 : 8;
            for (int k = from; k < to; k++)
                for (int tx = x + D[2 * k], ty = y + D[2 * k + 1]; tx is >= 0 and < 8 && ty is >= 0 and < 8; tx += D[2 * k], ty += D[2 * k + 1]) {
                    var t = sq[tx, ty];
                    if (t?.Color == Turn) break;
                    Add(list, p, x, y, tx, ty, t);
                    if (t != null || c is 'n' or 'k') break;
                }
            // Castling: the right is kept, the rook is home, the squares between are empty and the
            // king is not in check and neither passes through nor lands on an attacked square.
            if (c == 'k' && x == 4 && y == (Turn == PieceColor.White ? 0 : 7) && !Attacked(4, y, enemy))
                for (int s = 1; s >= -1; s -= 2) {
                    int rx = s > 0 ? 7 : 0;
                    char right = s > 0 ? 'K' : 'Q';
                    if (Turn == PieceColor.Black) right = char.ToLowerInvariant(right);
                    if (castle.IndexOf(right) < 0 || sq[rx, y] is not { } r || r.Type != PieceType.Rook || r.Color != Turn) continue;
                    bool free = true;
                    for (int bx = Math.Min(4, rx) + 1; bx < Math.Max(4, rx); bx++) free &= sq[bx, y] == null;
                    if (free && !Attacked(4 + s, y, enemy) && !Attacked(4 + 2 * s, y, enemy)) Add(list, p, x, y, 4 + 2 * s, y, null, castling: true);
                }
        }
        return list.ToArray();
    }

    /// <summary>Plays a legal move, matched by its squares and promotion; throws InvalidOperationException otherwise.</summary>
    public void Move(Move move) {
        var m = Moves().FirstOrDefault(l => l.OriginalPosition.ToString() == move.OriginalPosition.ToString() && l.NewPosition.ToString() == move.NewPosition.ToString() && l.Promotion?.Type == move.Promotion?.Type);
        Apply(m ?? throw new InvalidOperationException("Illegal move."));
    }

    void Add(List<Move> list, Piece p, int x, int y, int tx, int ty, Piece? captured, bool castling = false, bool enPassant = false) {
        var promotions = p.Type == PieceType.Pawn && ty % 7 == 0 ? new[] { PieceType.Queen, PieceType.Rook, PieceType.Bishop, PieceType.Knight }.Select(t => (Piece?)new Piece(p.Color, t)) : new Piece?[] { null };
        foreach (var promotion in promotions) {
            var m = new Move { OriginalPosition = new(x, y), NewPosition = new(tx, ty), Piece = p, CapturedPiece = captured, Promotion = promotion, IsCastling = castling, IsEnPassant = enPassant };
            var after = (ChessBoard)MemberwiseClone();
            after.sq = (Piece?[,])sq.Clone();
            after.Apply(m);
            if (after.InCheck(p.Color)) return;
            m.IsCheck = after.InCheck(after.Turn);
            if (castling && !StandardiseCastlingPositions) m.NewPosition = new(tx > x ? 7 : 0, y);
            list.Add(m);
        }
    }

    void Apply(Move m) {
        int x = m.OriginalPosition.X, y = m.OriginalPosition.Y, tx = m.NewPosition.X, ty = m.NewPosition.Y;
        var p = sq[x, y]!;
        if (m.IsCastling) {
            tx = tx > x ? 6 : 2;
            sq[tx == 6 ? 5 : 3, y] = sq[tx == 6 ? 7 : 0, y];
            sq[tx == 6 ? 7 : 0, y] = null;
        }
        if (m.IsEnPassant) sq[tx, y] = null;
        sq[x, y] = null;
        sq[tx, ty] = m.Promotion ?? p;
        ep = p.Type == PieceType.Pawn && Math.Abs(ty - y) == 2 ? new(x, (y + ty) / 2) : null;
        half = p.Type == PieceType.Pawn || m.CapturedPiece != null ? 0 : half + 1;
        if (Turn == PieceColor.Black) full++;
        Turn = Turn.OppositeColor();
        // A right is lost when its king or rook leaves home or something lands on the rook's square.
        foreach (var (cx, cy, lost) in new[] { (4, 0, "KQ"), (7, 0, "K"), (0, 0, "Q"), (4, 7, "kq"), (7, 7, "k"), (0, 7, "q") })
            if (cx == x && cy == y || cx == tx && cy == ty) castle = new string(castle.Where(c => lost.IndexOf(c) < 0).ToArray());
    }

    bool InCheck(PieceColor color) {
        for (int i = 0; i < 64; i++)
            if (sq[i % 8, i / 8] is { } p && p.Color == color && p.Type == PieceType.King) return Attacked(i % 8, i / 8, color.OppositeColor());
        return false;
    }

    bool Attacked(int x, int y, PieceColor by) {
        for (int i = 0; i < 64; i++)
            if (sq[i % 8, i / 8]?.Color == by && Attacks(i % 8, i / 8, x, y)) return true;
        return false;
    }

    bool Attacks(int fx, int fy, int tx, int ty) {
        var p = sq[fx, fy]!;
        int dx = tx - fx, dy = ty - fy, ax = Math.Abs(dx), ay = Math.Abs(dy);
        char c = p.Type.AsChar;
        if (c == 'p') return ax == 1 && dy == (p.Color == PieceColor.White ? 1 : -1);
        if (c == 'n') return ax * ay == 2;
        if (c == 'k') return Math.Max(ax, ay) == 1;
        if (ax + ay == 0 || (dx == 0 || dy == 0 ? c == 'b' : ax != ay || c == 'r')) return false;
        for (int i = 1; i < Math.Max(ax, ay); i++)
            if (sq[fx + i * Math.Sign(dx), fy + i * Math.Sign(dy)] != null) return false;
        return true;
    }
}
