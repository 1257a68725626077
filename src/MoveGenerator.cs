/// <summary>
/// Generates Xiangqi moves. Boards are byte[row, column]; moves use x = column, y = row.
/// Moves are not filtered for leaving one's own king attacked: the game ends when a king is taken.
/// </summary>
public class MoveGenerator
{
	public const int MAX_PLY = 10;
	public const int MAX_MOVES = 128;

	/// <summary>One list of moves per search ply.</summary>
	public CHESSMOVE[][] m_MoveList;

	CHESSMOVE[] m_Scratch = new CHESSMOVE[MAX_MOVES];
	CHESSMOVE[] m_List;
	int m_nMoveCount;

	static readonly int[] dRow = { -1, 1, 0, 0 };
	static readonly int[] dCol = { 0, 0, -1, 1 };
	static readonly int[] diagRow = { -1, -1, 1, 1 };
	static readonly int[] diagCol = { -1, 1, -1, 1 };

	public MoveGenerator() {
		m_MoveList = new CHESSMOVE[MAX_PLY][];
		for (int i = 0; i < MAX_PLY; i++)
			m_MoveList[i] = new CHESSMOVE[MAX_MOVES];
	}

	/// <summary>Puts every move of nSide (Define.BLACK or Define.RED) into m_MoveList[nPly]; returns the count.</summary>
	public int CreatePossibleMove(byte[,] position, int nPly, int nSide) {
		m_List = m_MoveList[nPly];
		m_nMoveCount = 0;
		for (int row = 0; row < Define.nChessBoardRow; row++) {
			for (int col = 0; col < Define.nChessBoardCol; col++) {
				byte c = position[row, col];
				if (c == Define.EMPTY)
					continue;
				if (nSide == Define.RED ? Define.IsRed(c) : Define.IsBlack(c))
					GenPiece(position, c, row, col);
			}
		}
		return m_nMoveCount;
	}

	/// <summary>Puts the moves of the piece at position[row, col] into m_MoveList[nPly]; returns the count.</summary>
	public int CreateRelateeMove(byte[,] position, byte chessman, int row, int col, int nPly, int nSide) {
		m_List = m_MoveList[nPly];
		m_nMoveCount = 0;
		GenPiece(position, chessman, row, col);
		return m_nMoveCount;
	}

	public bool IsValidMove(byte[,] position, int nFromX, int nFromY, int nToX, int nToY) {
		if (!OnBoard(nFromY, nFromX) || (nFromX == nToX && nFromY == nToY))
			return false;
		byte c = position[nFromY, nFromX];
		if (c == Define.EMPTY)
			return false;
		m_List = m_Scratch;
		m_nMoveCount = 0;
		GenPiece(position, c, nFromY, nFromX);
		for (int i = 0; i < m_nMoveCount; i++) {
			if (m_Scratch[i].To.x == nToX && m_Scratch[i].To.y == nToY)
				return true;
		}
		return false;
	}

	static bool OnBoard(int row, int col) {
		return row >= 0 && row < Define.nChessBoardRow && col >= 0 && col < Define.nChessBoardCol;
	}

	static bool InPalace(bool red, int row, int col) {
		return col >= 3 && col <= 5 && (red ? row >= 7 && row <= 9 : row >= 0 && row <= 2);
	}

	/// <summary>Adds the move unless the target is off the board or holds a piece of the same side.</summary>
	void Add(byte[,] position, int fromRow, int fromCol, int toRow, int toCol) {
		if (!OnBoard(toRow, toCol))
			return;
		byte from = position[fromRow, fromCol], to = position[toRow, toCol];
		if (to != Define.EMPTY && Define.IsRed(from) == Define.IsRed(to))
			return;
		m_List[m_nMoveCount].From = new CHESSMANPOS(fromCol, fromRow);
		m_List[m_nMoveCount].To = new CHESSMANPOS(toCol, toRow);
		m_nMoveCount++;
	}

	void GenPiece(byte[,] p, byte chessman, int row, int col) {
		bool red = Define.IsRed(chessman);
		switch (chessman) {
		case Define.BLACK_K:
		case Define.RED_K:
			for (int i = 0; i < 4; i++) {
				int r = row + dRow[i], c = col + dCol[i];
				if (InPalace(red, r, c))
					Add(p, row, col, r, c);
			}
			// Flying kings: the first piece straight along the column toward the other king.
			int step = red ? -1 : 1;
			for (int r = row + step; r >= 0 && r < Define.nChessBoardRow; r += step) {
				if (p[r, col] == Define.EMPTY)
					continue;
				if (p[r, col] == (red ? Define.BLACK_K : Define.RED_K))
					Add(p, row, col, r, col);
				break;
			}
			break;
		case Define.BLACK_SI:
		case Define.RED_SI:
			for (int i = 0; i < 4; i++) {
				int r = row + diagRow[i], c = col + diagCol[i];
				if (InPalace(red, r, c))
					Add(p, row, col, r, c);
			}
			break;
		case Define.BLACK_XIANG:
		case Define.RED_XIANG:
			for (int i = 0; i < 4; i++) {
				int r = row + 2 * diagRow[i], c = col + 2 * diagCol[i];
				if (!OnBoard(r, c) || (red ? r < 5 : r > 4))
					continue;
				if (p[row + diagRow[i], col + diagCol[i]] == Define.EMPTY)
					Add(p, row, col, r, c);
			}
			break;
		case Define.BLACK_MA:
		case Define.RED_MA:
			for (int i = 0; i < 4; i++) {
				// Leg is the orthogonal neighbour; the two targets lie beyond it diagonally.
				int legR = row + dRow[i], legC = col + dCol[i];
				if (!OnBoard(legR, legC) || p[legR, legC] != Define.EMPTY)
					continue;
				if (dRow[i] != 0) {
					Add(p, row, col, legR + dRow[i], legC - 1);
					Add(p, row, col, legR + dRow[i], legC + 1);
				} else {
					Add(p, row, col, legR - 1, legC + dCol[i]);
					Add(p, row, col, legR + 1, legC + dCol[i]);
				}
			}
			break;
		case Define.BLACK_XE:
		case Define.RED_XE:
			for (int i = 0; i < 4; i++) {
				for (int r = row + dRow[i], c = col + dCol[i]; OnBoard(r, c); r += dRow[i], c += dCol[i]) {
					Add(p, row, col, r, c);
					if (p[r, c] != Define.EMPTY)
						break;
				}
			}
			break;
		case Define.BLACK_PAO:
		case Define.RED_PAO:
			for (int i = 0; i < 4; i++) {
				bool screen = false;
				for (int r = row + dRow[i], c = col + dCol[i]; OnBoard(r, c); r += dRow[i], c += dCol[i]) {
					if (!screen) {
						if (p[r, c] == Define.EMPTY)
							Add(p, row, col, r, c);
						else
							screen = true;
					} else if (p[r, c] != Define.EMPTY) {
						Add(p, row, col, r, c);
						break;
					}
				}
			}
			break;
		case Define.BLACK_BING:
		case Define.RED_BING:
			Add(p, row, col, red ? row - 1 : row + 1, col);
			if (red ? row <= 4 : row >= 5) {
				Add(p, row, col, row, col - 1);
				Add(p, row, col, row, col + 1);
			}
			break;
		}
	}
}
