using UnityEngine;
using UnityEngine.UI;

public class MainController : MonoBehaviour
{
    public static MainController instance;

    // <1 no run (0 idle, -1 over), 1 running, 2 waiting for the first tap, 3 waiting for the tap after a continue.
    public int gameIsRunning = 0;
    // The end-of-run panel that is open: 0 none, 1 game over, 2 continue offer.
    public int gameIsPrepared = 0;
    public int gamePageId = -1;

    public GameObject[] gamePages;
    public GameObject gamePreparePanel;
    public Text popMsgText;

    void Awake()
    {
        instance = this;
    }

    public void GamePrepareShow(int mPageId)
    {
        gamePages[mPageId].SetActive(true);
    }

    public void GamePrepareHide(int mPageId)
    {
        gamePages[mPageId].SetActive(false);
    }

    public void GamePrepare(int mType)
    {
        gameIsPrepared = mType;
        gamePreparePanel.SetActive(true);
    }

    public void GamePrepareHide()
    {
        gamePreparePanel.SetActive(false);
    }

    // 0 is the endless mode; a world above 0 plays its levels.
    public void GameSetWorld(int mWorld)
    {
        PlayerPrefs.SetInt("World", mWorld);
        PlayerPrefs.Save();
    }
}
