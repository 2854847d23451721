using System.IO;
using UnityEngine;

public class GlobalGameHelper : MonoBehaviour
{
    public static GlobalGameHelper instance;

    public Color[] colors;
    public static int colorId = 0;

    // The level pack id, shown in PlayerController.levelSeeds.
    public static string luckyHash = "1";
    // The last level of a world; past it play wraps to level 1.
    public static int maxLevel = 100;
    // Levels above this one go to the leaderboard.
    public static int submitLevel = 10;

    // Frames left in which a tap belongs to the button that was pressed, not to the game.
    public static int btnClicked = 0;

    void Awake()
    {
        instance = this;
        GlobalHelper.playTimes = GlobalHelper.GetPlayTimes() + 1;
        PlayerPrefs.SetInt("PlayTimes", GlobalHelper.playTimes);
        PlayerPrefs.Save();
    }

    void Update()
    {
        if (btnClicked > 0)
        {
            btnClicked -= 1;
        }
    }

    // The coins one continue needs.
    public static int coinUnit()
    {
        return 100;
    }

    public static void GameDataBackUp(int mType)
    {
        // After a won level the saved level data, total level and hints are copied to a backup file.
        if (mType == 2)
        {
            int[] levelArray = GlobalHelper.LevelDataRead(PlayerController.world);
            File.WriteAllText(Application.persistentDataPath + "/GameDataBackUp.txt", string.Format("World={0}\nLevelData={1}\nTotalLevel={2}\nHintTotal={3}\n",
                PlayerController.world, string.Join(",", levelArray), PlayerPrefs.GetInt("TotalLevel"), PlayerPrefs.GetInt("HintTotal")));
        }
    }
}
