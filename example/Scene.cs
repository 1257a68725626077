using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the game scenes that the Unity editor would hold, with just the objects that the
/// scripts look up.
/// </summary>
public static class Scene
{
	public static GameObject Make(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		go.SetActive(active);
		return go;
	}

	static Text MakeText(string name, Transform parent, string text = "")
	{
		Text t = Make(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static GameObject Prefab(string name)
	{
		GameObject go = Make(name);
		go.AddComponent<InfoObj>();
		return Engine.Prefab(go);
	}

	static AudioClip Clip(string name)
	{
		return new AudioClip { name = name };
	}

	/// <summary>
	/// The parts that every game screen shares; T is the scene's game script, on "GameManager".
	/// </summary>
	public static T Build<T>(bool chat) where T : MonoBehaviour, new()
	{
		SoundManger sound = Make("SoundManger").AddComponent<SoundManger>();
		sound.soundClick = Clip("click");
		sound.soundBGGame = Clip("bg_game");
		sound.soundMoving = Clip("moving");
		sound.soundEatPiece = Clip("eat_piece");
		sound.soundChoosePiece = Clip("choose_piece");
		sound.soundCheckMate = Clip("checkmate");
		sound.soundWin = Clip("win");
		sound.soundLose = Clip("lose");
		sound.soundStartGame = Clip("start_game");
		Make("LocalizationManager").AddComponent<LocalizationManager>();

		Transform canvas = Make("Canvas").transform;
		canvas.gameObject.AddComponent<Canvas>();
		MakeText("Text", canvas);
		Make("Image", Make("Avatar", canvas).transform).AddComponent<Image>();
		Transform over = Make("GameOver", canvas, false).transform;
		MakeText("Title", over, "Game over");
		MakeText("Text", over);
		Make("CheckMate", canvas, false);
		GameObject status = Make("Status", canvas, false);
		status.AddComponent<Image>();
		Make("Image", status.transform).AddComponent<Image>();
		MakeText("Text", status.transform);
		MakeText("Label", Make("DialogQuit", canvas, false).transform).gameObject.AddComponent<LocalizedText>().key = "quit";

		GameObject board = Make("Board");
		board.tag = "Board";
		board.AddComponent<BoxCollider>().size = new Vector3(10, 0.2f, 10);
		board.AddComponent<InfoObj>();
		GameObject cam = Make("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 15, 1);
		cam.transform.eulerAngles = new Vector3(90, 180, 0);

		T game = Make("GameManager").AddComponent<T>();
		Host.game = game;
		if (chat) {
			Transform panel = Make("Chat", canvas).transform;
			Transform view = Make("ScrollView", panel).transform;
			Transform content = Make("Content", Make("Viewport", view).transform).transform;
			Make("Scrollbar Horizontal", view);
			Make("Scrollbar Vertical", view).AddComponent<Scrollbar>();
			Make("MessageInput", panel).AddComponent<InputField>();
			GameObject message = Make("Message");
			MakeText("Text", message.transform);
			Set(game, "chatMessageContainer", content);
			Set(game, "messagePrefab", Engine.Prefab(message));
		}
		foreach (string piece in new[] { "Tot", "Phao", "Xe", "Tinh", "Ma", "Si", "Tuong" }) {
			Set(game, "piece" + piece + "Black", Prefab(piece + "Black"));
			Set(game, "piece" + piece + "Red", Prefab(piece + "Red"));
		}
		Set(game, "pieceRelated", Prefab("pieceRelated"));
		Set(game, "effectSelect", Make("effectSelect", null, false));
		Set(game, "battleEffect1", Make("battleEffect1", null, false));
		Set(game, "battleEffect2", Make("battleEffect2", null, false));
		return game;
	}

	/// <summary>Sets a public field of a script, as the editor's inspector does.</summary>
	static void Set(object script, string field, object value)
	{
		script.GetType().GetField(field).SetValue(script, value);
	}

	public static void BuildGame()
	{
		Game game = Build<Game>(false);
		game.imgs = new[] { new Sprite { name = "avatar_easy" }, new Sprite { name = "avatar_medium" }, new Sprite { name = "avatar_hard" } };
	}
}
