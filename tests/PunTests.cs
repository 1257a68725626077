/*
 * Drives the networked chess scene through the test engine, with the test playing the other player
 * by calling the game's RPC methods directly. Start builds the scene for one side and can confirm
 * the other side's load. Each test then checks what the scene prints into output, the private
 * board read by reflection, or the screen text Host returns. Typed clicks and TryMove strings give
 * the column before the row, while Board is indexed row first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The online game in the example's scene, with no other copy of the program: the test's own call of
// an RPC method stands in for the other player.
public class PunTests
{
	/// <summary>
	/// Collects every line the engine prints. xUnit builds a new class instance for each test, so
	/// the list starts empty each time.
	/// </summary>
	List<string> output = new List<string>();

	PUNChessManager Start(int side, bool otherLoaded = true)
	{
		Engine.Reset();
		Engine.Output = output.Add;
		// Side 0 also gets the first move; together with the Board check after the first typed
		// move, this shows side 0 plays Red.
		PhotonNetwork.player.customProperties["side"] = side;
		PhotonNetwork.player.customProperties["firstmove"] = side == 0;
		Engine.Scenes["pun"] = Pun.Build;
		Engine.LoadScene("pun");
		Engine.Frame();
		Engine.Frame();
		// With otherLoaded false the game stays waiting for the other side, which the first test
		// relies on.
		if (otherLoaded) {
			((PUNChessManager)Host.game).ConfirmLoad();
			Host.Settle();
		}
		return (PUNChessManager)Host.game;
	}

	/// <summary>
	/// Returns the game's own array rather than a copy, so writes through it change the live board,
	/// as the king test does.
	/// </summary>
	static byte[,] Board { get { return (byte[,])typeof(PUNChessManager).GetField("mBoard", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Host.game); } }

	/// <summary>
	/// Returns the time of the first timed output line that passes the filter: for "-- at 1.55s
	/// ..." the third space-separated token "1.55s" loses its s and parses to 1.55. First throws if
	/// no line matches.
	/// </summary>
	float FirstTime(System.Func<string, bool> match)
	{
		return output.Where(l => l.StartsWith("-- at ") && match(l)).Select(l => float.Parse(l.Split(' ')[2].TrimEnd('s'))).First();
	}

	[Fact]
	public void GameStartsOnceBothHaveLoadedAndTheSpinnerHasRun()
	{
		PUNChessManager game = Start(0, false);
		// A click on the board before the other side has loaded must not select anything.
		Engine.Click(Game.OFFX + Game.PIECE_WIDTH * 7, Game.OFFY + 7);
		Engine.Frame();
		Assert.Null(GameObject.Find("effectSelect"));
		game.ConfirmLoad();
		Assert.Contains("sound: start_game", output);
		Assert.EndsWith("open: Chat", Host.Settle());
		// The first timed line that isn't from the loading spinner comes between 1.5 and 1.6
		// seconds.
		Assert.InRange(FirstTime(l => !l.Contains("Loading")), 1.5f, 1.6f);
	}

	[Fact]
	public void MovesPassTheTurnAndTryMoveDropsWhatItMust()
	{
		PUNChessManager game = Start(0);
		// Column 7, row 7, then column 4, row 7: the Red cannon moves to the centre file, so
		// Board[7, 4] holds it.
		Host.Type("7 7");
		string screen = Host.Type("4 7");
		Assert.Equal(Define.RED_PAO, Board[7, 4]);
		Assert.Contains("open: Chat Think", screen);
		Assert.Contains("Status/Text:  Opponent's Turn", string.Join("\n", output));
		// A click during the opponent's turn leaves the screen unchanged.
		Assert.Equal(screen, Host.Type("0 9"));
		byte[,] before = (byte[,])Board.Clone();
		// Each of these is refused: a Red piece sent as the opponent's move, too few fields, a
		// non-number, column 9 past the board's edge, and a horse moving straight.
		foreach (string move in new[] { "0|9|0|8", "7|0|6", "7|0|6|x", "9|0|9|1", "7|0|7|1" })
			game.TryMove(move);
		Assert.Equal(before.Cast<byte>(), Board.Cast<byte>());
		// Black's horse goes from column 7, row 0 to column 6, row 2; the move is legal and hands
		// the turn back.
		game.TryMove("7|0|6|2");
		Assert.Equal(Define.BLACK_MA, Board[2, 6]);
		Assert.Contains("open: Chat\n", Host.Settle() + "\n");
		Assert.Contains("Status/Text: Your Turn", string.Join("\n", output));
	}

	[Fact]
	public void CheckShowsTheBanner()
	{
		PUNChessManager game = Start(0);
		// The Red cannon goes to the centre, Black answers with a horse, then the cannon takes the
		// central Black pawn at row 3, leaving rows 1 and 2 of column 4 empty below the Black
		// king.
		foreach (string move in new[] { "7|7|4|7", "7|0|6|2", "4|7|4|3" }) {
			game.TryMove(move);
			Host.Settle();
		}
		// Clearing the output leaves only the lines caused by the next move.
		output.Clear();
		// The Black elephant lands on column 4, row 2 and becomes the single screen between the
		// cannon and the Black king, so that king is in check.
		game.TryMove("6|0|4|2");
		Host.Settle();
		Assert.Contains(output, l => l.Contains("open: CheckMate"));
		Assert.DoesNotContain(output, l => l.Contains("Turn"));
	}

	[Theory]
	[InlineData(0, "Victory", "You win!")]
	[InlineData(1, "Defeat", "You lose!")]
	public void TakingTheKingEndsTheGameOnBothSides(int side, string title, string text)
	{
		PUNChessManager game = Start(side);
		// Clearing both central pawns leaves column 4 open between the kings.
		Board[3, 4] = Board[6, 4] = 0;
		// The Red king flies up the open file and takes the Black king, so the side 0 player wins
		// and the side 1 player loses.
		game.TryMove("4|9|4|0");
		Assert.Contains("open: GameOver Chat", Host.Settle());
		Assert.Contains("GameOver/Title: " + title + "\nGameOver/Text: " + text, Host.Screen());
	}

	[Fact]
	public void ChatShowsNameAndTextKeepsTwentyAndScrolls()
	{
		PhotonNetwork.player.name = "Host";
		PUNChessManager game = Start(0);
		// The scrollbar starts at the top, so the later check shows that new messages move it to
		// 0.
		GameObject.Find("Canvas/Chat/ScrollView/Scrollbar Vertical").GetComponent<Scrollbar>().value = 1;
		Assert.Contains("Message(Clone)/Text: <color=#800000ff>Host said:</color>\nhello", Host.Type("chat hello"));
		Host.Type("chat ");
		for (int i = 0; i < 21; i++) {
			game.ChatMessage("line " + i);
			Engine.Frame();
		}
		Assert.Equal(20, game.chatMessageContainer.childCount);
		Assert.Equal("line 1", game.chatMessageContainer.GetChild(0).GetComponentInChildren<Text>().text);
		Assert.Equal(0, GameObject.Find("Canvas/Chat/ScrollView/Scrollbar Vertical").GetComponent<Scrollbar>().value);
		Assert.DoesNotContain("Chat", Host.Type("clickShowChatDlg"));
		// The default in each lookup is the opposite of the expected value, so the check proves
		// the preference was stored.
		Assert.Equal(0, PlayerPrefs.GetInt("chatdlg", 1));
		// A message sent while the chat is hidden still shows when the chat is reopened.
		game.ChatMessage("while hidden");
		string shown = Host.Type("clickShowChatDlg");
		Assert.Contains("open: Chat", shown);
		Assert.Contains("Text: while hidden", shown);
		Assert.Equal(1, PlayerPrefs.GetInt("chatdlg", 0));
	}

	[Fact]
	public void OtherPlayerQuittingAndResetToMenu()
	{
		PUNChessManager game = Start(0);
		game.OnPhotonPlayerDisconnected(new PhotonPlayer { name = "Guest" });
		Assert.Equal("Guest disconnected...", GameObject.Find("Canvas/Status/Text").GetComponent<Text>().text);
		// Cleared first so the check below proves ResetToMenu sets it.
		PUNMenu.isBackFromGame = false;
		Assert.Equal("== scene multiplayer_scene\n", Host.Type("ResetToMenu"));
		Assert.True(PUNMenu.isBackFromGame);
		Assert.Contains("ad: shown", output);
	}

	[Fact]
	public void SharedButtons()
	{
		Start(0);
		Host.Type("clickRate");
		Host.Type("clickLike");
		// Rate and Like each open one link.
		Assert.Equal(2, output.Count(l => l.StartsWith("open url: ")));
		Assert.Contains("open: DialogQuit Chat", Host.Type("clickBack"));
		// clickCancer closes the quit dialog again.
		Assert.DoesNotContain("DialogQuit", Host.Type("clickCancer"));
	}
}
