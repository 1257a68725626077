/// <summary>A board square: x is the column (0..8), y the row (0..9).</summary>
public struct CHESSMANPOS
{
	public int x;
	public int y;

	public CHESSMANPOS(int x, int y) {
		this.x = x;
		this.y = y;
	}
}

/// <summary>One move from one square to another.</summary>
public struct CHESSMOVE
{
	public CHESSMANPOS From;
	public CHESSMANPOS To;
}
