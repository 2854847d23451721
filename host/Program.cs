// The start program: does the engine's part. It loads MainScene, runs about 60 frames a second and
// turns the commands typed on standard input (one a line) into taps and button clicks.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ads;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Quotes a text for one output line: trailing newlines are dropped and inner ones become "; ",
    /// so "Ann\nBob\n" prints as "Ann; Bob" in quotes.
    /// </summary>
    static string Q(string text) => "\"" + text.TrimEnd('\n').Replace("\n", "; ") + "\"";

    // What the screen shows, but for the character's position.
    static string Shown()
    {
        MainController main = MainController.instance;
        PlayerController player = PlayerController.instance;
        PlayerP2PNet p2p = PlayerP2PNet.instance;
        AudioSource music = SoundManager.instance.musicSource;
        // panel is "continue" when gameIsPrepared is 2, otherwise "won" when gameOverType is 1,
        // otherwise "gameover", and "-" while the panel is closed; over is empty unless the
        // game-over text object is active; match rounds gameStatus to a whole number.
        return string.Format("state={0} score={1} level={2} hint={3} pages={4} panel={5} music={6}:{7} banner={8} msg={9} over={10} match={11:F0} other={12} room={13} players={14} joined={15} info={16}",
            main.gameIsRunning, Q(player.scoreTxt.text), Q(player.levelTxt.text), Q(player.hintTotalText.text),
            string.Join(",", Enumerable.Range(0, main.gamePages.Length).Where(i => main.gamePages[i].activeSelf)),
            main.gamePreparePanel.activeSelf ? (main.gameIsPrepared == 2 ? "continue" : player.gameOverType == 1 ? "won" : "gameover") : "-",
            music.clip ? music.clip.name : "-", music.isPlaying ? "playing" : "stopped", AdNetwork.bannerShown ? "on" : "off",
            Q(main.popMsgText.text), Q(p2p.gameOverText.gameObject.activeSelf ? p2p.gameOverText.text : string.Empty),
            PlayerP2PNet.gameStatus, Q(p2p.gamePlayerScoreText.text), Q(p2p.privateGameCreateRoomIDText.text),
            Q(p2p.privateGameCreateRoomPlayerText.text), Q(p2p.privateGameJoinRoomIDText.text), Q(p2p.privateGameInfoText.text));
    }

    // Types into an input field and ends the edit.
    public static void Type(InputField field, string text)
    {
        field.text = text;
        // Setting text alone calls nothing; Invoke runs every listener added through AddListener,
        // as ending an edit by hand would.
        field.onEndEdit.Invoke(text);
    }

    public static void Main()
    {
        // The reader thread fills this queue and the frame loop empties it, so a thread-safe queue
        // is needed.
        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        // A background thread does not keep the process alive; when input ends it queues "quit",
        // so a piped script stops the loop after its last command.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
            commands.Enqueue("quit");
        }) { IsBackground = true }.Start();

        MainScene.Build();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        string lastShown = null;
        while (true)
        {
            // Sleeping 15 ms gives about 60 frames a second, but the step is the measured time
            // since the last frame, so a slow 40 ms frame advances the game by 0.04 s.
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            Engine.RunFrame((float)(now - last));
            last = now;
            bool print = false;
            // At most one command per frame; during a wait, frames keep running while commands
            // stay queued, e.g. "wait 2" at now = 3.0 holds the queue until 5.0.
            if (now >= waitUntil && commands.TryDequeue(out string command))
            {
                string[] words = command.Trim().Split(' ', 2);
                string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
                print = true;
                switch (words[0])
                {
                    case "play": PlayerController.instance.GameStart(); break;
                    case "tap": Engine.Tap(); break;
                    // A missing or non-numeric argument makes Parse throw, which nothing here
                    // catches, so Main ends.
                    case "wait": waitUntil = now + double.Parse(argument); break;
                    case "continue": PlayerController.instance.GameRestart(); break;
                    case "hint": PlayerController.instance.AddHint(int.Parse(argument)); break;
                    case "help": PlayerController.instance.ShowHelp(); break;
                    case "world": MainController.instance.GameSetWorld(int.Parse(argument)); break;
                    case "port": Type(PlayerP2PNet.instance.p2pPortInput, argument); break;
                    case "name": Type(PlayerP2PNet.instance.privateGameUserName, argument); break;
                    case "find": PlayerP2PNet.instance.PublicFindGame(); break;
                    case "room": LuckyP2PNet.instance.GameCreateRoom(); break;
                    case "join":
                        // Only the text is set, without onEndEdit, because GameJoinRoom reads the
                        // room ID from the field itself.
                        PlayerP2PNet.instance.privateGameRoomId.text = argument;
                        LuckyP2PNet.instance.GameJoinRoom();
                        break;
                    case "start": PlayerP2PNet.instance.PrivateGameStart(); break;
                    // Passing the own id makes GameQuitRoom tell every peer "-10" and reset the
                    // client list to self only.
                    case "leave": LuckyP2PNet.instance.GameQuitRoom(LuckyP2PNet.instance.clientSelfId); break;
                    case "quit": return;
                    case "": print = false; break;
                    default: Console.WriteLine("unknown command: " + words[0]); break;
                }
            }
            string shown = Shown();
            // A line is printed after every command even when nothing changed, otherwise only when
            // Shown changes; the stick's z is not compared, so movement alone prints nothing.
            if (print || shown != lastShown)
            {
                lastShown = shown;
                GameObject stick = PlayerController.instance.stickObject;
                // The stick tests false when it is null or destroyed, and then z prints as 0.
                Console.WriteLine("{0:F1}s {1} z={2:F2}", now, shown, stick ? stick.transform.localPosition.z : 0f);
            }
        }
    }
}
