// SKELETON (to be replaced)
using Chess;

namespace Xadrez;

public static class Portuguese
{
 public static string Type(PieceType type) => throw new NotImplementedException();
 public static string Piece(Piece piece) => throw new NotImplementedException();
 public static string Rule(PieceType type) => throw new NotImplementedException();
 public static string Move(Move move) => throw new NotImplementedException();
}
