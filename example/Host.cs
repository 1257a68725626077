using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: starts a mode's scene, turns typed lines into clicks and button presses,
/// runs frames until the scene has settled, and prints the screen.
/// </summary>
public static class Host
{
	/// <summary>The scene's game script, whose public methods are the buttons.</summary>
	public static MonoBehaviour game;
	/// <summary>Set by the network modes: settling then waits a little real time for messages.</summary>
	public static bool network;

	public static void Main(string[] args)
	{
		if (!Start(args))
			return;
		string shown = Screen();
		Console.WriteLine(shown);
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();
		while (!lines.IsCompleted && Engine.Scenes.ContainsKey(Engine.SceneName)) {
			string line;
			string screen = lines.TryTake(out line, 50) ? Type(line) : Settle();
			if (screen != shown || line != null)
				Console.WriteLine(shown = screen);
		}
	}

	/// <summary>
	/// Reads the mode and the key=value PlayerPrefs, then loads the mode's scene.
	/// </summary>
	public static bool Start(params string[] args)
	{
		foreach (string arg in args.Where(a => a.Contains("="))) {
			string[] kv = arg.Split('=');
			PlayerPrefs.SetInt(kv[0], int.Parse(kv[1]));
		}
		PlayerPrefs.Save();
		string[] mode = args.Where(a => !a.Contains("=")).ToArray();
		network = false;
		Engine.Scenes["game"] = Scene.BuildGame;
		if (mode.Length == 1 && mode[0] == "cpu") {
			Engine.LoadScene("game");
		} else if (!(mode.Length > 0 && mode[0] == "lan" && Lan.Start(mode) || mode.Length > 0 && mode[0] == "pun" && Pun.Start(mode))) {
			Console.WriteLine("usage: Example.exe cpu [side=0|1] [level=3..5] [movefirst=0|1]\n"
				+ "       Example.exe lan host PORT | lan join HOST PORT [chatdlg=0|1]\n"
				+ "       Example.exe pun host PORT | pun join HOST PORT [chatdlg=0|1]");
			return false;
		}
		Engine.Frame();
		Settle();
		return true;
	}

	/// <summary>Reads "MODE host PORT" or "MODE join HOST PORT"; false for anything else.</summary>
	public static bool Room(string[] mode, out bool host, out int port)
	{
		host = mode.Length == 3 && mode[1] == "host";
		port = 0;
		return (host || mode.Length == 4 && mode[1] == "join") && int.TryParse(mode[mode.Length - 1], out port);
	}

	/// <summary>Carries out one typed line and returns the screen once the scene has settled.</summary>
	public static string Type(string line)
	{
		string panels = Panels(false);
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		int col, row;
		if (words.Length == 2 && int.TryParse(words[0], out col) && int.TryParse(words[1], out row)) {
			Engine.Click(Game.OFFX + Game.PIECE_WIDTH * col, Game.OFFY + Game.PIECE_HEIGHT * row);
		} else if (words[0] == "chat") {
			GameObject input = GameObject.Find("MessageInput");
			if (input == null)
				return Settle(panels) + "\n(the chat panel is hidden)";
			input.GetComponent<InputField>().text = words.Length > 1 ? words[1] : "";
			Press("SendChatMessage");
		} else if (words[0] != "") {
			Press(words[0]);
		}
		return Settle(panels);
	}

	static void Press(string button)
	{
		MethodInfo method = game.GetType().GetMethod(button, System.Type.EmptyTypes);
		if (method == null)
			Engine.Output("no button " + button);
		else
			method.Invoke(game, null);
	}

	/// <summary>Whether the game script is moving a piece or searching, in a game not yet over.</summary>
	static bool Busy()
	{
		Dictionary<string, object> fields = new Dictionary<string, object>();
		for (System.Type type = game ? game.GetType() : typeof(MonoBehaviour); type != typeof(MonoBehaviour); type = type.BaseType)
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				fields[f.Name] = f.GetValue(game);
		Func<string, bool> flag = name => fields.ContainsKey(name) && (bool)fields[name];
		return fields.Values.Any(v => v is Thread && ((Thread)v).IsAlive)
			|| !flag("isFinishGame") && (flag("isEffectMoving") || flag("isEffectCpuMoving"));
	}

	/// <summary>
	/// Runs frames until no coroutine waits and nothing moves or searches, then a few more (over the
	/// network, with a little real time for messages in flight).
	/// </summary>
	public static string Settle(string panels = null)
	{
		panels = panels ?? Panels(false);
		for (int frames = 0, quiet = 0; frames < 6000 && quiet < (network ? 25 : 3); frames++) {
			Engine.Frame();
			bool busy = Busy();
			quiet = Engine.Waiting > 0 || busy ? 0 : quiet + 1;
			if (network || busy)
				Thread.Sleep(4);
			if (!Engine.Scenes.ContainsKey(Engine.SceneName))
				break;
			string now = Panels(false);
			if (now != panels)
				Engine.Output("-- at " + Time.time.ToString("0.00") + "s " + Panels(true));
			panels = now;
		}
		return Screen();
	}

	/// <summary>The open panels and the visible texts (only whether the status line shows, unless full).</summary>
	static string Panels(bool full)
	{
		StringBuilder s = new StringBuilder("open:");
		Transform canvas = GameObject.Find("Canvas").transform;
		for (int i = 0; i < canvas.childCount; i++)
			if (canvas.GetChild(i).gameObject.activeSelf && canvas.GetChild(i).name != "Text" && canvas.GetChild(i).name != "Avatar")
				s.Append(" " + canvas.GetChild(i).name);
		foreach (Text t in Engine.Active().Select(go => go.GetComponent<Text>()).Where(t => t && t.text != ""))
			s.Append("\n" + Path(t.transform) + (full || t.name != "Text" || t.transform.parent != canvas ? ": " + t.text : ""));
		return s.ToString();
	}

	static string Cell(List<GameObject> active, int col, int row)
	{
		char left = ' ', mid = '.', right = ' ';
		foreach (GameObject go in active) {
			Vector3 p = go.transform.position;
			if ((int)Math.Round((p.x - Game.OFFX) / Game.PIECE_WIDTH) != col || (int)Math.Round((p.z - Game.OFFY) / Game.PIECE_HEIGHT) != row)
				continue;
			InfoObj info = go.GetComponent<InfoObj>();
			if (info && info.value != 0)
				mid = Define.IsRed(info.value) ? "?KRHCAEP"[info.value - 7] : "?krhcaep"[info.value];
			if (go.name == "pieceRelated(Clone)")
				left = '+';
			if (go.name == "effectSelect") {
				left = '[';
				right = ']';
			}
			if (go.name.StartsWith("battleEffect"))
				right = '!';
		}
		return "" + left + mid + right;
	}

	/// <summary>
	/// The screen: the board as the camera sees it, its own end at the bottom (red upper case, black
	/// lower case, + a target, [ ] the selection, ! a check marker), the open panels and the texts.
	/// </summary>
	public static string Screen()
	{
		StringBuilder s = new StringBuilder("== scene " + Engine.SceneName + "\n");
		if (!Engine.Scenes.ContainsKey(Engine.SceneName))
			return s.ToString();
		GameObject cam = GameObject.FindWithTag("MainCamera");
		bool fromRed = Math.Abs(cam.transform.eulerAngles.y - 180) < 1;
		int[] cols = Enumerable.Range(0, 9).Select(c => fromRed ? 8 - c : c).ToArray();
		s.Append("    " + string.Concat(cols.Select(c => " " + c + " ")) + "\n");
		List<GameObject> active = Engine.Active().ToList();
		foreach (int row in Enumerable.Range(0, 10).Select(r => fromRed ? r : 9 - r))
			s.Append(" " + row + "  " + string.Concat(cols.Select(c => Cell(active, c, row))) + "\n");
		s.Append(Panels(true));
		return s.ToString();
	}

	static string Path(Transform t)
	{
		return t.parent == null || t.parent.name == "Canvas" ? t.name : Path(t.parent) + "/" + t.name;
	}
}
