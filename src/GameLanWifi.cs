/*
 * Runs one side of a two-player networked board game on top of the shared GameInterface state.
 * Start builds mBoard from Define.byInitChessBoard and creates one piece object per occupied
 * square. Update then lets only the player whose turn it is click the board, select their own
 * pieces and send a chosen move as a "CMOV" message through the Client. Such a move is not applied
 * locally when clicked; TryMove applies it, starts the slide animation and flips isMyTurn. When
 * the slide ends, Update runs checkMate for both sides, and chat uses "CMSG" messages.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class GameLanWifi : GameInterface
{
	public static GameLanWifi Instance {
		get;
		set;
	}
	/// <summary>
	/// Shared by move validation, selection markers and checkMate; all of them read its ply-0 list,
	/// so each call overwrites what the previous one left there.
	/// </summary>
	private MoveGenerator mMoveGen;
	
	Text textInfo;
	Client client;
	bool isMyTurn;
	/// <summary>
	/// Set when each move animation ends; once isFinishGame is true, Update waits 3 seconds from
	/// this time before destroying the networking objects.
	/// </summary>
	float winTime;
    public Transform chatMessageContainer;
    public GameObject messagePrefab;

	void Awake(){
		mMoveGen = new MoveGenerator ();
		mBoard = new byte[Define.nChessBoardRow, Define.nChessBoardCol];

		arrPieces = new List<GameObject> ();
		arrRelatePieces = new List<GameObject> ();

		textInfo = GameObject.Find ("Canvas/Text").GetComponent<Text> ();
	}

	// Use this for initialization
	void Start ()
    {
        SoundManger.Instance.playSoundBGGame();

        Instance = this;
        isFinishGame = false;

		// Without a Client object the player takes the red side and clientSendMove sends nothing,
		// so no move is ever applied.
		client = FindObjectOfType<Client> ();
       
		if( client ) {
			isRed = client.isHost;
		} else {
			isRed = true;
		}

		cam = GameObject.FindWithTag("MainCamera").GetComponent<Camera> ();

		//neu client la host thi la quan Do
		//neu client khong phai la host(client) thi la quan Den
		if( !isRed ) {
			Transform camTransform = cam.transform;
			// The camera moves to the mirrored z position and its yaw is set to 0, so the non-host
			// sees the board from the other side.
			camTransform.position = new Vector3 (camTransform.localPosition.x, camTransform.localPosition.y, -camTransform.localPosition.z);
			camTransform.eulerAngles = new Vector3( camTransform.eulerAngles.x, 0, camTransform.eulerAngles.z);

		}

		// The host plays red and moves first; after that, only TryMove changes the turn.
		isMyTurn = isRed;

		Transform boardTransform = GameObject.Find ("Board").transform;
		// mBoard is indexed [row, column], which is [y, x] in board coordinates; InfoObj.updatePos
		// receives (row, column) here.
		for (int i = 0; i < Define.nChessBoardRow; i++) {
			for (int j = 0; j < Define.nChessBoardCol; j++) {
				if (Define.byInitChessBoard [i, j] != Define.EMPTY) {
					mBoard [i, j] = Define.byInitChessBoard [i, j];
                    GameObject pieceObj;
					switch (mBoard [i, j]) {
					case Define.RED_BING:
                        pieceObj = Instantiate (pieceTotRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_PAO:
                        pieceObj = Instantiate (piecePhaoRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_XE:
                        pieceObj = Instantiate (pieceXeRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_MA:
                        pieceObj = Instantiate (pieceMaRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_XIANG:
                        pieceObj = Instantiate (pieceTinhRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_SI:
                        pieceObj = Instantiate (pieceSiRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.RED_K:
                        pieceObj = Instantiate (pieceTuongRed, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_BING:
                        pieceObj = Instantiate (pieceTotBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_PAO:
                        pieceObj = Instantiate (piecePhaoBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_XE:
                        pieceObj = Instantiate (pieceXeBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_MA:
                        pieceObj = Instantiate (pieceMaBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_XIANG:
                        pieceObj = Instantiate (pieceTinhBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_SI:
                        pieceObj = Instantiate (pieceSiBlack, Vector3.zero, Quaternion.identity);
						break;

					case Define.BLACK_K:
                        pieceObj = Instantiate (pieceTuongBlack, Vector3.zero, Quaternion.identity);
						break;

                    default:
                        // Any code without its own case still gets an object, a red soldier, so
                        // that every occupied square has a piece object.
                        pieceObj = Instantiate(pieceTotRed, Vector3.zero, Quaternion.identity);
                        break;

                }

				pieceObj.transform.parent = boardTransform;
				pieceObj.GetComponent<InfoObj> ().updatePos (i, j);
				pieceObj.GetComponent<InfoObj> ().value = mBoard [i, j];
				pieceObj.GetComponent<InfoObj> ().isOut = false;

				arrPieces.Add (pieceObj);
				}
			}
		}

        // Whether the chat panel is shown is stored under "chatdlg"; it defaults to 1, so the
        // panel is visible on first launch.
        bool dlgShow = PlayerPrefs.GetInt("chatdlg", 1) > 0;
        GameObject chatDlg = GameObject.Find("Canvas").transform.Find("Chat").gameObject;
        chatDlg.SetActive(dlgShow);
    }

	public void showToast(string str){
		textInfo.text = str;
	}

	public void backMenu() {
		// The Server and Client objects are destroyed before the menu scene loads, so the network
		// session ends with the game.
		Server objServer = FindObjectOfType<Server> ();
		Client objClient = FindObjectOfType<Client> ();
		if( objServer ) {
			Destroy (objServer.gameObject);
		}
		if( objClient ) {
			Destroy (objClient.gameObject);
		}

		Application.LoadLevel ("multiplayer_menu");

        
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
        // The new state is read back from the object after toggling, so the saved value always
        // matches what is on screen.
        PlayerPrefs.SetInt("chatdlg", chatDlg.activeInHierarchy ? 1 : 0);
        PlayerPrefs.Save();
    }

    void MakeMove(int nFromX, int nFromY, int nToX, int nToY){
		// Coordinates arrive as (x = column, y = row), which is why the board is read as [y, x].
		byte nChessman = mBoard [nFromY, nFromX];

		// Only pieces still on the board are matched, and the value must match too, so a captured
		// object left at the same square is skipped.
		foreach (GameObject piece in arrPieces) {
			InfoObj info = piece.GetComponent<InfoObj> ();
			if (info.isOut) {
				continue;
			}
			if (info.x == nFromX && info.y == nFromY && info.value == nChessman) {
				pieceChoose = piece.transform;
				break;
			}
		}

		//an quan khac
		pieceDelete = null;
		// A capture is marked isOut at once, so later lookups ignore it even while the moving
		// piece is still sliding.
		if (mBoard [nToY, nToX] != Define.EMPTY) {
			foreach (GameObject piece in arrPieces) {
				InfoObj info = piece.GetComponent<InfoObj> ();
				if (info.isOut) {
					continue;
				}
				if (info.x == nToX && info.y == nToY && info.value == mBoard [nToY, nToX]) {
					pieceDelete = piece.transform;
					pieceDelete.GetComponent<InfoObj> ().isOut = true;
					break;
				}
			}
		}

		// The target is only stored here; Update slides pieceChoose towards it while
		// isEffectMoving is set.
		targetMove = new Vector3 (Game.OFFX + Game.PIECE_WIDTH * nToX, 0, Game.OFFY + Game.PIECE_HEIGHT * nToY);

		mBoard [nToY, nToX] = nChessman;
		mBoard [nFromY, nFromX] = Define.EMPTY;
        SoundManger.Instance.playSoundMoving();
	}

	/// <summary>
	/// Returns 1 when a black move lands on the red king, -1 when a move for any other side lands on
	/// the black king, otherwise 0; it also shows or hides the two battle markers.
	/// </summary>
	int checkMate(byte[,] position, int nSide){

		// Uses ply 0 of the generator's list, the same list as the selection markers, so this call
		// overwrites any markers' source moves.
		int nGenMoveCount = mMoveGen.CreatePossibleMove (position, 0, nSide);

		for (int i = 0; i < nGenMoveCount; i++) {
			CHESSMANPOS posTo = mMoveGen.m_MoveList [0] [i].To;
			//lay vi tri cua quan co dang bi chieu
			CHESSMANPOS posFrom = mMoveGen.m_MoveList [0] [i].From;
			if (position [posTo.y, posTo.x] == Define.RED_K && nSide == Define.BLACK) {
				battleEffect1.SetActive (true);
				battleEffect1.transform.position =  new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posTo.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y);
				battleEffect2.SetActive (true);
				battleEffect2.transform.position =  new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posFrom.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posFrom.y);
				
				return 1;
			} else if (position [posTo.y, posTo.x] == Define.BLACK_K && nSide != Define.BLACK) {
				battleEffect1.SetActive (true);
				battleEffect1.transform.position =  new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posTo.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posTo.y);
				battleEffect2.SetActive(true);
				battleEffect2.transform.position =  new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posFrom.x, 1.1f, Game.OFFY + Game.PIECE_HEIGHT * posFrom.y);
				
				return -1;
			}
		}
		battleEffect1.SetActive (false);
		battleEffect2.SetActive (false);
		return 0;
	}
	// Update is called once per frame
	void Update () {
		if (isFinishGame) {
			if (Time.time - winTime > 3) {
				Server objServer = FindObjectOfType<Server> ();
				Client objClient = FindObjectOfType<Client> ();
				if (objServer) {
					Destroy (objServer.gameObject);
				}
				if (objClient) {
					Destroy (objClient.gameObject);
				}
			}
			return;
		}

		if (isEffectMoving) {
			//dang chay hieu ung, khong cho click chuot
			Vector3 dirVec = targetMove - pieceChoose.position;
			dirVec.y = 0;
			// Moves at 5 units per second in the XZ plane only. For example, a one-unit step lands
			// in about 0.2 s, and the piece snaps into place once it is closer than 0.1.
			pieceChoose.position += dirVec.normalized * Time.deltaTime * 5;
			if (dirVec.magnitude < 0.1f) {
				isEffectMoving = false;
				if (pieceDelete != null) {
					pieceDelete.GetComponent<InfoObj> ().isOut = true;
				}
				updatePosPieces();
				winTime = Time.time;

				// With ||, the black check runs only if the red check found nothing; a red hit
				// returns -1 and leaves its markers showing.
				if (checkMate (mBoard, Define.RED) != 0 || checkMate (mBoard, Define.BLACK) != 0) {
					StartCoroutine(effectCheckMate ());	
				}
			}
			// Returning here blocks all clicks until the animation is finished.
			return;
		}

		if (!isMyTurn) {
			return;
		}

		if (Input.GetMouseButtonDown (0)) {
			RaycastHit hit = new RaycastHit ();

			if (Physics.Raycast (cam.ScreenPointToRay (Input.mousePosition), out hit)) {
				string nameTarget = hit.collider.transform.GetComponent<InfoObj> ().name;

				if (nameTarget == "Board") {
					//choice chess board
					int posX = (int)((hit.point.x - Game.OFFX + Game.PIECE_WIDTH / 2) / Game.PIECE_WIDTH);
					int posY = (int)((hit.point.z - Game.OFFY + Game.PIECE_HEIGHT / 2) / Game.PIECE_HEIGHT);

					// Clicks off the grid clear the selection, and the old markers stay on screen.
					if (posX < 0 || posY < 0 || posX >= Define.nChessBoardCol || posY >= Define.nChessBoardRow) {
						isSelectPiece = false;
						return;
					}

					if (isRed) {
						//*********************************TOI LA QUAN DO***********************
						if (mBoard [posY, posX] != Define.EMPTY) {
							// Clicking your own piece always starts a new selection, replacing the
							// old one and its markers.
							if (Define.IsRed (mBoard [posY, posX])) {
								//quan co do
								isSelectPiece = true;
								lastX = posX;
								lastY = posY;

								foreach (GameObject objRelate in arrRelatePieces) {
									Destroy (objRelate);
								}
								arrRelatePieces.Clear ();

								// The last argument selects the side; the possible moves land in
								// m_MoveList[0] and each gets a marker.
								int nMoveCount = mMoveGen.CreateRelateeMove (mBoard, mBoard [posY, posX], posY, posX, 0, Define.RED);
								for (int i = 0; i < nMoveCount; i++) {
									CHESSMANPOS stDst = mMoveGen.m_MoveList [0] [i].To;
									GameObject objRelate = Instantiate (pieceRelated, new Vector3 (Game.OFFX + Game.PIECE_WIDTH * stDst.x, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * stDst.y), Quaternion.identity);
									arrRelatePieces.Add (objRelate);
								}

								effectSelect.SetActive (true);
								effectSelect.transform.position = new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posX, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * posY);
							} else {
								//quan co den
								if (isSelectPiece) {
									//da chon quan truoc do
									//kiem tra quan vua chon
									if (mMoveGen.IsValidMove (mBoard, lastX, lastY, posX, posY)) {
										// Clicking an enemy piece with a selection active is a
										// capture attempt; only the message is sent, and mBoard
										// stays as it is until TryMove runs.
										effectSelect.SetActive (false);
										//la nuoc di hop le
										clientSendMove (lastX, lastY, posX, posY);
									}
								}
							}
						} else {
							//khong phai la quan co, sua ban co thi phai tra lai mau ban co
							effectSelect.SetActive (false);
							// An empty square clears the markers first, then tries the selected
							// move, then drops the selection whether the move was valid or not.
							foreach (GameObject objRelate in arrRelatePieces) {
								Destroy (objRelate);
							}
							arrRelatePieces.Clear ();

							//khong phai quan co, co the o ngoai ban co
							if (isSelectPiece) {
								//da chon quan nao truoc do roi
								if (mMoveGen.IsValidMove (mBoard, lastX, lastY, posX, posY)) {
									effectSelect.SetActive (false);
									//la nuoc di hop le
									clientSendMove (lastX, lastY, posX, posY);
								}

								isSelectPiece = false;
							}
						}
					} else {
						//*********************************TOI LA QUAN DEN***********************

						if (mBoard [posY, posX] != Define.EMPTY) {
							// Mirrors the red branch for black, and also plays a selection sound.
							if (Define.IsBlack (mBoard [posY, posX])) {
                                SoundManger.Instance.playSoundChoosePiece();
                                //quan co grey
                                isSelectPiece = true;
								lastX = posX;
								lastY = posY;

								foreach (GameObject objRelate in arrRelatePieces) {
									Destroy (objRelate);
								}
								arrRelatePieces.Clear ();

								int nMoveCount = mMoveGen.CreateRelateeMove (mBoard, mBoard [posY, posX], posY, posX, 0, Define.BLACK);
								for (int i = 0; i < nMoveCount; i++) {
									CHESSMANPOS stDst = mMoveGen.m_MoveList [0] [i].To;
									GameObject objRelate = Instantiate (pieceRelated, new Vector3 (Game.OFFX + Game.PIECE_WIDTH * stDst.x, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * stDst.y), Quaternion.identity);
									arrRelatePieces.Add (objRelate);
								}

								effectSelect.SetActive (true);
								effectSelect.transform.position = new Vector3 (Game.OFFX + Game.PIECE_WIDTH * posX, 0.1f, Game.OFFY + Game.PIECE_HEIGHT * posY);
							} else {
								//quan co trang
								if (isSelectPiece) {
									//kiem tra quan vua chon
									if (mMoveGen.IsValidMove (mBoard, lastX, lastY, posX, posY)) {
                                        SoundManger.Instance.playSoundChoosePiece();
                                        effectSelect.SetActive (false);
										//la nuoc di hop le
										clientSendMove (lastX, lastY, posX, posY);
									}
								}
							}
						} else {
							//khong phai quan co, sua ban co thi phai tra lai mau ban co
							effectSelect.SetActive (false);
							foreach (GameObject objRelate in arrRelatePieces) {
								Destroy (objRelate);
							}
							arrRelatePieces.Clear ();

							//khong phai quan co, co the o ngoai ban co
							if (isSelectPiece) {
                                //da chon quan nao truoc do roi
                                if (mMoveGen.IsValidMove (mBoard, lastX, lastY, posX, posY)) {
                                    SoundManger.Instance.playSoundChoosePiece();
                                    effectSelect.SetActive (false);
									//la nuoc di hop le
									clientSendMove (lastX, lastY, posX, posY);
								}

								isSelectPiece = false;
							}
						}
					}
				}
			} 
		}
	}

	void clientSendMove(int startX, int startY, int endX, int endY){
		//kiem tra nuoc di va phai truyen cho ca 2 client
		string strData = "CMOV|";
		strData += startX.ToString () + "|";
		strData += startY.ToString () + "|";
		strData += endX.ToString () + "|";
		strData += endY.ToString ();
		
		Debug.Log (strData);
		if (client) {
			client.Send (strData);		
		}
	}
	public void TryMove(int startX, int startY, int endX, int endY){
		// Received coordinates are checked again here, so a bad or stale message cannot index
		// outside mBoard or apply an illegal move.
		if (!IsOnBoard (startX, startY) || !IsOnBoard (endX, endY)) {
			return;
		}
		if (mBoard [startY, startX] == Define.EMPTY || !mMoveGen.IsValidMove (mBoard, startX, startY, endX, endY)) {
			return;
		}
		// MakeMove updates mBoard at once, then the animation and the checkMate test follow in
		// Update.
		MakeMove (startX, startY, endX, endY);
		isEffectMoving = true;
		foreach (GameObject objRelate in arrRelatePieces) {
			Destroy (objRelate);
		}
		arrRelatePieces.Clear ();

		// The turn flips for both players' moves, because every move, local or remote, comes
		// through this method.
		isMyTurn = !isMyTurn;
	}

	private bool IsOnBoard(int x, int y){
		return x >= 0 && y >= 0 && x < Define.nChessBoardCol && y < Define.nChessBoardRow;
	}

    public void ChatMessage(string msg)
    {
        GameObject chatObj = Instantiate(messagePrefab);
        chatObj.transform.localScale = new Vector3(1, 1, 1);
        // Passing false keeps the prefab's local layout values instead of keeping its world
        // position under the new parent.
        chatObj.transform.SetParent(chatMessageContainer, false);
        // The list keeps about the 20 newest messages; adding the 21st removes the oldest child.
        if(chatMessageContainer.childCount > 20)
        {
            Destroy(chatMessageContainer.GetChild(0).gameObject);
        }
        chatObj.GetComponentInChildren<Text>(true).text = msg;
    }

    public void SendChatMessage()
    {
        InputField chatInput = GameObject.Find("MessageInput").GetComponent<InputField>();
        // Empty input is ignored; otherwise the field is cleared even when there is no Client to
        // send to.
        if (chatInput.text == string.Empty)
            return;
        if (client)
            client.Send("CMSG|" + chatInput.text);
        chatInput.text = string.Empty;
        return;
    }


}
