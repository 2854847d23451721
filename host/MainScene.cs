// Builds in code what the scene "MainScene" holds; the art is blank placeholders.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Creates a named GameObject with one T on it. It starts active and has no parent. For a
/// MonoBehaviour, AddComponent runs Awake at once, so each manager's static instance exists as soon
/// as Add returns.
/// </summary>
public static class MainScene
{
    static T Add<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// Builds the stone prefab: a parent "Block_Pair" with two BlockManager children that mirror
    /// each other, each with a ParticleSystem for its scoring effect.
    /// </summary>
    static GameObject BlockPrefab()
    {
        GameObject pair = new GameObject("Block_Pair");
        BlockManager[] blocks = new BlockManager[2];
        for (int i = 0; i < 2; i++)
        {
            // i = 0 gives the left block (subtype 0, direction +1, x = 0.5) and i = 1 the right
            // one (subtype 1, direction -1, x = -0.5), both at y = 0.5.
            blocks[i] = Add<BlockManager>(i == 0 ? "BlockLeft" : "BlockRight");
            blocks[i].itemSubType = i;
            blocks[i].itemActionDiretion = i == 0 ? 1 : -1;
            blocks[i].transform.localPosition = new Vector3(i == 0 ? 0.5f : -0.5f, 0.5f, 0f);
            blocks[i].scoreParticle = blocks[i].gameObject.AddComponent<ParticleSystem>();
            // Passing false keeps the localPosition just set, so the offsets stay relative to the
            // pair.
            blocks[i].transform.SetParent(pair.transform, false);
        }
        // Each half points at the other; when Object.Instantiate clones the pair, these fields are
        // redirected to the cloned partners.
        blocks[0].pairObject = blocks[1];
        blocks[1].pairObject = blocks[0];
        return pair;
    }

    public static void Build()
    {
        // Destroys every object, coroutine and tween left from an earlier build, so everything
        // created after this line belongs to the fresh scene.
        SceneManager.LoadScene("MainScene");

        Camera camera = Add<Camera>("Main Camera");
        camera.transform.position = new Vector3(0f, 5f, -6f);

        GlobalGameHelper globalGameHelper = Add<GlobalGameHelper>("GlobalGameHelper");
        globalGameHelper.colors = new Color[] { new Color(0.2f, 0.6f, 0.9f), new Color(0.9f, 0.5f, 0.2f) };

        MainController mainController = Add<MainController>("MainController");
        // Twelve pages with only page 0 shown at first, so Shown in Program reports pages=0 at
        // start; the prepare panel below starts hidden and shows as panel=-.
        mainController.gamePages = new GameObject[12];
        for (int i = 0; i < mainController.gamePages.Length; i++)
        {
            mainController.gamePages[i] = new GameObject("Page" + i);
            mainController.gamePages[i].SetActive(i == 0);
        }
        mainController.gamePreparePanel = new GameObject("GamePreparePanel");
        mainController.gamePreparePanel.SetActive(false);
        mainController.popMsgText = Add<Text>("PopMsg");

        Add<ScoreManager>("ScoreManager");

        // Music and effects get separate AudioSources on one object; the clips are empty, named
        // only so Shown can print which music is set.
        SoundManager soundManager = Add<SoundManager>("SoundManager");
        soundManager.musicSource = soundManager.gameObject.AddComponent<AudioSource>();
        soundManager.soundSource = soundManager.gameObject.AddComponent<AudioSource>();
        soundManager.beginMusic = new AudioClip { name = "beginMusic" };
        soundManager.gameMusic = new AudioClip { name = "gameMusic" };
        soundManager.tapAudio = new AudioClip { name = "tapAudio" };
        soundManager.scoreAudio = new AudioClip { name = "scoreAudio" };
        soundManager.gameOver = new AudioClip { name = "gameOver" };
        soundManager.gameOverSuccess = new AudioClip { name = "gameOverSuccess" };

        // Awake runs inside Add, before any field below is assigned; Start runs only in the first
        // Engine.RunFrame, by which time all of them are wired.
        PlayerController player = Add<PlayerController>("PlayerController");
        player.scoreTxt = Add<Text>("ScoreText");
        player.levelTxt = Add<Text>("LevelText");
        player.gameCameraMain = camera;
        player.stickPrefab = new GameObject("Stick");
        player.stickPrefab.AddComponent<Rigidbody>();
        player.stickPrefab.AddComponent<BoxCollider>();
        new GameObject("Body").transform.SetParent(player.stickPrefab.transform, false);
        player.planetPrefab = new GameObject("Ground");
        player.stonePrefab = BlockPrefab();
        player.hintTotalText = Add<Text>("HintTotalText");
        player.hintStorePanel = new GameObject("HintStorePanel");
        player.hintCoinBar = Add<Image>("HintCoinBar");
        player.hintVideoBar = Add<Image>("HintVideoBar");
        player.hintStoreBar = Add<Image>("HintStoreBar");
        player.bgPanel0 = Add<Image>("BgPanel0").gameObject;
        player.bgPanel1 = Add<Image>("BgPanel1").gameObject;
        player.groundParent = new GameObject("GroundParent");
        player.helpFinger = Add<Image>("HelpFinger");
        player.helpText = Add<Text>("HelpText");

        PlayerP2PNet p2p = Add<PlayerP2PNet>("PlayerP2PNet");
        p2p.gameStartLoading = new GameObject("GameStartLoading");
        p2p.game2PButton = new GameObject("Game2PButton");
        p2p.privateGamePanel = new GameObject("PrivateGamePanel");
        p2p.publicGamePanel = new GameObject("PublicGamePanel");
        p2p.gamePlayerScoreText = Add<Text>("GamePlayerScoreText");
        p2p.gameOverText = Add<Text>("GameOverText");
        p2p.privateGameWinnerText = Add<Text>("PrivateGameWinnerText");
        p2p.privateGameInfoText = Add<Text>("PrivateGameInfoText");
        p2p.privateGameRoomId = Add<InputField>("PrivateGameRoomId");
        p2p.privateGameUserName = Add<InputField>("PrivateGameUserName");
        p2p.privateGameCreateRoomIDText = Add<Text>("PrivateGameCreateRoomIDText");
        p2p.privateGameCreateRoomPlayerText = Add<Text>("PrivateGameCreateRoomPlayerText");
        p2p.privateGameJoinRoomIDText = Add<Text>("PrivateGameJoinRoomIDText");
        p2p.p2pPortInput = Add<InputField>("P2PPortInput");

        // Added last; its Start binds the UDP socket on PlayerP2PNet's port and reads
        // privateGameUserName, both set by then because Start waits for the first frame.
        Add<LuckyP2PNet>("LuckyP2PNet");
    }
}
