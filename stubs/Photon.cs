// Stand-in for Photon PUN, whose cloud server cannot be had here: the room is a loopback TCP link between
// two copies of the program (one listens, the other connects; the listener is the master client). An RPC
// runs here at once and on the other side's PhotonView of the same viewID in its next frame. No lobby,
// no matchmaking, no server logic.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All }

public class PhotonPlayer
{
	public string name = "";
	public bool isMasterClient;
	public Hashtable customProperties = new Hashtable();
}

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
	}
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	public int viewID = 1;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.Send(new JObject { ["view"] = viewID, ["method"] = methodName, ["args"] = new JArray(parameters) });
		Invoke(methodName, parameters);
	}

	internal void Invoke(string methodName, object[] parameters)
	{
		foreach (Component c in gameObject.components.ToList())
		{
			MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC), true));
			if (m != null)
				m.Invoke(c, m.GetParameters().Select((p, i) => Convert.ChangeType(parameters[i], p.ParameterType)).ToArray());
		}
	}
}

public static class PhotonNetwork
{
	public static PhotonPlayer player = new PhotonPlayer { name = "Player", isMasterClient = true };
	static PhotonPlayer otherPlayer;
	static TcpClient link;
	static StreamWriter writer;
	static readonly ConcurrentQueue<JObject> received = new ConcurrentQueue<JObject>();

	/// <summary>Opens the room on a loopback port and waits for the other player; this side is the master client.</summary>
	public static void OpenRoom(int port)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		TcpClient client = listener.AcceptTcpClient();
		listener.Stop();
		player.isMasterClient = true;
		Connect(client);
	}

	/// <summary>Joins the room that the other player opened.</summary>
	public static void JoinRoom(string host, int port)
	{
		player.isMasterClient = false;
		Connect(new TcpClient(host, port));
	}

	static void Connect(TcpClient client)
	{
		link = client;
		writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
		writer.WriteLine(new JObject { ["player"] = player.name }.ToString(Newtonsoft.Json.Formatting.None));
		StreamReader reader = new StreamReader(client.GetStream());
		otherPlayer = new PhotonPlayer { name = (string)JObject.Parse(reader.ReadLine())["player"], isMasterClient = !player.isMasterClient };
		new Thread(() => {
			try {
				string line;
				while ((line = reader.ReadLine()) != null)
					received.Enqueue(JObject.Parse(line));
			} catch (IOException) { } catch (ObjectDisposedException) { }
			received.Enqueue(new JObject { ["left"] = true });
		}) { IsBackground = true }.Start();
		Engine.BeforeUpdate += Deliver;
	}

	internal static void Send(JObject message)
	{
		if (writer != null)
			writer.WriteLine(message.ToString(Newtonsoft.Json.Formatting.None));
	}

	/// <summary>Hands the messages that came on to their PhotonView, in order, once the scene holds it.</summary>
	static void Deliver()
	{
		JObject message;
		while (received.TryPeek(out message))
		{
			if (message["left"] != null)
			{
				if (link != null)
					foreach (Photon.PunBehaviour b in Engine.Components<Photon.PunBehaviour>())
						b.OnPhotonPlayerDisconnected(otherPlayer);
				LeaveRoom();
			}
			else
			{
				PhotonView view = Engine.Components<PhotonView>().FirstOrDefault(v => v.viewID == (int)message["view"]);
				if (view == null)
					return;
				view.Invoke((string)message["method"], ((JArray)message["args"]).Select(a => ((JValue)a).Value).ToArray());
			}
			received.TryDequeue(out message);
		}
	}

	public static void LeaveRoom()
	{
		if (link != null)
			link.Close();
		link = null;
		writer = null;
	}

	public static void LoadLevel(string levelName) { Engine.LoadScene(levelName); }
}
