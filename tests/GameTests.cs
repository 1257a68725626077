/*
 * Plays the game against the computer through Host with typed lines and checks three things: the
 * printed screen, the captured output lines, and the board array read by reflection. Each test
 * calls Engine.Reset first and then Host.Start, passing the default arguments with its own
 * appended after them. Engine and Host.game are static, so the assembly attribute below runs the
 * tests one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game against the computer, in the example's scene, driven by typed lines as a user would.
public class GameTests
{
	const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
	List<string> output = new List<string>();

	/// <summary>
	/// Routes every output line into the list, so that tests can search it afterwards for sounds,
	/// ads, URLs and the host's timed "-- at" lines, and returns the first screen.
	/// </summary>
	string Start(params string[] args)
	{
		Engine.Reset();
		Engine.Output = output.Add;
		Host.Start(new[] { "cpu", "level=3", "side=0", "movefirst=1" }.Concat(args).ToArray());
		return Host.Screen();
	}

	/// <summary>
	/// Returns the game's live array rather than a copy, so Setup's writes change the board the
	/// game plays on.
	/// </summary>
	static byte[,] Board { get { return (byte[,])typeof(GameInterface).GetField("mBoard", Private).GetValue(Host.game); } }

	/// <summary>
	/// Cuts the screen at "open:", so comparisons see only the board and not the list of open
	/// panels.
	/// </summary>
	static string BoardOf(string screen) { return screen.Substring(0, screen.IndexOf("open:")); }

	// Leaves only the given pieces (column, row, value) on the board, as after an undo.
	static void Setup(params int[] pieces)
	{
		// Pieces come as triples but the array is indexed [row, column]; Setup(4, 0, BLACK_K)
		// writes Board[0, 4].
		System.Array.Clear(Board, 0, Board.Length);
		for (int i = 0; i < pieces.Length; i += 3)
			Board[pieces[i + 1], pieces[i]] = (byte)pieces[i + 2];
		// Once the array has been rewritten in place, the game runs its private
		// updatePosPiecesUndo on it.
		typeof(Game).GetMethod("updatePosPiecesUndo", Private).Invoke(Host.game, null);
	}

	// The times at which a panel opened and closed, from the host's "-- at" lines.
	float[] Times(string panel)
	{
		// Finds the first timed line that names the panel and the first later one that does not;
		// from each it parses the third space-separated word without its trailing 's'.
		List<string> lines = output.Where(l => l.StartsWith("-- at ")).ToList();
		int open = lines.FindIndex(l => l.Contains(panel));
		return new[] { open, lines.FindIndex(open, l => !l.Contains(panel)) }.Select(i => float.Parse(lines[i].Split(' ')[2].TrimEnd('s'))).ToArray();
	}

	[Fact]
	public void StartShowsTheOpeningAndWaitsWithTheLevelsAvatar()
	{
		string screen = Start("level=4");
		Assert.Contains(" 0   r  h  e  a  k  a  e  h  r \n", screen);
		Assert.Contains(" 9   R  H  E  A  K  A  E  H  R \n", screen);
		Assert.Equal(Define.byInitChessBoard.Cast<byte>(), Board.Cast<byte>());
		Assert.DoesNotContain(output, l => l.Contains("thinking") || l.Contains("moving"));
		Assert.Equal("avatar_medium", GameObject.Find("Canvas/Avatar").transform.GetChild(0).GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void ComputerOpensAfterThreeSecondsThinking()
	{
		Start("movefirst=0");
		float[] t = Times("thinking");
		Assert.True(t[0] < 0.1f);
		Assert.InRange(t[1], 3f, 3.2f);
		// Exactly two squares differ from the opening, which is what a single computer move
		// leaves.
		Assert.Equal(2, Board.Cast<byte>().Zip(Define.byInitChessBoard.Cast<byte>(), (a, b) => a != b).Count(d => d));
	}

	[Fact]
	public void BlackIsSeenFromBlacksEnd()
	{
		string screen = Start("side=1");
		Assert.StartsWith("== scene game\n     0  1  2  3  4  5  6  7  8 \n 9   R", screen);
		Assert.Equal(screen, Host.Type("1 7"));
	}

	[Fact]
	public void SelectShowsTargetsAndTheComputerAnswersALegalMove()
	{
		Start();
		string screen = Host.Type("1 7");
		// The number of '+' marks must equal the generator's count of targets for the red cannon
		// at column 1, row 7.
		Assert.Equal(new MoveGenerator().CreateRelateeMove(Define.byInitChessBoard, Define.RED_PAO, 7, 1, 0, Define.RED), screen.Count(c => c == '+'));
		Assert.Contains("[C]", screen);
		Host.Type("4 7");
		byte[,] played = (byte[,])Define.byInitChessBoard.Clone();
		played[7, 4] = Define.RED_PAO;
		played[7, 1] = 0;
		// Index i stands for row i / 9 and column i % 9. Two differing squares mean black made one
		// move: the emptied square is where it came from.
		var diff = Enumerable.Range(0, 90).Where(i => Board[i / 9, i % 9] != played[i / 9, i % 9]).ToList();
		Assert.Equal(2, diff.Count);
		int from = diff.First(i => Board[i / 9, i % 9] == 0), to = diff.First(i => i != from);
		Assert.True(Define.IsBlack(played[from / 9, from % 9]));
		Assert.True(new MoveGenerator().IsValidMove(played, from % 9, from / 9, to % 9, to / 9));
	}

	[Fact]
	public void IllegalTargetMovesNothingAndStartsNoSearch()
	{
		string screen = Start();
		Host.Type("0 9");
		Assert.Equal(screen, Host.Type("1 8"));
		Assert.DoesNotContain(output, l => l.Contains("moving") || l.Contains("thinking"));
	}

	[Fact]
	public void CheckShowsTheBannerTwoSecondsAndFiveInARowLose()
	{
		Start();
		Setup(4, 0, Define.BLACK_K, 3, 9, Define.RED_K, 0, 5, Define.RED_XE);
		for (int check = 1; check <= 5; check++) {
			// The king and rook are found again each round, because both move between checks.
			int king = Enumerable.Range(3, 3).First(c => Enumerable.Range(0, 3).Any(r => Board[r, c] == Define.BLACK_K));
			int rook = Enumerable.Range(0, 9).First(c => Board[5, c] == Define.RED_XE);
			Host.Type(rook + " 5");
			string screen = Host.Type(king + " 5");
			if (check == 1) {
				float[] t = Times("CheckMate");
				Assert.InRange(t[1] - t[0], 1.9f, 2.1f);
				Assert.EndsWith("open:", screen);
			}
			Assert.Equal(check == 5, screen.Contains("GameOver/Text: You lose!"));
		}
	}

	[Fact]
	public void ComputersCheckAsRedShowsTheBanner()
	{
		Start("side=1");
		Setup(4, 0, Define.BLACK_K, 6, 3, Define.BLACK_BING, 3, 9, Define.RED_K, 8, 1, Define.RED_XE, 0, 5, Define.RED_XE);
		Host.Type("6 3");
		Host.Type("6 4");
		Assert.Contains(output, l => l.StartsWith("-- at") && l.Contains("CheckMate"));
	}

	[Theory]
	[InlineData(0, 0, 9)]
	[InlineData(1, 9, 0)]
	public void TakingTheKingEndsTheGame(int side, int theirs, int ours)
	{
		Start("side=" + side);
		byte king = side == 0 ? Define.RED_K : Define.BLACK_K;
		// RED_K + BLACK_K - king gives the opposing king.
		Setup(4, theirs, Define.RED_K + Define.BLACK_K - king, 3, ours, king, 4, 5, king + 1);
		Host.Type("4 5");
		string screen = Host.Type("4 " + theirs);
		Assert.Contains("open: GameOver\nGameOver/Title: Victory\nGameOver/Text: You win!", screen);
		Assert.Contains("sound: win", output);
		// Once the game is over, a click leaves the screen unchanged.
		Assert.Equal(screen, Host.Type("3 " + ours));
	}

	[Fact]
	public void UndoGoesBackWholeMovesAtMostThree()
	{
		string first = null, screen = Start();
		Setup(4, 1, Define.BLACK_K, 3, 9, Define.RED_K, 5, 9, Define.RED_SI);
		for (int round = 0; round < 4; round++) {
			Host.Type(round % 2 == 0 ? "5 9" : "4 8");
			screen = Host.Type(round % 2 == 0 ? "4 8" : "5 9");
			first = first ?? screen;
		}
		for (int undo = 0; undo < 3; undo++)
			Assert.NotEqual(screen, screen = Host.Type("clickUndo"));
		Assert.Equal(BoardOf(first), BoardOf(screen));
		Assert.Equal(BoardOf(screen), BoardOf(Host.Type("clickUndo")));
		Assert.Contains(output, l => l.Contains("Status/Text: Bạn chỉ quay lại được 3 nước"));
	}

	[Fact]
	public void RestartAndBackMenuShowAnAdAndLoadTheirScene()
	{
		string opening = Start();
		Host.Type("0 9");
		Host.Type("0 8");
		Assert.Equal(opening, Host.Type("clickRestart"));
		Assert.Contains("ad: shown", output);
		output.Clear();
		Assert.Equal("== scene menu\n", Host.Type("backMenu"));
		Assert.Contains("ad: shown", output);
	}

	[Fact]
	public void SharedButtons()
	{
		Start();
		Host.Type("clickRate");
		Host.Type("clickLike");
		Host.Type("clickButtonSound");
		// Rate and Like each open a URL and the sound button plays a click, giving three lines.
		Assert.Equal(3, output.Count(l => l.StartsWith("open url: ") || l == "sound: click"));
		Assert.Contains("open: DialogQuit\nDialogQuit/Label: Do you want to quit?", Host.Type("clickBack"));
		Assert.DoesNotContain("DialogQuit", Host.Type("clickCancer"));
	}
}
