/*
 * Runs one game against the computer in a Unity scene. Awake builds the move generator, evaluator
 * and search engine from saved preferences. Start creates a piece object for each occupied square
 * of the initial board, and Update drives the game frame by frame. The byte board mBoard is the
 * source of truth: piece objects are matched to squares by piece value, and captured ones are
 * flagged isOut. Turns alternate between a mouse click handled by MakeMove and a background search
 * applied by MakeCpuMove, each followed by a slide animation, coordinated through searching and
 * the two moving flags, while a short list of board snapshots supports undo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System.Threading;

public class Game : GameInterface
{	
	public static float PIECE_WIDTH = 1.1111112f;
	public static float PIECE_HEIGHT = 1f;
	/// <summary>
	/// The world x of column c's centre is OFFX + PIECE_WIDTH * c, and the world z of row r's
	/// centre is OFFY + PIECE_HEIGHT * r, so column 0's centre sits half a square right of x = -5.
	/// </summary>
	public static float OFFX = -5f + PIECE_WIDTH/2;
	public static float OFFY = -5f + PIECE_HEIGHT/2;
	/// <summary>
	/// Indexed by level - 3, so it needs one sprite for each level from 3 up to the highest saved
	/// level.
	/// </summary>
	public Sprite[] imgs;
	MoveGenerator mMoveGen;
	MEvaluation mEvaluation;
	MSearchEngine mSearchEngine;
	/// <summary>
	/// Holds at most four board snapshots, oldest first; indexStateBorad points at the newest after
	/// each save and moves back on undo.
	/// </summary>
	List<byte[,]> arrStateBoard;
	int indexStateBorad;
    Text textInfo;
    Client client;
	/// <summary>
	/// Set by the search thread just before searching becomes 2, and cleared by Update once the
	/// computer's piece reaches its square.
	/// </summary>
	bool isEffectCpuMoving;
    Thread thread;
	/// <summary>
	/// Count consecutive checks: the first after the computer's moves, the second after the
	/// player's; a move that gives no check resets the matching counter to zero.
	/// </summary>
	int countRedCheckMate, countBlackCheckMate;
	/// <summary>
	/// Seconds shown while the computer thinks, reset each time a search thread starts.
	/// </summary>
	float time = 0;
	/// <summary>
	/// Set to 1 before a search thread starts, then written by that thread and read in Update on
	/// the main thread. State 2 tells Update to apply m_cmBestMove.
	/// </summary>
	volatile int searching = 0; // 0 nothing, 1 is started, 2 isFinished

    /// <summary>
    /// Reads side and level from PlayerPrefs: side 0 means the player is red, and the level is both
    /// the search depth and the avatar index, for example level 3 uses imgs[0] and depth 3.
    /// </summary>
    void Awake () {
		mMoveGen = new MoveGenerator ();
		mEvaluation = new MEvaluation ();
		isRed = PlayerPrefs.GetInt ("side", 0) == 0;
		mSearchEngine = new MSearchEngine (isRed);
		mSearchEngine.SetMoveGenerator (mMoveGen);
		mSearchEngine.SetEveluator (mEvaluation);
		int level = PlayerPrefs.GetInt ("level", 3);
        Image AvatarImage = GameObject.Find("Canvas/Avatar").transform.GetChild(0).GetComponent<Image>();
        AvatarImage.sprite = imgs[level - 3];
        mSearchEngine.SetSearchDepth (level);
		
		mBoard = new byte[Define.nChessBoardRow, Define.nChessBoardCol];
			
		arrStateBoard = new List<byte[,]> ();
		
		arrPieces = new List<GameObject> ();
		arrRelatePieces = new List<GameObject> ();
        textInfo = GameObject.Find("Canvas").transform.Find("Text").GetComponent<Text>();
	}

	/// <summary>
	/// The board keeps [row, column] order, so mBoard[i, j] is row i and column j, and updatePos
	/// receives the row first.
	/// </summary>
	void Start () {
		SoundManger.Instance.playSoundBGGame ();
		isFinishGame = false;
		for (int i = 0; i < Define.nChessBoardRow; i++) {
			for (int j = 0; j < Define.nChessBoardCol; j++) {
				if (Define.byInitChessBoard [i, j] != Define.EMPTY) {
					mBoard [i, j] = Define.byInitChessBoard [i, j];
					GameObject pie;
					switch (mBoard [i, j]) {
					case Define.RED_BING:
						pie = Instantiate (pieceTotRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_PAO:
						pie = Instantiate (piecePhaoRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_XE:
						pie = Instantiate (pieceXeRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_MA:
						pie = Instantiate (pieceMaRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_XIANG:
						pie = Instantiate (pieceTinhRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_SI:
						pie = Instantiate (pieceSiRed, Vector3.zero, Quaternion.identity);
						break;
					case Define.RED_K:
						pie = Instantiate (pieceTuongRed, Vector3.zero, Quaternion.identity);
						break;
						//black
					case Define.BLACK_BING:
						pie = Instantiate (pieceTotBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_PAO:
						pie = Instantiate (piecePhaoBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_XE:
						pie = Instantiate (pieceXeBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_MA:
						pie = Instantiate (pieceMaBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_XIANG:
						pie = Instantiate (pieceTinhBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_SI:
						pie = Instantiate (pieceSiBlack, Vector3.zero, Quaternion.identity);
						break;
					case Define.BLACK_K:
						pie = Instantiate (pieceTuongBlack, Vector3.zero, Quaternion.identity);
						break;
					default:
						pie = Instantiate (pieceTotRed, Vector3.zero, Quaternion.identity);
						break;
					}
					pie.GetComponent<InfoObj> ().updatePos (i, j);
					pie.GetComponent<InfoObj> ().value = mBoard [i, j];
					pie.GetComponent<InfoObj> ().isOut = false;
					arrPieces.Add (pie);
				}
			}
		}

		cam = GameObject.FindWithTag ("MainCamera").GetComponent<Camera> ();
		// When the player is black, mirrors the camera's z and sets its y rotation to 0, so the
		// board is seen from the other end.
		if (!isRed) {
			Transform camtran = cam.transform;
			camtran.position = new Vector3 (camtran.localPosition.x, camtran.localPosition.y, -camtran.localPosition.z);
			camtran.eulerAngles = new Vector3 (camtran.eulerAngles.x, 0, camtran.eulerAngles.z);
		}
		isMoveFirst = PlayerPrefs.GetInt ("movefirst", 1) == 1;
		// If the computer moves first, no snapshot is saved here, because MakeMove saves after
		// each player move in that mode.
		if (isMoveFirst) {
            textInfo.gameObject.SetActive(false);
			// save state for back operation
			saveStateBoard ();
		}
		else {
			// Setting searching to 1 before the coroutine makes Update show the thinking text and
			// ignore clicks and undo during the three-second wait.
			searching = 1;
            textInfo.gameObject.SetActive(true);
			StartCoroutine (thinKing ());
		}	
	}

	/// <summary>
	/// Waits three seconds, then runs the search on a separate thread so the frame loop keeps
	/// running; the time reset restarts the displayed count.
	/// </summary>
	IEnumerator thinKing() {
        yield return new WaitForSeconds (3f);
		time = 0;
		thread = new Thread (threadSearch);
		thread.Start ();
	}

    public void backMenu()
    {
		// Stops a search still running before the scene changes, so it does not keep working on
		// this game's board.
		if (thread != null && thread.IsAlive)
			thread.Abort ();

        if (Advertisement.IsReady())
            Advertisement.Show();

        Application.LoadLevel("menu");

    }

    public void clickRestart()
    {
        // Random.Range with ints excludes 10, so values 6 to 9 (four of ten) try a Unity Ads ad
        // and the rest call MenuScript.ShowInterstitial.
        if (UnityEngine.Random.Range(0, 10) > 5)
        {
            if (Advertisement.IsReady())
                Advertisement.Show();
        }
        else
        {
            MenuScript.ShowInterstitial();
        }
		if (thread != null && thread.IsAlive)
			thread.Abort ();
        SceneManager.LoadScene("game");
    }

    /// <summary>
    /// Applies a move in board coordinates, with x the column and y the row, and sets pieceChoose
    /// and targetMove for the slide animation that Update runs while isEffectMoving is true.
    /// </summary>
    private void MakeMove(int nFromX, int nFromY, int nToX, int nToY)
	{
		// Both lookups below compare piece values with the board as it stands before the move, so
		// mBoard is updated only after them.
		byte byMoveChessman = mBoard[nFromY, nFromX];
		foreach (GameObject go in arrPieces) {
			InfoObj info = go.GetComponent<InfoObj>();
            if (info.isOut)
                continue;
            if (info.x == nFromX && info.y == nFromY && info.value == byMoveChessman)
            {
                pieceChoose = go.transform;
                break;
            }
		}
        pieceDelete = null;
        if (mBoard[nToY, nToX] != Define.EMPTY)
        {
			foreach (GameObject go in arrPieces) {
				InfoObj info = go.GetComponent<InfoObj>();
                if (info.isOut)
                    continue;

                if (info.x == nToX && info.y == nToY && info.value == mBoard[nToY, nToX])
                {
                    pieceDelete = go.transform;
                    (pieceDelete.GetComponent<InfoObj>()).isOut = true;
                    break;
                }
            }

        }
        targetMove = new Vector3(OFFX + PIECE_WIDTH * nToX, 0, OFFY + PIECE_HEIGHT * nToY);
		mBoard[nToY, nToX] = byMoveChessman;
		mBoard[nFromY, nFromX] = Define.EMPTY;
        
		// Snapshots are taken once per pair of moves, after the side that moves second, so with
		// the player moving second this saves after each player move.
		if (!isMoveFirst) {
			// save state for back operation
			saveStateBoard ();
		}

        SoundManger.Instance.playSoundMoving();
    }

	private void MakeCpuMove(CHESSMOVE move)
	{
		// Same steps as MakeMove, but for the move chosen by the search.
		byte byMoveChessman = mBoard[move.From.y, move.From.x];
		foreach (GameObject go in arrPieces) {
			InfoObj info = go.GetComponent<InfoObj>();
			if (info.isOut)
				continue;
			if (info.x == move.From.x && info.y == move.From.y && info.value == byMoveChessman)
			{
				pieceChoose = go.transform;
				break;
			}
		}
		pieceDelete = null;
		if (mBoard[move.To.y, move.To.x] != Define.EMPTY)
		{
			foreach (GameObject go in arrPieces) {
				InfoObj info = go.GetComponent<InfoObj>();
				if (info.isOut)
					continue;

				if (info.x == move.To.x && info.y == move.To.y && info.value == mBoard[move.To.y, move.To.x])
				{
					pieceDelete = go.transform;
					(pieceDelete.GetComponent<InfoObj>()).isOut = true;
					break;
				}
			}

		}

		targetMove = new Vector3(OFFX + PIECE_WIDTH * move.To.x, 0, OFFY + PIECE_HEIGHT * move.To.y);
		mBoard[move.To.y, move.To.x] = byMoveChessman;
		mBoard[move.From.y, move.From.x] = Define.EMPTY;

		// Mirror of the rule in MakeMove: with the player moving first, the snapshot is taken
		// after each computer reply.
		if (isMoveFirst) {
			// save state for back operation
			saveStateBoard ();
		}

		SoundManger.Instance.playSoundMoving();
	}

    /// <summary>
    /// Hides every piece and marks it out, then reactivates, for each occupied square in row order,
    /// the first unclaimed object with the same value; pieces of equal value are interchangeable,
    /// so any captured one can come back.
    /// </summary>
    void updatePosPiecesUndo()
    {
		foreach (GameObject go in arrPieces) {
			InfoObj info = go.GetComponent<InfoObj>();
			info.isChecked = false;
            go.SetActive(false);
            info.isOut = true;
        }
		for (int i = 0; i < Define.nChessBoardRow; i++) {
			for (int j = 0; j < Define.nChessBoardCol; j++) {
				if (mBoard[i, j] != Define.EMPTY) {
					foreach (GameObject go in arrPieces) {
						InfoObj info = go.GetComponent<InfoObj>();
						if (info.isChecked)
							continue;

						if (info.value == mBoard[i, j]) {
							go.SetActive(true);
							info.isChecked = true;
							info.isOut = false;
							info.updatePos(i, j);
							break;
						}
					}
				}
			}
		}
		
	}

	/// <summary>
	/// Runs off the main thread. isEffectCpuMoving is set before searching becomes 2, and Update
	/// checks searching first, so MakeCpuMove sets pieceChoose and targetMove before the slide
	/// begins.
	/// </summary>
	private void threadSearch() {
		searching = 1;
		mSearchEngine.SearchAGoodMove (mBoard);
		isEffectCpuMoving = true;
		searching = 2;
	}

	/// <summary>
	/// Returns 1 if any move of nSide, as black, lands on the red king, -1 if any move of another
	/// side lands on the black king, else 0. It places both battle effects on the first such move's
	/// squares.
	/// </summary>
	protected int checkMate(byte[,] position, int nSide) {
		// Writes into slot 0 of m_MoveList, the slot also used for selection markers, so any
		// earlier list there is overwritten.
		int nGenMoveCount = mMoveGen.CreatePossibleMove(position, 0, nSide);
		for (int j = 0; j < nGenMoveCount; j++) {
			CHESSMANPOS To = mMoveGen.m_MoveList[0][j].To;
			CHESSMANPOS From = mMoveGen.m_MoveList[0][j].From;
			if (position [To.y, To.x] == Define.RED_K && nSide == Define.BLACK) {
				battleEffect1.SetActive (true);
				battleEffect1.transform.position = new Vector3 (OFFX + PIECE_WIDTH * To.x, 1.1f, OFFY + PIECE_HEIGHT * To.y);
				battleEffect2.SetActive (true);
				battleEffect2.transform.position = new Vector3 (OFFX + PIECE_WIDTH * From.x, 1.1f, OFFY + PIECE_HEIGHT * From.y);
				return 1;
			}
			if (position [To.y, To.x] == Define.BLACK_K && nSide != Define.BLACK) {
				battleEffect1.SetActive (true);
				battleEffect1.transform.position = new Vector3 (OFFX + PIECE_WIDTH * To.x, 1.1f, OFFY + PIECE_HEIGHT * To.y);
				battleEffect2.SetActive (true);
				battleEffect2.transform.position = new Vector3 (OFFX + PIECE_WIDTH * From.x, 1.1f, OFFY + PIECE_HEIGHT * From.y);
				return -1;
			}
		}
		battleEffect1.SetActive (false);
		battleEffect2.SetActive (false);
		return 0;
	}

    /// <summary>
    /// Stores a separate copy of mBoard, so later moves do not change saved states; a fifth
    /// snapshot drops the oldest.
    /// </summary>
    void saveStateBoard()
    {
		byte[,] boardClone = new byte[Define.nChessBoardRow, Define.nChessBoardCol];
		for (int i = 0; i < Define.nChessBoardRow; i++) {
			for (int j = 0; j < Define.nChessBoardCol; j++) {
				boardClone[i, j] = mBoard[i, j];
			}
		}
		arrStateBoard.Add(boardClone);
		if (arrStateBoard.Count > 4)
			arrStateBoard.RemoveAt(0);
		indexStateBorad = arrStateBoard.Count - 1;
	}

	Coroutine coroutineEff;

	/// <summary>
	/// Shows the Status panel with str: it sets alpha to zero at once, fades in for about a second,
	/// holds two seconds, fades out, then hides the panel. It does nothing once the game is over.
	/// </summary>
	IEnumerator effectStatus(string str) {
		if (isFinishGame)
			yield break;
		GameObject obj = GameObject.Find ("Canvas").transform.Find ("Status").gameObject;
		Image img0 = obj.GetComponent<Image> ();
		Text text = obj.transform.GetChild (1).GetComponent<Text> ();
		text.text = str;
		Image img = obj.transform.GetChild (0).GetComponent<Image> ();
		img0.CrossFadeAlpha(0, 0,false);
		text.CrossFadeAlpha(0, 0,false);
		img.CrossFadeAlpha(0, 0,false);
		obj.SetActive (true);
		// fade in
		float time = 0;
		while (time < 1f) {
			time += Time.deltaTime;
			img0.CrossFadeAlpha(1, 1,false);
			text.CrossFadeAlpha(1, 1,false);
			img.CrossFadeAlpha(1, 1,false);
			yield return new WaitForSeconds(Time.deltaTime);
		}
		yield return new WaitForSeconds (2f);
		//fade out
		time = 0;
		while(time < 1f) {
			time += Time.deltaTime;
			img0.CrossFadeAlpha(0, 1,false);
			text.CrossFadeAlpha(0, 1,false);
			img.CrossFadeAlpha(0, 1,false);
			yield return new WaitForSeconds(Time.deltaTime);
		}
		obj.SetActive (false);
	}

    /// <summary>
    /// Markers are cleared even when undo is refused. Undo is refused at the oldest snapshot, with
    /// no history, after the game ends, and while a search or slide is in progress; only the first
    /// case shows a message.
    /// </summary>
    public void clickUndo()
    {
		foreach (GameObject d in arrRelatePieces) {
			Destroy(d);
		}
		arrRelatePieces.Clear();
        if (indexStateBorad == 0 || arrStateBoard.Count == 0 || isFinishGame || searching > 0 || isEffectCpuMoving || isEffectMoving)
        {
			if (indexStateBorad == 0) {
				if (coroutineEff != null)
					StopCoroutine (coroutineEff);
				coroutineEff = StartCoroutine (effectStatus ("Bạn chỉ quay lại được 3 nước"));
				return;
			} 
			return;
        }
        // Drops the current snapshot and restores the one before it; with four stored (index 3),
        // three undos reach index 0, where the next is refused.
        arrStateBoard.RemoveAt(indexStateBorad);
        indexStateBorad--;
        byte[,] tempArr = arrStateBoard[indexStateBorad];
        
        for (int i = 0; i < Define.nChessBoardRow; i++)
        {
            for (int j = 0; j < Define.nChessBoardCol; j++)
            {
				mBoard[i,j] = tempArr[i,j];
            }
        }
        // The board has just been overwritten, so the objects are rebuilt from it instead of
        // undoing individual moves.
        updatePosPiecesUndo();
		effectSelect.SetActive (false);
		battleEffect1.SetActive (false);
		battleEffect2.SetActive (false);
	}

	/// <summary>
	/// Each branch returns, so one frame does only one thing: wait out an effect, show thinking
	/// time, apply the search result, animate a slide, or handle a click.
	/// </summary>
	void Update () {
		if (isFinishGame)
			return;
		if (isCheckMateEffect)
			return;
		// The checkmate effect check above also holds back applying a finished search until the
		// effect ends.
		if (searching == 1) {
			time += Time.deltaTime;
            textInfo.text = "thinking.." + (int)time;
			return;
		}
		if (searching == 2) {
            // get result
			MakeCpuMove(mSearchEngine.m_cmBestMove);

			searching = 0;
            textInfo.gameObject.SetActive(false);
			return;
		}
		if (isEffectCpuMoving) {
			// Slides on the horizontal plane at 5 units per second and stops within 0.1 of the
			// target square's centre.
			Vector3 dir = targetMove - pieceChoose.position;
			dir.y = 0;
			pieceChoose.position += dir.normalized * Time.deltaTime * 5;

			if (dir.magnitude < 0.1f) {
				isEffectCpuMoving = false;

				SoundManger.Instance.playSoundEatPiece();
				updatePosPieces();
				// Checks whether the computer's side now attacks the player's king; five
				// consecutive checks end the game as a win for the player's colour.
				if (checkMate (mBoard, isRed ? Define.BLACK : Define.RED) != 0) {
					StartCoroutine (effectCheckMate ());
					countRedCheckMate++;
					Debug.Log ("red checkmate " + countRedCheckMate);
					if (countRedCheckMate >= 5) {
						StartCoroutine (effectStatus ("Chieu 5 lan lien tiep xu thua"));
						setGameOver (isRed ? 1 : -1);
					}
				} else {
					countRedCheckMate = 0;
				}
			}

			return;
		}

		if (isEffectMoving) {
			Vector3 dir = targetMove - pieceChoose.position;
			dir.y = 0;
			pieceChoose.position += dir.normalized * Time.deltaTime * 5;
			
			if (dir.magnitude < 0.1f) {
				isEffectMoving = false;

				SoundManger.Instance.playSoundEatPiece();
                updatePosPieces();
				// Same test for the player's side, where five consecutive checks give the win to
				// the computer's colour; the search then starts for the computer's reply.
				if (checkMate (mBoard, isRed ? Define.RED : Define.BLACK) != 0) {
					StartCoroutine (effectCheckMate ());
					countBlackCheckMate++;
					Debug.Log ("black checkmate " + countBlackCheckMate);
					if (countBlackCheckMate >= 5) {
						StartCoroutine (effectStatus ("Chieu 5 lan lien tiep xu thua"));
						setGameOver (isRed ? -1 : 1);
					}
				} else {
					countBlackCheckMate = 0;
				}
				time = 0;
				searching = 1;
				thread = new Thread (threadSearch);
				thread.Start ();
                textInfo.gameObject.SetActive(true);
			}
			return;
		}
			
		if (Input.GetMouseButtonDown(0)) {
			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (hit.collider.tag != "Board") {
					isSelectPiece = false;
					return;
				}

				// Adding half a square before dividing rounds to the nearest centre: a hit at x =
				// 0 gives (0 + 4.444 + 0.556) / 1.111 ≈ 4.5, so column 4. Casting truncates toward
				// zero, so a value just below 0 still becomes column 0.
				int x = (int)((hit.point.x - OFFX + PIECE_WIDTH/2) / PIECE_WIDTH);
				int y = (int)((hit.point.z - OFFY + PIECE_HEIGHT/2) / PIECE_HEIGHT);
				if (x < 0 || y < 0 || x >= Define.nChessBoardCol || y >= Define.nChessBoardRow) {
					isSelectPiece = false;
					return;
				}

				if (isRed == true) {
					if (mBoard[y, x] != Define.EMPTY) {
						// Clicking one's own piece selects it, even with another piece selected,
						// and draws a marker on each square returned for it.
						if (Define.IsRed(mBoard[y, x])) {
							isSelectPiece =  true;
							lastX = x;
							lastY = y;
							foreach (GameObject d in arrRelatePieces) {
								Destroy(d);
							}
							arrRelatePieces.Clear();
							int nGenMoveCount = mMoveGen.CreateRelateeMove(mBoard, mBoard[y, x], y, x, 0, Define.RED);
							for (int i = 0; i < nGenMoveCount; i++) {
								CHESSMANPOS To = mMoveGen.m_MoveList[0][i].To;
								GameObject rl = Instantiate(pieceRelated, new Vector3(OFFX + PIECE_WIDTH * To.x, 0.1f, OFFY + PIECE_HEIGHT * To.y), Quaternion.identity);
								arrRelatePieces.Add(rl);
							}
							effectSelect.SetActive(true);
							effectSelect.transform.position = new Vector3(OFFX + PIECE_WIDTH * x, 0.1f, OFFY + PIECE_HEIGHT * y);
							SoundManger.Instance.playSoundChoosePiece();
						}
						else if (isSelectPiece && mMoveGen.IsValidMove(mBoard, lastX, lastY, x, y)) {
							effectSelect.SetActive(false);
							MakeMove(lastX, lastY, x, y);
							isEffectMoving = true;
							foreach (GameObject d in arrRelatePieces) {
								Destroy(d);
							}
							arrRelatePieces.Clear();
							SoundManger.Instance.playSoundChoosePiece();
						}
					}
					else {
						effectSelect.SetActive(false);
						foreach (GameObject d in arrRelatePieces) {
							Destroy(d);
						}
						arrRelatePieces.Clear();
						// An empty square ends the selection whether or not the move is valid.
						if (isSelectPiece) {
							SoundManger.Instance.playSoundChoosePiece();
							if (mMoveGen.IsValidMove(mBoard, lastX, lastY, x, y)) {
								effectSelect.SetActive(false);
								MakeMove(lastX, lastY, x, y);
								isEffectMoving = true;
							}
						}
						isSelectPiece = false;
					}
				}
				else if (isRed == false) {
					if (mBoard[y, x] != Define.EMPTY) {
						// Same handling as the red branch, for a player playing black.
						if (Define.IsBlack(mBoard[y, x])) {
							isSelectPiece =  true;
							lastX = x;
							lastY = y;
							foreach (GameObject d in arrRelatePieces) {
								Destroy(d);
							}
							arrRelatePieces.Clear();
							int nGenMoveCount = mMoveGen.CreateRelateeMove(mBoard, mBoard[y, x], y, x, 0, Define.BLACK);
							for (int i = 0; i < nGenMoveCount; i++) {
								CHESSMANPOS To = mMoveGen.m_MoveList[0][i].To;
								GameObject rl = Instantiate(pieceRelated, new Vector3(OFFX + PIECE_WIDTH * To.x, 0.1f, OFFY + PIECE_HEIGHT * To.y), Quaternion.identity);
								arrRelatePieces.Add(rl);
							}
							effectSelect.SetActive(true);
							effectSelect.transform.position = new Vector3(OFFX + PIECE_WIDTH * x, 0.1f, OFFY + PIECE_HEIGHT * y);
						}
						else if (isSelectPiece && mMoveGen.IsValidMove(mBoard, lastX, lastY, x, y)) {
							effectSelect.SetActive(false);
							MakeMove(lastX, lastY, x, y);
							isEffectMoving = true;
							foreach (GameObject d in arrRelatePieces) {
								Destroy(d);
							}
							arrRelatePieces.Clear();
						}
					}
					else {
						effectSelect.SetActive(false);
						foreach (GameObject d in arrRelatePieces) {
							Destroy(d);
						}
						arrRelatePieces.Clear();
						if (isSelectPiece && mMoveGen.IsValidMove(mBoard, lastX, lastY, x, y)) {
							effectSelect.SetActive(false);
							MakeMove(lastX, lastY, x, y);
							isEffectMoving = true;
						}
						isSelectPiece = false;
					}
				}
			}
		}
    }
}
