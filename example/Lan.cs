using UnityEngine;

/// <summary>
/// Mode lan: creates the Server and Client as the multiplayer menu would, then loads the LAN scene.
/// </summary>
public static class Lan
{
	/// <summary>"lan host PORT" or "lan join HOST PORT"; false for anything else.</summary>
	public static bool Start(string[] mode)
	{
		int port;
		bool host;
		if (!Host.Room(mode, out host, out port))
			return false;
		if (host)
			new GameObject("Server").AddComponent<Server>().StartServer(port);
		Client client = new GameObject("Client").AddComponent<Client>();
		client.isHost = host;
		if (!client.ConnectToServer(host ? "127.0.0.1" : mode[2], port))
			return false;
		Engine.Scenes["lan"] = () => Scene.Build<GameLanWifi>(true);
		Engine.LoadScene("lan");
		Host.network = true;
		return true;
	}
}
