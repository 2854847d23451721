// Runs MainScene as the start program does, each scene in a data folder of its own.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static MainController Main => MainController.instance;
    public static PlayerController Player => PlayerController.instance;

    // A new data folder; the game's saved data may be set before Scene() loads it.
    public static string NewData()
    {
        string home = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        return home;
    }

    public static void Scene()
    {
        PlayerP2PNet.gameStatus = 0f;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        MainScene.Build();
        Frames(1);
    }

    // A device that writes one and a half as 1,5 (and a thousand as 1.000).
    public static void CommaCulture()
    {
        CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = culture;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(1f / 60f);
        }
    }

    public static void Seconds(float seconds) => Frames((int)(seconds * 60));

    public static void Tap()
    {
        Frames(6);
        Engine.Tap();
        Frames(1);
    }

    public static void Until(Func<bool> condition, float seconds = 15f)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++)
        {
            Engine.RunFrame(1f / 60f);
            Thread.Sleep(i % 10 == 0 ? 1 : 0);
        }
        Assert.True(condition());
    }

    // Runs forward, then reverses until the run is over.
    public static void LoseRun(int score)
    {
        Tap();
        Until(() => ScoreManager.instance.Score >= score);
        Tap();
        Until(() => Main.gameIsRunning == -1);
    }

    public static int FreePort()
    {
        using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }
}

// The other player (or the match server): the test's own UDP socket on this machine.
public sealed class Peer : IDisposable
{
    readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    public readonly int port;
    public readonly System.Collections.Generic.List<string> received = new System.Collections.Generic.List<string>();
    public string Ip => "127.0.0.1," + port;

    public Peer()
    {
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        port = ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    public void Send(string text)
    {
        socket.SendTo(Encoding.UTF8.GetBytes(text), new IPEndPoint(IPAddress.Loopback, PlayerP2PNet.instance.P2PGetPort()));
    }

    // Runs frames until the game sends a message that starts with the prefix.
    public string Expect(string prefix)
    {
        byte[] buffer = new byte[2048];
        string found = null;
        Play.Until(() =>
        {
            while (found == null && socket.Available > 0)
            {
                string text = Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer));
                received.Add(text);
                found = text.StartsWith(prefix) ? text : null;
            }
            return found != null;
        }, 5f);
        return found;
    }

    public void Dispose() => socket.Dispose();
}
