/*
 * Runs GameLanWifi over a real loopback server with the host's side as red, and reads results from
 * the printed screen, from the captured log and from the scene's Server, Client and chat
 * container. Lines sent through the Client act as the joining player's moves and chat. Dispose
 * resets the Engine, Host.network and output, so that the other test classes start clean.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	// GameLanWifi in the example's scene, with a real Server and Client on a loopback port: the host
	// alone sees its own moves and chat come back through the server.
	public class LanTests : IDisposable
	{
		StringBuilder log = new StringBuilder();

		// Closes the sockets, and leaves the host as the other tests expect it.
		public void Dispose() {
			Engine.Reset();
			Host.network = false;
			Engine.Output = Console.WriteLine;
		}

		string Start(params string[] prefs) {
			Engine.Reset();
			Engine.Output = l => log.AppendLine(l);
			// Binding to port 0 lets the system pick a free port; the listener is stopped before
			// use so that Host can take that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Assert.True(Host.Start(new[] { "lan", "host", port.ToString() }.Concat(prefs).ToArray()));
			return Host.Screen();
		}

		// The piece letter on a square, from the host's (red's) end.
		static char At(string screen, int col, int row) {
			// Finds the row's line by its leading number; columns run right to left, so column 7
			// is at character 8.
			return screen.Split('\n').First(l => l.StartsWith(" " + row + "  "))[5 + (8 - col) * 3];
		}

		static void Send(string line) {
			Object.FindObjectOfType<Client>().Send(line);
			// Settle runs after each send, so the line's effect is on screen before the test
			// continues.
			Host.Settle();
		}

		static int Messages() { return ((GameLanWifi)Host.game).chatMessageContainer.childCount; }

		[Fact]
		public void OwnMoveComesBackAndPassesTheTurn() {
			Assert.Equal('C', At(Start("chatdlg=1"), 7, 7));
			Host.Type("7 7");
			string s = Host.Type("4 7");
			Assert.Equal('C', At(s, 4, 7));
			Assert.Equal('.', At(s, 7, 7));
			Host.Type("0 9");
			s = Host.Type("0 8");
			Assert.Equal('R', At(s, 0, 9));
			Assert.Equal('.', At(s, 0, 8));
		}

		[Fact]
		public void IllegalMoveIsNotSent() {
			Start("chatdlg=1");
			Host.Type("1 7");
			string s = Host.Type("2 6");
			Assert.Equal('C', At(s, 1, 7));
			Assert.DoesNotContain("CMOV", log.ToString());
		}

		[Fact]
		public void ChatAppearsOnceAfterTheEcho() {
			Start("chatdlg=1");
			// The Canvas is halved first; a new chat message must still keep a local scale of 1.
			GameObject.Find("Canvas").transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			// The message appears once, only after the server echoes it back.
			Assert.Single(Host.Type("chat hello").Split('\n'), l => l.EndsWith(": hello"));
			Assert.Equal(1f, ((GameLanWifi)Host.game).chatMessageContainer.GetChild(0).localScale.x);
			Host.Type("chat ");
			Assert.Equal(1, Messages());
			// With the earlier message that makes 22 sent, yet the container must hold only 20.
			for (int i = 0; i < 21; i++)
				Send("CMSG|m" + i);
			Assert.Equal(20, Messages());
		}

		[Fact]
		public void ChatPanelToggleIsKept() {
			Start("chatdlg=1");
			Assert.DoesNotContain(" Chat", Host.Type("clickShowChatDlg").Split('\n').First(l => l.StartsWith("open:")));
			Assert.Equal(0, PlayerPrefs.GetInt("chatdlg"));
			Assert.DoesNotContain(" Chat", Start().Split('\n').First(l => l.StartsWith("open:")));
			Send("CMSG|while hidden");
			string shown = Host.Type("clickShowChatDlg");
			Assert.Contains(" Chat", shown.Split('\n').First(l => l.StartsWith("open:")));
			Assert.Contains("Text: while hidden", shown);
			Assert.Equal(1, PlayerPrefs.GetInt("chatdlg"));
		}

		[Fact]
		public void CheckThenKingTakenEndsTheGameAndTearsDown() {
			Start("chatdlg=1");
			// Red's clicks, black's moves sent as the joiner would: black's cannon checks over its
			// own pawn, and red ignores it.
			Host.Type("4 6"); Host.Type("4 5");
			Send("CMOV|1|2|4|2");
			Host.Type("4 5"); Host.Type("4 4");
			// Sent without Settle, the reply arrives through the socket, so frames run with short
			// sleeps (up to 500 of them) until the banner shows.
			Object.FindObjectOfType<Client>().Send("CMOV|4|3|4|4");
			for (int i = 0; i < 500 && !GameObject.Find("Canvas/CheckMate"); i++) {
				Engine.Frame();
				Thread.Sleep(2);
			}
			Assert.NotNull(GameObject.Find("Canvas/CheckMate"));
			Host.Type("0 9");
			Host.Type("0 8");
			Send("CMOV|4|2|4|9");
			Assert.Contains("open: GameOver", Host.Screen());
			Assert.NotNull(Object.FindObjectOfType<Server>());
			// Teardown happens over frames; after 200 of them, neither Server nor Client is left
			// in the scene.
			for (int i = 0; i < 200; i++)
				Engine.Frame();
			Assert.Null(Object.FindObjectOfType<Server>());
			Assert.Null(Object.FindObjectOfType<Client>());
		}

		[Fact]
		public void BackMenuTearsDownAndLeaves() {
			Start("chatdlg=1");
			Assert.StartsWith("== scene multiplayer_menu", Host.Type("backMenu"));
			Assert.Null(Object.FindObjectOfType<Server>());
			Assert.Null(Object.FindObjectOfType<Client>());
		}
	}
}
