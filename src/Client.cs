using UnityEngine;
using System.IO;
using System.Net.Sockets;
using System.Text;


/// <summary>
/// A player's link to the Server: sends one line at a time, and each frame hands the relayed lines
/// to GameLanWifi ("CMOV|x1|y1|x2|y2" a move, "CMSG|text" a chat message).
/// </summary>
public class Client : MonoBehaviour
{
	public bool isHost;

	TcpClient socket;
	NetworkStream stream;
	Decoder decoder = Encoding.UTF8.GetDecoder ();
	// Text received after the last whole line.
	string buffer = "";

	public bool ConnectToServer(string host, int port){
		try {
			socket = new TcpClient (host, port);
		} catch (SocketException e) {
			Debug.Log ("Socket error: " + e.Message);
			socket = null;
			return false;
		}
		stream = socket.GetStream ();
		DontDestroyOnLoad (gameObject);
		return true;
	}

	public void Send(string data){
		if (socket == null) {
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes (data + "\n");
		try {
			stream.Write (bytes, 0, bytes.Length);
		} catch (IOException) {
			ConnectionLost ();
		}
	}

	void Update(){
		// Lines wait in the socket until the game screen is there to take them.
		if (socket == null || !GameLanWifi.Instance) {
			return;
		}
		try {
			// Readable with nothing to read means the server has closed.
			if (socket.Client.Poll (0, SelectMode.SelectRead) && socket.Available == 0) {
				throw new IOException ();
			}
			while (stream.DataAvailable) {
				byte[] bytes = new byte[socket.Available];
				int n = stream.Read (bytes, 0, bytes.Length);
				char[] chars = new char[decoder.GetCharCount (bytes, 0, n)];
				buffer += new string (chars, 0, decoder.GetChars (bytes, 0, n, chars, 0));
			}
		} catch (IOException) {
			ConnectionLost ();
			return;
		}

		int end;
		while ((end = buffer.IndexOf ('\n')) >= 0) {
			string line = buffer.Substring (0, end);
			buffer = buffer.Substring (end + 1);
			OnIncomingData (line);
		}
	}

	void OnIncomingData(string data){
		string[] parts = data.Split ('|');
		if (parts [0] == "CMOV" && parts.Length == 5) {
			GameLanWifi.Instance.TryMove (int.Parse (parts [1]), int.Parse (parts [2]), int.Parse (parts [3]), int.Parse (parts [4]));
		} else if (parts [0] == "CMSG") {
			GameLanWifi.Instance.ChatMessage (data.Substring (data.IndexOf ('|') + 1));
		}
	}

	void ConnectionLost(){
		CloseSocket ();
		GameLanWifi.Instance.showToast ("Lost connection to the server");
	}

	void CloseSocket(){
		if (socket != null) {
			socket.Close ();
			socket = null;
		}
	}

	void OnDestroy(){
		CloseSocket ();
	}
}
