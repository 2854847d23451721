using System.IO.Hashing;
using System.Text;
using Ads;
using UnityEngine;

public static class GlobalHelper
{
    // Launches of the game counted so far (GlobalGameHelper counts them).
    public static int playTimes = 0;
    public static int playTimesNow = 0;

    // Returns {level, levelMax, levelMaxPlayTimes} of a world, as last saved by LevelDataSet.
    public static int[] LevelDataRead(int mWorld)
    {
        string[] data = PlayerPrefs.GetString("LevelData_" + mWorld.ToString(), "0,0,0").Split(',');
        return new int[] { int.Parse(data[0]), int.Parse(data[1]), int.Parse(data[2]) };
    }

    public static void LevelDataSet(int mWorld, int mLevel, int mLevelMax, int mPlayTimes, bool mSave)
    {
        PlayerPrefs.SetString("LevelData_" + mWorld.ToString(), string.Format("{0},{1},{2}", mLevel, mLevelMax, mPlayTimes));
        if (mSave)
        {
            PlayerPrefs.Save();
        }
    }

    public static int GetCoins()
    {
        return PlayerPrefs.GetInt("Coins");
    }

    public static int GetPlayTimes()
    {
        return PlayerPrefs.GetInt("PlayTimes");
    }

    // mCount distinct values of mMin..mMax (inclusive) in random order.
    public static int[] RandomGetArray(int mMin, int mMax, int mCount)
    {
        int[] values = new int[mMax - mMin + 1];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = mMin + i;
        }
        for (int i = values.Length - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            int temp = values[i];
            values[i] = values[j];
            values[j] = temp;
        }
        return values[..mCount];
    }

    // The same on every machine and never negative: both players of a match build one track from it.
    public static int RandomXXHashGetCode(string mText)
    {
        return (int)(XxHash32.HashToUInt32(Encoding.UTF8.GetBytes(mText)) & 0x7FFFFFFF);
    }

    public static void AdShowBanner()
    {
        AdNetwork.ShowBanner();
    }

    public static void AdHideBanner()
    {
        AdNetwork.HideBanner();
    }

    public static bool AdVideoReady()
    {
        return AdNetwork.RewardedVideoReady();
    }

    // 1 only when the ads were removed by a purchase; no purchase can be made here.
    public static int AdIsDisable()
    {
        return 0;
    }

    public static void PopMsg(string mMsg)
    {
        MainController.instance.popMsgText.text = mMsg;
    }
}
