// SKELETON (to be replaced): stand-in for the outside chess rules library, namespace Chess.
namespace Chess;

public enum AutoEndgameRules { None }

public sealed class PieceColor {
    public static readonly PieceColor White = new(), Black = new();
    public PieceColor OppositeColor() => this == White ? Black : White;
}

public sealed class PieceType {
    public static readonly PieceType King = new('k'), Queen = new('q'), Rook = new('r'), Bishop = new('b'), Knight = new('n'), Pawn = new('p');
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
    public bool IsCheck { get; set; }
}

public sealed class ChessBoard {
    public Piece? this[int x, int y] => throw new NotImplementedException();
    public Piece? this[string square] => throw new NotImplementedException();
    public bool StandardiseCastlingPositions { get; set; }
    public bool IsEndGame => throw new NotImplementedException();
    public static ChessBoard LoadFromFen(string fen, AutoEndgameRules rules) => throw new NotImplementedException();
    public string ToFen() => throw new NotImplementedException();
    public Move[] Moves(bool allowAmbiguousCastle = false, bool generateSan = true) => throw new NotImplementedException();
    public void Move(Move move) => throw new NotImplementedException();
}
