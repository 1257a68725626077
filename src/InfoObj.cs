using UnityEngine;

/// <summary>
/// Board data of one piece GameObject: its square (x column, y row), its Define value, and the flags
/// that updatePosPieces uses.
/// </summary>
public class InfoObj : MonoBehaviour
{
	public int x, y;
	public byte value;
	public bool isOut, isChecked;

	public void updatePos(int row, int col)
	{
		x = col;
		y = row;
		transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * col, transform.position.y, Game.OFFY + Game.PIECE_HEIGHT * row);
	}
}
