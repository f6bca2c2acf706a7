/*
 * Builds the Portuguese texts that teaching mode speaks: a fixed series of lesson pages and
 * explanations of single moves. Introduction adapts its pages to the player's colour and reads the
 * current board through Inventory. Suggestion combines the rule text, Travel's path description
 * and Route's arrow-key directions with a replay of the move on a FEN copy of the board, so it can
 * warn about an immediate recapture. Selection lists the legal destinations of a chosen square.
 * The only move this code applies is the one applied to that copy.
 */
using Chess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xadrez;

public static class Teaching
{
 /// <summary>
 /// Returns twelve pages in a fixed order, from board orientation through the rule of each piece to
 /// making a first move. The wording depends on HumanWhite. Pages three and four list the squares
 /// on game.Board at the moment of the call, so a call made later in a game describes that
 /// position, not the starting one.
 /// </summary>
 public static LessonPage[] Introduction(Game game)
 {
  // The four colour-dependent values below all test HumanWhite, so every page names the same side;
  // color is the value Inventory filters on.
  string mine = game.HumanWhite ? "brancas" : "pretas";
  string computer = game.HumanWhite ? "pretas" : "brancas";
  var color = game.HumanWhite ? PieceColor.White : PieceColor.Black;
  string pawn = game.HumanWhite ? "e2 para e3, ou e2 para e4 no primeiro movimento" : "e7 para e6, ou e7 para e5 no primeiro movimento";
  return new[]
  {
   new LessonPage("Conhecendo o tabuleiro", $"Olá, {game.PlayerName}! Você joga com as {mine} e o computador com as {computer}. O tabuleiro tem 64 casas: oito colunas, identificadas pelas letras a, b, c, d, e, f, g e h, e oito filas, numeradas de 1 a 8. Uma casa combina letra e número: e2 é a coluna e, fila 2. Na tela, a fica à esquerda, h à direita, a fila 8 no alto e a fila 1 embaixo. As setas esquerda e direita mudam a coluna; cima aumenta o número da fila; baixo diminui. Essa orientação é fixa mesmo se você jogar com pretas. Este curso não faz nenhuma jogada. Use Próximo e Anterior no seu ritmo; Repetir lê esta etapa novamente."),
   new LessonPage("Qual é o objetivo?", "Brancas e pretas começam com 16 peças cada. Cada lado joga uma vez, alternadamente; as brancas começam. O objetivo é dar xeque-mate: atacar o rei adversário sem que ele tenha qualquer maneira legal de escapar. Xeque é um aviso de que o rei está sob ataque; você precisa resolver isso no próximo lance. O rei não é capturado. Capturar outra peça significa ocupar a casa dela e retirá-la do tabuleiro. Não se pode capturar uma peça da própria cor nem deixar o próprio rei em xeque."),
   new LessonPage("Onde estão suas peças", $"Suas peças, as {mine}, estão nestas casas na posição que será apresentada: {Inventory(game.Board, color)} Na posição inicial, as torres ficam nos cantos, depois vêm cavalos e bispos; a dama fica em d e o rei em e. Os oito peões formam uma fila à frente. Você pode conferir cada casa com as setas, sem mover nada."),
   new LessonPage("Onde estão as peças do computador", $"O computador joga com as {computer}. Estas são as peças dele na posição apresentada: {Inventory(game.Board, color.OppositeColor())} As peças têm as mesmas regras dos dois lados; os peões é que avançam em direções opostas. Na posição inicial, as peças das brancas ocupam as filas 1 e 2, e as pretas as filas 8 e 7. As filas 3, 4, 5 e 6 começam vazias."),
   new LessonPage("O peão", Portuguese.Rule(PieceType.Pawn) + $" Para você, avançar é {(game.HumanWhite?"subir na tela, aumentando o número da fila":"descer na tela, diminuindo o número da fila")}. Um exemplo na posição inicial é {pawn}. O peão não captura andando reto: precisa de uma peça adversária na diagonal. Não pode andar para trás nem pular outra peça. Se houver uma peça à frente, o avanço reto fica bloqueado."),
   new LessonPage("A torre", Portuguese.Rule(PieceType.Rook) + " Imagine uma torre em a1 com caminho livre: ela pode ir para a2, a3, a4 e assim por diante, ou andar na mesma fila até b1, c1 e outras casas. Isso é um exemplo em um tabuleiro livre, não uma promessa de que essas casas estejam disponíveis agora. No começo, o peão em a2 e as peças da primeira fila bloqueiam a torre de a1. Ela pode capturar a primeira peça adversária no caminho, mas não atravessá-la."),
   new LessonPage("O cavalo", Portuguese.Rule(PieceType.Knight) + $" Conte duas casas na horizontal e uma na vertical, ou duas na vertical e uma na horizontal. Na posição inicial, {(game.HumanWhite?"o cavalo de b1 pode ir para a3 ou c3":"o cavalo de b8 pode ir para a6 ou c6")}: ele passa por cima da fila de peões. Só importa a casa em que ele termina: ela não pode conter uma peça sua. O cavalo não anda reto nem na diagonal como as outras peças."),
   new LessonPage("O bispo", Portuguese.Rule(PieceType.Bishop) + " Na diagonal, a letra e o número mudam ao mesmo tempo: por exemplo c1, d2, e3 e f4, em um caminho livre. Cada bispo fica sempre na mesma cor de casas. Na posição inicial, os seus peões bloqueiam a saída dos bispos; mover um peão pode abrir uma diagonal. Um bispo não pode mudar de direção no meio do mesmo lance."),
   new LessonPage("A dama", Portuguese.Rule(PieceType.Queen) + " Ela é a peça com maior liberdade de movimento, mas não salta como o cavalo. Em um tabuleiro livre, de d4 pode ir para d6 na vertical, f4 na horizontal ou f6 na diagonal. Cada lance segue uma só linha. Proteger a dama costuma ser importante: trocá-la por um simples peão geralmente perde bastante material. Os valores são orientativos: peão 1, cavalo e bispo cerca de 3, torre 5 e dama 9."),
   new LessonPage("O rei e o xeque", Portuguese.Rule(PieceType.King) + " O rei também pode capturar uma peça adjacente, desde que a casa de destino não esteja atacada. Quando há xeque, as respostas possíveis são mover o rei, capturar a peça que o ataca ou bloquear a linha de ataque, quando isso for permitido. Contra xeque de cavalo não se bloqueia o caminho. O programa rejeita movimentos que deixem seu rei sob ataque."),
   new LessonPage("Movimentos especiais", "Roque é o único movimento que desloca duas peças do mesmo lado: o rei e uma torre. No roque curto, o rei sai de e1 para g1, ou e8 para g8; a torre de h vai para f. No longo, o rei vai para c e a torre de a vai para d. Há condições de segurança explicadas em F9 no rei. Promoção acontece quando um peão chega à última fila: você escolhe dama, torre, bispo ou cavalo. En passant é uma captura especial de peão logo após um peão adversário avançar duas casas e parar ao lado do seu; a captura termina na casa por onde ele passou. F8 só oferece movimentos legais."),
   new LessonPage("Como fazer sua primeira jogada", "Explore com as setas. Primeiro ache uma peça sua. Pressione Enter para selecioná-la: ela continua na mesma casa. Use as setas até um destino legal e pressione Enter de novo; só esse segundo Enter faz o lance. Enter na própria casa de origem cancela apenas a seleção. F8 lista destinos, F9 explica a peça e F1 dá uma sugestão detalhada até o Intermediário. F7 também sugere. Escape pergunta se deseja salvar e volta ao menu, sem fechar o programa. Ctrl+S salva. " + (game.HumanWhite ? "Você começa. Um exemplo inicial é selecionar e2 e confirmar e4, se quiser avançar o peão duas casas." : "O computador começa. Espere a jogada das brancas; depois você escolhe um movimento legal das pretas.") + " Ao concluir esta etapa, escolha Começar a jogar. O jogo continua explicando as seleções e os lances no Aprendiz.")
  };
 }
 /// <summary>
 /// Lists one colour's pieces grouped by type, from king down to pawns. Rank is the outer loop, so
 /// squares inside a group come out as a1, b1 … h1, a2 and so on. Types with no pieces are left
 /// out, and a colour with no pieces at all gives just a period.
 /// </summary>
 public static string Inventory(ChessBoard board, PieceColor color)
 {
  List<string> parts = new();
  foreach(PieceType type in new[]{PieceType.King,PieceType.Queen,PieceType.Rook,PieceType.Bishop,PieceType.Knight,PieceType.Pawn})
  {
   List<string> squares = new();
   for(int rank=0;rank<8;rank++) for(int file=0;file<8;file++)
   {
    // The board is read as [file, rank], both zero-based: file 4 and rank 1 give 'a'+4 = 'e' and
    // 1+1 = 2, so e2.
    Piece piece = board[file,rank];
    if(piece!=null && piece.Color==color && piece.Type==type) squares.Add($"{(char)('a'+file)}{rank+1}");
   }
   if(squares.Count>0) parts.Add(Portuguese.Type(type)+": "+string.Join(", ",squares));
  }
  return string.Join("; ",parts)+".";
 }
 /// <summary>
 /// Describes a move's path in screen terms. Positive dx points toward file h (right) and positive
 /// dy toward rank 8 (up), matching the fixed orientation the first lesson page gives for both
 /// colours.
 /// </summary>
 public static string Travel(Move move)
 {
  int dx=move.NewPosition.X-move.OriginalPosition.X,dy=move.NewPosition.Y-move.OriginalPosition.Y;
  // Knights are handled first because a two-by-one jump lies on no line. The square-by-square walk
  // below would otherwise name squares the knight never crosses.
  if(move.Piece.Type==PieceType.Knight)return $"O cavalo salta em L: {Math.Abs(dx)} casa(s) na horizontal e {Math.Abs(dy)} na vertical. Ele não ocupa as casas intermediárias.";
  if(move.IsCastling)
  {
  // The castling side comes from the king's direction. e1 to g1 gives dx = 2, so kingside, and the
  // text moves the rook from h1 to f1. e8 to c8 gives dx = -2, and the rook goes from a8 to d8.
  bool kingside=dx>0;char rank=move.OriginalPosition.Rank();return $"É um roque: o rei vai de {move.OriginalPosition} para {move.NewPosition}, e a torre de {(kingside?'h':'a')}{rank} vai para {(kingside?'f':'d')}{rank}. O programa já conferiu as condições desse movimento.";
  }
  List<string> amount=new();if(dx!=0)amount.Add($"{Math.Abs(dx)} casa(s) à {(dx>0?"direita":"esquerda")}");if(dy!=0)amount.Add($"{Math.Abs(dy)} casa(s) para {(dy>0?"cima":"baixo")}");
  // The kind is vertical when only the rank changes, horizontal when only the file changes, and
  // diagonal otherwise. The distance is the larger of the two step counts, which equals the number
  // of steps along a straight or diagonal line.
  string kind=dx==0?"vertical":dy==0?"horizontal":"diagonal";List<string> passed=new();int distance=Math.Max(Math.Abs(dx),Math.Abs(dy));
  // Walks from the origin one square at a time, leaving out both ends; Y+1 turns the zero-based
  // rank into its digit. For a1 to a4: dx = 0, dy = 3 and distance = 3, giving a2 and a3. A single
  // step has distance 1 and therefore no intermediate squares.
  for(int i=1;i<distance;i++)passed.Add($"{(char)('a'+move.OriginalPosition.X+i*Math.Sign(dx))}{move.OriginalPosition.Y+1+i*Math.Sign(dy)}");
  return "Movimento na "+kind+": "+string.Join(" e ",amount)+". "+(passed.Count>0?"As casas intermediárias "+string.Join(", ",passed)+" estão livres; a peça não para nelas. ":"Não há casa intermediária. ");
 }
 /// <summary>
 /// Turns two algebraic squares into arrow-key counts by subtracting their characters, so both must
 /// be a file letter followed by a rank digit. From b1 to e4: dx = 'e'-'b' = 3 and dy = '4'-'1' =
 /// 3, giving right three times and then up three times. Horizontal steps are always spoken first,
 /// and equal squares give the "already there" message.
 /// </summary>
 public static string Route(string from,string to)
 {
  int dx=to[0]-from[0],dy=to[1]-from[1];List<string> parts=new();
  if(dx!=0)parts.Add($"seta {(dx>0?"direita":"esquerda")} {Math.Abs(dx)} vez(es)");
  if(dy!=0)parts.Add($"seta para {(dy>0?"cima":"baixo")} {Math.Abs(dy)} vez(es)");
  return parts.Count==0?$"O cursor já está em {to}.":$"De {from} até {to}, use "+string.Join(" e depois ",parts)+". Essas setas só movem o cursor, não a peça.";
 }
 /// <summary>
 /// Builds the full spoken explanation of a suggested move and of the key presses that play it from
 /// the given cursor and selection. The move must be one of the current board's moves, because the
 /// replay below looks it up by UCI text with First, which throws when nothing matches. cursor and
 /// selected are local copies, so reassigning them only changes the directions given.
 /// </summary>
 public static string Suggestion(Game game,Move move,string cursor,string selected)
 {
  string origin=move.OriginalPosition.ToString(),destination=move.NewPosition.ToString();
  string text=$"{game.PlayerName}, {game.Status()} Sugestão: {Portuguese.Move(move)} A peça está em {origin}. {Portuguese.Rule(move.Piece.Type)} {Travel(move)} ";
  // Covers three destination cases. With no capture, the piece only changes square. With en
  // passant, the destination is empty and the captured pawn stands on the destination's file and
  // the origin's rank: e5 to d6 removes the pawn on d5. Otherwise the capture happens on the
  // destination square.
  text+=move.CapturedPiece==null?"O destino "+destination+" está vazio; a peça apenas muda de casa. ":move.IsEnPassant?$"O destino {destination} está vazio; a captura en passant retira {Portuguese.Piece(move.CapturedPiece)} de {move.NewPosition.File()}{move.OriginalPosition.Rank()}. ":$"Em {destination}, a peça vai capturar {Portuguese.Piece(move.CapturedPiece!)}. ";
  // Adds at most one piece of advice, tested in this order: giving check; then bringing out a
  // knight or bishop while fewer than twelve UCI moves are recorded; then landing in the centre,
  // with X and Y from 2 to 5, which is files c to f and ranks 3 to 6.
  if(move.IsCheck)text+="Esse lance dá xeque. O adversário precisará responder à ameaça ao rei. ";
  else if((move.Piece.Type==PieceType.Knight||move.Piece.Type==PieceType.Bishop)&&game.UciMoves.Count<12)text+="Tirar uma peça da posição inicial pode ajudar a colocá-la em jogo. ";
  else if(move.NewPosition.X>=2&&move.NewPosition.X<=5&&move.NewPosition.Y>=2&&move.NewPosition.Y<=5)text+="O destino fica na região central do tabuleiro, onde a peça pode participar da disputa por espaço. ";
  // The move is replayed on a copy built from the FEN, so game.Board is not changed. The move is
  // found again on the copy by its UCI text, and the copy's own Move object is the one applied.
  var after=ChessBoard.LoadFromFen(game.Board.ToFen(),AutoEndgameRules.None);after.StandardiseCastlingPositions=true;var afterMove=after.Moves(false,true).First(m=>Game.Uci(m)==Game.Uci(move));after.Move(afterMove);
  // Collects the replies that capture on the moved piece's new square. For en passant, the square
  // compared is the captured pawn's square (destination file, origin rank), so a pawn that has
  // just advanced two squares is also found. Duplicate texts collapse and at most three attackers
  // are named; when the copy reports the game over, the list stays empty.
  var capture=(after.IsEndGame?Array.Empty<Move>():after.Moves(false,true)).Where(m=>(m.IsEnPassant?$"{m.NewPosition.File()}{m.OriginalPosition.Rank()}":m.NewPosition.ToString())==destination&&m.CapturedPiece!=null).Select(m=>Portuguese.Piece(m.Piece)+" em "+m.OriginalPosition).Distinct().Take(3).ToArray();
  // Only the single next reply is examined, which is why both wordings stay cautious.
  text+=capture.Length==0?"Na posição imediatamente seguinte, não encontrei uma captura legal direta dessa peça. Isso não garante que o plano seja o melhor nem prevê todos os lances futuros. ":"Atenção: depois desse lance, "+string.Join("; ",capture)+" poderá capturar a peça que você moveu. A sugestão pode envolver uma troca; não quer dizer que a peça ficará protegida. ";
  // When a different piece is already selected, the player is first guided to it and told to
  // cancel it with Enter there. From then on the cursor is treated as standing on that square with
  // nothing selected, so the next step routes from there to the origin.
  if(selected!=null&&selected!=origin)
  {
   text+=$"Você selecionou outra peça em {selected}. {Route(cursor,selected)} Pressione Enter na própria origem para cancelar essa seleção. ";cursor=selected;selected=null;
  }
  // When the suggested piece is already selected, origin is replaced by the cursor so the final
  // route starts where the cursor really is. Example: the piece on g1 is selected and the cursor
  // already sits on f3; for a destination of f3, the route says the cursor is already there.
  if(selected!=origin)text+=$"Primeiro, selecione a peça: {Route(cursor,origin)} Quando ouvir {origin}, pressione Enter uma vez. ";
  else{text+=$"A peça de {origin} já está selecionada; não dê Enter na origem, pois isso cancelaria a seleção. ";origin=cursor;}
  return text+$"Agora escolha o destino: {Route(origin,destination)} Quando ouvir {destination}, pressione Enter para confirmar. Você também pode ignorar a sugestão e escolher outro lance legal. Nenhuma peça foi movida por essa explicação.";
 }
 /// <summary>
 /// Announces the piece on a square and every legal move that starts there, taken from game.Legal()
 /// by matching the origin's text. Each destination is tagged as a capture or an empty square, with
 /// castling and the promotion type added when present. A piece with no legal moves gets an
 /// explanation instead of an empty list.
 /// </summary>
 public static string Selection(Game game,string square)
 {
  Piece? piece=game.Board[square];if(piece==null)return "Essa casa está vazia. Procure uma peça sua com as setas.";
  Move[] moves=game.Legal().Where(m=>m.OriginalPosition.ToString()==square).ToArray();
  return $"{Portuguese.Piece(piece)} em {square} selecionado. {Portuguese.Rule(piece.Type)} "+(moves.Length==0?"Essa peça não tem movimento legal agora. Pode estar bloqueada ou precisar proteger seu rei. Pressione Enter na origem para cancelar a seleção.":"Destinos legais agora: "+string.Join("; ",moves.Select(m=>{string destination=m.NewPosition.ToString();var captured=m.CapturedPiece;string capture=captured!=null?", captura "+Portuguese.Piece(captured):", casa vazia";string castling=m.IsCastling?", roque":"";var promotion=m.Promotion;return destination+capture+castling+(promotion!=null?", promove a "+Portuguese.Type(promotion.Type):"");}))+". As outras peças e a segurança do rei limitam os movimentos. Use as setas até um desses destinos; Enter confirma. Enter na origem cancela a seleção. Escape pergunta sobre salvar e volta aos menus.");
 }
}
