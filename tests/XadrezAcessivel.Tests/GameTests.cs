/*
 * Checks Game's export and import, its status text and PGN, and the rules the chess library
 * enforces. Play starts a basic-level game for "Ana" and feeds it space-separated UCI moves, so
 * each test can reach a position before asserting. Italian is a shared opening that these games
 * build on.
 */
using Chess;
namespace Xadrez.Tests;

public class GameTests {
    internal static Game Play(bool white, string moves) {
        var g = new Game("Ana", Level.Básico, white);
        foreach (var m in moves.Split(' ')) g.Play(m);
        return g;
    }
    internal const string Italian = "e2e4 e7e5 g1f3 b8c6 f1c4 f8c5";

    [Fact]
    public void ExportImportKeepsPositionMovesAndPgn() {
        // The human plays Black. The PGN must write castling as O-O and must tell the knights
        // apart as Nbd2, because the knight on f3 could also reach d2.
        var g = Play(false, Italian + " e1g1 g8f6 d2d3 d7d6 b1d2");
        var back = Game.Import(g.Export());
        Assert.Equal(g.Board.ToFen(), back.Board.ToFen());
        Assert.Equal(g.UciMoves, back.UciMoves);
        Assert.Equal(("Ana", Level.Básico, false), (back.PlayerName, back.Level, back.HumanWhite));
        Assert.Contains("[White \"Stockfish\"]\n[Black \"Ana\"]\n[Result \"*\"]", back.Pgn());
        Assert.EndsWith("1. e4 e5 2. Nf3 Nc6 3. Bc4 Bc5 4. O-O Nf6 5. d3 d6 6. Nbd2 *\n", back.Pgn());
    }

    [Fact]
    public void ImportRefusesIllegalMoveAndOtherText() {
        var state = Play(true, "e2e4").Export();
        // An illegal move in place of the only move, plain text and an empty object must each
        // raise InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Game.Import(state.Replace("e2e4", "e2e5")));
        Assert.Throws<InvalidDataException>(() => Game.Import("não é uma partida"));
        Assert.Throws<InvalidDataException>(() => Game.Import("{}"));
    }

    [Fact]
    public void StatusTellsTurnCheckMateAndStalemate() {
        Assert.Equal("Vez do computador, com as brancas.", new Game("Ana", Level.GP, false).Status());
        // After e4 f6 Qh5+, a7a6 leaves the human's king in check, so Play refuses it.
        var check = Play(false, "e2e4 f7f6 d1h5");
        Assert.Equal("Sua vez, com as pretas. Seu rei está em xeque.", check.Status());
        Assert.Throws<InvalidOperationException>(() => check.Play("a7a6"));
        // Black mates with Qh4 on move two, and the computer plays Black here.
        var mate = Play(true, "f2f3 e7e5 g2g4 d8h4");
        Assert.True(mate.Over);
        Assert.Equal("Xeque-mate. O computador venceu com as pretas.", mate.Status());
        Assert.EndsWith("2. g4 Qh4# 0-1\n", mate.Pgn());
        var stalemate = Play(true, "e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6 c8e6");
        Assert.True(stalemate.Over);
        Assert.StartsWith("Empate por afogamento", stalemate.Status());
        Assert.EndsWith("1/2-1/2\n", stalemate.Pgn());
    }

    [Fact]
    public void RulesCastlingEnPassantPromotionAndPin() {
        // Rook f8 guards f1, bishop b4 pins the knight on c3, d6 is the en passant square.
        var board = ChessBoard.LoadFromFen("4kr2/1P6/8/3pP3/1b6/2N5/8/R3K2R w KQ d6 0 1", AutoEndgameRules.None);
        var legal = board.Moves(false, true);
        var uci = legal.Select(Game.Uci).ToList();
        // The king may castle long but not short, because it would cross f1.
        Assert.Contains("e1c1", uci);
        Assert.DoesNotContain("e1g1", uci);
        // A pawn reaching the last rank yields four moves, ordered queen, rook, bishop, knight.
        Assert.Equal(new[] { "b7b8q", "b7b8r", "b7b8b", "b7b8n" }, uci.Where(u => u.StartsWith("b7")));
        Assert.DoesNotContain(uci, u => u.StartsWith("c3"));
        var ep = legal.Single(m => Game.Uci(m) == "e5d6");
        Assert.True(ep.IsEnPassant && ep.CapturedPiece!.Type == PieceType.Pawn);
        board.Move(ep);
        Assert.Null(board["d5"]);
        // The half-move clock stays 0 after this pawn capture, and the en passant square is
        // cleared.
        Assert.Equal("4kr2/1P6/3P4/8/1b6/2N5/8/R3K2R b KQ - 0 1", board.ToFen());
    }
}
