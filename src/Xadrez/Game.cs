/*
 * Keeps one game against the engine as a ChessBoard plus the list of moves played in UCI, always
 * starting from the standard position. Play is the only way a move enters the game: it finds the
 * matching legal move, applies it to the board and appends its UCI text, so the board and the list
 * stay in step. Export stores the player's data and that list as JSON, and Import rebuilds a game
 * by replaying the list through Play. Pgn replays the same list on a fresh board to write
 * notation, and Status turns the board state into a spoken Portuguese sentence.
 */
using Chess;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Xadrez;

/// <summary>
/// One game against the computer from the starting position. The state is the player's data and the
/// UCI moves, so a saved game is rebuilt by replaying them.
/// </summary>
public sealed class Game
{
 /// <summary>
 /// The same castling setting is used on the fresh board in Pgn, so replayed moves match the ones
 /// first played.
 /// </summary>
 public Game(string playerName, Level level, bool humanWhite) { PlayerName = playerName; Level = level; HumanWhite = humanWhite; Board.StandardiseCastlingPositions = true; }
 public string PlayerName { get; }
 public Level Level { get; }
 public bool HumanWhite { get; }
 public ChessBoard Board { get; } = new();
 public List<string> UciMoves { get; } = new();
 /// <summary>True when the side to move is the human's.</summary>
 public bool HumanTurn => (Board.Turn == PieceColor.White) == HumanWhite;
 /// <summary>True after checkmate or stalemate.</summary>
 public bool Over => Board.IsEndGame;
 public Move[] Legal() => Board.Moves(false, true);
 /// <summary>Plays a legal move given in UCI; throws InvalidOperationException when it is not legal.</summary>
 public Move Play(string uci)
 {
  // Each legal move is turned into UCI and compared as text, so the input must be in exactly the
  // form Uci produces.
  var move = Legal().FirstOrDefault(m => Uci(m) == uci) ?? throw new InvalidOperationException($"O lance {uci} não é legal nesta posição.");
  // The move is added to UciMoves only after Board.Move returns, so a move that throws is never
  // recorded.
  Board.Move(move); UciMoves.Add(uci); return move;
 }
 public string Status()
 {
  // side is the colour to move now and other is the one that just moved; after a mate, other names
  // the winner.
  string side = Board.Turn == PieceColor.White ? "brancas" : "pretas", other = Board.Turn == PieceColor.White ? "pretas" : "brancas";
  // When the game is over and the side to move is not in check, the text reports stalemate;
  // otherwise it is mate, and the winner is the human if the mated side is the computer's.
  if (Over) return !Board.IsCheck ? $"Empate por afogamento: as {side} não têm lance legal e o rei delas não está em xeque." : HumanTurn ? $"Xeque-mate. O computador venceu com as {other}." : $"Xeque-mate. Você venceu com as {other}.";
  return (HumanTurn ? $"Sua vez, com as {side}." : $"Vez do computador, com as {side}.") + (!Board.IsCheck ? "" : HumanTurn ? " Seu rei está em xeque." : " O rei do computador está em xeque.");
 }
 public string Pgn()
 {
  // The fresh board lets SAN be worked out for each position in turn without touching the live
  // Board.
  var board = new ChessBoard { StandardiseCastlingPositions = true }; var text = new StringBuilder();
  for (int i = 0; i < UciMoves.Count; i++)
  {
   var legal = board.Moves(false, true); var move = legal.First(m => Uci(m) == UciMoves[i]);
   // The number is written before White's move only: i = 0 gives "1. ", i = 2 gives "2. ", and odd
   // i add Black's move to the same number.
   if (i % 2 == 0) text.Append(i / 2 + 1).Append(". ");
   // The suffix is read after the move is made, so board.IsEndGame tells whether the check is mate
   // ("#") or a plain check ("+").
   text.Append(San(move, legal)); board.Move(move); text.Append(!move.IsCheck ? " " : board.IsEndGame ? "# " : "+ ");
  }
  // The side to move in a finished game with check is the mated one, so White to move gives "0-1".
  // Backslashes and quotes are escaped so the name stays inside its PGN tag string.
  string result = !Over ? "*" : !Board.IsCheck ? "1/2-1/2" : Board.Turn == PieceColor.White ? "0-1" : "1-0", name = PlayerName.Replace("\\", "\\\\").Replace("\"", "\\\"");
  // The date uses the invariant culture so its dots and digits do not depend on the system locale.
  return $"[Event \"Xadrez Acessível\"]\n[Date \"{DateTime.Now.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture)}\"]\n[White \"{(HumanWhite ? name : "Stockfish")}\"]\n[Black \"{(HumanWhite ? "Stockfish" : name)}\"]\n[Result \"{result}\"]\n\n{text}{result}\n";
 }
 /// <summary>Standard algebraic notation without the check sign; legal holds the position's legal moves, for disambiguation.</summary>
 static string San(Move move, Move[] legal)
 {
  // Castling is read from the direction the king moves: to a higher file is O-O, to a lower one
  // O-O-O.
  if (move.IsCastling) return move.NewPosition.X > move.OriginalPosition.X ? "O-O" : "O-O-O";
  Position from = move.OriginalPosition; string to = move.NewPosition.ToString(), x = move.CapturedPiece == null ? "" : "x";
  // A pawn capture starts with the pawn's file, for example exd5, and a promotion adds "=" and the
  // piece letter.
  if (move.Piece.Type == PieceType.Pawn) return (x == "" ? "" : from.File() + x) + to + (move.Promotion == null ? "" : "=" + char.ToUpperInvariant(move.Promotion.Type.AsChar));
  // Rivals are other legal moves of the same piece type to the same square from a different
  // origin, the cases where SAN needs more than the destination.
  var rivals = legal.Where(m => m.Piece.Type == move.Piece.Type && m.NewPosition.ToString() == to && m.OriginalPosition.ToString() != from.ToString()).ToArray();
  // The file is enough when no rival shares it, then the rank, and otherwise the full square.
  // Knights on b1 and f1 that can both reach d2 give "Nbd2".
  string which = rivals.Length == 0 ? "" : rivals.All(m => m.OriginalPosition.X != from.X) ? from.File().ToString() : rivals.All(m => m.OriginalPosition.Y != from.Y) ? from.Rank().ToString() : from.ToString();
  return char.ToUpperInvariant(move.Piece.Type.AsChar) + which + x + to;
 }
 /// <summary>
 /// Only the data needed to replay the game is stored; the board is never serialized.
 /// </summary>
 sealed record State(string PlayerName, Level Level, bool HumanWhite, List<string> Moves);
 public string Export() => JsonSerializer.Serialize(new State(PlayerName, Level, HumanWhite, UciMoves));
 public static Game Import(string state)
 {
  State? s;
  // Malformed JSON and unusable types become one InvalidDataException with the same message the
  // validation below uses.
  try { s = JsonSerializer.Deserialize<State>(state); }
  catch (Exception e) when (e is JsonException or ArgumentException or NotSupportedException) { throw new InvalidDataException("O texto não é uma partida salva do Xadrez Acessível.", e); }
  // A missing name or move list, or a level number the enum does not define, rejects the text
  // before any move is replayed.
  if (s?.PlayerName == null || s.Moves == null || !Enum.IsDefined(typeof(Level), s.Level)) throw new InvalidDataException("O texto não é uma partida salva do Xadrez Acessível.");
  var game = new Game(s.PlayerName, s.Level, s.HumanWhite);
  // Replaying through Play checks every stored move for legality; the first illegal move stops the
  // import and is named in the message.
  foreach (var uci in s.Moves) try { game.Play(uci); } catch (InvalidOperationException e) { throw new InvalidDataException($"A partida salva tem um lance ilegal: {uci}.", e); }
  return game;
 }
 /// <summary>The move in UCI: castling as the king's move (e1g1), a promotion's letter appended in lower case.</summary>
 public static string Uci(Move move) => $"{move.OriginalPosition}{(move.IsCastling ? $"{(move.NewPosition.X > move.OriginalPosition.X ? 'g' : 'c')}{move.OriginalPosition.Rank()}" : move.NewPosition.ToString())}{move.Promotion?.Type.AsChar}";
}
