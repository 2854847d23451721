/*
 * Runs the local player's side of a peer-to-peer match. It saves the port and user name, sends the
 * local stick position to peers, queues incoming peer messages and hands each one to a handler
 * chosen by its three-character type prefix. It also decides win or loss by comparing scores.
 * Sockets, the client list (clientInfos), clientSelfId and gameMatchType all live on
 * LuckyP2PNet.instance, which this class reads and changes. The static gameStatus is both a state
 * and a timer: 0 is idle, 1 is running, 2 to 8 counts down to the start, and above 8 counts down
 * the public-match handshake.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Honeti;
using DG.Tweening;

public class PlayerP2PNet : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so other scripts must not use it before this object has woken.
	/// </summary>
	public static PlayerP2PNet instance;

	public GameObject gameStartLoading;
	public GameObject game2PButton;
	public GameObject privateGamePanel;
	public GameObject publicGamePanel;
	/// <summary>
	/// Score of the opponent in a public match, taken from its "110" messages.
	/// </summary>
	public int gamePlayerScore = 0;
	public Text gamePlayerScoreText;
	public Text gameOverText;
	public Text privateGameWinnerText;
	public Text privateGameInfoText;
	public InputField privateGameRoomId;
	public InputField privateGameUserName;
	public static string privateGameUserNameSaveKey = "P2PUserName";
	public Text privateGameCreateRoomIDText;
	public Text privateGameCreateRoomPlayerText;
	public Text privateGameJoinRoomIDText;
	/// <summary>
	/// 0 means this player lost and 1 means this player won; GameOver reads it to pick the text and
	/// the outgoing message.
	/// </summary>
	public int gameOverType = 0;
	GameObject gamePlayerStick;
	Vector3 gamePlayerPos;
	Vector3 gamePlayerStartPos;
	/// <summary>
	/// Limits position sends to at most one every 0.03 seconds while a match runs.
	/// </summary>
	float gamePlayerPosTimer = 0f;
	/// <summary>
	/// Parallel to gameClientMsgClientList: the same index pairs a message with the id of the
	/// client that sent it.
	/// </summary>
	List<string> gameClientMsgList = new List<string>();
	List<int> gameClientMsgClientList = new List<int>();
	public InputField p2pPortInput;
	private static string p2pPortSaveKey = "P2PPort";
	/// <summary>
	/// Static, so it survives this instance being replaced; Update counts it down and the message
	/// handlers move it between states.
	/// </summary>
	public static float gameStatus = 0f;
	void Awake ()
	{
		instance = this;
	}

	void Start() {
		gameStartLoading.SetActive (false);

		// Text shorter than three characters leaves newPort at 0 and shows the popup; otherwise
		// the port is saved and the server is restarted on it.
		p2pPortInput.onEndEdit.AddListener (delegate(string mText) {
			bool ok = false;
			int newPort = 0;
			if (mText != null && mText.Length > 2) {
				newPort = int.Parse (mText);
			}
			if (newPort > 0) {
				ok = true;
				PlayerPrefs.SetInt (p2pPortSaveKey, int.Parse (mText));
				PlayerPrefs.Save ();
				LuckyP2PNet.instance.gameServerIsStarted = false;
				StartCoroutine(LuckyP2PNet.instance.GameServerStart ());
			}
			if (ok == false) {
				GlobalHelper.PopMsg ("Port Must Unique and != 0, like: " + LuckyP2PNet.instance.scoketPort.ToString ());
			}
		});
		p2pPortInput.text = P2PGetPort().ToString();
		privateGameUserName.text = PlayerPrefs.GetString (privateGameUserNameSaveKey);

		// When the platform user is authenticated, any edit is replaced by the platform name and
		// nothing is saved.
		privateGameUserName.onEndEdit.AddListener (delegate(string mText) {
			if (Social.localUser.authenticated) {
				privateGameUserName.text = Social.localUser.userName;
			} else {
				PlayerPrefs.SetString (privateGameUserNameSaveKey, mText);
				PlayerPrefs.Save ();
			}
		});

		gamePlayerStartPos = new Vector3 (0f, 1f, 0f);
	}

	void Update() {

		if (gamePlayerPosTimer <= 0f) {
			if (gameStatus == 1f && MainController.instance.gameIsRunning == 1 && PlayerController.instance.stickObject) {
				// The invariant culture keeps '.' as the decimal separator, so the receiver's
				// "120" handler can split on '_' and parse the numbers with the same culture.
				string ps = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_", PlayerController.instance.stickObject.transform.localPosition.x, 
					                       PlayerController.instance.stickObject.transform.localPosition.y,
					                       PlayerController.instance.stickObject.transform.localPosition.z);
				LuckyP2PNet.instance.SocketSend ("120" + ps);
				// Adding instead of assigning keeps any negative leftover, so the average send
				// interval stays near 0.03 seconds.
				gamePlayerPosTimer += 0.03f;
			}
		} else {
			gamePlayerPosTimer -= Time.deltaTime;
		}

		// Handshake timeout: from 10, about two seconds pass before the value falls to 8 or below;
		// the clients are then cleared and the search restarts.
		if (gameStatus > 8f) {
			gameStatus -= Time.deltaTime;
			if (gameStatus <= 8f) {
				gameStatus = 0f;
				LuckyP2PNet.instance.GameAddClientClear ();
				PublicFindGame ();
			}
		} else if (gameStatus > 2f) {
			gameStatus -= Time.deltaTime;
			if (gameStatus < 2f) {
				gameStatus = 2f;
			}
		}
		if (gameStatus == 2f) {
			PublicGameStart ();
		}

		// The two lists must have the same length. If they differ for five frames in a row, both
		// are thrown away.
		if (gameClientMsgList.Count > 0) {
			if (gameClientMsgList.Count == gameClientMsgClientList.Count) {
				for (int i = 0; i < gameClientMsgList.Count; i ++) {
					if (!instance || !LuckyP2PNet.instance) {
						break;
					}
					if (i >= gameClientMsgList.Count) {
						break;
					}
					if (i >= gameClientMsgClientList.Count) {
						break;
					}
					// Each coroutine keeps its own copy of the message and the id, so clearing the
					// lists right after the loop doesn't affect the coroutines that are already
					// started.
					StartCoroutine (GameClientMsgParse (gameClientMsgList [i], gameClientMsgClientList [i]));
				}
				GameClientMsgClear ();
				gameClientMsgListError = 0;
			} else {
				gameClientMsgListError ++;
				if (gameClientMsgListError >= 5) {
					GameClientMsgClear ();
					gameClientMsgListError = 0;
				}
			}
		}
	}

	public void GameP2PScoreUpdated(int mScore) {
		// Game P2P Updated
		if (PlayerController.instance.gameMode == 1) {
			// Broadcasts the new score and also stores it in this player's own clientInfos entry,
			// which GameScoreCompare sorts along with the peers.
			LuckyP2PNet.instance.SocketSend ("110" + mScore.ToString());
			LuckyP2PNet.instance.clientInfos [LuckyP2PNet.instance.clientSelfId].score = mScore;
			GameScoreCompare ();
		}
	}

	// PORT
	public int P2PGetPort() {
		// Falls back to LuckyP2PNet's scoketPort until a port has been saved.
		return PlayerPrefs.GetInt (p2pPortSaveKey, LuckyP2PNet.instance.scoketPort);
	}

	// USERNAME
	public static string GameUserNameReplace(string mString) {
		// Replaces the characters that act as separators in messages (',' in name data, '|'
		// between room entries, '_' is not among them) and the rich-text brackets with spaces, so
		// a name cannot break the wire format or the info text.
		return mString.Replace(',', ' ').Replace('<', ' ').Replace('>', ' ').Replace('#', ' ').Replace('&', ' ').Replace('|', ' ').Replace('.', ' ').Replace('\n', ' ').Replace('\r', ' ');
	}

	// Client Msg Parse
	public void GameClientMsgAdd(string mMsgData, int mClientId) {
		gameClientMsgList.Add (mMsgData);
		gameClientMsgClientList.Add (mClientId);
	}
	public void GameClientMsgClear() {
		gameClientMsgList.Clear ();
		gameClientMsgClientList.Clear ();
	}
	/// <summary>
	/// Expects "type,name", where type is 1 for an authenticated sender and 0 otherwise. Data with
	/// no comma, or an id past the client list, is ignored.
	/// </summary>
	public void GameClientMsgParseUserName(string mData, int mClientId) {
		if (mData != string.Empty) {
			if (mData.IndexOf (',') > -1) {
				if (mClientId < LuckyP2PNet.instance.clientInfos.Count) {
					LuckyP2PNet.instance.GameAddClientUserNameByID (mClientId, mData);
					string[] mDataParts = mData.Split (',');
					LuckyP2PNet.instance.clientInfos [mClientId].userNameType = int.Parse (mDataParts [0]);
					if (mDataParts [1] == null) {
						mDataParts [1] = string.Empty;
					}
					LuckyP2PNet.instance.clientInfos [mClientId].userName = mDataParts [1];
				}
			}
		}
	}
	/// <summary>
	/// Answers a "004" request. The name is cleaned first so that its only comma is the one after
	/// the type flag.
	/// </summary>
	void GameClientMsgSendUserName(int mClientId) {
		string mUserName = GameUserNameReplace (privateGameUserName.text);
		if (Social.localUser.authenticated) {
			mUserName = "1," + mUserName;
		} else {
			mUserName = "0," + mUserName;
		}
		LuckyP2PNet.instance.SocketSend ("003" + mUserName, mClientId);
	}


	IEnumerator GameClientMsgParse(string mMsgData, int mClientId) {
		// Waiting one frame before parsing means the handlers run outside the Update loop that
		// started them.
		yield return null;
		string mDataType = "000";
		string mData = string.Empty;

		// The first three characters are the type and the rest is the data. A message shorter than
		// three characters keeps type "000" and is dropped.
		if (mMsgData.Length >= 3) {
			mDataType = mMsgData.Substring (0, 3);
			if (mMsgData.Length > 3) {
				mData = mMsgData.Substring (3);
			}
		}

		// Unknown senders and ids past the client list stop here, so every later branch can index
		// clientInfos[mClientId].
		if (mClientId == -1) {
			yield break;
		} else if (mDataType == "000") {
			yield break;
		} else if (mClientId >= LuckyP2PNet.instance.clientInfos.Count) {
			yield break;
		} else if (mDataType == "001") {
			if (LuckyP2PNet.instance.clientSelfId == 0) {
				// Only the host (id 0) answers: it echoes the sender's timestamp and adds the
				// seconds left until its own gameWillStartTime, to five decimals.
				LuckyP2PNet.instance.SocketSend ("002" + mData + "," + string.Format (CultureInfo.InvariantCulture, "{0:F5}", gameWillStartTime - Time.time), mClientId);
			}
			yield break;
		} else if (mDataType == "002") {
			if (LuckyP2PNet.instance.clientSelfId != 0) {
				if (gameWillStartTimeChecked == 0f) {
					string[] mDataParts = mData.Split (',');
					float mTimeSender = float.Parse (mDataParts [0], CultureInfo.InvariantCulture);
					float mTimeOffset = float.Parse (mDataParts [1], CultureInfo.InvariantCulture);
					// Half the round trip is subtracted. For example, a request sent at 10.0 that
					// is answered at 10.2 with an offset of 2.5 gives 2.4, so gameStatus becomes
					// 4.4 and reaches 2 in 2.4 seconds.
					mTimeOffset -= (Time.time - mTimeSender)/2f;

					// The countdown is only adjusted while one is running, but the checked flag is
					// set anyway, so later replies are ignored.
					if (gameStatus > 2f) {
						gameStatus = mTimeOffset + 2f;
						if (gameStatus <= 2f) {
							gameStatus = 2f;
						}
						gameWillStartTime = mTimeOffset + Time.time;
					}
					gameWillStartTimeChecked = 1f;
				}
			}
			yield break;
		} else if (mDataType == "003") {
			GameClientMsgParseUserName (mData, mClientId);
			yield break;
		} else if (mDataType == "004") {
			GameClientMsgSendUserName (mClientId);
			yield break;
		} else if (mDataType == "-10") {
			// QUIT
			LuckyP2PNet.instance.GameQuitRoom (mClientId);
			yield break;
		} else if (mDataType == "010") {
			// send client, and get user name
			if (gameStatus == 0f && LuckyP2PNet.instance.gameMatchType == 1 && PlayerController.instance.gameMode == 1) {
				GameClientMsgParseUserName (mData, mClientId);
				LuckyP2PNet.instance.GameGetRoomInfo (mClientId);
			} else {
				LuckyP2PNet.instance.SocketSend ("000", mClientId);
			}
			yield break;
		} else if (mDataType == "011") {
			// From Server Respone
			if (LuckyP2PNet.instance.privateGameIsHost == false) {
				if (LuckyP2PNet.instance.gameMatchType == 1 && PlayerController.instance.gameMode == 1) {
					// The host's room list has entries separated by '|', each "ip,port" plus ",1"
					// on the entry that belongs to the receiver. The index counts only entries
					// that contain a comma and becomes the client id.
					string[] infos = mData.Split ('|');
					int tmpClientId = 0;
					for (int i = 0; i < infos.Length; i ++) {
						if (infos [i].IndexOf (',') > -1) {
							string[] mDataParts = infos [i].Split (',');
							if (mDataParts.Length > 2) {
								if (mDataParts [2] == "1") {
									// The ",1" marker tells this client its own id, and it is
									// removed so the stored address matches the host's form.
									LuckyP2PNet.instance.clientSelfId = tmpClientId;
									infos [i] = mDataParts [0] + "," + mDataParts [1];
								}
							}
							if (LuckyP2PNet.instance.clientInfos.Count <= tmpClientId) {
								LuckyP2PNet.instance.GameAddClient (infos [i]);
							} else {
								PlayerP2PNetGameClientInfo gameClientInfo = LuckyP2PNet.instance.clientInfos [tmpClientId];
								// When a slot now holds a different address, its endpoint is
								// replaced and its name is reset to "#" until the name is fetched
								// again.
								if (gameClientInfo.clientIp != infos [i]) {
									LuckyP2PNet.instance.clientList [tmpClientId] = new IPEndPoint (IPAddress.Parse (mDataParts [0]), int.Parse (mDataParts[1]));
									gameClientInfo.clientId = tmpClientId;
									gameClientInfo.clientIp = infos [i];
									gameClientInfo.userName = "#";
								}
								// Update Status
								gameClientInfo.status = 0;
							}
							tmpClientId ++;
						}
					}
					for (int i = 0; i < LuckyP2PNet.instance.clientInfos.Count; i ++) {
						if (i >= tmpClientId) {
							// Clients past the end of the list get status -10, which
							// PrivateGameUpdateInfo hides; the ones still listed are asked for
							// their names.
							LuckyP2PNet.instance.clientInfos [i].status = -10;
						} else {
							LuckyP2PNet.instance.GameGetClientUserNameByID (i);
						}
					}
					PrivateGameUpdateInfo ();
				}
			}
			yield break;
		} else if (mDataType == "100") {
			// A client's stick is created only once. Later "100" messages from the same client are
			// ignored.
			if (LuckyP2PNet.instance.clientInfos [mClientId].stickObject == false) {
				int mStickId = int.Parse (mData);
				// Ids outside 0 to 56 become 0. The resource number is the id plus one with no
				// padding, so id 4 loads "Butterfly_5".
				if (mStickId < 0 || mStickId > 56) {
					mStickId = 0;
				}
				GameObject itemParent = Instantiate (PlayerController.instance.stickPrefab);
				// Without its Rigidbody and BoxCollider the remote stick takes no part in physics,
				// and its position only follows "120" messages.
				Destroy (itemParent.GetComponent<Rigidbody> ());
				Destroy (itemParent.GetComponent<BoxCollider> ());

				GameObject item = Instantiate (Resources.Load<GameObject> ("Stick/Prefab/Butterfly_" + string.Format ("{0:D1}", mStickId + 1)));

				item.transform.SetParent (itemParent.transform.GetChild (0), false);
				itemParent.transform.SetParent (PlayerController.instance.groundParent.transform, false);
				itemParent.transform.localPosition = gamePlayerStartPos;
				LuckyP2PNet.instance.clientInfos [mClientId].stickObject = itemParent;
				if (LuckyP2PNet.instance.gameMatchType == 0) {
					gamePlayerStick = itemParent;
				}
			}
		} else if (mDataType == "101") {
			// Answers a peer that has no stick for this player yet by sending the current stick
			// id.
			LuckyP2PNet.instance.SocketSend ("100" + PlayerController.instance.stickNowId.ToString (), mClientId);
		} else if (mDataType == "110") {
			gamePlayerScore = int.Parse (mData);
			if (LuckyP2PNet.instance.gameMatchType == 0) {
				gamePlayerScoreText.text = string.Format ("{0:D1}", gamePlayerScore);
			}
			LuckyP2PNet.instance.clientInfos [mClientId].score = gamePlayerScore;
			GameScoreCompare ();
		} else if (mDataType == "120") {
			if (LuckyP2PNet.instance.clientInfos [mClientId].stickObject == false) {
				// Position data for a client with no stick yet becomes a "101" request; the
				// receiver's handler ignores the text after the type.
				LuckyP2PNet.instance.SocketSend ("101?", mClientId);
			} else {
				string[] tPos = mData.Split ('_');
				if (tPos.Length >= 3) {
					// Only x and z are used, and the height is fixed at 1.
					Vector3 mTPos = new Vector3 (float.Parse (tPos [0], CultureInfo.InvariantCulture), 1f, float.Parse (tPos [2], CultureInfo.InvariantCulture));
					if (LuckyP2PNet.instance.gameMatchType == 0) {
						gamePlayerPos = mTPos;
					}
					if (LuckyP2PNet.instance.clientInfos [mClientId].stickObject) {
						LuckyP2PNet.instance.clientInfos [mClientId].stickObject.transform.localPosition = mTPos;
					}
				}
			}
		} else if (mDataType == "200") {
			// A non-host client that is idle takes the host's level hash and starts its own
			// countdown.
			if (gameStatus == 0f && LuckyP2PNet.instance.privateGameIsHost == false) {
				PlayerController.instance.gameMode0Hash = mData;
				PrivateGameClientPrepareStart();
			}
		}
		// Messages that mean different things in public and private matches are handled after the
		// shared ones.
		if (LuckyP2PNet.instance.gameMatchType == 0) {
			if (mDataType == "190") {
				// "190" only counts during the handshake window, while gameStatus is above 8.
				if (gameStatus > 8f) {
					string mGameMatchOneHash = string.Empty;
					if (mData == "A") {
						if (LuckyP2PNet.instance.clientSelfId == 0) {
							// Both asked at once: the second player makes the hash, so ask it again.
							LuckyP2PNet.instance.SocketSend ("190A", mClientId);
							yield break;
						}
						// The player that is not id 0 makes the random hash and sends it, so both
						// sides end up with the same value; any data other than "A" is the peer's
						// hash.
						mGameMatchOneHash = UnityEngine.Random.Range (0, 987654321).ToString ();
						LuckyP2PNet.instance.SocketSend ("190" + mGameMatchOneHash, mClientId);
					} else {
						mGameMatchOneHash = mData;
					}
					gameStatus = 0f;
					LuckyP2PNet.instance.gameMatchOneHash = mGameMatchOneHash;
					LuckyP2PNet.instance.GameFindPublicMatchDone ();
				}
			} else if (mDataType == "099") {
				// In a public match "099" from the peer means the peer won, so this player loses;
				// "098" means the peer lost.
				gameOverType = 0;
				GameOverPlayerCall ();
			} else if (mDataType == "098") {
				gameOverType = 1;
				GameOverPlayerCall ();
			}

		} else if (LuckyP2PNet.instance.gameMatchType == 1) {
			if (mDataType == "099") {
				// In a private match a winner notice only updates the text, naming the sender.
				gameOverText.text = I18N.instance.getValue("^winner") + " " + LuckyP2PNet.instance.clientInfos[mClientId].getUserName();
				gameOverText.color = Color.white;
			} else if (mDataType == "098") {
				// Marks the sender as out. If it was the last one still alive, this player wins.
				LuckyP2PNet.instance.clientInfos [mClientId].status = -1;
				PrivateGameUpdateInfo ();
				if (GameOverOtherPlayerDead ()) {
					gameOverType = 1;
					GameOverPlayerCall ();
				}
			}
		}
	}
	/// <summary>
	/// Compares the local score with the others and ends the game when the gap is large enough.
	/// </summary>
	public void GameScoreCompare() {
		if (LuckyP2PNet.instance.gameMatchType == 1) {
			PrivateGameUpdateInfo ();
			if (PrivateGameClientInfoSortList.Count > 0) {
				// After sorting, the first entry is the best alive player. If that score is more
				// than 3 above ours, we lose: with ours at 10, a leader at 14 ends the game.
				if (PrivateGameClientInfoSortList[0].score > ScoreManager.instance.Score + 3) {
					gameOverType = 0;
					GameOverPlayerCall ();
				} else {
					int tLiveNow = 0;
					for (int i = 0; i < PrivateGameClientInfoSortList.Count; i++) {
						if (PrivateGameClientInfoSortList[i].clientId != LuckyP2PNet.instance.clientSelfId) {
							// Other players more than 5 below us are marked out: with ours at 10,
							// a player at 4 is out. When no other player is still alive, we win.
							if (PrivateGameClientInfoSortList[i].score < ScoreManager.instance.Score - 5) {
								PrivateGameClientInfoSortList[i].status = -1;
							}
							if (PrivateGameClientInfoSortList[i].status > 0) {
								tLiveNow ++;
							}
						}
					}
					if (tLiveNow == 0) {
						gameOverType = 1;
						GameOverPlayerCall ();
					}
				}
			}
		} else {
			// In a public match, a gap of more than 3 either way decides: ours 7 against 11 is a
			// loss, ours 11 against 7 is a win.
			if (gamePlayerScore > ScoreManager.instance.Score + 3) {
				gameOverType = 0;
				GameOverPlayerCall ();
			} else if (gamePlayerScore < ScoreManager.instance.Score - 3) {
				gameOverType = 1;
				GameOverPlayerCall ();
			}
		}
	}




	// Public
	public void PublicFindGame() {
		// A negative server status reports the server as down. Below 1 the server coroutine is
		// started, and its part up to the first yield runs inside StartCoroutine, so the status is
		// checked again.
		if (LuckyP2PNet.instance.gameMatchServerStatus < 0) {
			LuckyP2PNet.instance.GameServerIsDown ();
			return;
		} else {
			if (LuckyP2PNet.instance.gameMatchServerStatus < 1) {
				StartCoroutine (LuckyP2PNet.instance.GameServerStart ());
				if (LuckyP2PNet.instance.gameMatchServerStatus < 1) {
					return;
				}
			}
		}
		gameWillStartTime = 0f;
		gameWillStartTimeChecked = 0f;
		GameClientMsgClear ();
		LuckyP2PNet.instance.gameFindingGameServer = true;

		LuckyP2PNet.instance.gameMatchType = 0;

		game2PButton.SetActive (true);
		gameStartLoading.SetActive (true);
		gameStatus = 0f;
		PlayerController.instance.gameMode = 1;
		gameOverText.gameObject.SetActive (false);
		privateGamePanel.SetActive (false);
		publicGamePanel.SetActive (true);

		gamePlayerPos = new Vector3 (0f, 1f, 0f);
		gamePlayerScore = 0;
		gamePlayerScoreText.text = "0";
		gameOverType = 0;
		PlayerController.instance.GameStart ();
		// If the other known client was active within 30 of LuckyP2PNet.timeStamp, the handshake
		// starts with a broadcast "190A" and a gameStatus of 10. Otherwise a new match is searched
		// for.
		if (LuckyP2PNet.instance.clientInfos.Count > 1) {
			int tOtherId = 0;
			// With two clients, the other one's id is whichever of 0 and 1 is not ours.
			if (LuckyP2PNet.instance.clientSelfId == 0) {
				tOtherId = 1;
			}
			if (LuckyP2PNet.instance.clientInfos [tOtherId].activeTime > LuckyP2PNet.timeStamp - 30) {
				gameStatus = 10f;
				LuckyP2PNet.instance.SocketSend ("190A");
			}
		}
		if (gameStatus == 0f) {
			LuckyP2PNet.instance.GameFindPublicMatch ();
		}
	}

	/// <summary>
	/// Moves from the countdown into play: gameStatus 1 turns on the position sends in Update.
	/// </summary>
	public void PublicGameStart() {
		MainController.instance.gameIsRunning = 1;
		gameStatus = 1f;
		gameOverType = 0;
		MainController.instance.GamePrepareShow (11);
		game2PButton.SetActive (false);
		gameStartLoading.SetActive (false);
		gameOverText.gameObject.SetActive (false);
		LuckyP2PNet.instance.gameFindingGameServer = false;
		gamePlayerPosTimer = 0f;

		// Music changes only when sound is on. Type 1 keeps the begin music if music is already
		// playing; any other positive type switches to the game music.
		if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0) {
			if (SoundManager.instance.soundMusicType == 1) {
				if (!SoundManager.instance.IsMusicOn ()) {
					SoundManager.instance.Stop ();
					SoundManager.instance.PlayMusic (SoundManager.instance.beginMusic, true);
				}
			} else {
				SoundManager.instance.Stop ();
				SoundManager.instance.PlayMusic (SoundManager.instance.gameMusic, true);
			}
		}
	}


	// Random Private Game
	int PrivateGameClientInfoSortCompare(PlayerP2PNetGameClientInfo mInfo, PlayerP2PNetGameClientInfo mInfo2) {
		// Adding 10000 for a live status sorts all live players above the ones that are out, then
		// by score from highest to lowest.
		int mS = mInfo.score;
		int mS2 = mInfo2.score;
		if (mInfo.status > 0) {
			mS += 10000;
		}
		if (mInfo2.status > 0) {
			mS2 += 10000;
		}
		return mS2.CompareTo (mS);
	}
	List<PlayerP2PNetGameClientInfo> PrivateGameClientInfoSortList = new List<PlayerP2PNetGameClientInfo>();
	/// <summary>
	/// Rebuilds the sorted list that GameScoreCompare reads, so it must run before that list is
	/// used.
	/// </summary>
	void PrivateGameUpdateInfo() {
		PrivateGameClientInfoSortList.Clear ();
		for (int i = 0; i < LuckyP2PNet.instance.clientInfos.Count; i ++) {
			PrivateGameClientInfoSortList.Add (LuckyP2PNet.instance.clientInfos [i]);
		}
		PrivateGameClientInfoSortList.Sort (PrivateGameClientInfoSortCompare);
		if (privateGameInfoText) {
			privateGameInfoText.text = string.Empty;
			for (int i = 0; i < PrivateGameClientInfoSortList.Count; i ++) {
				// Clients removed from the room (status -10) are left out. Players who are out or
				// not started are shown small and in black.
				if (PrivateGameClientInfoSortList [i].status < -9) {
					continue;
				}
				string tTextNow = PrivateGameClientInfoSortList [i].getUserName () + " (" + PrivateGameClientInfoSortList[i].score.ToString() + ")";
				if (PrivateGameClientInfoSortList [i].status < 1) {
					tTextNow = "<size=30><color=black>" + tTextNow + "</color></size>";
				}
				privateGameInfoText.text += tTextNow + "\n";
			}
		}
	}

	/// <summary>
	/// Switches to private-match mode and its panel, with the game stopped at gameStatus 0.
	/// </summary>
	void PrivateGameStartUILoad() {
		LuckyP2PNet.instance.gameFindingGameServer = false;
		LuckyP2PNet.instance.gameMatchType = 1;
		game2PButton.SetActive (true);
		gameStartLoading.SetActive (true);
		gameStatus = 0f;
		PlayerController.instance.gameMode = 1;
		gameOverText.gameObject.SetActive (false);
		privateGamePanel.SetActive (true);
		publicGamePanel.SetActive (false);
		PrivateGameUpdateInfo ();
		gameOverType = 0;
	}
	void PrivateGameStarting() {
		for (int i = 0; i < LuckyP2PNet.instance.clientInfos.Count; i ++) {
			// Every client starts the round alive with a score of 0.
			LuckyP2PNet.instance.clientInfos [i].status = 1;
			LuckyP2PNet.instance.clientInfos [i].score = 0;
		}
		game2PButton.SetActive (false);
		PrivateGameUpdateInfo ();
	}
	public void PrivateGameWillStart() {
		// The sync fields are cleared so the first "002" reply of the new round is accepted.
		gameWillStartTime = 0f;
		gameWillStartTimeChecked = 0f;
		PrivateGameStartUILoad ();
		PlayerController.instance.GameStart ();
	}
	/// <summary>
	/// Host's start moment in Time.time, used to answer "001" requests.
	/// </summary>
	public float gameWillStartTime = 0f;
	/// <summary>
	/// 0 until the first "002" reply has been applied, then 1.
	/// </summary>
	public float gameWillStartTimeChecked = 0f;

	/// <summary>
	/// Number of frames in a row where the two message lists had different lengths.
	/// </summary>
	int gameClientMsgListError = 0;

	public int privateGameTotal = 0;
	public int privateGameWinTotal = 0;

	/// <summary>
	/// Client side of a private start. The guard stops a second start while a countdown or game is
	/// running.
	/// </summary>
	public void PrivateGameClientPrepareStart() {
		//Client
		if (gameStatus > 0f) {
			return;
		}
		LuckyP2PNet.instance.gameMatchPrivateStatus = 0;
		gameWillStartTimeChecked = 0f;

		LuckyP2PNet.instance.SocketSend ("000");
		// Three "001" requests go to the host (client 0) at 0.2, 0.8 and 1.4 seconds. Each is
		// skipped once a reply has set the checked flag. The empty tweens serve only as timers on
		// the fixed update.
		for (int i = 0; i < 3; i ++) {
			DOTween.To (delegate(float mPercent) { }, 0f, 1f, 0.6f * i + 0.2f)
				.OnComplete(() => {
					if (gameWillStartTimeChecked == 0f) {
						LuckyP2PNet.instance.SocketSend ("001" + string.Format (CultureInfo.InvariantCulture, "{0:F5}", Time.time), 0);
					}
				}).SetUpdate(UpdateType.Fixed);
		}
		DOTween.To (delegate(float mPercent) { }, 0f, 1f, 1.6f)
			.OnComplete(() => {
				LuckyP2PNet.instance.SocketSend ("100" + PlayerController.instance.stickNowId.ToString ());
			}).SetUpdate(UpdateType.Fixed);
		// Starting
		gameStatus = 5f;
		MainController.instance.gameIsRunning = -1;
		PlayerController.instance.GameStart ();
		PrivateGameStarting ();
	}
	/// <summary>
	/// Host side of a private start; it only runs while idle and when this player is the host.
	/// </summary>
	public void PrivateGamePrepareStart() {
		//Server
		if (gameStatus > 0f || LuckyP2PNet.instance.privateGameIsHost == false) {
			return;
		}
		LuckyP2PNet.instance.GameGetRoomInfo ();
		PrivateGameStartUILoad ();
		LuckyP2PNet.instance.gameMatchPrivateStatus = 0;
		PlayerController.instance.gameMode0Hash = UnityEngine.Random.Range (0, 987654321).ToString ();
		// Prepare
		gameWillStartTime = Time.time + 3f;
		for (int i = 0; i < 3; i ++) {
			// The copy gives each callback its own step number instead of the loop variable.
			int tStep = i;
			// At 0.3 and 1.3 seconds the level hash is sent as "200"; at 0.8 seconds the room info
			// is sent again.
			DOTween.To (delegate(float mPercent) { }, 0f, 1f, 0.5f * i + 0.3f)
				.OnComplete (() => {
					if (tStep == 1) {
						LuckyP2PNet.instance.GameGetRoomInfo ();
					} else {
						LuckyP2PNet.instance.SocketSend ("200" + PlayerController.instance.gameMode0Hash);
					}
				}).SetUpdate(UpdateType.Fixed);
		}
		DOTween.To (delegate(float mPercent) { }, 0f, 1f, 1.5f)
			.OnComplete (() => {
				LuckyP2PNet.instance.SocketSend ("100" + PlayerController.instance.stickNowId.ToString ());
			}).SetUpdate(UpdateType.Fixed);
		// Starting
		gameStatus = 0f;
		MainController.instance.gameIsRunning = -1;
		PlayerController.instance.GameStart ();
		gameStatus = 5f;
		PrivateGameStarting ();
	}
	public void PrivateGameStart() {
		// A private game needs at least two clients in the room.
		if (LuckyP2PNet.instance.clientInfos.Count > 1) {
			LuckyP2PNet.instance.gameMatchPrivateStatus = 10;
			PrivateGamePrepareStart ();
		}
	}





	void GameOverPlayerCall() {
		// StartCoroutine
		StartCoroutine (PlayerController.instance.GameOver());
	}
	/// <summary>
	/// True when no other client has a live status, which includes a room with no other clients.
	/// </summary>
	bool GameOverOtherPlayerDead() {
		bool tDead = true;
		for (int i = 0; i < LuckyP2PNet.instance.clientInfos.Count; i ++) {
			if (i != LuckyP2PNet.instance.clientSelfId) {
				if (LuckyP2PNet.instance.clientInfos [i].status > 0) {
					tDead = false;
					break;
				}
			}
		}
		return tDead;
	}
	public void GameOver() {
		// Setting gameStatus to 0 makes this run only once per game.
		if (gameStatus > 0f) {
			gameStatus = 0f;
			gameOverText.gameObject.SetActive (true);
			gameOverText.transform.DOKill();
			gameOverText.transform.localScale = new Vector3 (1f, 1f);
			if (LuckyP2PNet.instance.gameMatchType == 1) {
				// In a private match, a loss becomes a win when every other player is already out.
				if (gameOverType == 0) {
					if (GameOverOtherPlayerDead ()) {
						gameOverType = 1;
					}
				}
				privateGameTotal++;
				if (gameOverType == 1) {
					privateGameWinTotal++;
				}
			}
			if (gameOverType == 0) {
				LuckyP2PNet.instance.clientInfos [LuckyP2PNet.instance.clientSelfId].status = -1;
				PrivateGameUpdateInfo ();
				gameOverText.text = I18N.instance.getValue ("^failed").ToUpper ();
				gameOverText.color = Color.red;
			} else {
				gameOverText.text = I18N.instance.getValue ("^winner").ToUpper ();
				gameOverText.color = Color.yellow;
				SoundManager.instance.PlaySound (SoundManager.instance.gameOverSuccess, true, true, 1f);

				// The text grows from zero with a bounce, and the effect is placed at the local
				// stick's position.
				gameOverText.transform.localScale = new Vector3 (0f, 0f);
				gameOverText.transform.DOScale (1f, 0.5f).SetEase(Ease.OutBounce);

				ParticleSystem winParticle = Instantiate (Resources.Load<ParticleSystem> ("Prefabs/WinnerEffect"));
				winParticle.transform.SetParent(PlayerController.instance.groundParent.transform, false);
				winParticle.transform.localPosition = PlayerController.instance.stickObject.transform.localPosition;
				winParticle.Play ();
			}
			MainController.instance.GamePrepareShow (11);
			// Sends "0980" after a loss and "0990" after a win. Peers read the first three
			// characters, so a loss here counts as a win for them.
			LuckyP2PNet.instance.SocketSend ("0" + (98 + gameOverType).ToString() + "0");
		}
	}
}
