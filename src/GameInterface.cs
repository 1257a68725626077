/*
 * Base component for the game screen, holding the state Game works on: the byte board, the piece
 * and marker object lists, selection and animation fields, and prefab references. It also has the
 * shared end-of-game steps: isGameOver looks for both kings, updatePosPieces moves piece objects
 * to match the board and then tests for game over, and setGameOver shows the result. The remaining
 * methods back UI buttons and a timed check message.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class GameInterface: MonoBehaviour
{
	protected byte[,] mBoard;
	/// <summary>
	/// Every piece object created for the game; captured ones stay in the list flagged isOut and
	/// hidden, not removed.
	/// </summary>
	protected List<GameObject> arrPieces;
	protected List<GameObject> arrRelatePieces;
		
	protected bool isFinishGame;
    protected bool isRed;
	protected bool isCheckMateEffect;
	
    protected Camera cam;
	protected int lastX, lastY;
	protected Transform pieceChoose, pieceDelete;
	protected Vector3 targetMove;
	protected bool isMoveFirst, isSelectPiece, isEffectMoving;
	
	public GameObject  pieceTotBlack, piecePhaoBlack, pieceXeBlack, pieceTinhBlack, pieceMaBlack, pieceSiBlack, pieceTuongBlack;
	public GameObject  pieceTotRed, piecePhaoRed, pieceXeRed, pieceTinhRed, pieceMaRed, pieceSiRed, pieceTuongRed;
	public GameObject pieceRelated;
	public GameObject effectSelect, battleEffect1, battleEffect2;

    public void clickRate()
    {
        MenuScript.rate();
    }

    public void clickLike()
    {
        MenuScript.shareWithFriends();
    }

    public void clickButtonSound()
    {
        SoundManger.Instance.playSoundClick();
    }

    /// <summary>
    /// Only the two palace areas (columns 3 to 5 of rows 0 to 2 and rows 7 to 9) are searched for
    /// kings. If both are found it returns 0; otherwise it sets isFinishGame and returns 1 if the
    /// red king remains, else -1.
    /// </summary>
    protected int isGameOver(byte[,] position)
    {
        int x, y;
        bool redKingFound = false, blackKingFound = false;
        for (y = 7; y < 10; y++)
        {
            for (x = 3; x < 6; x++)
            {
                if (position[y, x] == Define.BLACK_K)
                {
                    blackKingFound = true;
                }
                if (position[y, x] == Define.RED_K)
                {
                    redKingFound = true;
                }
            }
        }
        for (y = 0; y < 3; y++)
        {
            for (x = 3; x < 6; x++)
            {
                if (position[y, x] == Define.BLACK_K)
                {
                    blackKingFound = true;
                }
                if (position[y, x] == Define.RED_K)
                {
                    redKingFound = true;
                }
            }
        }
        if (redKingFound && blackKingFound)
            return 0;
        isFinishGame = true;
        if (redKingFound == true)
            return 1;
        return -1;

    }

    /// <summary>
    /// Hides captured objects and marks them done, then for each occupied square in row order moves
    /// the first unclaimed, non-captured object with the same value there. It ends with the
    /// game-over test, so it must follow each completed move.
    /// </summary>
    public void updatePosPieces()
	{
		foreach (GameObject go in arrPieces) {
			InfoObj info = go.GetComponent<InfoObj>();
			if (info.isOut) {
				go.GetComponent<InfoObj>().isChecked = true;
				go.SetActive(false);
			} else {
				go.GetComponent<InfoObj>().isChecked = false;
			}
		}
		for (int i = 0; i < Define.nChessBoardRow; i++) {
			for (int j = 0; j < Define.nChessBoardCol; j++) {
				if (mBoard[i, j] != Define.EMPTY) {
					foreach (GameObject go in arrPieces) {
						InfoObj info = go.GetComponent<InfoObj>();
						if (info.isChecked || info.isOut)
							continue;


						if (info.value == mBoard[i, j]) {
							info.isChecked = true;
                            info.updatePos(i, j);
							break;
						}
					}
				}
			}
		}

        setGameOver(isGameOver(mBoard));
    }

    /// <summary>
    /// Shows the game-over screen for the winning colour, 1 red or -1 black, from the board or from
    /// outside it, such as the repeated-check loss. The texts and the sound follow the player's side.
    /// </summary>
    protected void setGameOver(int gover)
    {
        if (gover == (isRed ? 1 : -1))
        {
            GameObject.Find("Canvas").transform.Find("GameOver").gameObject.SetActive(true);
            GameObject.Find("Canvas").transform.Find("GameOver/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("victory");
            GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youwin");
            SoundManger.Instance.playSoundWin();

        }
        else if (gover != 0)
        {
            GameObject.Find("Canvas").transform.Find("GameOver").gameObject.SetActive(true);
            GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youlose"); ;
            SoundManger.Instance.playSoundLose();
        }
    }

    /// <summary>
    /// While isCheckMateEffect is true, Update returns at once, so input, slides and applying a
    /// finished search all wait about two seconds.
    /// </summary>
    protected IEnumerator effectCheckMate() {
		isCheckMateEffect = true;
		SoundManger.Instance.playSoundCheckMate();
		GameObject obj = GameObject.Find ("Canvas").transform.Find ("CheckMate").gameObject;
		obj.SetActive (true);
		yield return new WaitForSeconds(2f);
		obj.SetActive (false);

		isCheckMateEffect = false;
	}

    /// <summary>
    /// Only shows or hides the quit dialog; leaving the game happens in backMenu.
    /// </summary>
    public void clickBack()
    {
        GameObject.Find("Canvas").transform.Find("DialogQuit").gameObject.SetActive(true);
    }

    public void clickCancer()
    {
        GameObject.Find("Canvas").transform.Find("DialogQuit").gameObject.SetActive(false);
    }
}
