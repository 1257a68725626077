/// <summary>
/// Negamax alpha-beta search for the computer's side. isRed in the constructor is the player's
/// side; the engine plays the other one. The search works on its own copy of the board.
/// </summary>
public class MSearchEngine
{
	const int WIN = 1000000;
	const int INF = 2000000;

	public CHESSMOVE m_cmBestMove;

	MoveGenerator m_pMG;
	MEvaluation m_pEval;
	int m_nSearchDepth = 3;
	int m_nSide;
	byte[,] m_Board = new byte[Define.nChessBoardRow, Define.nChessBoardCol];
	int[] m_Keys = new int[MoveGenerator.MAX_MOVES];

	// Ordering rank by piece code: king, chariot, horse, cannon, advisor, elephant, pawn.
	static readonly int[] rank = { 0, 90, 50, 30, 32, 12, 12, 8, 90, 50, 30, 32, 12, 12, 8 };

	public MSearchEngine(bool isRed) {
		m_nSide = isRed ? Define.BLACK : Define.RED;
	}

	public void SetMoveGenerator(MoveGenerator pMG) {
		m_pMG = pMG;
	}

	public void SetEveluator(MEvaluation pEval) {
		m_pEval = pEval;
	}

	public void SetSearchDepth(int nDepth) {
		m_nSearchDepth = nDepth;
	}

	public void SearchAGoodMove(byte[,] position) {
		System.Array.Copy(position, m_Board, position.Length);
		NegaMax(m_nSearchDepth, -INF, INF, m_nSide, 0);
	}

	int NegaMax(int depth, int alpha, int beta, int side, int ply) {
		if (depth <= 0)
			return m_pEval.Eveluate(m_Board, side == Define.RED);
		int n = m_pMG.CreatePossibleMove(m_Board, ply, side);
		CHESSMOVE[] list = m_pMG.m_MoveList[ply];
		if (n == 0)
			return -WIN + ply;
		OrderMoves(list, n);
		int best = -INF;
		for (int i = 0; i < n; i++) {
			CHESSMOVE m = list[i];
			byte captured = m_Board[m.To.y, m.To.x];
			int score;
			if (captured == Define.RED_K || captured == Define.BLACK_K) {
				score = WIN - ply;
			} else {
				m_Board[m.To.y, m.To.x] = m_Board[m.From.y, m.From.x];
				m_Board[m.From.y, m.From.x] = Define.EMPTY;
				score = -NegaMax(depth - 1, -beta, -alpha, 1 - side, ply + 1);
				m_Board[m.From.y, m.From.x] = m_Board[m.To.y, m.To.x];
				m_Board[m.To.y, m.To.x] = captured;
			}
			if (score > best) {
				best = score;
				if (ply == 0)
					m_cmBestMove = m;
			}
			if (best > alpha)
				alpha = best;
			if (alpha >= beta)
				break;
		}
		return best;
	}

	// Captures first, most valuable victim first, then least valuable attacker; quiet moves keep their order.
	void OrderMoves(CHESSMOVE[] list, int n) {
		for (int i = 0; i < n; i++) {
			byte v = m_Board[list[i].To.y, list[i].To.x];
			m_Keys[i] = v == Define.EMPTY ? 0 : rank[v] * 100 - rank[m_Board[list[i].From.y, list[i].From.x]];
		}
		// Stable insertion sort by descending key.
		for (int i = 1; i < n; i++) {
			CHESSMOVE m = list[i];
			int k = m_Keys[i], j = i - 1;
			while (j >= 0 && m_Keys[j] < k) {
				list[j + 1] = list[j];
				m_Keys[j + 1] = m_Keys[j];
				j--;
			}
			list[j + 1] = m;
			m_Keys[j + 1] = k;
		}
	}
}
