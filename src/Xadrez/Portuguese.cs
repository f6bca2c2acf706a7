/*
 * Turns pieces and moves from the chess library into Portuguese text. Type and Rule find a piece
 * type by its place in "kqrbnp", which must follow the order of the Names and Rules arrays. Piece
 * adds a colour word that agrees in gender, and Move builds on Piece and Type to describe a whole
 * move in one sentence.
 */
using Chess;

namespace Xadrez;

/// <summary>
/// Portuguese names of pieces, their rules and spoken moves. Piece names are in lower case because
/// Teaching puts them in the middle of sentences.
/// </summary>
public static class Portuguese
{
 /// <summary>
 /// Entries follow the letters "kqrbnp" used by Type and Rule, so reordering them shifts every
 /// lookup.
 /// </summary>
 static readonly string[] Names = { "Rei", "Dama", "Torre", "Bispo", "Cavalo", "Peão" };
 static readonly string[] Rules =
 {
  "O rei anda e captura uma casa em qualquer direção e nunca pode ir para uma casa atacada. No roque, ele anda duas casas em direção a uma torre, que passa para a casa ao lado dele, do outro lado; só é permitido se o rei e essa torre ainda não se moveram, as casas entre eles estão vazias e o rei não está em xeque nem passa ou termina em casa atacada.",
  "A dama anda e captura quantas casas quiser em linha reta, na vertical, na horizontal ou na diagonal, desde que o caminho esteja livre.",
  "A torre anda e captura quantas casas quiser na vertical ou na horizontal, desde que o caminho esteja livre.",
  "O bispo anda e captura quantas casas quiser na diagonal, desde que o caminho esteja livre.",
  "O cavalo anda em L, duas casas em uma direção e uma na perpendicular, saltando sobre as outras peças, e captura a peça adversária da casa onde termina.",
  "O peão anda uma casa para a frente, ou duas no primeiro movimento se as duas estiverem livres, e captura uma casa na diagonal para a frente, inclusive en passant. Ao chegar à última fila, é promovido a dama, torre, bispo ou cavalo."
 };
 /// <summary>
 /// IndexOf gives -1 for a letter outside "kqrbnp", and indexing the array with -1 throws
 /// IndexOutOfRangeException.
 /// </summary>
 public static string Type(PieceType type) => Names["kqrbnp".IndexOf(type.AsChar)];
 /// <summary>Lower-case name with the colour agreeing in gender: "dama branca", "peão preto".</summary>
 public static string Piece(Piece piece)
 {
  // Dama and torre are feminine nouns and the other four are masculine, so a black bishop gives
  // "bispo preto" and a white rook gives "torre branca".
  bool female = piece.Type == PieceType.Queen || piece.Type == PieceType.Rook;
  return Type(piece.Type).ToLowerInvariant() + (piece.Color == PieceColor.White ? female ? " branca" : " branco" : female ? " preta" : " preto");
 }
 public static string Rule(PieceType type) => Rules["kqrbnp".IndexOf(type.AsChar)];
 /// <summary>One sentence: piece, squares, capture, castling, en passant, promotion and check.</summary>
 public static string Move(Move move)
 {
  string piece = Piece(move.Piece), from = move.OriginalPosition.ToString(), check = move.IsCheck ? ", com xeque." : ".";
  if (move.IsCastling)
  {
   // The king moving toward the h-file means short castling, whether NewPosition holds the king's
   // target g1 or the rook's square h1. White's short castling reads "Roque curto: rei branco de
   // e1 para g1 e torre de h1 para f1".
   bool shortSide = move.NewPosition.X > move.OriginalPosition.X; char rank = move.OriginalPosition.Rank();
   return $"Roque {(shortSide ? "curto" : "longo")}: {piece} de {from} para {(shortSide ? 'g' : 'c')}{rank} e torre de {(shortSide ? 'h' : 'a')}{rank} para {(shortSide ? 'f' : 'd')}{rank}{check}";
  }
  // Only the first letter is raised to open the sentence, giving "Cavalo branco de g1 para f3".
  string text = char.ToUpperInvariant(piece[0]) + piece.Substring(1) + $" de {from} para {move.NewPosition}";
  // The pawn taken en passant stands on the target's file and the origin's rank, not on the target
  // square: e5 taking on d6 removes the pawn on d5.
  if (move.CapturedPiece != null) text += move.IsEnPassant ? $", capturando en passant {Piece(move.CapturedPiece)} de {move.NewPosition.File()}{move.OriginalPosition.Rank()}" : $", capturando {Piece(move.CapturedPiece)}";
  if (move.Promotion != null) text += ", promovido a " + Type(move.Promotion.Type).ToLowerInvariant();
  return text + check;
 }
}
