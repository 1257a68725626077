/*
 * Checks the move rules of the board code and the search engine on small hand-built positions.
 * Board places pieces on an empty 10-row, 9-column array indexed [row, col]. Count asks the move
 * generator how many moves one piece has, and Valid asks whether one move is legal. The last test
 * runs a shallow search and checks that it takes a king left open to capture.
 */
using Xunit;

namespace Tests
{
	public class RulesTests
	{
		/// <summary>
		/// Short names for the two kings, used by the palace, flying-king and engine tests.
		/// </summary>
		const byte BK = Define.BLACK_K, RK = Define.RED_K;

		// Empty board holding the given pieces, each as (code, row, col).
		static byte[,] Board(params int[] pcs) {
			var b = new byte[10, 9];
			for (int i = 0; i < pcs.Length; i += 3)
				b[pcs[i + 1], pcs[i + 2]] = (byte)pcs[i];
			return b;
		}

		static int Count(byte[,] b, int row, int col) {
			// The side passed follows the piece's colour, so a Black piece is asked about with
			// BLACK.
			return new MoveGenerator().CreateRelateeMove(b, b[row, col], row, col, 0, Define.IsRed(b[row, col]) ? Define.RED : Define.BLACK);
		}

		static bool Valid(byte[,] b, int fromRow, int fromCol, int toRow, int toCol) {
			// IsValidMove takes the column before the row, so the row-first arguments are swapped
			// here.
			return new MoveGenerator().IsValidMove(b, fromCol, fromRow, toCol, toRow);
		}

		/// <summary>
		/// Worked counts: a corner horse at row 9, column 0 reaches only (7, 1) and (8, 2). A Red
		/// elephant at (7, 4) reaches (5, 2), (5, 6), (9, 2) and (9, 6). At (5, 2) its two steps
		/// across the river to row 3 are refused, leaving 2.
		/// </summary>
		[Theory]
		[InlineData(Define.RED_XE, 4, 4, 17)]     // chariot in the open: 4 + 5 + 4 + 4
		[InlineData(Define.RED_MA, 4, 4, 8)]
		[InlineData(Define.RED_MA, 9, 0, 2)]      // corner horse
		[InlineData(Define.RED_PAO, 4, 4, 17)]    // no screens: moves like a chariot
		[InlineData(Define.RED_SI, 8, 4, 4)]      // advisor in palace centre
		[InlineData(Define.RED_SI, 9, 3, 1)]
		[InlineData(Define.RED_XIANG, 7, 4, 4)]
		[InlineData(Define.RED_XIANG, 5, 2, 2)]   // cannot cross the river
		[InlineData(Define.BLACK_XIANG, 4, 2, 2)]
		[InlineData(Define.RED_BING, 6, 4, 1)]    // before the river: forward only
		[InlineData(Define.RED_BING, 4, 4, 3)]    // across: forward and sideways
		[InlineData(Define.RED_BING, 0, 0, 1)]    // last rank, edge: one sideways step
		[InlineData(Define.BLACK_BING, 3, 4, 1)]
		[InlineData(Define.BLACK_BING, 5, 4, 3)]
		[InlineData(Define.BLACK_SI, 1, 4, 4)]
		public void PieceMoveCounts(byte piece, int row, int col, int expected) {
			var b = Board(piece, row, col);
			Assert.Equal(expected, Count(b, row, col));
		}

		[Fact]
		public void HorseLegBlocks() {
			// The Black pawn at (4, 4) is the horse's leg for both upward jumps. This drops 8
			// moves to 6 and refuses (3, 3) and (3, 5), while (7, 3) stays open.
			var b = Board(Define.RED_MA, 5, 4, Define.BLACK_BING, 4, 4);
			Assert.Equal(6, Count(b, 5, 4));
			Assert.False(Valid(b, 5, 4, 3, 3));
			Assert.False(Valid(b, 5, 4, 3, 5));
			Assert.True(Valid(b, 5, 4, 7, 3));
		}

		[Fact]
		public void ElephantEyeAndRiver() {
			// The pawn at (6, 3) sits on the elephant's eye toward (5, 2), while the path toward
			// (5, 6) is clear. The two one-piece boards below test the river from each side.
			var b = Board(Define.RED_XIANG, 7, 4, Define.RED_BING, 6, 3);
			Assert.False(Valid(b, 7, 4, 5, 2));
			Assert.True(Valid(b, 7, 4, 5, 6));
			Assert.False(Valid(Board(Define.RED_XIANG, 5, 2), 5, 2, 3, 0));
			Assert.False(Valid(Board(Define.BLACK_XIANG, 4, 2), 4, 2, 6, 4));
		}

		[Fact]
		public void PalaceConfinesKingAndAdvisor() {
			// Red's palace is rows 7 to 9, columns 3 to 5. The king at (7, 3) can reach only (8,
			// 3) or (7, 4), and the advisor at (7, 5) only (8, 4). The Black king at (2, 5) cannot
			// step to row 3, outside its palace.
			var b = Board(RK, 7, 3, Define.RED_SI, 7, 5, BK, 2, 5);
			Assert.Equal(2, Count(b, 7, 3));
			Assert.False(Valid(b, 7, 3, 6, 3));
			Assert.False(Valid(b, 7, 3, 7, 2));
			Assert.False(Valid(b, 7, 3, 8, 4));   // no diagonal king step
			Assert.Equal(1, Count(b, 7, 5));
			Assert.False(Valid(b, 7, 5, 6, 6));
			Assert.False(Valid(b, 2, 5, 3, 5));
		}

		[Fact]
		public void CannonNeedsExactlyOneScreen() {
			// With no screen the cannon cannot capture along the file.
			Assert.False(Valid(Board(Define.RED_PAO, 9, 0, Define.BLACK_XE, 5, 0), 9, 0, 5, 0));
			// With one screen at (6, 0), the capture at (3, 0) is allowed, but the cannon may not
			// move past the target or onto its own screen.
			var one = Board(Define.RED_PAO, 9, 0, Define.RED_BING, 6, 0, Define.BLACK_XE, 3, 0);
			Assert.True(Valid(one, 9, 0, 3, 0));
			Assert.False(Valid(one, 9, 0, 2, 0));
			Assert.False(Valid(one, 9, 0, 6, 0));
			// A second screen blocks the far capture, while the nearer enemy pawn, behind one
			// screen, can be taken.
			var two = Board(Define.RED_PAO, 9, 0, Define.RED_BING, 6, 0, Define.BLACK_BING, 4, 0, Define.BLACK_XE, 3, 0);
			Assert.False(Valid(two, 9, 0, 3, 0));
			Assert.True(Valid(two, 9, 0, 4, 0));
		}

		[Fact]
		public void PawnDirectionAndRiver() {
			// Red pawns advance toward row 0 and Black pawns toward row 9. Before the river,
			// neither may step sideways or back.
			var b = Board(Define.RED_BING, 6, 4, Define.BLACK_BING, 3, 2);
			Assert.True(Valid(b, 6, 4, 5, 4));
			Assert.False(Valid(b, 6, 4, 7, 4));
			Assert.False(Valid(b, 6, 4, 6, 3));
			Assert.True(Valid(b, 3, 2, 4, 2));
			Assert.False(Valid(b, 3, 2, 3, 1));
			// Once across the river, a Red pawn may step sideways but still not back.
			var across = Board(Define.RED_BING, 4, 4);
			Assert.True(Valid(across, 4, 4, 4, 3));
			Assert.False(Valid(across, 4, 4, 5, 4));
		}

		[Fact]
		public void NoCaptureOfOwnPieceAndBasicRejects() {
			// Refused: a move onto its own horse, a move past the enemy horse at (5, 0), a move to
			// its own square, and a move from an empty square.
			var b = Board(Define.RED_XE, 9, 0, Define.RED_MA, 9, 1, Define.BLACK_MA, 5, 0);
			Assert.False(Valid(b, 9, 0, 9, 1));
			Assert.True(Valid(b, 9, 0, 5, 0));
			Assert.False(Valid(b, 9, 0, 4, 0));
			Assert.False(Valid(b, 9, 0, 9, 0));
			Assert.False(Valid(b, 8, 8, 7, 8));   // empty source
		}

		[Fact]
		public void FlyingKings() {
			// Kings facing each other on an open file may take each other from either end.
			var open = Board(RK, 9, 4, BK, 0, 4);
			Assert.True(Valid(open, 9, 4, 0, 4));
			Assert.True(Valid(open, 0, 4, 9, 4));
			// A piece between the kings, or kings on different files, rules the capture out.
			var blocked = Board(RK, 9, 4, BK, 0, 4, Define.RED_BING, 5, 4);
			Assert.False(Valid(blocked, 9, 4, 0, 4));
			Assert.False(Valid(Board(RK, 9, 4, BK, 0, 3), 9, 4, 0, 3));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void EngineTakesReachableKing(bool playerIsRed) {
			// The engine's chariot can take the enemy king or the enemy chariot (which itself attacks
			// the engine's king); the second set-up is the first mirrored with colours swapped.
			var b = playerIsRed ? Board(BK, 0, 3, RK, 8, 4, Define.BLACK_XE, 8, 8, Define.RED_XE, 0, 8)
				: Board(RK, 9, 3, BK, 1, 4, Define.RED_XE, 1, 8, Define.BLACK_XE, 9, 8);
			// Kept to show the search leaves the board as it found it.
			var before = (byte[,])b.Clone();
			var e = new MSearchEngine(playerIsRed);
			e.SetMoveGenerator(new MoveGenerator());
			e.SetEveluator(new MEvaluation());
			e.SetSearchDepth(3);
			e.SearchAGoodMove(b);
			Assert.Equal(before, b);
			// The best move's To holds x as the column and y as the row. The square it names must
			// hold the player's king, so the engine takes the king rather than the chariot.
			Assert.Equal(playerIsRed ? RK : BK, b[e.m_cmBestMove.To.y, e.m_cmBestMove.To.x]);
		}
	}
}
