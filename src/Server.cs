using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;


/// <summary>
/// The LAN game's relay: listens on every address, and each frame sends every whole line that a
/// client wrote to all clients, the sender included, so both boards apply moves in the same order.
/// </summary>
public class Server : MonoBehaviour
{
	TcpListener listener;
	// Each client with the bytes it sent after its last whole line.
	Dictionary<TcpClient, List<byte>> clients = new Dictionary<TcpClient, List<byte>> ();

	public void StartServer(int port){
		listener = new TcpListener (IPAddress.Any, port);
		listener.Start ();
		DontDestroyOnLoad (gameObject);
		Debug.Log ("Server started on port " + port);
	}

	void Update(){
		if (listener == null) {
			return;
		}
		while (listener.Pending ()) {
			clients.Add (listener.AcceptTcpClient (), new List<byte> ());
		}

		foreach (TcpClient c in clients.Keys.ToList ()) {
			List<byte> pending = clients [c];
			try {
				// Readable with nothing to read means the client has closed.
				if (c.Client.Poll (0, SelectMode.SelectRead) && c.Available == 0) {
					throw new IOException ();
				}
				NetworkStream stream = c.GetStream ();
				while (stream.DataAvailable) {
					byte[] bytes = new byte[c.Available];
					pending.AddRange (bytes.Take (stream.Read (bytes, 0, bytes.Length)));
				}
			} catch (IOException) {
				c.Close ();
				clients.Remove (c);
				continue;
			}

			int end;
			while ((end = pending.IndexOf ((byte)'\n')) >= 0) {
				byte[] line = pending.GetRange (0, end + 1).ToArray ();
				pending.RemoveRange (0, end + 1);
				Broadcast (line);
			}
		}
	}

	void Broadcast(byte[] line){
		foreach (TcpClient c in clients.Keys) {
			try {
				c.GetStream ().Write (line, 0, line.Length);
			} catch (IOException) {
				// A client that has gone is dropped when its read fails.
			}
		}
	}

	void OnDestroy(){
		foreach (TcpClient c in clients.Keys) {
			c.Close ();
		}
		clients.Clear ();
		if (listener != null) {
			listener.Stop ();
		}
	}
}
