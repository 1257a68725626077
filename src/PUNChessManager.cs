/*
 * Runs one networked red-versus-black board match over Photon, with both clients holding the same
 * byte grid and applying each move themselves. Start fills mBoard from Define's starting layout,
 * spawns one scene object per piece and sends ConfirmLoad to every client; each client that counts
 * two loads sends StartGame, which clears isFinishGame so Update accepts input. Update turns a
 * click on the Board collider into a grid cell, highlights the player's own piece and its
 * destinations, and sends a chosen move as text through the TryMove RPC to all clients, sender
 * included. TryMove checks the move, applies it to mBoard through MakeMove and flips the turn.
 * Update then slides the piece, updatePosPieces re-syncs every object and checks for a missing
 * king, and checkMate shows the check markers. Chat, the quit dialog and the return to the menu
 * with an ad are handled here as well.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class PUNChessManager : Photon.PunBehaviour
{
    /// <summary>
    /// Each client's Start sends ConfirmLoad to all clients, so every client normally receives two;
    /// reaching 2 means both sides have loaded the scene.
    /// </summary>
    int loadedPlayers = 0;
	public Transform chatMessageContainer;
	public GameObject messagePrefab;
	public GameObject pieceTotBlack;
	public GameObject piecePhaoBlack;
	public GameObject pieceXeBlack;
	public GameObject pieceTinhBlack;
	public GameObject pieceMaBlack;
	public GameObject pieceSiBlack;
	public GameObject pieceTuongBlack;

    public GameObject pieceTotRed;
	public GameObject piecePhaoRed;
	public GameObject pieceXeRed;
	public GameObject pieceTinhRed;
	public GameObject pieceMaRed;
	public GameObject pieceSiRed;
	public GameObject pieceTuongRed;

	public GameObject pieceRelated;

    MoveGenerator mMoveGen;

    Camera cam;

	/// <summary>
	/// Indexed [row, column], which is [y, x] in move coordinates, and holds Define piece codes,
	/// with Define.NONE for an empty cell.
	/// </summary>
	byte[,] mBoard;

    /// <summary>
    /// Holds every spawned piece, captured ones included; a capture only sets InfoObj.isOut, and
    /// the object is never removed from the list.
    /// </summary>
    List<GameObject> arrPieces;
    /// <summary>
    /// Destination markers for the selected piece; they are destroyed and the list cleared on each
    /// new selection, each empty-cell click and each accepted move.
    /// </summary>
    List<GameObject> arrRelatePieces;
    List<GameObject> battleEffects;

	/// <summary>
	/// Column and row of the currently selected piece; they mean something only while isSelectPiece
	/// is true.
	/// </summary>
	int lastX, lastY;

	/// <summary>
	/// pieceChoose is the object Update slides toward targetMove; pieceDelete is the object
	/// captured by the last move.
	/// </summary>
	Transform pieceChoose;
	Vector3 targetMove;
	Transform pieceDelete;

    /// <summary>
    /// While true, Update ignores everything, rotateWaiting keeps spinning and effectStatus shows
    /// nothing; it is true before StartGame and again once isGameOver finds a king missing.
    /// </summary>
    private bool isFinishGame = true;

	public GameObject effectSelect;

	public GameObject battleEffect1;
	public GameObject battleEffect2;

    private Client client;

	void Start()
	{
        SoundManger.Instance.playSoundBGGame();

        // Input stays blocked here until both clients have loaded and StartGame arrives.
        isFinishGame = true;

        mMoveGen = new MoveGenerator();

        // The target is All, so this client also counts its own load.
        photonView.RPC("ConfirmLoad", PhotonTargets.All);

        mBoard = new byte[Define.nChessBoardRow, Define.nChessBoardCol];

        arrPieces = new List<GameObject>();
        arrRelatePieces = new List<GameObject>();
        battleEffects = new List<GameObject>();

        // Side 0 plays red; any other value plays black.
        int side = (int)(PhotonNetwork.player.customProperties["side"]);
        isRed = (side == 0);

        this.cam = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();

        // The black player's view is flipped: the camera's z is mirrored and its yaw set to 0, so
        // the board is seen from the other end.
        if (!isRed)
        {
            this.cam.transform.position = new Vector3(this.cam.transform.localPosition.x, this.cam.transform.localPosition.y, -this.cam.transform.localPosition.z);
            this.cam.transform.eulerAngles = new Vector3(this.cam.transform.eulerAngles.x, 0, this.cam.transform.eulerAngles.z);
        }

        // The room's "firstmove" property decides which client moves first; from then on TryMove
        // flips the flag on both clients.
        isMyTurn = (bool)PhotonNetwork.player.customProperties["firstmove"];

        Transform boardTm = (GameObject.Find("Board")).transform;

        // Only non-empty cells of the starting layout are copied and given an object. An unmatched
        // code falls back to the pieceTotRed prefab while keeping its own value.
        for (int row = 0; row < Define.nChessBoardRow; row++)
        {
            for (int col = 0; col < Define.nChessBoardCol; col++)
            {
                if (Define.byInitChessBoard[row, col] != Define.NONE)
                {
                    mBoard[row, col] = Define.byInitChessBoard[row, col];
                    GameObject boardPiece;

                    switch (mBoard[row, col])
                    {
                        case Define.RED_BING:
                            boardPiece = Instantiate(pieceTotRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_PAO:
                            boardPiece = Instantiate(piecePhaoRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_JU:
                            boardPiece = Instantiate(pieceXeRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_MA:
                            boardPiece = Instantiate(pieceMaRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_XIANG:
                            boardPiece = Instantiate(pieceTinhRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_SHI:
                            boardPiece = Instantiate(pieceSiRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.RED_SHUAI:
                            boardPiece = Instantiate(pieceTuongRed, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_ZU:
                            boardPiece = Instantiate(pieceTotBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_PAO:
                            boardPiece = Instantiate(piecePhaoBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_JU:
                            boardPiece = Instantiate(pieceXeBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_MA:
                            boardPiece = Instantiate(pieceMaBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_XIANG:
                            boardPiece = Instantiate(pieceTinhBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_SHI:
                            boardPiece = Instantiate(pieceSiBlack, Vector3.zero, Quaternion.identity);
                            break;

                        case Define.BLACK_JIANG:
                            boardPiece = Instantiate(pieceTuongBlack, Vector3.zero, Quaternion.identity);
                            break;

                        default:
                            boardPiece = Instantiate(pieceTotRed, Vector3.zero, Quaternion.identity);
                            break;

                    }

                    boardPiece.transform.parent = boardTm;
                    // updatePos takes (row, column), while MakeMove and the click code use (x, y)
                    // = (column, row).
                    boardPiece.GetComponent<InfoObj>().updatePos(row, col);
                    boardPiece.GetComponent<InfoObj>().value = mBoard[row, col];
                    boardPiece.GetComponent<InfoObj>().isOut = false;

                    arrPieces.Add(boardPiece);
                }
            }
        }

        // The chat panel's visibility is kept in PlayerPrefs under "chatdlg" and defaults to 1,
        // which means shown.
        bool isChatDlg = PlayerPrefs.GetInt("chatdlg", 1) > 0;
        GameObject.Find("Canvas").transform.Find("Chat").gameObject.SetActive(isChatDlg);

		// The Loading overlay stays up until rotateWaiting destroys it.
		loading = GameObject.Find("Canvas").transform.Find("Loading").gameObject;
		loading.SetActive(true);

		StartCoroutine(rotateWaiting());

    }

	/// <summary>
	/// Spins the overlay's first child at 80 degrees a second about z. The loop ends only when the
	/// game has started and at least 1.5 seconds have passed, so the overlay never flashes by even
	/// if StartGame arrives at once.
	/// </summary>
	IEnumerator rotateWaiting()
	{
		Transform img = loading.transform.GetChild (0);
		float time = 0;
		while (isFinishGame || time < 1.5f) {
			img.Rotate(new Vector3(0,0,80)*Time.deltaTime);
			time+=Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}

		Destroy (loading);
	}

	public void clickRate()
	{
		MenuScript.rate ();
	}

	public void clickLike()
	{
		MenuScript.shareWithFriends ();
	}

    /// <summary>
    /// clickBack and clickCancer only show and hide the DialogQuit panel.
    /// </summary>
    public void clickBack()
    {
        GameObject.Find("Canvas").transform.Find("DialogQuit").gameObject.SetActive(true);
    }

	public void clickCancer()
	{
		GameObject.Find("Canvas").transform.Find("DialogQuit").gameObject.SetActive(false);
	}

	public void clickShowChatDlg()
	{
        GameObject chatDlg = GameObject.Find("Canvas").transform.Find("Chat").gameObject;
        if (chatDlg.activeInHierarchy)
        {
            chatDlg.SetActive(false);
        }
        else
        {
            chatDlg.SetActive(true);
        }

        // The state is saved after the toggle, as 1 or 0, so the next match opens the chat the
        // same way.
        PlayerPrefs.SetInt("chatdlg", chatDlg.activeInHierarchy ? 1 : 0);
        PlayerPrefs.Save();
	}

    /// <summary>
    /// True when the "side" property was 0.
    /// </summary>
    public bool isRed;

    bool isMyTurn = false;


    bool isSelectPiece = false;
    /// <summary>
    /// Moves the piece in mBoard only; the object is moved later by Update and re-bound by
    /// updatePosPieces. x is the column and y is the row. If no live object matches the source,
    /// pieceChoose keeps its previous value.
    /// </summary>
    void MakeMove(int nFromX, int nFromY, int nToX, int nToY)
    {
        // Read before the source cell is cleared below.
        byte moveValue = mBoard[nFromY, nFromX];
        
        foreach (GameObject go in arrPieces)
        {
            InfoObj info = go.GetComponent<InfoObj>();
            if (info.isOut)
                continue;

            if (info.x == nFromX && info.y == nFromY && info.value == moveValue)
            {
                pieceChoose = go.transform;
                break;
            }
        }

		pieceDelete = null;
        // The captured object must be found before mBoard[nToY, nToX] is overwritten, because the
        // match compares against the code still in that cell. Flagging isOut now keeps the
        // captured object out of every later search, and updatePosPieces hides it.
        if (mBoard[nToY, nToX]!=Define.NONE)
        {
            foreach (GameObject go in arrPieces)
            {
                InfoObj info = go.GetComponent<InfoObj>();
                if (info.isOut)
                    continue;

                if (info.x == nToX && info.y == nToY && info.value == mBoard[nToY,nToX])
                {
                    pieceDelete = go.transform;
                    pieceDelete.GetComponent<InfoObj>().isOut = true;
                    break;
                }
            }
        }

        // The world position of grid cell (x, y); for example x = 2, y = 0 gives (OFFX + 2 *
        // PIECE_WIDTH, 0, OFFY).
        targetMove = new Vector3(Game.OFFX + Game.PIECE_WIDTH * nToX, 0, Game.OFFY + Game.PIECE_HEIGHT * nToY);

        mBoard[nToY, nToX] = moveValue;
        mBoard[nFromY, nFromX] = Define.NONE;

		SoundManger.Instance.playSoundMoving ();
    }

    /// <summary>
    /// Rebuilds every object's position from mBoard instead of trusting the animation. The first
    /// pass hides captured objects and clears isChecked. The second scans cells row by row and
    /// gives each occupied cell the first live, unchecked object with the same code, so objects
    /// with the same code may swap places while the board still looks right. It then runs the
    /// game-over check.
    /// </summary>
    void updatePosPieces()
    {
		foreach (GameObject go in arrPieces)
		{
			InfoObj info = go.GetComponent<InfoObj>();
			if(info.isOut)
			{
				go.SetActive(false);
				continue;
			}

			go.GetComponent<InfoObj>().isChecked = false;

		}

        for (int i = 0; i < Define.nChessBoardRow; i++)
        {
            for (int j = 0; j < Define.nChessBoardCol; j++)
            {
                if (mBoard[i, j] != Define.NONE)
                {
                    foreach (GameObject go in arrPieces)
                    {
                        InfoObj info = go.GetComponent<InfoObj>();
                        if (info.isChecked)
                            continue;

						if(info.isOut)
							continue;

                        if (info.value == mBoard[i, j])
                        {
                            info.isChecked = true;
                            info.updatePos(i, j);
                            break;
                        }
                    }
                }
                
            }
        }

		int check = isGameOver (mBoard);

		// 1 means only the red king remains, so red wins; -1 means black wins. The panel's text is
		// chosen from this client's side.
		if (check == 1) {
			GameObject.Find("Canvas").transform.Find("GameOver").gameObject.SetActive(true);
			if(isRed)
			{
				GameObject.Find("Canvas").transform.Find("GameOver/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("victory");
				GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youwin");
			}
			else
			{
				GameObject.Find("Canvas").transform.Find("GameOver/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("loser");
				GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youlose");
			}
		} else if (check == -1) {
			GameObject.Find("Canvas").transform.Find("GameOver").gameObject.SetActive(true);
			if(!isRed)
			{
				GameObject.Find("Canvas").transform.Find("GameOver/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("victory");
				GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youwin");
			}
			else
			{
				GameObject.Find("Canvas").transform.Find("GameOver/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("loser");
				GameObject.Find("Canvas").transform.Find("GameOver/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("youlose");
			}
		}
    }

    /// <summary>
    /// Builds every move for nSide into mMoveGen.m_MoveList[0] and looks for one that lands on the
    /// other side's king. The first hit places battleEffect1 on the king and battleEffect2 on the
    /// attacker, 1.1 above the board. With no hit, both markers are hidden.
    /// </summary>
    int checkMate(byte[,] position, int nSide)
    {
        // m_MoveList[0] is the same buffer that CreateRelateeMove fills for the move highlights,
        // so each call overwrites the previous list.
        int nCount = mMoveGen.CreatePossibleMove(position, 0, nSide);
        for (int i = 0; i < nCount; i++)
        {
            CHESSMANPOS posTo = mMoveGen.m_MoveList[0][i].To;
			CHESSMANPOS posFrom = mMoveGen.m_MoveList[0][i].From;
            // Black attacking the red king returns 1 and red attacking the black king returns -1;
            // the battle effects mark the attacker and the target square.
            if (position[posTo.y, posTo.x] == Define.RED_SHUAI && nSide == Define.BLACK)
			{
				battleEffect1.SetActive(true);
				battleEffect1.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * posTo.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y);

				battleEffect2.SetActive(true);
				battleEffect2.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * posFrom.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posFrom.y);
                return 1;
			}
            if (position[posTo.y, posTo.x] == Define.BLACK_JIANG && nSide != Define.BLACK)
			{
				battleEffect1.SetActive(true);
				battleEffect1.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * posTo.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y);

				battleEffect2.SetActive(true);
				battleEffect2.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * posFrom.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posFrom.y);

                return -1;
			}
        }
		battleEffect1.SetActive(false);
		battleEffect2.SetActive(false);
        return Define.NONE;
    }

    
    /// <summary>
    /// Looks for each king only in rows 0 to 2 and 7 to 9 of columns 3 to 5; a king anywhere else
    /// counts as missing. With both found it returns Define.NONE. Otherwise it ends the game and
    /// returns 1 if the red king is still there, and -1 if only the black king is there or neither
    /// is.
    /// </summary>
    int isGameOver(byte[,] position)
    {
        bool redKingFound = false, blackKingFound = false;
        int i, j;
        for (i = 7; i < 10; i++)
            for (j = 3; j < 6; j++)
            {
                if(position[i, j] == Define.BLACK_JIANG)
                    blackKingFound = true;
                if(position[i, j] == Define.RED_SHUAI)
                    redKingFound = true;
            }

        for (i = 0; i < 3; i++)
            for (j = 3; j < 6; j++)
            {
                if (position[i, j] == Define.BLACK_JIANG)
                    blackKingFound = true;
                if (position[i, j] == Define.RED_SHUAI)
                    redKingFound = true;
            }
        if (redKingFound && blackKingFound)
            return Define.NONE;

		// Setting this stops Update and mutes effectStatus for the rest of the match.
		this.isFinishGame = true;

        if (redKingFound)
            return 1;

		return -1;
    }

	/// <summary>
	/// Puts str in the Status panel's child 1 text and fades the panel image, the text and the
	/// child 0 image in over about one second. It holds them for two seconds, fades them out over
	/// about one second, then hides the panel. It does nothing once the game is over.
	/// </summary>
	IEnumerator effectStatus(string str)
	{
		if (this.isFinishGame)
			yield break;
		GameObject obj = GameObject.Find ("Canvas").transform.Find ("Status").gameObject;
		Image img0 = obj.GetComponent<Image> ();
		Text text = obj.transform.GetChild (1).GetComponent<Text> ();
		text.text = str;
		Image img = obj.transform.GetChild (0).GetComponent<Image> ();

		// A zero-length fade sets alpha to 0 at once, so every fade-in starts from fully
		// transparent.
		img0.CrossFadeAlpha (0, 0, false);
		text.CrossFadeAlpha (0, 0, false);
		img.CrossFadeAlpha (0, 0, false);

		obj.SetActive(true);
		float time = 0;
		while (time < 1) {
			time += Time.deltaTime;
			img0.CrossFadeAlpha (1, 1, false);
			text.CrossFadeAlpha (1, 1, false);
			img.CrossFadeAlpha (1, 1, false);
			yield return new WaitForSeconds(Time.deltaTime);
		}

		yield return new WaitForSeconds (2);

		time = 0;
		while (time < 1) {
			time += Time.deltaTime;
			img0.CrossFadeAlpha (0, 1, false);
			text.CrossFadeAlpha (0, 1, false);
			img.CrossFadeAlpha (0, 1, false);
			yield return new WaitForSeconds(Time.deltaTime);
		}

		obj.SetActive(false);

	}

	/// <summary>
	/// Plays the check sound and shows the CheckMate panel for two seconds.
	/// </summary>
	IEnumerator effectCheckMate()
	{
		SoundManger.Instance.playSoundCheckMate ();
		GameObject obj = GameObject.Find ("Canvas").transform.Find ("CheckMate").gameObject;
		obj.SetActive (true);

		yield return new WaitForSeconds (2);

		obj.SetActive (false);
	}

    /// <summary>
    /// True from an accepted TryMove until the moved piece reaches targetMove; during that time
    /// clicks are ignored.
    /// </summary>
    bool isEffectMoving = false; 
	public Image imgThink;
	GameObject loading;
    private void Update()
    {
        if (isFinishGame)
            return;

        // The piece moves on the XZ plane only, at 5 world units a second, and counts as arrived
        // within 0.1.
        if(isEffectMoving)
        {
            // start action move
            Vector3 distance = (targetMove - pieceChoose.position);
            distance.y = 0;
            pieceChoose.position += distance.normalized * Time.deltaTime * 5;

            if(distance.magnitude < 0.1f)
            {
                isEffectMoving = false;
				// This can end the game, in which case the effectStatus started just below shows
				// nothing.
				updatePosPieces();

				// The red side is checked only when the black side returned 0, because of
				// short-circuiting; when neither side gives check, the status banner names the
				// next mover.
				if( checkMate(mBoard, Define.BLACK) == 0 && checkMate(mBoard, Define.RED) == 0)
				{
					// TryMove has already flipped isMyTurn, so this names the player who moves
					// next.
					StartCoroutine(effectStatus( isMyTurn? "Your Turn": " Opponent's Turn"));
				}
				else
				{
					StartCoroutine(effectCheckMate());
				}
                
            }
            return;
        }

        // Only the side whose turn it is can select pieces or send moves.
        if (!isMyTurn)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            hit = new RaycastHit();
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
            {

                Transform selectObj = hit.collider.transform;
                // A hit on anything but the Board collider drops the selection.
                if(selectObj.tag != "Board")
                {
                    isSelectPiece = false;
                    return;
                }

                // Adding half a cell before truncating rounds to the nearest grid point; for
                // example, a hit 1.6 cells from OFFX gives (1.6 + 0.5) = 2.1, which becomes column
                // 2.
                int nGoalX = (int)((hit.point.x - Game.OFFX + Game.PIECE_WIDTH / 2) / Game.PIECE_WIDTH);
                int nGoalY = (int)((hit.point.z - Game.OFFY + Game.PIECE_HEIGHT / 2) / Game.PIECE_HEIGHT);

                if (nGoalX < 0 || nGoalY < 0 || nGoalX >= Define.nChessBoardCol || nGoalY >= Define.nChessBoardRow)
                {
                    isSelectPiece = false;
                    return;
                }

                
                // is red chess now
                if (isRed)
                {
                    // Nothing here changes mBoard. A chosen move is only sent, and the board
                    // changes when the TryMove RPC comes back to this client as well.
                    if (mBoard[nGoalY, nGoalX] != Define.NONE)
                    {
						// A click on one's own piece selects it or moves the selection to it. The
						// old markers are cleared, and new ones are placed 0.1 above each
						// destination.
						if(Define.IsRed(mBoard[nGoalY, nGoalX]))
						{
							SoundManger.Instance.playSoundChoosePiece ();
							this.isSelectPiece = true;
							this.lastX = nGoalX;
							this.lastY = nGoalY;
							foreach(GameObject go in arrRelatePieces)
							{
								Destroy(go);
							}
							arrRelatePieces.Clear();
							
							// The last argument gives the side whose moves are shown.
							int nCount = mMoveGen.CreateRelateeMove(mBoard, mBoard[nGoalY, nGoalX], nGoalY, nGoalX, 0, Define.RED);
							for (int i = 0; i < nCount; i++)
							{
								CHESSMANPOS posTo = mMoveGen.m_MoveList[0][i].To;
								GameObject go = Instantiate(pieceRelated, new Vector3(Game.OFFX + Game.PIECE_WIDTH * posTo.x, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y), Quaternion.identity);
								arrRelatePieces.Add(go);
							}
							
							effectSelect.SetActive(true);
							effectSelect.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * nGoalX, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * nGoalY);
						}
						else
						{
							// A click on an enemy piece with a selection active is a capture
							// attempt. The selection stays set whether or not the move is valid.
							if(isSelectPiece)
							{
								if(mMoveGen.IsValidMove(mBoard, lastX, lastY, nGoalX, nGoalY))
								{
									SoundManger.Instance.playSoundChoosePiece ();
									effectSelect.SetActive(false);
									this.clientSendMove(lastX, lastY, nGoalX, nGoalY)	;
									
									
								}
							}
						}
                    }
                    else
                    {
						// A click on an empty cell always clears the highlights and the selection,
						// and sends the move first if it is valid.
						effectSelect.SetActive(false);
						foreach(GameObject go in arrRelatePieces)
						{
							Destroy(go);
						}
						arrRelatePieces.Clear();
						
						if(isSelectPiece)
						{
							if(mMoveGen.IsValidMove(mBoard, lastX, lastY, nGoalX, nGoalY) )
							{
								SoundManger.Instance.playSoundChoosePiece ();
								effectSelect.SetActive(false);
								this.clientSendMove(lastX, lastY, nGoalX, nGoalY)	;
							}
						}
						this.isSelectPiece = false;
						
                    }
                }

                else
                {
                    // The black side follows the same steps as the red branch above, with IsBlack
                    // and Define.BLACK.
                    if (mBoard[nGoalY, nGoalX] != Define.NONE)
                    {
						if(Define.IsBlack(mBoard[nGoalY, nGoalX]))
						{
							SoundManger.Instance.playSoundChoosePiece ();
							this.isSelectPiece = true;
							this.lastX = nGoalX;
							this.lastY = nGoalY;
							foreach(GameObject go in arrRelatePieces)
							{
								Destroy(go);
							}
							arrRelatePieces.Clear();
							
							int nCount = mMoveGen.CreateRelateeMove(mBoard, mBoard[nGoalY, nGoalX], nGoalY, nGoalX, 0, Define.BLACK);
							for (int i = 0; i < nCount; i++)
							{
								CHESSMANPOS posTo = mMoveGen.m_MoveList[0][i].To;
								GameObject go = Instantiate(pieceRelated, new Vector3(Game.OFFX + Game.PIECE_WIDTH * posTo.x, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y), Quaternion.identity);
								arrRelatePieces.Add(go);
							}
							
							effectSelect.SetActive(true);
							effectSelect.transform.position = new Vector3(Game.OFFX + Game.PIECE_WIDTH * nGoalX, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * nGoalY);
							
						}
                        else
                        {
                            if (isSelectPiece)
                            {
                                if (mMoveGen.IsValidMove(mBoard, lastX, lastY, nGoalX, nGoalY))
                                {
									SoundManger.Instance.playSoundChoosePiece ();
									effectSelect.SetActive(false);
									this.clientSendMove(lastX, lastY, nGoalX, nGoalY)	;
                                    
                                    
                                }
                            }
                        }
                    }
                    else
                    {
						effectSelect.SetActive(false);
						foreach(GameObject go in arrRelatePieces)
						{
							Destroy(go);
						}
						arrRelatePieces.Clear();
						
						if(isSelectPiece)
						{
							// In this branch the sound plays before the move is checked, so it
							// also plays for a rejected move.
							SoundManger.Instance.playSoundChoosePiece ();
							if(mMoveGen.IsValidMove(mBoard, lastX, lastY, nGoalX, nGoalY) )
							{
								effectSelect.SetActive(false);
								this.clientSendMove(lastX, lastY, nGoalX, nGoalY)	;
							}
						}
						this.isSelectPiece = false;
                    }
                }

			}
        }
    }

    /// <summary>
    /// Encodes the move as "fromX|fromY|toX|toY"; for example, column 1 row 2 to column 4 row 2 is
    /// sent as "1|2|4|2". The target is All, so the sender applies the move through the same
    /// TryMove path as the other client, and both boards change the same way.
    /// </summary>
    private void clientSendMove(int startX, int startY, int endX, int endY)
    {
        string strMove = string.Empty;

        strMove += startX.ToString() + "|";
        strMove += startY.ToString() + "|";
        strMove += endX.ToString() + "|";
        strMove += endY.ToString();
        Debug.Log(strMove);
        photonView.RPC("TryMove", PhotonTargets.All, strMove);
    }

    [PunRPC]
    public void TryMove(string str)
    {
        if (str == null)
            return;

        string[] strmove = str.Split('|');

        int fromX, fromY, toX, toY;
        if (strmove.Length != 4
            || !int.TryParse(strmove[0], out fromX)
            || !int.TryParse(strmove[1], out fromY)
            || !int.TryParse(strmove[2], out toX)
            || !int.TryParse(strmove[3], out toY))
            return;

        if (!isOnBoard(fromX, fromY) || !isOnBoard(toX, toY))
            return;

        byte piece = mBoard[fromY, fromX];
        if (piece == Define.NONE)
            return;

        // The mover's colour comes from both flags; for example, a black client (isRed false)
        // waiting on the opponent (isMyTurn false) gives true, so red is to move.
        bool redToMove = (isRed == isMyTurn);
        if (redToMove ? !Define.IsRed(piece) : !Define.IsBlack(piece))
            return;

        if (!mMoveGen.IsValidMove(mBoard, fromX, fromY, toX, toY))
            return;

        // After the board update the slide animation starts, old markers are cleared and the turn
        // flips. imgThink is shown only while waiting on the opponent.
        MakeMove(fromX, fromY, toX, toY);

        this.isEffectMoving = true;

		foreach (GameObject go in arrRelatePieces)
		{
			Destroy(go);
		}

		arrRelatePieces.Clear();

		this.isMyTurn = !this.isMyTurn;

		if (this.isMyTurn) {
			imgThink.gameObject.SetActive(false);
		} else {
			imgThink.gameObject.SetActive(true);
		}
    }

    /// <summary>
    /// x is checked against the column count and y against the row count, matching the [y, x]
    /// indexing of mBoard.
    /// </summary>
    private bool isOnBoard(int x, int y)
    {
        return x >= 0 && y >= 0 && x < Define.nChessBoardCol && y < Define.nChessBoardRow;
    }

    [PunRPC]
	public void ChatMessage(string msg)
	{
		var go = Instantiate(messagePrefab);
		
		go.transform.SetParent(chatMessageContainer);
		// SetParent keeps the world transform by default, which can change local scale, so the
		// scale is set back to 1.
		go.transform.localScale = new Vector3(1,1,1);
		go.GetComponentInChildren<Text>(true).text = msg;
		
		if(chatMessageContainer.childCount > 20)
		{
			Destroy(chatMessageContainer.GetChild(0).gameObject);
		}

		// The scrollbar is found by position, as child 2 of the container's grandparent, so
		// changing that hierarchy breaks this line.
		chatMessageContainer.parent.parent.GetChild(2).GetComponent<Scrollbar>().value = 0f;
		
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Empty input is ignored. Otherwise the text is sent to all clients, the sender included, with
	/// the player's name in a rich-text colour tag chosen by master-client status, and the input
	/// box is then cleared.
	/// </summary>
	public void SendChatMessage()
	{
		var input = GameObject.Find("MessageInput").GetComponent<InputField>();
		
		if(input.text == string.Empty)
			return;
		
		photonView.RPC("ChatMessage", PhotonTargets.All, string.Empty + 
		              (PhotonNetwork.player.isMasterClient ? 
		 "<color=#800000ff>"   // room owner in dark red
		: "<color=#000080ff>") // other player in dark blue
			+PhotonNetwork.player.name + " said:</color>\n" + input.text);

		input.text = string.Empty;
	}

	[PunRPC]
	public void ConfirmLoad()
    {
        this.loadedPlayers++;

        if (this.loadedPlayers >= 2)
			this.photonView.RPC("StartGame", PhotonTargets.All);
    }

    [PunRPC]
    public void StartGame()
    {
        isFinishGame = false;

        SoundManger.Instance.playSoundStartGame();
    }

    /// <summary>
    /// The banner is shown only while the game is running, since effectStatus does nothing once
    /// isFinishGame is set.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        Debug.Log(disconnetedPlayer.name + " disconnected...");
        StartCoroutine( effectStatus(disconnetedPlayer.name +" disconnected..."));
    }

    public void ResetToMenu()
    {
		PhotonNetwork.LeaveRoom ();
        PhotonNetwork.LoadLevel("multiplayer_scene");
        
        PUNMenu.isBackFromGame = true;
		// Random.Range with ints returns 0 to 9, so values 6 to 9 (4 in 10) try a Unity ad, shown
		// only if one is ready. The other 6 in 10 show the interstitial from MenuScript.
		if (Random.Range(0, 10) > 5)
		{
			if (Advertisement.IsReady ()) {
				Advertisement.Show ();
			}
		}
		else
		{
			MenuScript.ShowInterstitial();
		}
    }

}
