/*
 * Checks the game's peer-to-peer UDP play over loopback. Each test first builds a fresh scene on a
 * free port through Scene(). Peer sockets then play the other player or the match server: they
 * send text messages to the game's port and wait, running frames, for a reply with a given prefix.
 * Net, P2P and PlayerP2PNet.gameStatus are static, so all of them are only valid after Scene() has
 * loaded the scene.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
    static LuckyP2PNet Net => LuckyP2PNet.instance;
    static PlayerP2PNet P2P => PlayerP2PNet.instance;

    // A scene whose socket is bound on a port of its own.
    static string Scene()
    {
        // The new data folder receives the port written on the next line, and the path is returned
        // so a test can later reload the same saved data.
        string home = Play.NewData();
        // The port is saved before the scene loads so the game's socket binds on it at start.
        PlayerPrefs.SetInt("P2PPort", Play.FreePort());
        Play.Scene();
        return home;
    }

    [Fact]
    public void TypedPortIsSavedAndTheSocketRebindsOnIt()
    {
        Scene();
        int port = Play.FreePort();
        Program.Type(P2P.p2pPortInput, port.ToString());
        Play.Frames(1);
        Assert.Equal(port, PlayerPrefs.GetInt("P2PPort"));
        using Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // The bind fails because the game's socket now holds the typed port, which proves the
        // rebind happened.
        Assert.Throws<SocketException>(() => other.Bind(new IPEndPoint(IPAddress.Loopback, port)));

        Program.Type(P2P.p2pPortInput, "0");
        // A port of 0 is refused, and the message names the port still in use.
        Assert.Equal("Port Must Unique and != 0, like: " + Net.scoketPort, MainController.instance.popMsgText.text);
    }

    [Fact]
    public void UserNameIsSavedSentOnRequestAndShownInTheList()
    {
        string home = Scene();
        Program.Type(P2P.privateGameUserName, "Ann");
        using Peer peer = new Peer();
        // Only after this does the game know the peer's address to answer.
        Net.GameAddClient(peer.Ip);
        peer.Send("004");
        // The reply to "004" carries the typed name after "0030,".
        Assert.Equal("0030,Ann", peer.Expect("003"));
        peer.Send("0030,Bob");
        Play.Until(() => P2P.privateGameCreateRoomPlayerText.text.Contains("#Bob"));

        // This points back at the first scene's data folder, so reloading shows whether the name
        // was saved.
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Play.Scene();
        Assert.Equal("Ann", P2P.privateGameUserName.text);
    }

    [Fact]
    public void PublicMatchStartsOnTheAgreedHashAndTheOneBehindLoses()
    {
        Scene();
        // From here the current culture writes decimals with a comma, while the peer keeps sending
        // dot decimals.
        Play.CommaCulture();
        using Peer server = new Peer();
        using Peer peer = new Peer();
        Net.matchServerPort = server.port;
        P2P.PublicFindGame();
        Assert.Equal("find", server.Expect("find"));
        // The match list gives the game's own address first and then the peer's, separated by "|".
        server.Send("match127.0.0.1," + P2P.P2PGetPort() + "|" + peer.Ip);
        peer.Expect("190A");
        // The other asked at the same time: the first player asks again and takes the other's hash.
        peer.Send("190A");
        peer.Expect("190A");
        // The hash after "190" (12345) becomes the game's own hash, checked next.
        peer.Send("19012345");
        peer.Expect("100");
        Assert.Equal("12345", Play.Player.gameMode0Hash);
        Play.Until(() => PlayerP2PNet.gameStatus == 1f);
        Assert.Equal(1, MainController.instance.gameIsRunning);

        peer.Send("1200_1_-2_");
        peer.Expect("101");
        peer.Send("1003");
        peer.Send("1200_1_-2.5_");
        Play.Until(() => Net.clientInfos[1].stickObject && Net.clientInfos[1].stickObject.transform.localPosition.z == -2.5f);
        peer.Send("1109");
        // The peer reports a score of 9, and the game answers "0980" and shows FAILED.
        Assert.Equal("0980", peer.Expect("098"));
        Assert.Equal("9", P2P.gamePlayerScoreText.text);
        Assert.Equal("FAILED", P2P.gameOverText.text);
        // None of the game's own "120" messages may contain the comma separator.
        Assert.DoesNotContain(peer.received, m => m.StartsWith("120") && m.Contains(','));
    }

    [Fact]
    public void PrivateRoomHostStartsTogetherAndWinsWhenTheOthersAreOut()
    {
        Scene();
        Play.CommaCulture();
        Program.Type(P2P.privateGameUserName, "Ann");
        Net.GameCreateRoom();
        string self = "127.0.0.1," + P2P.P2PGetPort();
        Assert.Equal(self, P2P.privateGameCreateRoomIDText.text);
        using Peer peer = new Peer();
        peer.Send("0100,Bob");
        // The room list sends the host's address first and then the joiner's with ",1" appended.
        Assert.Equal("011" + self + "|" + peer.Ip + ",1", peer.Expect("011"));
        Assert.Contains("#Bob", P2P.privateGameCreateRoomPlayerText.text);

        P2P.PrivateGameStart();
        Assert.Equal("200" + Play.Player.gameMode0Hash, peer.Expect("200"));
        peer.received.Clear();
        peer.Expect("100");
        // Once the game has started, "100" arrives with no further room list before it.
        Assert.DoesNotContain(peer.received, m => m.StartsWith("011"));
        peer.Send("0011.00000");
        // "002" repeats the value sent after "001" and appends a number.
        Assert.Matches(@"^0021\.00000,[0-9.]+$", peer.Expect("002"));
        Play.Until(() => PlayerP2PNet.gameStatus == 1f);
        peer.Send("1102");
        Play.Until(() => P2P.privateGameInfoText.text.StartsWith("#Bob (2)\n#Ann ("));

        // "0980" comes from the only other player, so the host wins and counts one game and one
        // win.
        peer.Send("0980");
        Assert.Equal("0990", peer.Expect("099"));
        Assert.Equal("WINNER", P2P.gameOverText.text);
        Assert.Equal(1, P2P.privateGameTotal);
        Assert.Equal(1, P2P.privateGameWinTotal);

        Net.GameQuitRoom(Net.clientSelfId);
        peer.Expect("-10");
        // After quitting, "-10" reaches the peer and only one client entry is left.
        Assert.Single(Net.clientInfos);
    }

    [Fact]
    public void PrivateRoomGuestTakesItsIdFromTheRoomListAndLosesWhenBehind()
    {
        Scene();
        using Peer host = new Peer();
        P2P.privateGameRoomId.text = host.Ip;
        Net.GameJoinRoom();
        // No name was typed, so the join request ends right after the comma.
        Assert.Equal("0100,", host.Expect("010"));
        // The game's address is third in the list, so it takes id 2.
        host.Send("011" + host.Ip + "|127.0.0.1,1|127.0.0.1," + P2P.P2PGetPort() + ",1");
        host.Expect("004");
        Assert.Equal(2, Net.clientSelfId);

        host.Send("2005");
        Play.CommaCulture();
        // This echoes the payload of the game's "001" with ",1.00000" appended.
        host.Send("002" + host.Expect("001").Substring(3) + ",1.00000");
        Assert.Equal("5", Play.Player.gameMode0Hash);
        Play.Until(() => PlayerP2PNet.gameStatus == 1f);
        host.Send("1109");
        Assert.Equal("0980", host.Expect("098"));
        Assert.Equal("FAILED", P2P.gameOverText.text);
        Assert.Equal(0, P2P.privateGameWinTotal);
        host.Send("0990");
        Play.Until(() => P2P.gameOverText.text == "Winner #Guest 00");
    }

    // Public: more than 3 behind loses, more than 3 ahead wins; private: a player more than 5 behind is out.
    [Theory]
    [InlineData(0, 3, 1, "")]
    [InlineData(0, 4, -1, "FAILED")]
    [InlineData(0, -4, -1, "WINNER")]
    [InlineData(1, -5, 1, "")]
    [InlineData(1, -6, -1, "WINNER")]
    public void ScoreCompareMargins(int matchType, int otherScore, int state, string text)
    {
        Scene();
        Play.Player.gameMode = 1;
        Play.Player.GameStart();
        PlayerP2PNet.gameStatus = 5f;
        Net.gameMatchType = matchType;
        P2P.gamePlayerScore = otherScore;
        Net.GameAddClient("127.0.0.1,1");
        Net.clientInfos[1].status = 1;
        Net.clientInfos[1].score = otherScore;
        // The network is skipped and the state is set directly. In public play (type 0), another
        // player at 4 means more than 3 behind, so the result is -1 and FAILED, while 3 keeps the
        // game running. In private play (type 1), -6 is more than 5 behind, so the game wins.
        P2P.GameScoreCompare();
        Assert.Equal(state, MainController.instance.gameIsRunning);
        // The text only counts while it is shown, so "" means the game-over text stayed hidden.
        Assert.Equal(text, P2P.gameOverText.gameObject.activeSelf ? P2P.gameOverText.text : "");
    }
}
