/*
 * Runs the peer-to-peer link of the two-player modes over one UDP socket. Start binds it on
 * localIp and the port PlayerP2PNet gives. Each Update drains every waiting datagram: replies from
 * the match server go to GameFindPublicMatchFound, and all others go to
 * PlayerP2PNet.GameClientMsgAdd with the sender's client id, which is -1 for a stranger. Peers
 * live in clientList and clientInfos, two lists kept aligned by client id, which
 * GameAddClientClear, GameJoinRoom and GameFindPublicMatchFound rebuild. A private room is hosted
 * by GameCreateRoom and joined by GameJoinRoom with a "010" hello; a public match asks the match
 * server with "find" every 3 seconds until paired.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class LuckyP2PNet : MonoBehaviour
{
	public static LuckyP2PNet instance;
	/// <summary>
	/// Unix seconds, refreshed in Awake and each Update; used as the last-heard time of each
	/// client.
	/// </summary>
	public static int timeStamp = 0;

	// Settings: the address that friends reach us at, and the match server's.
	public string localIp = "127.0.0.1";
	public string matchServerIp = "127.0.0.1";
	public int matchServerPort = 7000;
	public int scoketPort = 7001;

	public bool gameServerIsStarted = false;
	// 1 once the socket is bound, -1 when binding failed.
	public int gameMatchServerStatus = 0;
	// 0 public match, 1 private room.
	public int gameMatchType = 0;
	public int gameMatchPrivateStatus = 0;
	public string gameMatchOneHash = string.Empty;
	public bool gameFindingGameServer = false;
	public bool privateGameIsHost = false;

	// Side by side, index = client id.
	public List<EndPoint> clientList = new List<EndPoint>();
	public List<PlayerP2PNetGameClientInfo> clientInfos = new List<PlayerP2PNetGameClientInfo>();
	/// <summary>
	/// Own index in both lists: 0 for a host or after a reset, 1 after joining a room, and the own
	/// position in the reply for a public match.
	/// </summary>
	public int clientSelfId = 0;

	Socket gameSocket;
	byte[] gameSocketBuffer = new byte[2048];
	float gameFindPublicMatchTime = 0f;

	void Awake ()
	{
		instance = this;
		// Set here as well, so clients added before the first Update already get a time.
		timeStamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
	}

	void Start () {
		StartCoroutine (GameServerStart ());
	}

	/// <summary>
	/// Does all its work before the first yield and does nothing once a bind has succeeded. On a
	/// bind failure the socket is dropped and the status becomes -1; Update then returns at once
	/// and SocketSend sends nothing. Either way the client list is reset to self only.
	/// </summary>
	public IEnumerator GameServerStart () {
		if (gameServerIsStarted == false) {
			if (gameSocket != null) {
				gameSocket.Close ();
			}
			try {
				gameSocket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				gameSocket.Bind (new IPEndPoint (IPAddress.Parse (localIp), PlayerP2PNet.instance.P2PGetPort ()));
				gameServerIsStarted = true;
				gameMatchServerStatus = 1;
			} catch (SocketException) {
				gameSocket.Close ();
				gameSocket = null;
				gameMatchServerStatus = -1;
			}
			GameAddClientClear ();
		}
		yield return null;
	}

	public void GameServerIsDown () {
		GlobalHelper.PopMsg ("Game Server Is Down, Port: " + PlayerP2PNet.instance.P2PGetPort ().ToString ());
	}

	void Update () {
		timeStamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
		if (gameSocket == null) {
			return;
		}
		// Reads until no bytes wait, so every datagram that arrived since the last frame is
		// handled in this one.
		while (gameSocket.Available > 0) {
			EndPoint mFrom = new IPEndPoint (IPAddress.Any, 0);
			int mLength;
			try {
				mLength = gameSocket.ReceiveFrom (gameSocketBuffer, ref mFrom);
			} catch (SocketException) {
				continue;
			}
			string mText = Encoding.UTF8.GetString (gameSocketBuffer, 0, mLength);
			if (mFrom.Equals (GameMatchServerEndPoint ())) {
				GameFindPublicMatchFound (mText);
				continue;
			}
			int mClientId = clientList.IndexOf (mFrom);
			// A host adds an unknown sender whose message opens with the "010" hello, under the
			// address and port it was seen from; the first joiner gets id 1, matching the joiner's
			// own list, where the host is 0 and the joiner 1.
			if (mClientId == -1 && privateGameIsHost && mText.StartsWith ("010")) {
				IPEndPoint mFromIp = (IPEndPoint)mFrom;
				GameAddClient (mFromIp.Address.ToString () + "," + mFromIp.Port.ToString ());
				mClientId = clientList.Count - 1;
			}
			if (mClientId > -1) {
				clientInfos [mClientId].activeTime = timeStamp;
			}
			// Strangers are still passed on, with id -1, for PlayerP2PNet to handle.
			PlayerP2PNet.instance.GameClientMsgAdd (mText, mClientId);
		}
		// gameStatus 0 means no match yet; GameFindPublicMatch sets the next retry 3 seconds
		// ahead.
		if (gameFindingGameServer && PlayerP2PNet.gameStatus == 0f && Time.time >= gameFindPublicMatchTime) {
			GameFindPublicMatch ();
		}
	}

	// SEND
	public void SocketSend (string mText) {
		// Broadcasts by id; the per-client overload skips the own id.
		for (int i = 0; i < clientList.Count; i ++) {
			SocketSend (mText, i);
		}
	}
	public void SocketSend (string mText, int mClientId) {
		// Returns without sending when there is no socket, for the own id, and for an id out of
		// range such as the -1 of a stranger.
		if (gameSocket == null || mClientId == clientSelfId || mClientId < 0 || mClientId >= clientList.Count) {
			return;
		}
		byte[] mBytes = Encoding.UTF8.GetBytes (mText);
		gameSocket.SendTo (mBytes, clientList [mClientId]);
	}

	// CLIENTS
	public void GameAddClient (string mClientIp) {
		string[] mDataParts = mClientIp.Split (',');
		clientList.Add (new IPEndPoint (IPAddress.Parse (mDataParts [0]), int.Parse (mDataParts [1])));
		PlayerP2PNetGameClientInfo gameClientInfo = new PlayerP2PNetGameClientInfo ();
		gameClientInfo.clientId = clientInfos.Count;
		gameClientInfo.clientIp = mClientIp;
		gameClientInfo.activeTime = timeStamp;
		clientInfos.Add (gameClientInfo);
	}
	public void GameAddClientClear () {
		clientList.Clear ();
		clientInfos.Clear ();
		// After a reset the own entry is always id 0.
		GameAddClient (GameSelfIp ());
		clientSelfId = 0;
		clientInfos [0].userName = PlayerP2PNet.GameUserNameReplace (PlayerP2PNet.instance.privateGameUserName.text);
	}
	string GameSelfIp () {
		return localIp + "," + PlayerP2PNet.instance.P2PGetPort ().ToString ();
	}
	/// <summary>
	/// The own name is answered locally in the same "type,name" form that a peer sends back to the
	/// "004" request.
	/// </summary>
	public void GameGetClientUserNameByID (int mClientId) {
		if (mClientId == clientSelfId) {
			PlayerP2PNet.instance.GameClientMsgParseUserName ("0," + PlayerP2PNet.GameUserNameReplace (PlayerP2PNet.instance.privateGameUserName.text), mClientId);
		} else {
			SocketSend ("004", mClientId);
		}
	}
	public void GameAddClientUserNameByID (int mClientId, string mData) {
		string[] mDataParts = mData.Split (',');
		// "0,Ann" gives type 0 and name "Ann"; only the part of the name before any further comma
		// is kept.
		clientInfos [mClientId].userNameType = int.Parse (mDataParts [0]);
		clientInfos [mClientId].userName = mDataParts [1];
		GameRoomPlayerUpdate ();
	}
	void GameRoomPlayerUpdate () {
		string mText = string.Empty;
		for (int i = 0; i < clientInfos.Count; i ++) {
			// Clients marked -10 by a quit are left out; the others are listed one name a line.
			if (clientInfos [i].status > -10) {
				mText += clientInfos [i].getUserName () + "\n";
			}
		}
		PlayerP2PNet.instance.privateGameCreateRoomPlayerText.text = mText;
	}

	// PRIVATE ROOM: its ID is the host's "ip,port".
	public void GameCreateRoom () {
		GameAddClientClear ();
		privateGameIsHost = true;
		PlayerP2PNet.instance.privateGameCreateRoomIDText.text = GameSelfIp ();
		GameRoomPlayerUpdate ();
		PlayerP2PNet.instance.PrivateGameWillStart ();
	}
	public void GameJoinRoom () {
		string mRoomId = PlayerP2PNet.instance.privateGameRoomId.text.Trim ();
		privateGameIsHost = false;
		clientList.Clear ();
		clientInfos.Clear ();
		// The host is entered as id 0 and self as id 1; the room ID must be "ip,port" or
		// GameAddClient throws.
		GameAddClient (mRoomId);
		GameAddClient (GameSelfIp ());
		clientSelfId = 1;
		PlayerP2PNet.instance.privateGameJoinRoomIDText.text = mRoomId;
		PlayerP2PNet.instance.PrivateGameWillStart ();
		// The "010" prefix of this hello is what makes the host's Update add this sender.
		SocketSend ("010" + "0," + PlayerP2PNet.GameUserNameReplace (PlayerP2PNet.instance.privateGameUserName.text), 0);
	}
	// The host tells the clients who is in the room, the receiver's own entry marked ",1".
	public void GameGetRoomInfo () {
		for (int i = 0; i < clientList.Count; i ++) {
			if (i != clientSelfId) {
				GameGetRoomInfo (i);
			}
		}
	}
	public void GameGetRoomInfo (int mClientId) {
		// Only in the room, not once a game counts down or runs: the "011" branch resets the players' status.
		if (PlayerP2PNet.gameStatus != 0f) {
			return;
		}
		string mInfo = string.Empty;
		for (int i = 0; i < clientInfos.Count; i ++) {
			mInfo += (i > 0 ? "|" : string.Empty) + clientInfos [i].clientIp + (i == mClientId ? ",1" : string.Empty);
		}
		SocketSend ("011" + mInfo, mClientId);
	}
	public void GameQuitRoom (int mClientId) {
		// Leaving oneself tells every peer "-10" and resets to self only. Another client who quits
		// is only marked -10 and stays in the lists, so later ids do not shift.
		if (mClientId == clientSelfId) {
			SocketSend ("-10");
			privateGameIsHost = false;
			GameAddClientClear ();
		} else {
			clientInfos [mClientId].status = -10;
		}
		GameRoomPlayerUpdate ();
	}

	// PUBLIC MATCH: the match server pairs the two latest players asking.
	EndPoint GameMatchServerEndPoint () {
		return new IPEndPoint (IPAddress.Parse (matchServerIp), matchServerPort);
	}
	public void GameFindPublicMatch () {
		// The next retry time is set even without a socket, so polling goes on every 3 seconds.
		gameFindPublicMatchTime = Time.time + 3f;
		if (gameSocket != null) {
			gameSocket.SendTo (Encoding.UTF8.GetBytes ("find"), GameMatchServerEndPoint ());
		}
	}
	// "match" and both players' "ip,port" joined by '|', in the same order for both.
	void GameFindPublicMatchFound (string mText) {
		if (!mText.StartsWith ("match") || !gameFindingGameServer || PlayerP2PNet.gameStatus != 0f) {
			return;
		}
		string[] infos = mText.Substring (5).Split ('|');
		clientList.Clear ();
		clientInfos.Clear ();
		for (int i = 0; i < infos.Length; i ++) {
			GameAddClient (infos [i]);
			if (infos [i] == GameSelfIp ()) {
				clientSelfId = i;
			}
		}
		// A non-zero status stops further "find" requests and makes later match replies be
		// ignored.
		PlayerP2PNet.gameStatus = 10f;
		// Only the first player in the list sends "190A", so exactly one side opens the exchange.
		if (clientSelfId == 0) {
			SocketSend ("190A");
		}
	}
	public void GameFindPublicMatchDone () {
		// The shared hash and gameIsRunning = -1 are set before GameStart; the other side is then
		// told this player's stickNowId.
		PlayerController.instance.gameMode0Hash = gameMatchOneHash;
		MainController.instance.gameIsRunning = -1;
		PlayerController.instance.GameStart ();
		SocketSend ("100" + PlayerController.instance.stickNowId.ToString ());
		PlayerP2PNet.gameStatus = 5f;
	}
}
