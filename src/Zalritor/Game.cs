/*
 * Holds the scene-wide game state on one MonoBehaviour that publishes itself through the static
 * field s in Awake, so other scripts reach it as Game.s. Awake reads the GameInfo text resource,
 * applies per-title settings, and looks up flags, bases, water and sibling manager components
 * before setting gravity and music. Start then builds an offline single-player session when an
 * active Player-tagged object exists. Round flow runs through the setGameState coroutine, which
 * startFirstRound, endRound, flagCaptured, resetFlagRound and beginNextRound drive, while the
 * master client copies team counters into the Photon room properties. The rest covers on-screen
 * messages, XP level math, saving XP to a web endpoint, cursor and car entry handling, screen
 * resolution preferences and per-frame fps tracking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Networking;
using Terrax;

namespace Zalritor
{
    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Records the asDefault value from the most recent setCursor call, including calls made
        /// before s exists.
        /// </summary>
        public static bool cursorIsDefault = true;

        public static bool isWebBuild;
        /// <summary>
        /// Awake replaces this with the fourth line of the GameInfo resource when that line is
        /// present.
        /// </summary>
        public static string phpFolder = "php3"; //.. gameVersions 21 and above are it
        /// <summary>
        /// Awake replaces this with the fifth line of the GameInfo resource when that line is
        /// present.
        /// </summary>
        public static string phpServer = "http://studio-host.example/";

        static public string sponsor = "sponsor.example";
        /// <summary>
        /// Awake fills these three from the first three GameInfo lines. title also picks the
        /// per-title case in Awake and forms part of the screen resolution PlayerPrefs key.
        /// </summary>
        public static string title;
        public static string gameVersion;
        public static string displayVersion;

        public static string returnToLobbyState = string.Empty;
        public static string badWords = "(hitler|bitch|bich|asshole|fag|niger|niga|fucku|fcku|fucky|fcky|fuck|dick|cunt)";
        public static string badWordsRemovePortion = "(slut|whore|bitch|bich|asshole|fag|nigr|fuk|fuck|dick|cunt)";

        /// <summary>
        /// AirWars2 raises this to 3 in Awake; every other title keeps the default.
        /// </summary>
        public static int netVersion = 2;
        /// <summary>
        /// Used in both directions: calcLevel divides sqrt(xp) by it, and calcXPNeededForLevel
        /// squares level times it.
        /// </summary>
        public static float calcLevelDivider = 100.0f;

        /// <summary>
        /// Every title case in Awake sets this to 0.1, so 1.0 survives only for a title no case
        /// matches.
        /// </summary>
        static public float xpCoef = 1.0f;
        /// <summary>
        /// Base unit for costForUpgrade, which subtracts it once so that the cost scales as coef
        /// times (2^(n+1) - 1).
        /// </summary>
        public static int costForUpgradeCoef = 10;
        public static int startCash = 500;
        public static int bucksPerLevel = 5;
        public static int maxPlayers = 14;
        public static bool chatEnabled = true;

        /// <summary>
        /// Stays at this very low value unless an active assignWaterY transform is set. With an
        /// mgPlanet it holds a radius, not a world height.
        /// </summary>
        public static float waterY = -999999;
        public static string login = string.Empty;

        public static int totalRacers = 6;

        public static bool upgradesEnabled = true;

        public static int maxUpgradeLevelPerStat = 8;
        public static string chosenMapName = string.Empty;
        public static int qualityLevel = 5;
        public static int chosenPhase = 1;

        /// <summary>
        /// Awake overwrites this from hasGarage, so the inspector value of hasGarage is what
        /// counts; it is subtracted from the loaded scene index to give curMapLevelNum.
        /// </summary>
        public static int offsetLevelNum = 2; //*** change to 1 if garage is not level-num:1

        /// <summary>
        /// Length of a round in seconds; startFirstRound copies it into beganTimeLeft.
        /// ToonOffensive sets it to 300, and AirWars2 sets it to 10 when gameVersion is TEST.
        /// </summary>
        public static double totalTimePerRound = 480;
        public static double totalTimeRaceCountdown = 30;

        /// <summary>
        /// Seconds that the Results and FinishRace states count down before moving on.
        /// </summary>
        public static int waitBetweenBattles = 10;
        public static float respawnDelay = 2.0f;
        public static int mainMenuNum = 1;
        public static float maxDistToTrack = 250.0f;
        public static float flagWinBonusCoef = 150;
        public float speedUpgradeInfluence = 0.025f;
        public float rechargeGunUpgradeInfluence = 0.15f;
        public float damageUpgradeInfluence = 0.15f;
        public float armorUpgradeInfluence = 0.025f;
        public float armorRechargeUpgradeInfluence = 0.25f;
        public static float distBetweenBasesFlagWinBonusCoef = 0.0001f;
        public static float xpEarnedForKillingFlagHolderCoef = 2.5f;

        public float topSpeedCoef = 1;
        public float superTurboCoef = 1.2f;
        public float carHandlingCoef = 1;
        public float slowerOffroadCoef = 0.995f;
        public bool carsCanGrabFlag = true;
        public float spawnProtectionSecs = 5;

        public bool allowMusicInEditor = true;
        public int nicknameMaxChars = 16;

        public bool resetCarOnRoadOnly = true; //only applies to elevationUpdate on RoadTrack

        public static int totalTracks = 4;
        public static int totalUpgrades = 7;

        public static int kGunDamage = 1;
        public static int kGunRecharge = 2;
        public static int kShield = 3;
        public static int kShieldRecharge = 4;
        public static int kTurbo = 5;
        public static int kTurboRecharge = 6;

        /// <summary>
        /// Compared with chosenPhase when the Race state starts: FreeRoam blanks the clock and
        /// hides the rank, and KillAll keeps the arrow pointer off.
        /// </summary>
        public static int kPhaseFinishFirst = 1;
        public static int kPhaseKillAll = 2;
        public static int kPhaseKillBoss = 3;
        public static int kPhaseFreeRoam = 4;

        [Space(10)]
        public bool isSoccerGame;
        /// <summary>
        /// Mirrors the last value applied through targetFrameRate, so OnValidate can tell when the
        /// inspector field has been edited.
        /// </summary>
        private int prevTargetFrameRate;
        public int _targetFrameRate = 60;
        /// <summary>
        /// Setting this pushes the value to Application.targetFrameRate and keeps
        /// prevTargetFrameRate in step.
        /// </summary>
        public int targetFrameRate
        {
            get
            {
                return _targetFrameRate;
            }
            set
            {
                _targetFrameRate = value;
                prevTargetFrameRate = value;
                Application.targetFrameRate = _targetFrameRate;
            }
        }
        public bool startInEditorTestMapMode;
        public static bool inEditorTestMapMode;

        public bool alwaysShowNicknames;
        public bool playerResetEnabled;
        public static bool isSinglePlayer;
        public static bool carPickupEnabled;
        public bool flagCapturesDropBothFlags = true;
        public bool skidmarksEnabled = true;
        public bool arrowPointerEnabled = true;
        public float nametagYPos = 4;
        public float nametagDistYcoef = 0.03f;
        public bool hasGarage = true;
        public string groundType = "Mud";
        public static int curMapLevelNum;
        public static bool showMenu;
        public bool hasSculptableTerrain;

        /// <summary>
        /// Holds only the 16:9 modes chosen by initScreenResolutions; the preferred index below
        /// counts into this array, not into Screen.resolutions.
        /// </summary>
        public Resolution[] screenResolutions;

        /*** game values manually adjusted ***/
        [System.NonSerialized]
        public bool isChatFocused;

        [HideInInspector]
        public string winningTeam = "";
        public float musicVol = 1.0f;
        public float sfxVol = 1.0f;
        public bool loopMusic = true;

        [HideInInspector]
        public string resultsMsg = "";

        /**** game values set by Start,Awake..etc ****/

        private float fps = 60;
        [HideInInspector]
        public float fpsAvg = 60;
        /// <summary>
        /// Length in seconds of each fps sample window in Update.
        /// </summary>
        private float updateInterval = 1.0f;

        /// <summary>
        /// Assigned in Awake. setCursor and setCursorHover are static and test it for null before
        /// reading its textures.
        /// </summary>
        public static Game s; //single instance of game

        public Transform assignWaterY;
        public GameObject canvasUI;
        public GameObject nameTextPrefab;
        public bool hideBotNames;
        [HideInInspector]
        public bool displayFps = true;
        [HideInInspector]
        public CanvasGame canvasGame;
        [HideInInspector]
        public GameManager gameManager;
        [HideInInspector]
        public BotManager botManager;
        [HideInInspector]
        public CarManager carManager;
        [HideInInspector]
        public DebriManager debriManager;
        [HideInInspector]
        public mgChat chat;
        [HideInInspector]
        public MainMenu mainMenu;
        [HideInInspector]
        public phpLogin _phpLogin;
        public string lastInformMsg = string.Empty;
        [HideInInspector]
        public GameObject winningBase;
        [HideInInspector]
        public bool isInGarage = false;
        [HideInInspector]
        public bool isInLobby = false;
        [HideInInspector]
        public bool autoReportHackOff;

        [HideInInspector]
        public Vector2 screenCenter;
        public bool isSlowerOffroad;

        public float jetHeightLimit;
        public bool jetsCanGrabFlag;

        public float assignMaxDistToTrack;
        public float assignGravity;
        /// <summary>
        /// Set in Awake whenever an mgPlanet exists; it then wins over assignGravity.
        /// </summary>
        private bool assignZeroGravity;

        public static int curRank;

        /** player values **/
        public static int numAvailableMaps;
        /// <summary>
        /// Start sets this to true for UniCraft scenes and for the Player-tagged test setup.
        /// </summary>
        public static bool netOff;
        /// <summary>
        /// Frame counter that Update increments once per frame.
        /// </summary>
        public static int cframe;
        public Texture2D cursorReticle;
        public Texture2D cursorHover;

        /// <summary>
        /// Filled per title in Awake; its Count becomes numAvailableMaps.
        /// </summary>
        public static List<string> levelNames;
        public static bool optionsMenuVisible;
        public static bool fullscreenBtnEnabled;
        /// <summary>
        /// Each title case gives these requirement arrays and carLevelOrder the same length, one
        /// entry per car. An unknown title leaves the requirement arrays null.
        /// </summary>
        public static int[] reqLevelCars;
        public static int[] reqRankCars;
        public static int[,] baseCarUpgrades;
        public static int[] reqPriceCars;
        public static int chosenCarNum;
        public static int curPlayerLevel;
        public static float playerOptimizeDist;

        public static int[] carLevelOrder;

        public static int speedometerVers;
        [HideInInspector]
        public float distBetweenBases;
        public static bool curChoiceLocked = false;
        public static bool hasPressedJump = false;

        /// <summary>
        /// Static copies of assignPlayMode and assignArenaMode, taken in Awake, so code without an
        /// instance reference can read the mode.
        /// </summary>
        public static PlayMode playMode;
        public PlayMode assignPlayMode;

        public static ArenaMode arenaMode;
        public ArenaMode assignArenaMode;

        /// <summary>
        /// Written only by setGameState, which most round methods test before they start a new
        /// transition.
        /// </summary>
        [HideInInspector]
        public GameState gameState;
        public bool isPlayLevel;
        public bool dbFinish;
        public bool inAuthoring;
        public bool generateMarkers;

        [HideInInspector]
        public int totalLaps;
        [HideInInspector]
        public int trackNum;
        [HideInInspector]
        public int unlockLevel;
        [HideInInspector]
        public Player client;
        /// <summary>
        /// Remote players only: the local client lives in client and bots in botManager.bots.
        /// getAllPlayers merges the three.
        /// </summary>
        [HideInInspector]
        public List<Player> otherPlayers;

        public FinishBox finishBox;
        [HideInInspector]
        public GameObject water;

        [HideInInspector]
        public bool paused = false;

        [HideInInspector]
        GameObject screen_bg, screen_Continue;

        GameObject screen_finish, screen_finish_completed;
        public GameObject screen_inst;

        [HideInInspector]
        public GameObject speedometer;
        [HideInInspector]
        public TextMesh infoTxt;
        [HideInInspector]
        public TextMesh infoTxtBottom;
        [HideInInspector]
        public TextMesh txt_rank;
        /// <summary>
        /// Reset to zero each time the Race state begins.
        /// </summary>
        [HideInInspector]
        public static int rankCount = 0;
        [HideInInspector]
        public double lapTime;
        [HideInInspector]
        public double startTime;
        [HideInInspector]
        public double startTimeRaceCountdown;
        [HideInInspector]
        public double elapsedTime;

        [HideInInspector]
        public double curTimeLeft;
        [HideInInspector]
        public double prevTimeLeft;
        /// <summary>
        /// Set from totalTimePerRound by startFirstRound.
        /// </summary>
        [HideInInspector]
        public double beganTimeLeft;

        public static Paths paths;
        [HideInInspector]
        public CarCam cam;
        AudioSource src_music, src_ambient;
        public AudioClip snd_music, snd_ambient;
        [HideInInspector]
        public bool gameActive = false;

        /// <summary>
        /// Team counters. beginNextRound zeroes them, and updateTeamStats copies them to the room
        /// when this instance is master client.
        /// </summary>
        [HideInInspector]
        public int teamRedKills;
        [HideInInspector]
        public int teamRedFlags;
        [HideInInspector]
        public int teamBlueKills;
        [HideInInspector]
        public int teamBlueFlags;

        [HideInInspector]
        public Flag flagRed;
        [HideInInspector]
        public Flag flagBlue;

        [HideInInspector]
        public GameObject baseRed;
        [HideInInspector]
        public GameObject baseBlue;

        [HideInInspector]
        public Vector3 baseTrigBluePos;
        [HideInInspector]
        public Vector3 baseTrigRedPos;

        /// <summary>
        /// Seconds left before the next round, counted down once per second inside setGameState.
        /// </summary>
        [HideInInspector]
        public int countdownToNextRound;
        [HideInInspector]
        public GameObject turboMeter;

        [HideInInspector]
        public Camera weaponCam;
        [HideInInspector]
        public Transform infantryCam;
        [HideInInspector]
        public Transform ragCam;

        [HideInInspector]
        public mgPlanet planet;
        [HideInInspector]
        public GameAudio gaudio;

        static public int kSpeed;

        /// <summary>
        /// Ring buffer of the last 20 one-second fps samples. Awake fills it with 60, and
        /// cfpsHistory is the next slot to write.
        /// </summary>
        private float[] fpsHistory;
        private int cfpsHistory = 0;
        private float fpsLastInterval;
        private int fpsFrames;

        /// <summary>
        /// Realtime stamp of the previous Update, used by the frame pacing wait.
        /// </summary>
        private float timeOfLastUpdate;

        /// <summary>
        /// One-based index into screenResolutions, so 0 can mean no preference; it matches the
        /// PlayerPrefs value whose missing-key default is 0.
        /// </summary>
        [HideInInspector]
        public int playerPreferredScreenResolutionIndexPlusOne;

        /// <summary>
        /// Reacts only when the serialized _targetFrameRate differs from the last applied value,
        /// then routes it through the property so Application.targetFrameRate follows inspector
        /// edits.
        /// </summary>
        void OnValidate()
        {
            if (_targetFrameRate != prevTargetFrameRate)
            {
                targetFrameRate = _targetFrameRate;
                prevTargetFrameRate = targetFrameRate;
            }
        }

        /// <summary>
        /// When an instance exists but has no reticle texture, falls back to showing or hiding the
        /// system cursor. Otherwise it swaps between the reticle, hot spot (16,16), and the default
        /// cursor. With no instance and asDefault false, only cursorIsDefault changes.
        /// </summary>
        public static void setCursor(bool asDefault)
        {
            cursorIsDefault = asDefault;
            if (s && s.cursorReticle == null)
            {
                Cursor.visible = asDefault;
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                return;
            }
            if( asDefault == false)
            {
                if (s)
                {
                    Cursor.SetCursor(s.cursorReticle, Vector2.one * 16, CursorMode.Auto);
                }
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        /// <summary>
        /// Shows cursorHover with its hot spot at the top-left corner while hovering, and restores
        /// the default cursor otherwise, whatever setCursor chose before.
        /// </summary>
        public static void setCursorHover(bool isHovering)
        {
            if (isHovering)
            {
                if (s)
                {
                    Cursor.SetCursor(s.cursorHover, Vector2.zero, CursorMode.Auto);
                }
                return;
            }
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        /// <summary>
        /// Runs before Start in every scene, so fields that other scripts read early (s, title,
        /// levelNames, the manager references) are ready before their Start methods run.
        /// </summary>
        void Awake()
        {
            s = this;
            // PlayerPrefs.GetInt returns 0 for a missing key, so both a missing and a zero setting
            // fall back to 60 fps.
            if (PlayerPrefs.GetInt("targetFrameRate") != 0)
            {
                targetFrameRate = PlayerPrefs.GetInt("targetFrameRate");
            }
            else
            {
                targetFrameRate = 60;
            }

            ClientData cd = new ClientData();

            TextAsset gameInfoTxt = Resources.Load("GameInfo") as TextAsset;
            List<string> lines = getListForTxt(gameInfoTxt);
            title = lines[0];
            gameVersion = lines[1];
            displayVersion = lines[2];
            if (lines.Count >= 4)
            {
                phpFolder = lines[3];
            }
            if (lines.Count >= 5)
            {
                phpServer = lines[4];
            }

            print(title + ": " + gameVersion + " : " + displayVersion + " : " + phpFolder);
            
            // Seeding every slot with 60 makes the first averages start near 60 rather than being
            // pulled toward 0 by empty slots.
            fpsHistory = new float[20];
            for (int i = 0; i < fpsHistory.Length; i++)
            {
                fpsHistory[i] = 60;
            }

            // Turns off the speed hack detector of the CodeStage anti-cheat library for this
            // scene.
            CodeStage.AntiCheat.Detectors.SpeedHackDetector.StopDetection();

            isInGarage = SceneManager.GetActiveScene().name == "Garage" ? true : false;
            isInLobby = SceneManager.GetActiveScene().name == "Lobby" || SceneManager.GetActiveScene().name == "Splash" ? true : false;

            if (canvasUI != null)
            {
                canvasUI.SetActive(true);
                canvasGame = canvasUI.GetComponent<CanvasGame>();
            }

            gaudio = GetComponent<GameAudio>();
            planet = FindObjectOfType<mgPlanet>();
            water = GameObject.FindGameObjectWithTag("Water");

            // A planet scene uses the marker's local Y scale as the water sphere radius and passes
            // it to the planet; a flat scene uses the marker's world Y as the water level.
            if (assignWaterY != null && assignWaterY.gameObject.activeSelf)
            {
                if (planet)
                {
                    waterY = assignWaterY.localScale.y;
                    planet.waterRadius = waterY;
                }
                else
                {
                    waterY = assignWaterY.position.y;
                }
            }

            // These lookups assume Camera.main exists. Each text mesh is optional and stays null
            // when its child is missing.
            if (Camera.main.transform.Find("infoTxt"))
            {
                infoTxt = Camera.main.transform.Find("infoTxt").GetComponent<TextMesh>();
            }

            if (Camera.main.transform.Find("infoTxtBottom"))
            {
                infoTxtBottom = Camera.main.transform.Find("infoTxtBottom").GetComponent<TextMesh>();
            }

            gameManager = GetComponent<GameManager>();
            carManager = GetComponent<CarManager>();
            botManager = GetComponent<BotManager>();
            debriManager = GetComponent<DebriManager>();
            chat = GetComponent<mgChat>();
            mainMenu = GetComponent<MainMenu>();
            _phpLogin = GetComponent<phpLogin>();

            otherPlayers = new List<Player>();
            levelNames = new List<string>();

            // A planet scene turns gravity off entirely. Otherwise a nonzero assignGravity is
            // applied along world up, so a negative value pulls down, and 0 leaves the project
            // gravity unchanged.
            if (FindObjectOfType<mgPlanet>())
            {
                assignZeroGravity = true;
            }

            if (assignZeroGravity)
            {
                Physics.gravity = Vector3.zero;
            }
            else if (assignGravity != 0)
            {
                Physics.gravity = Vector3.up * assignGravity;
            }

            playMode = assignPlayMode;
            arenaMode = assignArenaMode;

            // Only the blue flag and blue base are tested, so a scene with the blue object must
            // also contain its red partner.
            if (GameObject.Find("flag-blue"))
            {
                flagBlue = GameObject.Find("flag-blue").GetComponent<Flag>();
                flagRed = (GameObject.Find("flag-red")).GetComponent<Flag>();
            }

            if (GameObject.Find("BaseTeam-blue"))
            {
                baseBlue = GameObject.Find("BaseTeam-blue").gameObject;
                baseRed = GameObject.Find("BaseTeam-red").gameObject;
                distBetweenBases = Vector3.Distance(baseBlue.transform.position, baseRed.transform.position);
            }

            // src_music is created only here. It stays null in the editor when allowMusicInEditor
            // is false, and also when no clip is assigned.
            if (snd_music)
            {
                if (!Application.isEditor || allowMusicInEditor == true)
                {
                    src_music = gameObject.AddComponent<AudioSource>();
                    src_music.GetComponent<AudioSource>().clip = snd_music;
                    src_music.GetComponent<AudioSource>().volume = musicVol;
                    src_music.loop = loopMusic;
                    src_music.GetComponent<AudioSource>().Play();
                }
            }

            if (hasGarage)
            {
                offsetLevelNum = 2;
            }
            else
            {
                offsetLevelNum = 1;
            }

            /**** CarLevel order ****/
            carLevelOrder = new int[1] { 1 };

            // Per-title overrides keyed on the first GameInfo line. A title with no case keeps the
            // defaults, an empty levelNames list and null car requirement arrays.
            switch (title)
            {
                case "AirWars2":
                    if(gameVersion == "TEST")
                    {
                        totalTimePerRound = 10;
                    }
                    netVersion = 3;
                    autoReportHackOff = true;
                    alwaysShowNicknames = true;
                    respawnDelay = 2;
                    reqLevelCars = new int[3] { 0, 5, 10 };
                    reqRankCars = new int[3] { 0, 0, 0 };
                    reqPriceCars = new int[3] { 0, 0, 0 };
                    carLevelOrder = new int[]{ 1, 2, 3 };
                    xpCoef = 0.1f * 1;
                    maxPlayers = 10;
                    levelNames.Add("City");
                    levelNames.Add("Island");
                    break;

                case "Socrage":
                    isSoccerGame = true;
                    xpCoef = 0.1f * 1;
                    respawnDelay = 1;
                    maxPlayers = 6;
                    reqLevelCars = new int[1] { 0 };
                    reqRankCars = new int[1] { 0 };
                    reqPriceCars = new int[1] { 0 };
                    carLevelOrder = new int[] { 1 };
                    levelNames.Add("Socrage");
                    break;

                case "SoccerCow":
                    isSoccerGame = true;
                    xpCoef = 0.1f * 1;
                    respawnDelay = 1;
                    reqLevelCars = new int[2] { 0, 0 };
                    reqRankCars = new int[2] { 0, 0 };
                    reqPriceCars = new int[2] { 0, 0 };
                    carLevelOrder = new int[] { 1,2 };
                    levelNames.Add("SoccerCow");
                    break;

                case "MotorWars3":
                    autoReportHackOff = true;
                    upgradesEnabled = true;
                    respawnDelay = 1;
                    reqLevelCars = new int[4] { 0, 2, 5, 10 };
                    reqRankCars = new int[4] { 0, 0, 0, 0 };
                    reqPriceCars = new int[4] { 0, 0, 0, 0 };
                    carLevelOrder = new int[] { 1, 2, 3, 4 };
                    xpCoef = 0.1f * 1;
                    maxPlayers = 14;
                    if (gameVersion == "TEST")
                    {
                        levelNames.Add("TEST");
                    }
                    else
                    {
                        levelNames.Add("Harbor");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                    }
                    break;

                case "ToonOffensive":
                    upgradesEnabled = false;
                    totalTimePerRound = 5 * 60;
                    respawnDelay = 3;
                    reqLevelCars = new int[2] { 0, 0 };
                    reqRankCars = new int[2] { 0, 0 };
                    reqPriceCars = new int[2] { 0, 0 };
                    carLevelOrder = new int[] { 1, 2 };
                    xpCoef = 0.1f * 1;
                    maxPlayers = 10;
                    if (gameVersion == "TEST")
                    {
                        levelNames.Add("TEST");
                    }
                    else
                    {
                        levelNames.Add("Old West");
                    }
                    break;

                case "TankOff":
                    respawnDelay = 2;
                    reqLevelCars = new int[1] { 0 };
                    reqRankCars = new int[1] { 0 };
                    reqPriceCars = new int[1] { 0 };
                    carLevelOrder = new int[] { 1 };
                    xpCoef = 0.1f * 1;
                    maxPlayers = 8;
                    if (gameVersion == "TEST")
                    {
                        levelNames.Add("TEST");
                    }
                    else
                    {
                        levelNames.Add("Island");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                    }
                    break;

                case "ZalritorWars":
                    respawnDelay = 4;
                    reqLevelCars = new int[1] { 0 };
                    reqRankCars = new int[1] { 0 };
                    reqPriceCars = new int[1] { 0 };
                    carLevelOrder = new int[] { 1 };
                    xpCoef = 0.1f * 1;
                    maxPlayers = 18;
                    if (gameVersion == "TEST")
                    {
                        levelNames.Add("TEST");
                    }
                    else
                    {
                        levelNames.Add("BioDome");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                        levelNames.Add("ComingSoon");
                    }
                    break;
            }

            // Turns the scene build index into a map number. For example, with a garage (offset 2)
            // scene index 3 gives map 1, while without one (offset 1) the same scene gives map 2.
            curMapLevelNum = Application.loadedLevel - offsetLevelNum;
            numAvailableMaps = levelNames.Count;

            initScreenResolutions();
        }


        /// <summary>
        /// Play levels check for special setups; every other scene just shows the default cursor.
        /// </summary>
        void Start()
        {
            fpsLastInterval = Time.realtimeSinceStartup;

            if (isPlayLevel)
            {
                // A scene containing UniCraft is always treated as offline single player.
                if (FindObjectOfType<UniCraft>() != null)
                {
                    netOff = true;
                    print("ASSIGN NET OFF = TRUE");
                    isSinglePlayer = true;
                    print("TEMP: Assuming singleplayer while UniCraft has no implementation for multiplayer yet!");
                }
                // An active Player-tagged object marks an editor test setup. A spawn marker is
                // left at its position, and a Player component is added and initialised as the
                // local client with the chosen car.
                GameObject setup = GameObject.FindGameObjectWithTag("Player");
                if (setup != null && setup.gameObject.GetActive())
                {
                    GameObject newSpawn = new GameObject("spawnPos_");
                    newSpawn.transform.position = setup.transform.position;
                                        
                    netOff = true;
                    isSinglePlayer = true;
                    inEditorTestMapMode = startInEditorTestMapMode;
                    client = setup.AddComponent<Player>();
                    client.init(true, 0, 0, chosenCarNum, false);

                    // In road edit mode the car's rigidbody is also made kinematic and the camera
                    // is disabled. The freeze that follows runs in both cases, so the test car
                    // never starts moving on its own.
                    if(RoadEditor.isActive)
                    {
                        print("EDIT MODE!  (Freeze Player)");
                        client.curEntity.startFreezeMode();
                        client.drivingCar.rb.isKinematic = true;
                        cam.enabled = false;
                    }
                    client.curEntity.startFreezeMode();
                }
            }
            else
            {
                setCursor(true);
            }
        }

        /// <summary>
        /// Keeps only modes whose aspect ratio is within 0.001 of 16:9. For example, 1920x1080
        /// passes, while 1280x1024 (1.25) is dropped.
        /// </summary>
        void initScreenResolutions()
        {
            List<Resolution> filteredResolutions = new List<Resolution>();
            Resolution[] allResolutions = Screen.resolutions;
            foreach (Resolution curRes in allResolutions)
            {
                if (Mathf.Abs(((float)curRes.width / (float)curRes.height) - 1.777777f) < 0.001f)
                {
                    filteredResolutions.Add(curRes);
                }
            }

            screenResolutions = filteredResolutions.ToArray();

            int tmpInt = PlayerPrefs.GetInt("ScreenResIndexPlusOne" + title);

            // A missing (0) or out-of-range stored value is replaced with the array length, which
            // selects the last filtered mode. With no 16:9 modes that stores 0, so applying the
            // preference does nothing.
            if (tmpInt == 0 || tmpInt > screenResolutions.Length)
            {
                setPlayerPreferredScreenResolutionIndex(screenResolutions.Length);
            }
            else
            {
                playerPreferredScreenResolutionIndexPlusOne = tmpInt;
            }
        }

        /// <summary>
        /// Stores the one-based index both in memory and in PlayerPrefs under a key that includes
        /// the title, so each title keeps its own preference.
        /// </summary>
        public void setPlayerPreferredScreenResolutionIndex(int resIndexPlusOne)
        {
            playerPreferredScreenResolutionIndexPlusOne = resIndexPlusOne;
            PlayerPrefs.SetInt("ScreenResIndexPlusOne" + title, resIndexPlusOne);
        }

        /// <summary>
        /// Switches to fullscreen at the preferred mode, subtracting one to get the array index,
        /// and skips the call when no preference is set.
        /// </summary>
        public void applyPlayerPreferredScreenResolutionToFullScreen()
        {
            if (playerPreferredScreenResolutionIndexPlusOne > 0)
            {
                Screen.SetResolution(s.screenResolutions[playerPreferredScreenResolutionIndexPlusOne - 1].width, s.screenResolutions[playerPreferredScreenResolutionIndexPlusOne - 1].height, true);
            }
        }

        /// <summary>
        /// Splits on newline and then removes carriage returns, so resource files with either line
        /// ending give the same values.
        /// </summary>
        List<string> getListForTxt(TextAsset txtAsset)
        {
            List<string> lines = new List<string>(txtAsset.text.Split('\n'));
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i] = lines[i].Replace("\r", string.Empty);
            }
            return lines;
        }


        /// <summary>
        /// Matches the name against each flag's teamNameTxt and returns null when neither matches.
        /// Both flags must have been found in Awake.
        /// </summary>
        public Flag getFlagNamed(string name)
        {
            if (name == flagBlue.teamNameTxt)
            {
                return flagBlue;
            }
            else if (name == flagRed.teamNameTxt)
            {
                return flagRed;
            }
            return null;
        }

        /// <summary>
        /// Invoke schedules clearInfoTxt by name, so renaming that method silently stops the
        /// clearing. Earlier pending clears are not cancelled here.
        /// </summary>
        public void showInfoTxt(string txt, float dur)
        {
            infoTxt.text = txt;
            Invoke("clearInfoTxt", dur);
        }

        public void clearInfoTxt()
        {
            infoTxt.text = "";
        }

        public void updateQualityLevel(int newLevel)
        {
            /*0 = Fastest
	            1 = Fast
	            2 = Simple
	            3 = Good
	            4 = Beautiful 
	            5 = Fantastic*/
            qualityLevel = newLevel;
        }

        /// <summary>
        /// Zero or negative XP gives level 0. Otherwise the level is floor(sqrt(xp) / 100); for
        /// example, 40000 XP gives sqrt 200, so level 2, and 39999 XP gives level 1.
        /// </summary>
        public static int calcLevel(int _xp)
        {
            if (_xp <= 0)
            {
                return 0;
            }

          return Mathf.FloorToInt ( Mathf.Sqrt((float)_xp) / calcLevelDivider);
        }

        /// <summary>
        /// Reads the XP total held in phpLogin.xp and returns the threshold of the level above it.
        /// For example, at level 2 it returns (3 * 100)^2 = 90000.
        /// </summary>
        public static int calcXPNeededForNextLevel()
        {
            return calcXPNeededForLevel(calcLevel(phpLogin.xp) + 1);
        }

        /// <summary>
        /// Inverse of calcLevel: (level * divider)^2. Level 1 needs 10000 XP and level 2 needs
        /// 40000.
        /// </summary>
        public static int calcXPNeededForLevel(int _level)
        {
            return Mathf.FloorToInt((Mathf.Pow(_level * calcLevelDivider, 2)));
        }

        /// <summary>
        /// Persists the choice under CarChoiceNum and then asks phpLogin to refresh the XP stats
        /// shown for it.
        /// </summary>
        public void setChosenCarNum(int curChosenNum)
        {
            chosenCarNum = curChosenNum;
            PlayerPrefs.SetInt("CarChoiceNum", chosenCarNum);
            phpLogin.updateXPstats();
        }

        /// <summary>
        /// Cost is coef * 2^(level+1) - coef. With coef 10, level 0 costs 10, level 1 costs 30 and
        /// level 2 costs 70.
        /// </summary>
        public static int costForUpgrade (int upgradeLevel)
        {
            return (costForUpgradeCoef * Mathf.FloorToInt(Mathf.Pow(2, upgradeLevel+1))) - costForUpgradeCoef;
        }

        [System.Obsolete]
        public IEnumerator inform(string txt, float dur, Color clr, bool informBottom)
        {
            if(gameState == GameState.FinishRace)
            {
                yield break;  //we are watching everyone else finish, so no more messages
            }

            if(lastInformMsg == txt)
            {
                yield break; //same message already showing
            }
            lastInformMsg = txt;
            
            float ySpacing = 0.3f;

            foreach (GameObject obj in GameObject.FindGameObjectsWithTag("informTxt"))
            {
                Destroy(obj);
            }
            TextMesh informTxt;
            if (informBottom)
            {
                informTxt = Instantiate(infoTxtBottom, infoTxtBottom.transform.position, infoTxtBottom.transform.rotation) as TextMesh;
            }
            else
            {
                informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation) as TextMesh;
            }
            Vector3 localPos_informTxt = informTxt.transform.localPosition;
            localPos_informTxt.y -= ySpacing;
            informTxt.transform.localPosition = localPos_informTxt;
            // The clone is moved 0.3 down in local space and then reparented under the top text's
            // parent, so both top and bottom messages share one parent.
            informTxt.transform.parent = infoTxt.transform.parent;

            informTxt.gameObject.SetActive(true);
            Color matColor = informTxt.GetComponent<Renderer>().material.color;
            matColor.a = 100;
            informTxt.GetComponent<Renderer>().material.color = matColor;
            informTxt.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            informTxt.text = txt;
            informTxt.GetComponent<Renderer>().material.color = clr;
            informTxt.tag = "informTxt";

            float timeElapsed = 0;
            // Holding phase. It ends early if the race reaches FinishRace; elapsed time grows at
            // five times the frame delta and is checked every 0.1 seconds.
            while (true)
            {
                timeElapsed += Time.deltaTime * 5;
                if(timeElapsed > dur)
                {
                    break;
                }

                if(gameState == GameState.FinishRace)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            // Shrink phase: alpha and scale are multiplied by 0.9 every 0.02 seconds. From scale
            // 0.5 per axis, magnitude about 0.866, it takes about 21 steps (roughly 0.42 s) to
            // drop to 0.1.
            while (true)
            {
                if (gameState == GameState.FinishRace)
                {
                    break;
                }
                
                // A later inform call destroys all informTxt-tagged objects, so this message may
                // already be gone. The newer call then owns lastInformMsg and this one stops
                // without touching it.
                if (informTxt == null)
                {
                    yield break;
                }

                if (informTxt.GetComponent<Renderer>().material.color.a > 0)
                {
                    Color cMatColor = informTxt.GetComponent<Renderer>().material.color;
                    cMatColor.a *= 0.9f;
                    informTxt.GetComponent<Renderer>().material.color = cMatColor;
                }

                if (informTxt.transform.localScale.magnitude > 0.1)
                {
                    informTxt.transform.localScale *= 0.9f;
                }
                else
                {
                    break;
                }
                yield return new WaitForSeconds(0.02f);
            }

            // Clearing lastInformMsg lets the same text be shown again later.
            Destroy(informTxt.gameObject);
            lastInformMsg = string.Empty;
        }

        public void inform(string txt, int dur)
        {
            StartCoroutine(inform(txt, dur, Color.white, false));
        }

        public void inform(string txt)
        {
            StartCoroutine(inform(txt, 2, Color.white, false));
        }

        public void informBottom(string txt, float dur = 2)
        {
            StartCoroutine(inform(txt, dur, Color.white, true));
        }

        /// <summary>
        /// Moves the popup 10 units along the camera car's forward axis before spawning it, so it
        /// appears ahead of the hit point from the viewer's side.
        /// </summary>
        public void informDmg(int dmg, Vector3 pos, Vector3 vel)
        {
            pos += cam.carTF.forward * 10;
            StartCoroutine(informDmgThread(dmg,  pos, vel));
        }

        /// <summary>
        /// Does nothing without a local client. The colour depends on the local client's team: a
        /// blue client sees orange numbers and any other team sees light blue.
        /// </summary>
        public IEnumerator informDmgThread(int dmg, Vector3 pos, Vector3 vel)
        {
            if(client == null)
            {
                yield break;
            }
            string txt = "-" + Mathf.Abs(dmg);
            TextMesh informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation) as TextMesh;

            if (vel != Vector3.zero)
            {
                InheritVelocity ihScr = informTxt.gameObject.AddComponent<InheritVelocity>();
                ihScr.init(vel, 0.98f);
            }

            informTxt.transform.position = pos + Vector3.up * 2;
            informTxt.transform.rotation = infoTxt.transform.parent.rotation;

            informTxt.gameObject.SetActive(true);
            Color matColor = informTxt.GetComponent<Renderer>().material.color;
            matColor.a = 100;
            informTxt.GetComponent<Renderer>().material.color = matColor;
            informTxt.gameObject.layer = LayerMask.NameToLayer("Default");
            
            // The base size grows with distance from the camera car so far popups stay readable.
            // For example, at 100 units sc = 3 + 5 = 8, and 50 damage then scales it by 0.5 to 4.
            float sc = 3 + (Vector3.Distance(cam.carTF.position, informTxt.transform.position) * 0.05f);

            if(client.teamName == "blue")
            {
                informTxt.GetComponent<Renderer>().material.color = new Color(1, 0.7f, 0.3f);
            }
            else
            {
                informTxt.GetComponent<Renderer>().material.color = new Color(0.3f, 0.7f, 1.0f);
            }

            // The value -999999 selects the "(TeamMate)" label and keeps the distance-based size
            // without damage scaling.
            if(dmg == -999999)
            {
                txt = "(TeamMate)";
            }
            else
            {
                sc *= Mathf.Abs(dmg) * 0.01f;
            }
            informTxt.transform.localScale = new Vector3(sc,sc,sc);
            informTxt.text = txt;

            informTxt.transform.Translate(0, sc * 0.4f, 0);

            // The popup rises by cTime * sc * 0.25 per step while cTime falls from 0.4 by the
            // frame delta, so it slows as it climbs and is destroyed after about 0.4 seconds of
            // frame time.
            float cTime = 0.4f;
            while (true)
            {
                Vector3 localPos_informTxt = informTxt.transform.localPosition;
                localPos_informTxt.y += cTime * sc * 0.25f;
                informTxt.transform.localPosition = localPos_informTxt;

                cTime -= Time.deltaTime;
                if (cTime <= 0)
                {
                    Destroy(informTxt.gameObject);
                    break;
                }
                yield return new WaitForSeconds(0.02f);
            }
        }

        /// <summary>
        /// Lap numbers above totalLaps are ignored. With totalLaps 3, lap 2 shows "Lap 2 of 3" and
        /// lap 3 shows "Final Lap!".
        /// </summary>
        public void setLap(int num)
        {
            if (num > totalLaps)
            {
                return;
            }

            if (num == totalLaps)
            {
                inform("Final Lap!");
            }
            else
            {
                inform("Lap " + num + " of " + totalLaps);
            }
        }

        /// <summary>
        /// Teams other than Blue and Red only refresh the stats display without changing a counter.
        /// </summary>
        public void addTeamKill(TeamName teamNameEnum)
        {
            if (teamNameEnum == TeamName.Blue)
            {
                s.teamBlueKills++;
            }
            else if (teamNameEnum == TeamName.Red)
            {
                s.teamRedKills++;
            }

            s.updateTeamStats();
        }

        /// <summary>
        /// Every caller refreshes the local UI. In multiplayer only the master client writes the
        /// four counters into the room's property table and sends the whole table, so other clients
        /// get the values through Photon.
        /// </summary>
        public void updateTeamStats()
        {
            if(canvasGame)
            {
                canvasGame.updateStats();
            }
            
            if (isSinglePlayer == false)
            {
                print("PhotonNetwork.room=" + PhotonNetwork.room);
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonNetwork.room.CustomProperties["blueKills"] = s.teamBlueKills;
                    PhotonNetwork.room.CustomProperties["redKills"] = s.teamRedKills;
                    PhotonNetwork.room.CustomProperties["blueFlags"] = s.teamBlueFlags;
                    PhotonNetwork.room.CustomProperties["redFlags"] = s.teamRedFlags;
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                }
            }

        }

        /// <summary>
        /// Credits the capturing player, then starts the FlagCaptured state, which waits 1.5
        /// seconds before resetting the round. Depending on flagCapturesDropBothFlags, the carried
        /// flag alone or both flags are dropped.
        /// </summary>
        public void flagCaptured(PlayerEntity winPlayerEntity)
        {
            winPlayerEntity.player.flagsWon++;

            StartCoroutine(setGameState(GameState.FlagCaptured));

            if (winPlayerEntity != null && winPlayerEntity.flagAttached != null)
            {
                if (flagCapturesDropBothFlags == false)
                { 
                    winPlayerEntity.flagAttached.drop();
                }
                else
                {
                    dropAllFlags();
                    print("flagCaptured:dropAllFlags()");
                }
            }
        }

        /// <summary>
        /// Requires both flags to have been found in Awake.
        /// </summary>
        public void dropAllFlags()
        {
            flagBlue.drop();
            flagRed.drop();
        }

        public AudioClip[] sndHitBlasts;
        public AudioClip[] sndHitBlastMix;
        int curAudioSrc = 0;

        /// <summary>
        /// HitBlast plays one random blast at full volume layered with one random mix clip at
        /// quarter volume. Both arrays must hold at least one clip.
        /// </summary>
        public void playRandomSoundtype(SoundType type, AudioSource audioSrc)
        {
            switch (type)
            {
                case SoundType.HitBlast:
                    audioSrc.PlayOneShot(sndHitBlasts[UnityEngine.Random.Range(0, sndHitBlasts.Length)]);
                    audioSrc.PlayOneShot(sndHitBlastMix[UnityEngine.Random.Range(0, sndHitBlastMix.Length)], 0.25f);
                    break;
            }
        }

        /// <summary>
        /// Coroutine that sets the new state first and clears paused and gameActive, so only the
        /// Battle and Race branches turn gameActive back on. Later yields inside a branch may see a
        /// newer state set by another call.
        /// </summary>
        public IEnumerator setGameState(GameState newGameState)
        {
            gameState = newGameState;

            paused = false;
            gameActive = false;

            print("<<<<<<<<<<<<<<<<<<<<<< NEW GameState: " + gameState+ " >>>>>>>>>>>>>>>>>>>>>>>");

            // Counts a state change as activity for the local player, and in multiplayer publishes
            // the state as a room property.
            if (client)
            {
                client.timeOfLastActivity = Time.time;

                if (isSinglePlayer == false)
                {
                    client.netPlayer.updateGameStateRoomProp(newGameState);
                }
            }

            // An empty bottom message removes any message that is showing, because inform destroys
            // all informTxt objects. When nothing is showing, lastInformMsg is already empty and
            // the call stops at once.
            Game.s.informBottom("");
            switch (gameState)
            {
                case GameState.Countdown:
                    setCursor(true);
                    if (cam.transform.Find("MGlogo"))
                    {
                        cam.transform.Find("MGlogo").gameObject.SetActive(false);
                    }
                    break;

                case GameState.Battle:
                    gameActive = true;
                    setCursor(false);
                    showChildren(screen_bg, false);
                    canvasGame.panelMoreGames.SetActive(false);

                    if (cam != null)
                    {
                        cam.healthBar.SetActive(true);
                    }
                    else
                    {
                        print("WARNING: cam does not exist yet!");
                    }
                    canvasGame.showPanelTeamInfo(true);

                    if (src_music)
                    {
                        src_music.GetComponent<AudioSource>().Play();
                    }
                    break;

                case GameState.Race:
                    rankCount = 0;
                    gameActive = true;
                    setCursor(false);

                    showChildren(speedometer, true);
                    canvasGame.panelMoreGames.SetActive(false);
                    // Free roam blanks the clock and hides the rank. Other phases show the rank,
                    // health bar and arrow pointer (not in KillAll), and restart the music from
                    // its clip.
                    if (chosenPhase == kPhaseFreeRoam)
                    {
                        canvasGame.txtClock.text = "";
                        if (txt_rank)
                        {
                            showChildren(txt_rank.gameObject, false);
                        }
                    }
                    else
                    {
                        if (txt_rank)
                        {
                            showChildren(txt_rank.gameObject, true);
                        }
                        showChildren(screen_bg, false);
                        cam.healthBar.SetActive(true);
                        if (arrowPointerEnabled && chosenPhase != kPhaseKillAll && cam.arrowPointer)
                        {
                            cam.arrowPointer.SetActive(true);
                        }
                        canvasGame.showPanelTeamInfo(false);

                        if (snd_music)
                        {
                            src_music.GetComponent<AudioSource>().clip = snd_music;
                            src_music.GetComponent<AudioSource>().volume = musicVol;
                            src_music.loop = loopMusic;
                            src_music.GetComponent<AudioSource>().Play();
                        }
                    }
                    break;

                case GameState.FlagCaptured:
                    // Waits 1.5 seconds with players frozen. The round is reset only if no other
                    // state, such as Results when time runs out, has replaced FlagCaptured in the
                    // meantime.
                    yield return new WaitForSeconds(1.5f);
                    if (gameState == GameState.FlagCaptured)
                    {
                        s.resetFlagRound();
                    }
                    else
                    {
                        print("After the flagCaptured freezeMode, we are now in:" + gameState + " mode, so we abort calling nextRound()");
                    }
                    break;

                case GameState.Results:
                    if(client && client.curEntity)
                    {
                        client.curEntity.startFreezeMode();
                    }

                    setCursor(true);
                    showChildren(screen_bg, true);
                    canvasGame.showPanelTeamInfo(false);
                    canvasGame.panelMoreGames.SetActive(true);

                    cam.healthBar.SetActive(false);
                    string msg = "";
                    // Capture the flag ranks teams by flags and breaks ties on kills, so equal
                    // flags and equal kills give a tie with no winning base. Other modes leave msg
                    // empty and keep any earlier winningBase.
                    if (arenaMode == ArenaMode.CaptureTheFlag) //so we may overwrite this later if in free roam
                    {
                        dropAllFlags();
                        if (teamRedFlags > teamBlueFlags)
                        {
                            winningTeam = "red";
                            msg = "Team RED Wins! (x2 XP)";
                        }
                        else if (teamBlueFlags > teamRedFlags)
                        {
                            winningTeam = "blue";
                            msg = "Team BLUE Wins! (x2 XP)";
                        }
                        else if (teamBlueKills > teamRedKills)
                        {
                            winningTeam = "blue";
                            msg = "BLUE Won most Kills! (x2 XP)";
                        }
                        else if (teamRedKills > teamBlueKills)
                        {
                            winningTeam = "red";
                            msg = "RED Won most Kills! (x2 XP)";
                        }
                        else
                        {
                            winningTeam = "";
                            msg = "It's a TIE!";
                        }
                        
                        if(winningTeam.Length > 0)
                        {
                            winningBase = GameObject.Find("BaseTeam-" + winningTeam);
                        }
                        else
                        {
                            winningBase = null;
                        }
                        
                    }

                    // The winning base needs a child named Fireworks with a FinishBox, which is
                    // activated here and reset before the next round.
                    if (winningBase)
                    {
                            winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().activate();
                    }

                    gameManager.saveMyXP();
                    gameManager.sortThePlayerList();

                    resultsMsg = msg;

                    // Single player stops here and waits for the player to continue. Multiplayer
                    // counts down waitBetweenBattles seconds (10 by default) and then starts the
                    // next round itself.
                    if (isSinglePlayer)
                    {
                        print("SINGLEPLAYER: igoring countdown, waiting for player continue");
                        yield break;
                    }
                    else
                    {
                        print("Not Singleplayer...");
                        countdownToNextRound = waitBetweenBattles;

                        while (countdownToNextRound > 0)
                        {
                            yield return new WaitForSeconds(1.0f);
                            countdownToNextRound -= 1;
                        }
                    }
                    if (winningBase)
                    {
                            winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().reset();
                    }
                    beginNextRound();
                    break;

                // Freezes the local car, reports its finish through the network car and counts
                // down, but this branch does not start another round.
                case GameState.FinishRace:
                    setCursor(true);
                    if (arrowPointerEnabled)
                    {
                        cam.arrowPointer.SetActive(false);
                    }
                    client.curEntity.startFreezeMode();
                    client.drivingCar.netcar.rankWon();
                    cam.healthBar.SetActive(false);
                    canvasGame.panelMoreGames.SetActive(true);

                    countdownToNextRound = waitBetweenBattles;
                    while (countdownToNextRound > 0)
                    {
                        yield return new WaitForSeconds(1.0f);
                        countdownToNextRound -= 1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Records the round start time and full time budget, shows the arrow pointer when a camera
        /// has one, and enters Battle unless Battle is already current.
        /// </summary>
        public void startFirstRound()
        {
            startTime = Time.time;
            beganTimeLeft = totalTimePerRound;

            if (arrowPointerEnabled && cam != null && cam.arrowPointer)
            {
                cam.arrowPointer.SetActive(true);
            }

            if (gameState == GameState.Battle)
            {
                print("WARNING: startBattle() called while battle is current mode!  ABORTing");
                return;
            }

            print("setGameState>battle");
            StartCoroutine(setGameState(GameState.Battle));
        }

        /// <summary>
        /// Ignores repeat calls while results are already showing, so results handling such as XP
        /// saving runs only once per round.
        /// </summary>
        public void endRound()
        {
            if (gameState == GameState.Results)
            {
                print("WARNING:resetRound() called while round is already current mode!  ABORTing");
                return;
            }
            
            StartCoroutine(setGameState(GameState.Results));
        }



        /// <summary>
        /// Unfreezes the local player. Defend mode does nothing more, while other modes drop flags,
        /// clear the sorted list and zero the team counters locally and in the room table.
        /// </summary>
        public void beginNextRound()
        {
            print("NEXT ROUND!!! beginNextRound() ");

            winningTeam = "";

            if(client)
            {
                client.curEntity.stopFreezeMode();
            }

            if (playMode == PlayMode.Defend)
            {
                print("Defend game: beginNextRound!");
            }
            else
            {
                if (arenaMode == ArenaMode.CaptureTheFlag)
                {
                    dropAllFlags();
                }

                if (arenaMode == ArenaMode.TeamDeathMatch)
                {
                    canvasGame.showPanelTeamInfo(true);
                }

                gameManager.sortedPlayerList = null;

                
                teamBlueKills = 0;
                teamRedKills = 0;
                teamBlueFlags = 0;
                teamRedFlags = 0;
                
                if (PhotonNetwork.room != null)
                {
                    PhotonNetwork.room.CustomProperties["blueKills"] = 0;
                    PhotonNetwork.room.CustomProperties["redKills"] = 0;
                    PhotonNetwork.room.CustomProperties["blueFlags"] = 0;
                    PhotonNetwork.room.CustomProperties["redFlags"] = 0;
                }
                
                // This sends the zeroed table to the room, but only from the master client in
                // multiplayer, because updateTeamStats checks both.
                updateTeamStats();

                gameManager.resetAllPlayerBattleProps();

                gameManager.startClock();
            }
        }

        /// <summary>
        /// Formats seconds as mm:ss or mm:ss:cc. For example, 125.678 with centiseconds gives 2
        /// minutes, 5 seconds and floor(12567.8) % 100 = 67, so "02:05:67". Minutes are not capped,
        /// so 6000 s gives "100:00".
        /// </summary>
        public static string getClockTxt(float secs, bool showMillisecs)
        {
            float _totalTime = secs;
            int milliSecs = 0;
            if (showMillisecs)
            {
                milliSecs = Mathf.FloorToInt(_totalTime * 100) % 100;
            }

            int totSecs = Mathf.FloorToInt(_totalTime);

            int minutes = totSecs / 60;
            totSecs %= 60;
            string mins = minutes.ToString();
            string secondsLeft = totSecs.ToString();

            if (mins.Length < 2)
            {
                mins = "0" + mins; //puts a placeholder string that has value 0 in front of all single digit numbers
            }
            if (secondsLeft.Length < 2)
            {
                secondsLeft = "0" + secondsLeft;	//puts a placeholder string that has value 0 in front of all single digit numbers
            }

            if (showMillisecs == false)
            {
                return mins + ":" + secondsLeft;
            }
            else
            {
                string milliseconds = Mathf.FloorToInt(milliSecs).ToString();
                if (milliseconds.Length < 2)
                {
                    milliseconds = "0" + milliseconds;	//puts a placeholder string that has value 0 in front of all single digit numbers
                }

                return mins + ":" + secondsLeft + ":" + milliseconds; //the final string output
            }
        }

        /// <summary>
        /// Checks the local client first and then the remote players; bots are not searched.
        /// Returns null when no player has the id.
        /// </summary>
        public Player getPlayerWithPhotonID(int _photonID)
        {
            if (client != null && _photonID == client.photonID)
            {
                return client;
            }

            foreach (Player p in otherPlayers)
            {
                if (p.photonID == _photonID)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search order as the photon id lookup, matching actorID instead.
        /// </summary>
        public Player getPlayerWithActorID(int _actorID)
        {
            if (client != null && _actorID == client.actorID)
            {
                return client;
            }

            foreach (Player p in otherPlayers)
            {
                if (p.actorID == _actorID)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// The list is new on each call, remote players then bots, with the local client appended
        /// last when present.
        /// </summary>
        public List<Player> getAllPlayers()
        {
            List<Player> players = getOtherPlayersAndBots();
            if(s.client)
            {
                players.Add(s.client);
            }
            return players;
        }

        /// <summary>
        /// Concat followed by ToList builds a new list, so callers can change it without touching
        /// otherPlayers or the bot list.
        /// </summary>
        public List<Player> getOtherPlayersAndBots()
        {
            return otherPlayers.Concat(botManager.bots.AsEnumerable()).ToList();
        }

        public void addOtherPlayer(Player addPlayer)
        {
            otherPlayers.Add(addPlayer);
        }

        public void removeOtherPlayer(Player removePlayer)
        {
            otherPlayers.Remove(removePlayer);
        }


        //The round when flag is won, but before round restart
        public void resetFlagRound()
        {
            // Skips the reset when Battle is already running, so a delayed FlagCaptured branch
            // cannot restart a round that has already restarted.
            if (gameState == GameState.Battle)
            {
                print("WARNING:resetRound() called while round has already been reset (ABORT)");
                return;
            }

            if (arenaMode == ArenaMode.CaptureTheFlag)
            {
                s.dropAllFlags();
            }

            updateTeamStats();
            
            StartCoroutine(setGameState(GameState.Battle));
        }

        public void StartRace()
        {
            Debug.LogError("TODO: StartRace()");
        }

        /// <summary>
        /// Null-safe wrapper that forwards to the GameObject overload.
        /// </summary>
        public void showChildren(Transform t, bool show)
        {
            if (t == null)
            {
                return;
            }

             showChildren(t.gameObject, show);
        }

        /// <summary>
        /// Toggles the renderer and collider on the object itself, but only renderers on its
        /// children and grandchildren. Deeper descendants and child colliders are left unchanged.
        /// </summary>
        public void showChildren(GameObject obj, bool show)
        {
            if(obj == null)
            {
                return;
            }
            
            if (obj.GetComponent<Renderer>())
            {
                obj.GetComponent<Renderer>().enabled = show;
            }

            if (obj.GetComponent<Collider>())
            {
                obj.GetComponent<Collider>().enabled = show;
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform _parent = obj.transform.GetChild(i);
                Renderer parentRenderer = _parent.GetComponent<Renderer>();
                if (parentRenderer)
                {
                    parentRenderer.enabled = show;
                }

                for (int j = 0; j < _parent.transform.childCount; j++)
                {
                    Transform _child = _parent.transform.GetChild(j);
                    Renderer childRenderer = _child.GetComponent<Renderer>();
                    if (childRenderer)
                    {
                        childRenderer.enabled = show;
                    }
                }
            }
        }

        /// <summary>
        /// Only remote players are checked, not bots, and a player counts as an enemy whenever its
        /// teamName string differs from the given player's.
        /// </summary>
        public Player[] getTeamEnemies(Player _player)
        {
            List<Player> list = new List<Player>();

            foreach (Player p in otherPlayers)
            {
                if(p.teamName != _player.teamName)
                {
                    list.Add(p);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Finds the flag object named flag- plus the team name and returns its ownerCar, or null
        /// when no one holds it. A missing flag object throws.
        /// </summary>
        public PlayerEntity getTeamFlagger (string teamName)
        {
            Flag tarFlag = GameObject.Find("flag-" + teamName).GetComponent<Flag>();
            return tarFlag.ownerCar;
        }

        public delegate void SavedXPCallback();

        /// <summary>
        /// A null callback keeps any callback already waiting instead of clearing it. The new XP
        /// goes into phpLogin before the save starts.
        /// </summary>
        public void updateAndSaveClientXP(int newXP, SavedXPCallback savedXPCallback = null)
        {
            if (savedXPCallback != null)
            {
                this.savedXPCallback = savedXPCallback;
            }

            phpLogin.curXP = newXP;
            phpLogin.updateXPstats();
            
            startSavePlayerData();
        }

        SavedXPCallback savedXPCallback = null;

        [System.NonSerialized]
        public bool savingData;

        /// <summary>
        /// Four outcomes: single player writes XP to PlayerPrefs, guests get a login prompt, no
        /// gain over initXP skips the server, and only a real gain posts to the server. Each path
        /// ends by clearing savingData and running the waiting callback once.
        /// </summary>
        public void startSavePlayerData()
        {
            print("startSavePlayerData() .. phpLogin.isGuest=" + phpLogin.isGuest);

            savingData = true;

            if (isSinglePlayer)
            {
                print("isSinglePlayer: curXP=" + phpLogin.curXP);
                PlayerPrefs.SetInt("xp", phpLogin.curXP);
                savingData = false;
                callSavedXPCallback();
                return; //Do not attempt to contact server
            }
            else if (phpLogin.isGuest)
            {
                print("WARNING: phpLogin Failed to login with IP, so unable to save data!");
                informBottom("You must Login to save XP!");
                savingData = false;
                callSavedXPCallback();
                return; //Do not attempt to contact server
            }

            print("phpLogin.curXP=" + phpLogin.curXP + "   phpLogin.initXP=" + phpLogin.initXP);
            if (phpLogin.curXP > phpLogin.initXP)
            {
                StartCoroutine(savePlayerData());
            }
            else
            {
                informBottom("...Please Wait...");
                print("No XP Earned");
                savingData = false;
                callSavedXPCallback();
            }
        }

        // Calls the waiting caller's callback once, whether or not the server was asked.
        void callSavedXPCallback()
        {
            // The field is cleared before the call, so a callback that registers a new callback is
            // not wiped afterwards.
            SavedXPCallback callback = savedXPCallback;
            savedXPCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        private IEnumerator savePlayerData()
        {
            if (phpLogin.isGuest) yield break;

            print("savingData!");
            savingData = true;

            if (isPlayLevel)
            {
                informBottom("..Saving Data..");
            }

            WWWForm form = new WWWForm();
            /*****************CRYPT START**********************/
            string hash = "";
            // The input is the decimal digits of curXP followed by those of initXP + 2 * curXP.
            // For example, curXP 12 with initXP 5 gives "12" + "29" = "1229". Each character is
            // parsed as a digit, so a minus sign would throw.
            char[] xpRaw = (string.Empty + phpLogin.curXP + "" + (phpLogin.initXP + phpLogin.curXP * 2)).ToCharArray();
            char[] keySet = "KEY_SET_PLACEHOLDER".ToCharArray();
            // The running value and lastNum both start at the first digit, so the first character
            // is counted twice before the loop's own additions.
            int xpRawChar = int.Parse("" + xpRaw[0]);
            int lastNum = xpRawChar;
            foreach (char xpRawC in xpRaw)
            {
                int xpRawChar1 = int.Parse("" + xpRawC);
                xpRawChar += xpRawChar1;
                xpRawChar += lastNum * 7;
                if (lastNum > 5)
                    xpRawChar += 1;
                if (xpRawChar1 < 5)
                    xpRawChar += 3;
                xpRawChar += xpRawChar1 * 13;
                // Repeated subtraction keeps the index inside keySet, working as a modulo of
                // keySet's length, and one key character is appended per input digit.
                while (xpRawChar >= keySet.Length)
                {
                    xpRawChar -= keySet.Length;
                }
                hash += keySet[xpRawChar];
                lastNum = xpRawChar1;
            }
            keySet = null;
            /*****************CRYPT END**********************/
            form.AddField("hash", hash);

            // The login sent is the IP-based login when one was recorded, and otherwise the login
            // typed into the form.
            if (phpLogin.loggedWithIP.Length > 0)
            {
                form.AddField("login", phpLogin.loggedWithIP);
            }
            else
            {
                form.AddField("login", phpLogin.formLogin);
            }
            form.AddField("nickname", phpLogin.formNickname);
            form.AddField("honorPoints", phpLogin.curXP);

            UnityWebRequest post = UnityWebRequest.Post(phpLogin.URL_playerUpdate, form);
            yield return post.SendWebRequest();

            // The save succeeds only when the request has no error and the body is exactly
            // "success". Only then does initXP catch up with curXP, so later saves need a further
            // gain.
            if (post.hasError() || !System.String.Equals(post.text(), "success"))
            {
                if (isPlayLevel)
                {
                    informBottom("** ERROR: Save Failed! **");
                }

                print("savePlayerData DB ERROR:" + post.error + ":" + post.text());
            }
            else
            {
                phpLogin.initXP = phpLogin.curXP;

                if (isPlayLevel)
                {
                    informBottom("...Please Wait...");
                }

            }
            
            post.Dispose();
            savingData = false;

            callSavedXPCallback();
            print("DONE!  savingData=" + savingData);
        }

        /// <summary>
        /// Leaving the car requires that the client is driving and that canExitCar allows it. The
        /// player is placed 4 units to the car's left and 2 up, level apart from yaw, and the
        /// cursor is locked.
        /// </summary>
        public void exitCar()
        {
            print("exitCar");
            if (!client.drivingCar)
            {
                print("NOT drivingCar, ABORT");
                return;
            }
            if (!client.canExitCar)
            {
                print("NOT player.canExitCar, ABORT");
                return;
            }

            if (weaponCam)
            {
                weaponCam.enabled = true;
            }

            client.drivingCar.ejectPlayer();

            client.drivingCar.netcar.exitCar(client.drivingCar);

            client.tf.position = client.drivingCar.tf.position - (client.drivingCar.tf.right * 4) + Vector3.up * 2;
            client.tf.localEulerAngles = new Vector3(0, client.tf.localEulerAngles.y, 0);

            showChildren(speedometer, false);
            client.drivingCar = null;
            Screen.lockCursor = true;
        }

        /// <summary>
        /// Turns colliders of DisableInCar-tagged objects into triggers so they no longer block.
        /// Each such object must have a Collider. The weapon camera is turned off and the
        /// speedometer shown.
        /// </summary>
        public void enterCar(PlayerEntity newDrivingCar)
        {
            print(">>>>>>>>>>>>>>>>>>>>>. enterCar <<<<<<<<<<<<<<<<<<<<<<<<");
            {
                if (GameObject.FindGameObjectsWithTag("DisableInCar").Length > 0)
                {
                    foreach (GameObject b in GameObject.FindGameObjectsWithTag("DisableInCar"))
                    {
                        b.gameObject.GetComponent<Collider>().isTrigger = true;
                    }
                }
            }

            if (weaponCam)
            {
                weaponCam.enabled = false;
            }

            // After insertPlayer returns, the next line reads client.drivingCar to send the entry
            // over the network.
            newDrivingCar.insertPlayer(client);
            client.drivingCar.netcar.enterCar(client.drivingCar);

            showChildren(speedometer, true);
            Screen.lockCursor = false;
            setCursor(false);
            print("HIDE CURSOR");
        }

        /// <summary>
        /// Persists the music volume under musicVol and applies it immediately when a music source
        /// exists.
        /// </summary>
        public void setMusicVol(float newVol)
        {
            musicVol = newVol;
            PlayerPrefs.SetFloat("musicVol", musicVol);

            if (src_music)
            {
                src_music.GetComponent<AudioSource>().volume = musicVol;
            }

        }

        /// <summary>
        /// Persists the effects volume under sfxVol and applies it to the ambient source when one
        /// exists.
        /// </summary>
        public void setSfxVol(float newVol)
        {
            sfxVol = newVol;
            PlayerPrefs.SetFloat("sfxVol", sfxVol);

            if (src_ambient)
            {
                src_ambient.GetComponent<AudioSource>().volume = sfxVol;
            }
        }

        /// <summary>
        /// Each axis is uniform in the range -sc to sc.
        /// </summary>
        public static Vector3 getRndVector(float sc)
        {
            return new Vector3(UnityEngine.Random.Range(-sc,sc), UnityEngine.Random.Range(-sc, sc), UnityEngine.Random.Range(-sc, sc));
        }

        /// <summary>
        /// Same as above, but the vertical range is scaled by yCoef. For example, sc 10 with yCoef
        /// 0.2 gives Y in -2 to 2.
        /// </summary>
        public static Vector3 getRndVector(float sc, float yCoef)
        {
            return new Vector3(UnityEngine.Random.Range(-sc, sc), UnityEngine.Random.Range(-sc * yCoef, sc * yCoef), UnityEngine.Random.Range(-sc, sc));
        }

        /// <summary>
        /// Creates a new scene object holding a copy of the world position and rotation, without
        /// parent or scale. The caller must destroy it.
        /// </summary>
        public static Transform dupTrans(Transform origTF)
        {
            Transform dupTF = new GameObject("dupTrans").transform;
            dupTF.position = origTF.position;
            dupTF.rotation = origTF.rotation;
            return dupTF;
        }

        void Update()
        {
            // When the average rate is above 60 fps, spins on the main thread until about 16.7 ms
            // have passed since the previous Update. Because the average adds 1, a steady 60 fps
            // reads 61 and enables this wait.
            if(fpsAvg > 60)
            {
                float timeElapsed = Time.realtimeSinceStartup - timeOfLastUpdate;
                if (timeElapsed < 0.0167f)
                {
                    float MsWaitDur = 0.0167f - timeElapsed;
                    float waitStart = Time.realtimeSinceStartup;
                    while ((Time.realtimeSinceStartup - waitStart) < MsWaitDur)
                    {
                    }
                }
            }
            
            timeOfLastUpdate = Time.realtimeSinceStartup;

            cframe++;
            screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);

            if (displayFps)
            {
                fpsFrames++;
                
                float timeNow = Time.realtimeSinceStartup;
                // After each one-second window, fps = floor(frames / elapsed). For example, 58
                // frames in 1.02 s gives 56, which is written into the next ring slot before the
                // average is taken again.
                if (timeNow > fpsLastInterval + updateInterval)
                {
                    fps = Mathf.FloorToInt(fpsFrames / (timeNow - fpsLastInterval));
                    fpsFrames = 0;
                    fpsLastInterval = timeNow;

                    if(cfpsHistory >= fpsHistory.Length)
                    {
                        cfpsHistory = 0;
                    }
                    fpsHistory[cfpsHistory] = fps;
                    cfpsHistory++;
                    fpsAvg = fpsHistory.Average() + 1; //add 1 to make up for rounding errors
                }
            }
            
            // Key shortcuts are ignored while chat has focus. Escape is sent by name to the UI
            // canvas whether or not it handles it, and M mutes or unmutes all audio on play
            // levels.
            if (!isChatFocused) //.. if the player is not typing in the chat..allowed for both the client and the init of the host
            {
                if (Input.GetKeyDown(KeyCode.Escape) && canvasUI)
                {
                    canvasUI.SendMessage("userPressedEsc", SendMessageOptions.DontRequireReceiver);
                }

                if (isPlayLevel && Input.GetKeyDown(KeyCode.M))
                {
                    if (AudioListener.volume == 0)
                    {
                        AudioListener.volume = 1;
                        s.inform("Audio On");
                    }
                    else
                    {
                        AudioListener.volume = 0;
                        s.inform("Audio Off");
                    }
                }
            }
        }
    }
}
