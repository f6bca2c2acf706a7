// SKELETON (to be replaced)
using Chess;

namespace Xadrez;

public sealed class Game
{
 public Game(string playerName, Level level, bool humanWhite) { PlayerName = playerName; Level = level; HumanWhite = humanWhite; }
 public string PlayerName { get; }
 public Level Level { get; }
 public bool HumanWhite { get; }
 public ChessBoard Board { get; } = new();
 public List<string> UciMoves { get; } = new();
 /// <summary>True when the side to move is the human's.</summary>
 public bool HumanTurn => throw new NotImplementedException();
 /// <summary>True after checkmate or stalemate.</summary>
 public bool Over => throw new NotImplementedException();
 public Move[] Legal() => throw new NotImplementedException();
 /// <summary>Plays a legal move given in UCI; throws InvalidOperationException when it is not legal.</summary>
 public Move Play(string uci) => throw new NotImplementedException();
 public string Status() => throw new NotImplementedException();
 public string Pgn() => throw new NotImplementedException();
 public string Export() => throw new NotImplementedException();
 public static Game Import(string state) => throw new NotImplementedException();
 public static string Uci(Move move) => throw new NotImplementedException();
}
