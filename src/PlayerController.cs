/*
 * Runs one endless game in which a stick moves along the z axis over a track of ground slabs and
 * swinging block pairs, and the player taps to reverse its direction. GameStart loads level data,
 * clears the ground, spawns the stick and fills the track. Update then moves the stick and blocks,
 * scores passed blocks, scrolls the camera, recycles ground and ends the run through the GameOver
 * coroutine. MainController.instance.gameIsRunning is the shared state: below 1 is idle, 2 or 3
 * waits for a tap, 1 is moving and -1 follows game over. Level progress and play counts go through
 * PlayerPrefs and GlobalHelper, and GameRestart resumes a lost run as a continue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Awake keeps one instance by destroying any later copy, and Update re-registers this one if the
/// static reference is cleared.
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Text naming the current world, level and luckyHash, rebuilt by GameGetLevelData.
    /// </summary>
    public static string levelSeeds = string.Empty;

    /// <summary>
    /// 0 is single-player and 1 is two-player; mode 1 draws the map from hashes and also waits on
    /// PlayerP2PNet.gameStatus before moving.
    /// </summary>
    public int gameMode = 0;
    /// <summary>
    /// Seed text for the hashed map in mode 1; joined with gameDrawMapId so each slab gets its own
    /// width and block speed.
    /// </summary>
    public string gameMode0Hash = string.Empty; 
    /// <summary>
    /// Counts slabs drawn since GameStart and is part of the hash key, so both players must draw
    /// slabs in the same order.
    /// </summary>
    private int gameDrawMapId = 0;

    public Text scoreTxt;
    public Text levelTxt;
    public GameObject stickPrefab;
    public GameObject planetPrefab;
    public GameObject stonePrefab;
    public Camera gameCameraMain;
    public GameObject stickObject;

    private List<BlockManager> blockMangerList = new List<BlockManager>();

    /// <summary>
    /// Raised by one every 5 points; each step narrows new slabs by 0.05, down to a floor of 0.5.
    /// </summary>
    private int gameDrawLevel = 0;
    /// <summary>
    /// -1 moves the stick toward negative z, where the track grows; a tap flips it to +1, back
    /// toward the camera.
    /// </summary>
    private int stickSpeedDirection = -1;
    private float stickSpeed = 1f;
    /// <summary>
    /// The track is kept filled from the reference point (camera z + 6) to 5 units ahead on the
    /// negative side, and ground more than gameDrawMaxZ behind it is removed.
    /// </summary>
    private float gameDrawMinZ = -5f;
    private float gameDrawMaxZ = 5f;
    /// <summary>
    /// Far (negative) edge of the last slab drawn; the next slab starts just past it.
    /// </summary>
    private float gameDrawLastZ;
    public Color[] blockColors;
    private Texture[] blockTexture = new Texture[5];

    private int blockTextureType;

    private int stickLastId = -1;
    /// <summary>
    /// Comma-separated unlocked stick ids with a default of ",0,"; the leading and trailing commas
    /// make Split return empty first and last entries.
    /// </summary>
    public string stickUnlocked = string.Empty;
    /// <summary>
    /// Position in stickRandomArray when StickId is -1; it steps forward once per GameStart.
    /// </summary>
    private int stickRandomId = -1;

    /// <summary>
    /// Score that wins the level, level * 5, so level 3 needs 15.
    /// </summary>
    public static int levelTarget = 0;

    public static int level = 0;

    public static int levelMax = 0;

    public static int world = 0;

    /// <summary>
    /// Number of starts of the highest level reached; it rises on every GameStart and is reset when
    /// a new level becomes the highest.
    /// </summary>
    public static int levelMaxPlayTimes = 0;

    public int gameOverType = 0;

    public Text hintTotalText;
    public GameObject hintStorePanel;
    public Image hintCoinBar;
    public Image hintVideoBar;
    public Image hintStoreBar;
    public static int hintPrice = 200;
    public static int hintIsUsed = 0;

    public GameObject bgPanel0;
    public GameObject bgPanel1;
    public GameObject groundParent;

    private float bgColorTime = 0f;

    private bool helpIsShowing = false;
    private int helpStep = 0;
    private float helpStepOneMover = 0;
    public Image helpFinger;
    public Text helpText;

    /// <summary>
    /// Per-world text file under persistentDataPath, emptied by GameSaveDataClear when a run ends.
    /// </summary>
    private string gameSaveDataPath;

    private int stickId = 0;

    public int stickNowId = 0;

    public string[] stickIdArray;
    private int[] stickRandomArray;

    /// <summary>
    /// Continue limit and the points-per-continue rate, both worked out in GameStart from the level
    /// and the play count.
    /// </summary>
    private int gameContinueTotalMax = 1;
    private float gameContinueTotalRate;

    /// <summary>
    /// Static, so the count of repeated starts on the same level lasts across scene reloads.
    /// </summary>
    private static int gameContinueLastLevel = -1;
    private static int gameContinueLastLevelPlayTimes = 0;

    public static PlayerController instance;

    /// <summary>
    /// Set to 1 once the score reaches 5 and to 0 at GameStart; only this class can set it, so each
    /// start earns at most one continue.
    /// </summary>
    public float gameContinueTotal { get; private set; }
    /// <summary>
    /// Continues used since GameStart; GameRestart adds one, and GameOver offers a continue only
    /// while this is below gameContinueTotal.
    /// </summary>
    public float gameContinueTotalNow { get; private set; }
    void Awake()
    {
        // A second controller destroys itself at once, so the static reference keeps pointing at
        // the first.
        if (instance) 
        { 
            DestroyImmediate(gameObject); 
        }
        else 
        { 
            instance = this;  
        }
    }

    // Use this for initialization
    void Start()
    {
        bgPanel0.GetComponent<Image> ().color = GlobalGameHelper.instance.colors [GlobalGameHelper.colorId];

        hintStorePanel.transform.localScale = new Vector3 (1f, 1f, 1f);
        hintStorePanel.gameObject.SetActive (false);

        // Level data is read first because the save path below uses world.
        GameGetLevelData();
        
        gameSaveDataPath = Application.persistentDataPath + "/LevelWorld_" + world.ToString() + ".txt";

        stickUnlocked = PlayerPrefs.GetString("StickUnlocked", ",0,");
        // With the default ",0," the split gives "", "0", "", so real ids sit at indexes 1 through
        // Length - 2.
        stickIdArray = stickUnlocked.Split(',');

        ScoreManager.ScoreUpdated = GameScoreUpdated;

    }

    private void GameScoreUpdated(int mScore)
    {
        // Reaching 5 points earns the run one continue.
        if (mScore >= 5)
        {
            gameContinueTotal = 1;
        }
        // At 5, 10, 15 and so on, gameDrawLevel rises, which narrows the slabs drawn after that.
        if (mScore % 5==0 && mScore>0)
        {
            gameDrawLevel += 1;
        }
        if (scoreTxt)
        {
            scoreTxt.text = mScore.ToString();
            if (gameMode == 1)
            {
                PlayerP2PNet.instance.GameP2PScoreUpdated(mScore);
            }
        }
        // In a level of single-player mode, reaching the target wins the run.
        if (gameMode == 0 && world > 0 && mScore >= levelTarget)
        {
            // gameOverType 1 marks a win, which GameOver uses to advance the level.
            gameOverType = 1;
            StartCoroutine(GameOver());
        }
    }
  
    public void GameGetLevelData()
    {
        world = PlayerPrefs.GetInt("World");
        // Slot 0 is the current level, slot 1 the highest reached and slot 2 the play count at
        // that highest level.
        int[] levelArray = GlobalHelper.LevelDataRead(world);
        level = levelArray[0];
        levelMax = levelArray[1];
        levelMaxPlayTimes = levelArray[2];

        // A stored level below 1 is treated as level 1, so the target is at least 5.
        if (level < 1)
        {
            level = 1;
        }
        levelTarget = level * 5;
        levelSeeds = string.Format("world: {0}, level {1}, packId {2} ", world, level, GlobalGameHelper.luckyHash);
    }

    public bool GameContinueCanUseCoin()
    {
        // More than three split entries means at least two unlocked ids sit between the commas;
        // the player must also hold at least one coin unit.
        if (stickIdArray.Length > 3 && GlobalHelper.GetCoins() >= GlobalGameHelper.coinUnit())
        {
            return true;
        }
        return false;
    }

    public int GameGetStickId()
    {

        stickId = PlayerPrefs.GetInt("StickId", 0);

        // StickId -1 asks for a random unlocked stick on each start.
        if (stickId == -1)
        {
           
            if (stickUnlocked!=string.Empty)
            {
                // Fewer than three entries means no id sits between the commas, so the choice
                // falls back to stick 0 and is saved.
                if (stickIdArray.Length < 3)
                {
                    stickNowId = stickId = 0;
                    PlayerPrefs.SetInt("StickId", 0);
                    PlayerPrefs.Save();
                }
                else
                {
                    // A new order is drawn on the first call or when the index reaches the last
                    // slot, and otherwise the next slot is used. The arguments 1 and Length - 2
                    // match the span of indexes that hold real ids.
                    if (stickRandomId < 0 || stickRandomId >= stickRandomArray.Length - 1)
                    {
                        stickRandomArray = GlobalHelper.RandomGetArray(1, stickIdArray.Length - 2, stickIdArray.Length - 2);
                        stickRandomId = 0;
                    }
                    else
                    {
                        stickRandomId += 1;
                    }
                    // The value drawn is an index into stickIdArray, and the id text at that index
                    // is parsed.
                    stickNowId = int.Parse(stickIdArray[stickRandomArray[stickRandomId]]);
                }
            }
        }
        else
        {
            stickNowId = stickId;
        }
        return stickNowId;
    }

    private GameObject GameDrawOneStick()
    {
        GameObject stick = Instantiate(stickPrefab);
        // The body prefab is chosen by id plus one, so stickNowId 0 loads Butterfly_1; it is
        // nested under the stick's first child so it moves with the stick.
        GameObject stickBody = Instantiate(Resources.Load<GameObject>("Stick/Prefab/Butterfly_" + string.Format("{0:D1}", (stickNowId + 1))));
        stickBody.transform.SetParent(stick.transform.GetChild(0), false);
        stick.transform.SetParent(groundParent.transform, false);
        stickObject = stick;
        return stick;
    }

    /// <summary>
    /// With mIsUpdated the camera shifts by mPosZ; otherwise it is placed 6 units behind mPosZ,
    /// which makes camera z + 6 the reference point that Update measures from.
    /// </summary>
    private void GameDrawCameraPos(float mPosZ, bool mIsUpdated = false)
    {
        Vector3 tempPos = gameCameraMain.transform.position;
        if (mIsUpdated)
        {
            tempPos.z += mPosZ;
        }
        else
        {
            tempPos.z = mPosZ -  6;
        }
        gameCameraMain.transform.position = tempPos;
    }

    private void GameDrawMap()
    {
        // Base width shrinks with difficulty: gameDrawLevel 10 gives 1.0, and 20 or more gives the
        // floor of 0.5.
        float groundX = 1.5f - gameDrawLevel * 0.05f;
        if (groundX < 0.5f)
        {
            groundX = 0.5f;
        }
        string tempHash = gameMode0Hash + " Map " + gameDrawMapId.ToString();
        if (gameMode == 1)
        {
            // In two-player mode the extra width comes from a hash of the mode hash and the map id
            // instead of Random. That way both players build the same track. The remainder taken
            // modulo 10000 and divided by 10000 gives a fraction in [0, 1), so up to 0.5 is
            // added.
            groundX += ((GlobalHelper.RandomXXHashGetCode(tempHash + " Width ") % 10000) /10000f) * 0.5f;
        }
        else
        {
            // Single-player adds a random extra of up to 0.5, so a base of 1.0 gives a width
            // between 1.0 and 1.5.
            groundX = UnityEngine.Random.Range(groundX, groundX + 0.5f);
        }

        GameObject planetObject = Instantiate(planetPrefab);
        planetObject.transform.SetParent(groundParent.transform, false);
        // The slab is centred half its width past gameDrawLastZ, so it spans exactly groundX from
        // that edge.
        planetObject.transform.localPosition = new Vector3(0, -0.025f, gameDrawLastZ - groundX / 2.0f);
        planetObject.transform.localScale = new Vector3(1.5f, 0.05f, groundX);

        // Before the run starts, slabs whose centre lies within one width of the origin get no
        // blocks, which leaves the start area clear.
        if (MainController.instance.gameIsRunning < 1 && Mathf.Abs(gameDrawLastZ - groundX / 2.0f) < groundX)
        {
        }
        else
        {
            GameObject stoneObject = Instantiate(stonePrefab);
            stoneObject.transform.SetParent(groundParent.transform, false);
            stoneObject.transform.localPosition = new Vector3(0, 0, gameDrawLastZ - groundX / 2.0f);
            stoneObject.transform.localScale = new Vector3(1f, 1f, 1f);

            BlockManager blockManagerLeft = stoneObject.transform.GetChild(0).GetComponent<BlockManager>();
            BlockManager blockManagerRight = stoneObject.transform.GetChild(1).GetComponent<BlockManager>();

            blockMangerList.Add(blockManagerLeft);
            blockMangerList.Add(blockManagerRight);

            // Blocks drawn on the positive side before the run starts are tagged in advance, so
            // passing them scores nothing.
            if (MainController.instance.gameIsRunning < 1 && gameDrawLastZ - groundX / 2.0f > 0)
            {
                blockManagerLeft.itemTag = 1;
                blockManagerRight.itemTag = 1;
            }

            // The left and right blocks share one speed so the pair moves together; mode 1 hashes
            // it into the range [0.5, 1.5).
            float blockActionSpeed = UnityEngine.Random.Range(0.5f, 1.5f);
            if (gameMode == 1)
            {
                blockActionSpeed = ((GlobalHelper.RandomXXHashGetCode(tempHash + " Speed ") % 10000) / 10000f) + 0.5f;
            }
            blockManagerLeft.itemActionSpeed = blockActionSpeed;
            blockManagerRight.itemActionSpeed = blockActionSpeed;
        }
        gameDrawMapId += 1;
        // Each slab is followed by a 0.1 gap, so a width of 1.2 moves the edge by 1.3.
        gameDrawLastZ -= groundX + 0.1f;
    }

    public void GameStart()
    {
        // A run starts only from an idle state, so a tap during play cannot restart it.
        if (MainController.instance.gameIsRunning < 1)
        {
            GameGetLevelData();

            MainController.instance.GamePrepareHide();
            MainController.instance.GamePrepareHide(0);
            MainController.instance.GamePrepareShow(2);
            MainController.instance.gameIsPrepared = 0;
            MainController.instance.gamePageId = -1;
            gameOverType = 0;

            // In two-player mode the stick is chosen only while the network status is 0.
            if (gameMode == 0 ||  PlayerP2PNet.gameStatus==0f)
            {
                stickNowId = GameGetStickId();
            }

            if (stickLastId != -1 ||  stickLastId != stickNowId)
            {
                for (int i = 0; i < 5; i ++)
                {
                    if (blockTexture[i] != null)
                    {
                        Resources.UnloadAsset (blockTexture [i]);
                    }
                }
            }
            stickLastId = stickNowId;
 

            ScoreManager.instance.Reset();           

            bool saveGameDataBack = true;

            // Destroy takes effect at the end of the frame, so childCount stays fixed and the loop
            // reaches every child.
            for (int i = 0; i < groundParent.transform.childCount; i++)
            {
                Destroy(groundParent.transform.GetChild(i).gameObject);
            }

            if (world == 0)
            {
                levelTxt.text = " ";
                scoreTxt.text = "0";
            }
            else
            {
                // For example, world 2 level 7 shows "02-07"; the score box shows the points still
                // needed to reach the target.
                levelTxt.text = string.Format("{0:D2}-{1:D2}", world, level);

                scoreTxt.text = (levelTarget - ScoreManager.instance.Score).ToString();
            }

            groundParent.transform.localPosition = new Vector3(0, 0, 0);

            // The list is cleared because the blocks it held belonged to the ground just
            // destroyed.
            blockMangerList.Clear();

            GameDrawOneStick();

            stickSpeedDirection = -1;
            // The stick moves 2 units per second toward negative z.
            stickSpeed = 2f;

            GameDrawCameraPos(0);

            gameDrawLevel = 0;
            // Before play, the track is filled from z 5 down past z -5.
            gameDrawLastZ = gameDrawMaxZ;
            gameDrawMapId = 0;

            while (gameDrawLastZ > gameDrawMinZ)
            {
                GameDrawMap();
            }
            GlobalGameHelper.btnClicked = 5;
            MainController.instance.gameIsRunning = 1;

            gameContinueTotal = 0;
            gameContinueTotalNow = 0;
            gameContinueTotalMax = 1;
            gameContinueTotalRate = 10000;
            if (world > 0)
            {
                // The run gets one continue, plus one more for every ten levels, so level 25
                // allows 3.
                gameContinueTotalMax = 1 + Mathf.FloorToInt(level / 10f);
                int gameLevelPlayTimes = 0;
                // The play count comes from the saved count at the highest level, or from the
                // static counter when the same level is replayed in this session; otherwise it
                // starts again at zero.
                if (level == levelMax)
                {
                    gameLevelPlayTimes = levelMaxPlayTimes;
                }
                else if (level == gameContinueLastLevel)
                {
                    gameLevelPlayTimes = gameContinueLastLevelPlayTimes;
                }
                else
                {
                    gameContinueLastLevelPlayTimes = 0;
                }
                gameContinueLastLevel = level;
                gameContinueLastLevelPlayTimes += 1;
                if (levelTarget >= 5)
                {
                   // Every ten earlier plays add one more continue.
                   gameContinueTotalMax += Mathf.FloorToInt(gameLevelPlayTimes / 10f);
                    if (gameContinueTotalMax > 1)
                    {
                        // The rate spreads 60% of the target, less 5, over the extra continues and
                        // never falls below 1. Level 25 (target 125) with a limit of 3 gives (75 -
                        // 5) / 2 = 35.
                        float tempTarget = (levelTarget * 0.6f) - 5;
                        if (tempTarget < 0)
                        {
                            gameContinueTotalRate = 1;
                        }
                        else
                        {
                            gameContinueTotalRate = tempTarget / (gameContinueTotalMax -1);
                            if (gameContinueTotalRate < 1)
                            {
                                gameContinueTotalRate = 1;
                            }
                        }
                    }
                }
            }

            if (saveGameDataBack)
            {
                // Each start adds one to the play count of this level and saves it.
                levelMaxPlayTimes += 1;
                GlobalHelper.LevelDataSet(world, level, levelMax, levelMaxPlayTimes, true);
            }
            if (GlobalHelper.AdIsDisable()==0)
            {
                // The banner shows only after more than 12 plays and while playTimesNow is not -1;
                // otherwise it is hidden.
                if (GlobalHelper.playTimes > 12 && GlobalHelper.playTimesNow != -1)
                {
                    GlobalHelper.AdShowBanner();
                }
                else
                {
                    GlobalHelper.AdHideBanner();
                }
                
            }
            // Two-player runs move at once in state 1, while single-player shows prompt panel 7
            // and waits in state 2 for the first tap.
            if (gameMode == 1)
            {
                MainController.instance.gameIsRunning = 1;
                MainController.instance.GamePrepareShow(11);
            }
            else  
            {
                helpFinger.gameObject.SetActive(false);
                MainController.instance.GamePrepareShow(7);
                MainController.instance.gameIsRunning = 2;
            }
        }
    }

    public void GameRestart()
    {
        if (MainController.instance.gameIsRunning < 1)
        {
            // Counts the continue being spent, which GameOver checks against gameContinueTotal.
            gameContinueTotalNow += 1;
            MainController.instance.GamePrepareHide();
            MainController.instance.GamePrepareShow(0);
            MainController.instance.GamePrepareShow(2);
            MainController.instance.gameIsPrepared = 0;
            // State 3 waits for a tap, after which Update resumes the paused music instead of
            // restarting it.
            MainController.instance.gameIsRunning = 3;
            MainController.instance.gamePageId = -1;

            GlobalGameHelper.btnClicked = 5;

            for (int i = 0; i < blockMangerList.Count; i++)
            {
                BlockManager tempBlockManger = blockMangerList[i];
                Vector3 tempPos = tempBlockManger.transform.parent.localPosition;
                Transform tempTrans = tempBlockManger.transform.parent;

                // Blocks within 2 units of the stick along z are removed, so the run resumes with
                // the nearby pair gone.
                if (Mathf.Abs(tempPos.z - stickObject.transform.localPosition.z) < 2f)
                {
                    // Detaching first makes the parent's childCount drop right away, since Destroy
                    // only takes effect later; an empty stone is then destroyed as well.
                    tempBlockManger.transform.SetParent(null);
                    Destroy(tempBlockManger.gameObject);
                    blockMangerList.Remove(tempBlockManger);
                    if (tempTrans.childCount == 0)
                    {
                        Destroy(tempTrans.gameObject);
                    }
                    // Remove shifts later items down by one, so the index steps back to avoid
                    // skipping the next block.
                    i--;
                }
            }
            if (GlobalHelper.AdIsDisable() == 0)
            {
                GlobalHelper.AdHideBanner();
            }
        }
    }

    public void AddHint(int mAddTotal)
    {
        int hintTotal = PlayerPrefs.GetInt("HintTotal");
        hintTotal += mAddTotal;
        // AddHint(0) only refreshes the shown total and writes nothing to PlayerPrefs.
        if (mAddTotal != 0)
        {
            PlayerPrefs.SetInt("HintTotal", hintTotal);
            PlayerPrefs.Save();
        }
        hintTotalText.text = hintTotal.ToString();
    }

    public void ShowHelp(int mStep = 1)
    {
        if (hintIsUsed > 0)
        {
            GameSaveData();
        }
        helpIsShowing = true;
        MainController.instance.GamePrepareShow(7);
        ShowHelpStep(mStep);
    }

    private void ShowHelpStep(int mStep)
    {
        // -1 advances to the next step; any other value jumps straight to that step.
        if (mStep == -1)
        {
            helpStep += 1;
            mStep = helpStep;
        }
        else
        {
            helpStep = mStep;
        }

    }

    private void GameSaveData()
    {
        if (MainController.instance.gameIsRunning > 0)
        {
        }
    }

    private void GameSaveDataClear()
    {
        File.WriteAllText(gameSaveDataPath, string.Empty);
    }

    // Update is called once per frame
    void Update()
    {
        if (!instance) { instance = this; }

        // Nothing runs outside MainScene or when no MainController exists.
        if (!MainController.instance || SceneManager.GetActiveScene().name!= "MainScene")
        {
            return;
        }

        if (MainController.instance.gameIsRunning > 0)
        {
            // Taps are ignored while btnClicked is above zero; GameStart and GameRestart set it to
            // 5.
            if (GlobalGameHelper.btnClicked <= 0)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // In a waiting state (2 or 3) a tap starts movement toward negative z; in
                    // state 1 it flips the direction.
                    if (MainController.instance.gameIsRunning > 1)
                    {
                        if (MainController.instance.gameIsRunning == 2)
                        {
                            // Coming from state 2, music type 1 starts beginMusic only if music is
                            // off, and other types restart gameMusic.
                            if (SoundManager.instance.soundStatus ==0 && SoundManager.instance.soundMusicType >0)
                            {
                                if (SoundManager.instance.soundMusicType == 1)
                                {
                                    if (!SoundManager.instance.IsMusicOn())
                                    {
                                        SoundManager.instance.Stop();
                                        SoundManager.instance.PlayMusic(SoundManager.instance.beginMusic, true);
                                    }
                                }
                                else
                                {
                                    SoundManager.instance.Stop();
                                    SoundManager.instance.PlayMusic(SoundManager.instance.gameMusic, true);
                                }
                            }
                        }
                        else
                        {
                            if (SoundManager.instance.soundStatus ==0 && SoundManager.instance.soundMusicType >0)
                            {
                                    SoundManager.instance.ResumeMusic();
                            }
                        }

                        stickSpeedDirection = -1;
                        MainController.instance.GamePrepareHide(7);
                        MainController.instance.gameIsRunning = 1;
                    }
                    else
                    {    
                        SoundManager.instance.PlaySound(SoundManager.instance.tapAudio, true, true, 1f);
                        stickSpeedDirection *= -1;
                    }
                }
            }

            if (MainController.instance.gameIsRunning == 1)
            {
                // Two-player movement also waits for PlayerP2PNet.gameStatus to be 1.
                if (gameMode == 0 || PlayerP2PNet.gameStatus == 1f)
                {
                    float characterMove = stickSpeed * stickSpeedDirection * Time.deltaTime;
                    Vector3 tempPos = stickObject.transform.localPosition;
                    tempPos.z += characterMove;
                    stickObject.transform.localPosition = tempPos;

                    for (int i = 0; i < blockMangerList.Count; i++)
                    {
                        BlockManager tempBlockManger = blockMangerList[i];
                        Vector3 tempBlockPos = tempBlockManger.transform.localPosition;
                        tempBlockPos.x += tempBlockManger.itemActionDiretion * tempBlockManger.itemActionSpeed * Time.deltaTime;
                        // Default blocks swing in x between 0.25 and 1, and subtype 1 blocks swing
                        // on the mirror side, from -1 to -0.25.
                        float[] tempBlockMoveArray = new float[]{0.25f,1f};
                        if (tempBlockManger.itemSubType == 1)
                        {
                            tempBlockMoveArray[0] = -1f;
                            tempBlockMoveArray[1] = -0.25f;
                            if (tempBlockManger.itemTag == 0)
                            {
                                // A subtype 1 block scores once the stick has moved past its stone
                                // toward negative z; tagging it 1 stops it from scoring again.
                                if (tempBlockManger.transform.parent.localPosition.z > tempPos.z)
                                {
                                    tempBlockManger.itemTag = 1;
                                    tempBlockManger.scoreParticle.Play();
                                    tempBlockManger.pairObject.scoreParticle.Play();
                                    ScoreManager.instance.AddScore(1);
                                    SoundManager.instance.PlaySound(SoundManager.instance.scoreAudio,true,true,1f);
                                }
                            }
                        }
                        // Past either bound the direction flips and x is clamped to that bound, so
                        // blocks stay in range.
                        if (tempBlockManger.itemActionDiretion > 0)
                        {
                            if (tempBlockPos.x >= tempBlockMoveArray[1])
                            {
                                tempBlockManger.itemActionDiretion *= -1;
                                tempBlockPos.x = tempBlockMoveArray[1];
                            }
                        }
                        else
                        {
                            if (tempBlockPos.x <= tempBlockMoveArray[0])
                            {
                                tempBlockManger.itemActionDiretion *= -1;
                                tempBlockPos.x = tempBlockMoveArray[0];
                            }
                        }
                        tempBlockManger.transform.localPosition = tempBlockPos;
                    }

                    if (stickSpeedDirection < 0)
                    {
                        // When the stick goes beyond the reference point, the camera shifts by the
                        // gap, so camera z + 6 stays level with the stick.
                        if (tempPos.z < gameCameraMain.transform.position.z + 6)
                        {
                            GameDrawCameraPos(tempPos.z - (gameCameraMain.transform.position.z + 6),true);
                        }

                        // Before destroying a Block_ stone, its two managers are taken off the
                        // list, so the loop above stops moving them.
                        float deleteLimit = gameCameraMain.transform.position.z + 6 + gameDrawMaxZ;
                        for (int i = 0; i < groundParent.transform.childCount; i++)
                        {
                            Transform tempChild = groundParent.transform.GetChild(i);
                            if (tempChild.localPosition.z > deleteLimit)
                            {
                                if (tempChild.name.StartsWith("Block_") && tempChild.childCount > 1)
                                {
                                    blockMangerList.Remove(tempChild.GetChild(0).GetComponent<BlockManager>());
                                    blockMangerList.Remove(tempChild.GetChild(1).GetComponent<BlockManager>());
                                }
                                Destroy(tempChild.gameObject);
                            }
                        }

                        // New slabs are drawn until the track again reaches 5 units ahead of the
                        // reference point.
                        while (gameDrawLastZ - (gameCameraMain.transform.position.z + 6) > gameDrawMinZ)
                        {
                            GameDrawMap();
                        }
                    }
                    else
                    {
                        // Moving back more than 3 units past the reference point ends the run;
                        // GameOver sets state -1 before its first wait, so this fires once.
                        if (tempPos.z - (gameCameraMain.transform.position.z + 6) > 3)
                        {
                            StartCoroutine(GameOver());
                        }
                    }
                }
            }
        }

        if (bgColorTime > 20)
        {
            bgColorTime = 0;
        }
    }
        
    public IEnumerator GameOver() 
    {
        // Only a running game is handled, so a second call after the state has become -1 does
        // nothing.
        if (MainController.instance.gameIsRunning > 0)
        {
            if (helpIsShowing)
            {
                helpIsShowing = false;
                MainController.instance.GamePrepareHide(7);
            }
            GameSaveDataClear();
            if (GlobalHelper.AdIsDisable() == 0)
            {
                GlobalHelper.AdShowBanner();
            }
            MainController.instance.gameIsPrepared = 0;
            // State -1 stops movement in Update and blocks another GameOver.
            MainController.instance.gameIsRunning = -1;

            if (gameOverType == 1)
            {
                SoundManager.instance.PlaySound(SoundManager.instance.gameOverSuccess, true, true, 1);
                // A win moves on to the next level, and a first clear also raises TotalLevel and
                // submits it.
                int nextLevel = level + 1;
                if (levelMax < nextLevel)
                {
                    levelMax = nextLevel;
                    int totalLevel = PlayerPrefs.GetInt("TotalLevel");
                    totalLevel += 1;
                    GlobalMarketHelper.SubmitScore(2, totalLevel);
                    PlayerPrefs.SetInt("TotalLevel", totalLevel);
                    PlayerPrefs.Save();
                }

                // Past the last level, play wraps back to level 1.
                if (nextLevel > GlobalGameHelper.maxLevel)
                {
                    nextLevel = 1;
                }

                // The play count is reset to 0 when the next level is the new highest, and
                // otherwise kept.
                GlobalHelper.LevelDataSet(world, nextLevel, levelMax, nextLevel == levelMax ? 0 : levelMaxPlayTimes, true);
                GlobalGameHelper.GameDataBackUp(2);
                if (level > GlobalGameHelper.submitLevel)
                {
                    GlobalMarketHelper.SubmitScore(1, level);
                }
            }
            else
            {
                SoundManager.instance.PlaySound(SoundManager.instance.gameOver, true, true, 1);
            }
            // A continue is offered only on a single-player loss, after more than 5 plays, with an
            // earned continue still unused and either a video ready or enough coins.
            if (gameOverType == 0 && GlobalHelper.GetPlayTimes() > 5 && gameContinueTotal > gameContinueTotalNow
                && (GlobalHelper.AdVideoReady() || GameContinueCanUseCoin()) && gameMode == 0)
            { 
                // Music is paused rather than stopped, so a continue can resume it.
                if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType ==2)
                {
                    SoundManager.instance.PauseMusic();
                }
                yield return new WaitForSeconds(1);
                MainController.instance.GamePrepare(2);
            }
            else
            {
                if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType ==2)
                {
                    SoundManager.instance.Stop();
                }
                if (gameMode == 1)
                {
                    PlayerP2PNet.instance.GameOver();
                }
                // After 1.5 seconds the results screen appears, and two-player games also show
                // panel 11.
                yield return new WaitForSeconds(1.5f);
                    MainController.instance.GamePrepare(1);

                    if (gameMode == 1)
                    {
                        MainController.instance.GamePrepareShow(11);
                    }
            }
        }
        else
        {
            yield return null;
        }
    }
}
