using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mode pun: stands in for the online lobby that is not in this code. It opens or joins the room,
/// names the player, sets the custom properties that PUNChessManager reads, then loads its scene.
/// </summary>
public static class Pun
{
	public static bool Start(string[] mode)
	{
		int port;
		bool host;
		if (!Host.Room(mode, out host, out port))
			return false;
		PhotonNetwork.player.name = host ? "Host" : "Guest";
		PhotonNetwork.player.customProperties["side"] = host ? 0 : 1;
		PhotonNetwork.player.customProperties["firstmove"] = host;
		if (host) {
			Console.WriteLine("waiting for the other player on port " + port + "...");
			PhotonNetwork.OpenRoom(port);
		} else {
			PhotonNetwork.JoinRoom(mode[2], port);
		}
		Engine.Scenes["pun"] = Build;
		Engine.LoadScene("pun");
		Host.network = true;
		return true;
	}

	public static void Build()
	{
		PUNChessManager game = Scene.Build<PUNChessManager>(true);
		game.gameObject.AddComponent<PhotonView>();
		Transform canvas = GameObject.Find("Canvas").transform;
		game.imgThink = Scene.Make("Think", canvas, false).AddComponent<Image>();
		Scene.Make("Image", Scene.Make("Loading", canvas, false).transform).AddComponent<Image>();
	}
}
