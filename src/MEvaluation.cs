/// <summary>
/// Scores a position: material plus a small bonus for advanced pawns and active horses,
/// from the point of view of the side to move.
/// </summary>
public class MEvaluation
{
	public const int KING_VALUE = 10000;

	// Indexed by piece code 0..14; black 1..7 and red 8..14 share the same values.
	static readonly int[] baseValue = { 0,
		KING_VALUE, 600, 270, 285, 120, 120, 70,
		KING_VALUE, 600, 270, 285, 120, 120, 70 };

	public int Eveluate(byte[,] position, bool bIsRedTurn) {
		int red = 0, black = 0;
		for (int row = 0; row < Define.nChessBoardRow; row++) {
			for (int col = 0; col < Define.nChessBoardCol; col++) {
				byte c = position[row, col];
				if (c == Define.EMPTY)
					continue;
				bool isRed = Define.IsRed(c);
				// Steps advanced from the piece's own back rank (0..9).
				int adv = isRed ? 9 - row : row;
				int v = baseValue[c];
				switch (c) {
				case Define.BLACK_BING:
				case Define.RED_BING:
					if (adv >= 5)
						v += 30 + (adv < 9 ? 10 : 0) + (col >= 3 && col <= 5 ? 10 : 0);
					break;
				case Define.BLACK_MA:
				case Define.RED_MA:
					if (col == 0 || col == 8)
						v -= 15;
					if (adv >= 4)
						v += 10;
					break;
				}
				if (isRed)
					red += v;
				else
					black += v;
			}
		}
		return bIsRedTurn ? red - black : black - red;
	}
}
