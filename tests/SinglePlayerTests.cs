/*
 * Checks single-player runs frame by frame through the Play helpers. Each test gives the game a
 * new data folder, may seed PlayerPrefs before Play.Scene loads them, and calls GameStart. It then
 * taps or runs frames and checks the character, the track pieces under groundParent, the score,
 * the sound and the saved level data. A tap starts the run and a second tap reverses it, which
 * LoseRun uses to end a run at a chosen score.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SinglePlayerTests
{
    /// <summary>
    /// This takes a snapshot of groundParent's current children. Pieces are added and destroyed as
    /// the run goes on, so the tests call it again after running frames.
    /// </summary>
    static Transform[] Ground() => Enumerable.Range(0, Play.Player.groundParent.transform.childCount)
        .Select(i => Play.Player.groundParent.transform.GetChild(i)).ToArray();

    [Fact]
    public void PlayDrawsCharacterAndTrackAndSavesThePlay()
    {
        Play.NewData();
        Play.Scene();
        Play.Player.GameStart();

        Assert.Equal(2, Play.Main.gameIsRunning);
        Assert.True(Play.Main.gamePages[7].activeSelf);
        Assert.Equal(1, Play.Player.stickObject.transform.GetChild(0).childCount);
        Assert.Contains(Ground(), t => t.name.StartsWith("Block_"));
        // Starting a game has already written level 0's saved data as 1,0,1.
        Assert.Equal(new[] { 1, 0, 1 }, GlobalHelper.LevelDataRead(0));
    }

    [Fact]
    public void TapRunsForwardScoresPassedPairsOnceAndReverses()
    {
        Play.NewData();
        Play.Scene();
        Play.Player.GameStart();
        Transform firstPiece = Ground().First(t => t.name.StartsWith("Ground"));
        Play.Tap();
        Assert.Equal(1, Play.Main.gameIsRunning);
        Assert.Equal("gameMusic", SoundManager.instance.musicSource.clip.name);
        Assert.True(SoundManager.instance.musicSource.isPlaying);

        BlockManager block = Ground().First(t => t.name.StartsWith("Block_")).GetChild(0).GetComponent<BlockManager>();
        float blockX = block.transform.localPosition.x;
        Play.Seconds(6);
        Assert.NotEqual(blockX, block.transform.localPosition.x);
        float z = Play.Player.stickObject.transform.localPosition.z;
        Assert.True(ScoreManager.instance.Score > 0);
        Assert.Equal(ScoreManager.instance.Score.ToString(), Play.Player.scoreTxt.text);
        Assert.False(firstPiece);
        Assert.Contains(Ground(), t => t.localPosition.z < z - 3);
        // The character runs toward negative z, so a pair whose z is above the character's has
        // been passed. Only those right halves carry itemTag 1, and only they have both halves'
        // score particles playing.
        foreach (BlockManager right in Ground().Where(t => t.name.StartsWith("Block_") && t.localPosition.z < 0).Select(t => t.GetChild(1).GetComponent<BlockManager>()))
        {
            Assert.Equal(right.transform.parent.localPosition.z > z ? 1 : 0, right.itemTag);
            Assert.Equal(right.itemTag == 1, right.scoreParticle.isPlaying && right.pairObject.scoreParticle.isPlaying);
        }

        Play.Tap();
        Play.Frames(10);
        // The second tap reverses the run, so z grows again.
        Assert.True(Play.Player.stickObject.transform.localPosition.z > z);
    }

    [Fact]
    public void RunningBackEndsTheRunAndShowsGameOverLater()
    {
        Play.NewData();
        Play.Scene();
        Play.Player.GameStart();
        Play.LoseRun(1);

        Assert.Contains(SoundManager.instance.gameOver, SoundManager.instance.soundSource.played);
        Assert.False(Play.Main.gamePreparePanel.activeSelf);
        // The prepare panel stays hidden until about 1.6 seconds after game over, and then
        // gameIsPrepared is 1.
        Play.Seconds(1.6f);
        Assert.True(Play.Main.gamePreparePanel.activeSelf);
        Assert.Equal(1, Play.Main.gameIsPrepared);
    }

    // Two characters unlocked; the launches and coins saved as given.
    static void LoseRunWithScoreFive(int playTimes, int coins)
    {
        Play.NewData();
        PlayerPrefs.SetInt("PlayTimes", playTimes);
        PlayerPrefs.SetInt("Coins", coins);
        // Characters 0 and 1 are unlocked; the list starts and ends with a comma.
        PlayerPrefs.SetString("StickUnlocked", ",0,1,");
        Play.Scene();
        Play.Player.GameStart();
        Play.LoseRun(5);
    }

    [Fact]
    public void ContinueClearsNearbyBlocksAndTheNextTapResumes()
    {
        LoseRunWithScoreFive(5, GlobalGameHelper.coinUnit());
        Play.Seconds(1.1f);
        // Five launches and one coin unit are enough, so gameIsPrepared becomes 2 within 1.1
        // seconds.
        Assert.Equal(2, Play.Main.gameIsPrepared);

        Play.Player.GameRestart();
        Assert.Equal(3, Play.Main.gameIsRunning);
        Play.Frames(1);
        float z = Play.Player.stickObject.transform.localPosition.z;
        // After a continue, no block piece that still has children lies within 2 units of the
        // character's z.
        Assert.DoesNotContain(Ground(), t => t.name.StartsWith("Block_") && t.childCount > 0 && Mathf.Abs(t.localPosition.z - z) < 2f);
        Play.Tap();
        Assert.Equal(1, Play.Main.gameIsRunning);
        Assert.True(SoundManager.instance.musicSource.isPlaying);
    }

    [Theory]
    [InlineData(4, 100)]
    [InlineData(5, 0)]
    public void NoContinueWithoutEnoughLaunchesOrCoins(int playTimes, int coins)
    {
        LoseRunWithScoreFive(playTimes, coins);
        Play.Seconds(1.6f);
        // Four launches with 100 coins, or five launches with no coins, both leave gameIsPrepared
        // at 1, so no continue is offered.
        Assert.Equal(1, Play.Main.gameIsPrepared);
    }

    static void WinLevel(string levelText)
    {
        Play.Player.GameStart();
        Assert.Equal(levelText, Play.Player.levelTxt.text);
        Play.Tap();
        // A single tap reaches the target without reversing, and gameOverType 1 marks the win.
        Play.Until(() => Play.Main.gameIsRunning == -1);
        Assert.Equal(1, Play.Player.gameOverType);
        Play.Seconds(1.6f);
    }

    [Fact]
    public void ReachingTheTargetWinsTheLevelAndPlayWrapsPastTheLast()
    {
        Play.NewData();
        Play.Scene();
        Play.Main.GameSetWorld(1);
        WinLevel("01-01");
        // Winning level 01-01 saves level data 2,2,0, sets TotalLevel to 1 and writes the same
        // data to the backup file.
        Assert.Equal(new[] { 2, 2, 0 }, GlobalHelper.LevelDataRead(1));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalLevel"));
        Assert.Contains("LevelData=2,2,0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "GameDataBackUp.txt")));

        // With maxLevel at 2, winning level 01-02 wraps the level back to 1. The static value is
        // restored in finally so later tests see 100 again.
        GlobalGameHelper.maxLevel = 2;
        try
        {
            WinLevel("01-02");
            Assert.Equal(1, GlobalHelper.LevelDataRead(1)[0]);
        }
        finally
        {
            GlobalGameHelper.maxLevel = 100;
        }
    }

    [Fact]
    public void AddHintSavesTheTotalAndZeroOnlyRefreshes()
    {
        Play.NewData();
        Play.Scene();
        Play.Player.AddHint(3);
        Assert.Equal("3", Play.Player.hintTotalText.text);
        Assert.Equal(3, PlayerPrefs.GetInt("HintTotal"));

        PlayerPrefs.SetInt("HintTotal", 7);
        // Zero adds nothing and only shows the total already saved.
        Play.Player.AddHint(0);
        Assert.Equal("7", Play.Player.hintTotalText.text);
    }

    [Fact]
    public void HelpOpensPageSevenAndGameOverClosesIt()
    {
        Play.NewData();
        Play.Scene();
        Play.Player.GameStart();
        Play.Tap();
        Play.Player.ShowHelp();
        Assert.True(Play.Main.gamePages[7].activeSelf);
        Play.Tap();
        Play.Until(() => Play.Main.gameIsRunning == -1);
        // Game over closes the help page that ShowHelp opened during the run.
        Assert.False(Play.Main.gamePages[7].activeSelf);
    }

    [Fact]
    public void RandomCharacterTakesEachUnlockedOneInTurn()
    {
        Play.NewData();
        // StickId -1 makes GameGetStickId pick among the unlocked ids. Three picks with three
        // unlocked ids must give each id once, in any order.
        PlayerPrefs.SetInt("StickId", -1);
        PlayerPrefs.SetString("StickUnlocked", ",0,3,5,");
        Play.Scene();
        int[] picks = { Play.Player.GameGetStickId(), Play.Player.GameGetStickId(), Play.Player.GameGetStickId() };
        Assert.Equal(new[] { 0, 3, 5 }, picks.OrderBy(p => p));
    }
}
