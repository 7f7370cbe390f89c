/*
 * Runs one persistent game controller around a string state machine that cycles frontend → game →
 * end → frontend on the events "play", "end" and "home". OnStateChange sets up the menu character,
 * builds each level with the player and its enemies, and at the end records best scores, level
 * progress and classic-mode results. Settings start from serialized fields and are overridden in
 * HandleRemoteUpdate by RemoteSettings. Start waits briefly for those settings before picking the
 * map from LevelOrder and loading its small scene, whose completion sends "home". Characters
 * report grass cuts, pick-ups and kills through the callbacks, which add score, level characters
 * up against per-mode quadratic thresholds and hand out the enemy score cheat whose extra
 * percentage is retuned after each classic match.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System;
using System.Text;


/// <summary>
/// Reaches its UI, scene, analytics and advertising helpers through Singleton.Get, and Awake keeps
/// it alive across scene loads.
/// </summary>
public class Game : Singleton
{
    /// <summary>
    /// Instantiated afresh on every frontend entry and every level start, after the previous
    /// instance is destroyed.
    /// </summary>
    [SerializeField]
    private GameObject playerPrefab;
    /// <summary>
    /// One instance per enemy in SpawnEnemies, parented to the scene's enemies container.
    /// </summary>
    [SerializeField]
    private GameObject enemyPrefab;
    /// <summary>
    /// Seconds of countdown between level initialisation and StartGame; Update shows the same
    /// countdown using real time.
    /// </summary>
    [SerializeField]
    private float timeToStart;
    /// <summary>
    /// Delay in seconds before a mowed character respawns outside battle mode; also drives the
    /// player's respawn countdown.
    /// </summary>
    [SerializeField]
    private float respawnTime;
    /// <summary>
    /// Points for mowing a character, looked up by the victim's level through
    /// GetScoreForObjectLevel; a level with no entry scores 0.
    /// </summary>
    [SerializeField]
    private List<ScorePerObjectLevel> scoresPerKill;
    /// <summary>
    /// Points for collecting a pick-up, looked up by the pick-up's level.
    /// </summary>
    [SerializeField]
    private List<ScorePerObjectLevel> scoresPerLevel;
    [SerializeField]
    public float cellSizeForTrailSize;
    /// <summary>
    /// Level cap, applied only while UseCharacterLevelCap is on, which SetGameMode does just for
    /// classic mode.
    /// </summary>
    [SerializeField]
    public int maxCharacterLevel;
    /// <summary>
    /// Palette shared by player and enemies; each frontend entry copies it into remainingColours so
    /// no two characters in a level share a colour.
    /// </summary>
    [SerializeField]
    private List<Color> characterColours;
    [SerializeField]
    public bool debugShowCharacterLevels;
    [SerializeField]
    private GameObject pointerPrefab;
    /// <summary>
    /// Default interstitial threshold; the capitalised copy is set to it in Start and replaced by
    /// the remote value when remote settings arrive.
    /// </summary>
    [SerializeField]
    private int numberPlaysBeforeInterstitials;
    private int NumberPlaysBeforeInterstitials;

    // The equations to calculate the score you should have to collect new objects, depending mode level.
    [SerializeField]
    private List<QuadraticEquation> levelUpDataPerMode;

    /// <summary>
    /// Default match length in seconds per mode, indexed by (int)EGameMode, so its order must match
    /// the enum.
    /// </summary>
    [SerializeField]
    private List<float> gameDuration;
    /// <summary>
    /// Effective durations per mode, filled in HandleRemoteUpdate and read by InitialiseLevel.
    /// </summary>
    private List<float> GameDuration;
    /// <summary>
    /// Enemies spawned per mode, indexed by (int)EGameMode; SpawnEnemies spawns none if fewer spawn
    /// points are left.
    /// </summary>
    [SerializeField]
    private List<int> numEnemies;
    /// <summary>
    /// Cheat rules per mode, indexed by (int)EGameMode; CheatSettings is a struct, so changes are
    /// made on a copy and written back into the list.
    /// </summary>
    [SerializeField]
    private List<CheatSettings> cheatSettings;

    public bool UseCharacterLevelCap { get; set; }

    // Initial value for increasing extra percentage for the enemy cheat.
    private float ClassicModeInitialExtraPercentage;
    /// <summary>
    /// Lower clamp for the classic extra score percentage, together with maxExtraPercentage as the
    /// upper clamp; the capitalised copies hold the remote or default values actually used.
    /// </summary>
    [SerializeField]
    public float minExtraPercentage;
    private float MinExtraPercentage;
    [SerializeField]
    public float maxExtraPercentage;
    private float MaxExtraPercentage;
    // Factor used to increase/decrease extra percentage x positions displaced from player.
    // i.e. if the player is second, for each enemy with a better posotion we are gonna increase the percentage 
    // the difference in score from that enemy multiplied by this factor.
    [SerializeField]
    private float classicModeCheatFactor;
    private float ClassicModeCheatFactor;
    // [true] to use linear increasing & decreasing extra percentage
    public bool ClassicModeCheatUseLinear { get; set; }

    /// <summary>
    /// Size of the rolling window kept in PreviousClassicResults; once it is full, AddNewResults
    /// drops the oldest entry.
    /// </summary>
    [SerializeField]
    private int numberResultsClassicModeToStore;
    /// <summary>
    /// Last character that mowed the player, set in OnCharacterMowed.
    /// </summary>
    public CharacterController PlayerMowedBy { get; set; }

    public bool HapticFeedbackOn { get; set; }

    /// <summary>
    /// Used as an index into the per-mode lists; set it through SetGameMode to keep
    /// UseCharacterLevelCap in step.
    /// </summary>
    public EGameMode GameModeSelected { get; set; }

    /// <summary>
    /// One stored classic match: the player's 0-based finishing position and every character's
    /// score in descending order.
    /// </summary>
    public struct ResultsClassicMode
    {
        /// <summary>
        /// 0 means the player won; GetPlayerPosition gives -1 when the player is not on the
        /// leaderboard.
        /// </summary>
        public int playerPosition;
        public List<int> leaderboard;
    }

    /// <summary>
    /// Extra multiplier on the upward cheat adjustment after a first win whose margin reaches
    /// percentageToApplyFactorForSingleWin.
    /// </summary>
    [SerializeField]
    private float classicModeFactorForSingleWin;
    private float ClassicModeFactorForSingleWin;
    [SerializeField]
    private float percentageToApplyFactorForSingleWin;
    private float PercentageToApplyFactorForSingleWin;

    /// <summary>
    /// Rank titles; GetRank moves to the next title every numLevelesPerRank levels and stays on the
    /// last one after that.
    /// </summary>
    [SerializeField]
    private List<string> ranks;
    [SerializeField]
    private int numLevelesPerRank;
    /// <summary>
    /// Debug difficulty only takes effect when both this flag and DebugDifficulty are true.
    /// </summary>
    [SerializeField]
    public bool allowDebug;
    /// <summary>
    /// Full level scene names indexed by map number; its count also sets how many best scores per
    /// mode Awake loads.
    /// </summary>
    [SerializeField]
    private List<string> levels;
    /// <summary>
    /// Main-screen scenes indexed by the same map number as levels.
    /// </summary>
    [SerializeField]
    private List<string> miniLevels;
    [SerializeField]
    public int maxTimeBetweenKills;
    /// <summary>
    /// Default for ClassicModeCheatUseLinear when the remote setting is absent.
    /// </summary>
    [SerializeField]
    private bool classicModeCheatUseLinear;
    /// <summary>
    /// Default sequence of map indices that classic mode walks through; LevelOrder holds the
    /// effective order after remote settings and PlayerPrefs.
    /// </summary>
    [SerializeField]
    private List<int> levelOrder;
    private List<int> LevelOrder;

    /// <summary>
    /// Index into levels, miniLevels and the BestScores lists, always taken from
    /// LevelOrder[currentMapOrderIndex].
    /// </summary>
    private int currentMap;
    private int currentMapOrderIndex;

    /// <summary>
    /// Supplies the names given to spawned enemies.
    /// </summary>
    private EnemiesInfo enemiesInfo;
    /// <summary>
    /// Matches finished this session, compared with NumberPlaysBeforeInterstitials in
    /// ShowInterstitial.
    /// </summary>
    private int plays;

    // Creates a new FSM context with an initial state.
    private StateMachine<string, string> SM;

    /// <summary>
    /// True only when remote settings came from the server with status 200;
    /// WaitForRemoteSettingsToLoadLevel polls it.
    /// </summary>
    private bool remoteSettingsReady;
    /// <summary>
    /// Spawn points not yet taken this level; each character takes one at random and removes it, so
    /// no two characters share a point.
    /// </summary>
    private List<Transform> remainingSpawnPoints = new List<Transform>();
    /// <summary>
    /// Colours not yet taken this level; the player removes its chosen index, then enemies take
    /// from the front.
    /// </summary>
    private List<Color> remainingColours = new List<Color>();

    private Vector3 cameraOriginalPosition;
    /// <summary>
    /// Match time elapsed after the countdown, advanced by Update with scaled frame time.
    /// </summary>
    private float startElapsedTime;
    /// <summary>
    /// Real time at which the level countdown began, set in InitialiseLevel.
    /// </summary>
    private float tutorialTimestamp;

    private GameObject player;
    // It's necessary to keep a private reference to the player GameObject because otherwise we wouldn't always
    // know if the player is null (before it was set to null when destroyed) -> GetComponentInChildren fails
    
    private GameCamera gameCamera;
    /// <summary>
    /// Parent for spawned enemies, fetched from the Scene singleton on every level start.
    /// </summary>
    private GameObject enemiesContainer;
    /// <summary>
    /// Map root of the loaded level; the Map property reads its component.
    /// </summary>
    private GameObject map;
    /// <summary>
    /// Enemy roots spawned this level; battle mode removes mowed enemies from it and ends the match
    /// once it is empty.
    /// </summary>
    private List<GameObject> enemies = new List<GameObject>();
    private List<GameObject> pointers = new List<GameObject>();
    /// <summary>
    /// True between the player being mowed and respawning; Update shows the respawn countdown while
    /// it is set.
    /// </summary>
    private bool playerMowed;
    private float playerMowedTimestamp;

    /// <summary>
    /// Palette index chosen on the main screen; InitialiseLevel removes the same index from
    /// remainingColours, which still mirrors characterColours at that point.
    /// </summary>
    private int currentPlayerColourIndex;
    /// <summary>
    /// Match length for the current mode, copied from GameDuration at level start.
    /// </summary>
    private float duration;
    /// <summary>
    /// Extra percentage returned by GetCheatExtraPercentage in classic mode while debug difficulty
    /// is on.
    /// </summary>
    private float DebugDifficultyValue;

    /// <summary>
    /// Real time when Awake subscribed to remote settings; with remoteSettingsTimeout it bounds the
    /// wait in Start's coroutine to 2 seconds by default.
    /// </summary>
    private float remoteSettingsStartTime;
    private float remoteSettingsTimeout = 2f;

    /// <summary>
    /// Resolved from the private player object on every access, so it yields null whenever that
    /// object is missing or destroyed.
    /// </summary>
    public Player Player{
        get{
            if (player != null)
            {
                return player.GetComponentInChildren<Player>();
            }
            return null;
        }
    }

    public Map Map
    {
        get
        {
            if (map != null)
            {
                return map.GetComponent<Map>();
            }
            return null;
        }
    }

    /*
        Total grass or feather objects
    */
    public int TotalObjectsMap { get; set; }
    /// <summary>
    /// Objects mowed by the player this level; in solo mode the match ends when it reaches
    /// TotalObjectsMap.
    /// </summary>
    public int NumberMowedObjects { get; set; }
    /// <summary>
    /// When true, grass counts toward both TotalObjectsMap and NumberMowedObjects; Start turns it
    /// on.
    /// </summary>
    public bool IncludeGrassInTotalPercentage { get; set; }
    /// <summary>
    /// Per mode, one best score per map, persisted under the mode name plus map index, e.g.
    /// CLASSIC3; solo stores a 0–1 fraction, other modes the raw score.
    /// </summary>
    public Dictionary<EGameMode, List<float>> BestScores { get; set; }
    // Debug
    public bool DebugDifficulty { get; set; }
    // Previous position (0 if player won) and positions of enemies for previous games
    public List<ResultsClassicMode> PreviousClassicResults { get; set; }
    /// <summary>
    /// Falls back to Player when no name or an empty one was saved.
    /// </summary>
    public string PlayerName { get; private set; }

    // Info to show in UI
    // 0-indexed!
    public int Level { get; set; }
    /// <summary>
    /// Level at the start of the last match; frontend compares it with Level to highlight a newly
    /// reached rank.
    /// </summary>
    public int PreviousLevel { get; set; }

    /// <summary>
    /// Player's score, or 0 when there is no player.
    /// </summary>
    public int Score
    {
        get
        {
            if (Player != null)
            {
                return Player.Score;
            }
            return 0;
        }
    }

    public int Kills
    {
        get
        {
            if (Player != null)
            {
                return Player.Kills;
            }
            return 0;
        }
    }

    /// <summary>
    /// One of frontend, game or end, as yielded by FSM.
    /// </summary>
    public string CurrentState { get { return SM.CurrentState; } }

    /// <summary>
    /// Feeds an event to the state machine; FSM decides whether the state changes and OnStateChange
    /// reacts to it.
    /// </summary>
    public void SendEvent(string e)
    {
        SM.SendEvent(e);
    }

    /*
        --- FSM ---
    */

    IEnumerator<State<string>> FSM(Func<string> current_event) {
        // Each inner loop yields its state and yields it again until the event read after resuming
        // is its exit event; in frontend, for example, only play leaves and anything else stays.
        // The outer loop repeats the cycle indefinitely.
        while (true)
        {
            while(true) {
                yield return "frontend";
                if (current_event() == "play") break;
            }
            while(true) {
                yield return "game";
                if (current_event() == "end") break;
            }
            while (true)
            {
                yield return "end";
                if (current_event() == "home") break;
            }
        }
    }

    /// <summary>
    /// Receives the previous state, the new state and the triggering event, and runs the entry work
    /// for the new state. The game branch needs a from other than game, and the end branch only
    /// fires coming from game, so repeated states do not rebuild or re-score a level.
    /// </summary>
    void OnStateChange(string from, string to, string e) {
        
        // FRONTEND STATE
        if (to == "frontend")
        {
            // Recreates the menu character on every frontend entry, including the direct call from
            // Start.
            InitialiseMainScreen();
            // The cheat is tuned only on returning from a classic match, after the end state has
            // stored that match through AddNewResults.
            if(from == "end" && GameModeSelected == EGameMode.CLASSIC)
            {
                if(ClassicModeCheatUseLinear)
                {
                    RecalculateExtraScorePercentageCheatLinear();
                } else
                {
                    RecalculateExtraScorePercentageCheat();
                }
                Debug.Log("Current extra score percentage: " + GetCheatExtraPercentage());
            }

            if(Level > PreviousLevel)
            {
                // New map for classic mode has been unlocked
                Singleton.Get<GameUI>().HighlightRank();
            }
        }
        // GAME STATE
        else if (to == "game" && from != "game")
        {
            Singleton.Get<Analytics>().OnLevelStart(GameModeSelected);
            InitialiseLevel();
            // StartGame is deferred by timeToStart seconds, matching the countdown Update shows
            // from tutorialTimestamp.
            new Future(this, timeToStart, () =>
            {
                StartGame();
            });
        }
        // END STATE
        else if (to == "end" && from == "game")
        {
            // Solo scores the fraction of the map mowed, e.g. 150 of 200 objects gives 0.75; other
            // modes use the player's score.
            float newScore = GameModeSelected == EGameMode.SOLO ? (float)NumberMowedObjects / TotalObjectsMap : Score;
            // Best scores are kept per mode and map and saved under the same key Awake reads them
            // from.
            if (newScore > BestScores[GameModeSelected][currentMap])
            {
                BestScores[GameModeSelected][currentMap] = newScore;
                PlayerPrefs.SetFloat(GameModeSelected.ToString() + currentMap, newScore);
                PlayerPrefs.Save();
            }
            // Position 0 is first place on the score-sorted leaderboard, which counts as a win.
            if (GetPlayerPosition() == 0)
            {
                if(GameModeSelected == EGameMode.CLASSIC)
                {
                    // A classic win raises Level and moves to the next map in LevelOrder, wrapping
                    // at the end: with 4 maps, index 3 goes to 0.
                    Level += 1;
                    currentMapOrderIndex = (currentMapOrderIndex + 1) % LevelOrder.Count;
                    currentMap = LevelOrder[currentMapOrderIndex];
                    // Reports the newly reached level number as an app event.
                    Dictionary<string, object> eventLevel = new Dictionary<string, object> { { "fb_level", Level } };
                    FB.LogAppEvent("fb_mobile_level_achieved", parameters:eventLevel);
                }
                Singleton.Get<Analytics>().OnLevelComplete(GameModeSelected);
                // Level is saved after any win, though only classic wins change it.
                PlayerPrefs.SetInt("Level", Level);
                PlayerPrefs.Save();
            } else
            {
                Singleton.Get<Analytics>().OnLose(GameModeSelected);
            }
            // Every finished match counts toward the interstitial threshold, won or lost.
            plays++;
            // Clears the mowed flag so the respawn countdown stops updating.
            playerMowed = false;
            StopMovingAll();
            
            // Classic results are stored after scores are final and everyone has stopped, so the
            // next frontend entry can tune the cheat from them.
            if (GameModeSelected == EGameMode.CLASSIC)
            {
                AddNewResults();
            }
            Singleton.Get<GameUI>().OnLevelEnd();
        }
    }


    /*
        --- MONOBEHAVIOUR METHODS ---
    */
    protected override void Awake()
    {
        // Keeps this controller alive across the scene loads done in LoadScene.
        DontDestroyOnLoad(gameObject);
        Application.targetFrameRate = 60;
		base.Awake();
		// The state machine is built from the FSM generator and reports transitions to
		// OnStateChange.
		SM = new StateMachine<string, string>(FSM, OnStateChange);

        PlayerName = PlayerPrefs.GetString("PlayerName", "Player");
        PlayerName = PlayerName.Equals(String.Empty) ? "Player" : PlayerName;
        currentPlayerColourIndex = 0;
        enemiesInfo = new EnemiesInfo();
        // The flag is stored as text; Boolean.Parse reads the True or False written by
        // ToggleHapticFeedback.
        if (PlayerPrefs.HasKey("HapticFeedbackOn"))
        {
            string sHapticFeedbackOn = PlayerPrefs.GetString("HapticFeedbackOn");
            HapticFeedbackOn = Boolean.Parse(sHapticFeedbackOn);
        }
        else
        {
            HapticFeedbackOn = true;
        }
        // Builds one list per game mode with one entry per level scene, each read from PlayerPrefs
        // with 0 as default.
        BestScores = new Dictionary<EGameMode, List<float>>();
        EGameMode[] gameModes = (EGameMode[])Enum.GetValues(typeof(EGameMode));
        foreach (EGameMode mode in gameModes)
        {
            BestScores[mode] = new List<float>();
            for (int i = 0; i < this.levels.Count; i++)
            {
                BestScores[mode].Add(PlayerPrefs.GetFloat(mode.ToString() + i, 0f));
            }
        }
        // Restores the rolling classic results saved by AddNewResults; an empty string gives an
        // empty list.
        PreviousClassicResults = ParseStringToPreviousResults(PlayerPrefs.GetString("PreviousClassicResults", String.Empty));
        Level = PlayerPrefs.GetInt("Level", 0);
        PreviousLevel = Level;
        // Default map order until the remote or stored order replaces it.
        LevelOrder = levelOrder;

        // The handler may run after Start; WaitForRemoteSettingsToLoadLevel measures its wait from
        // remoteSettingsStartTime.
        RemoteSettings.Completed += HandleRemoteUpdate;
        remoteSettingsReady = false;
        remoteSettingsStartTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Reads each tunable from RemoteSettings, falling back to its serialized value, and logs it.
    /// It restores the classic cheat percentage saved after the last classic match, using the
    /// remote initial value only when none is saved, then resolves the level order.
    /// remoteSettingsReady is set last, so the waiting coroutine sees every value already in place.
    /// </summary>
    void HandleRemoteUpdate(bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
    {
        NumberPlaysBeforeInterstitials = RemoteSettings.GetInt("NumberPlaysBeforeInterstitials", numberPlaysBeforeInterstitials);
        Debug.Log("NumberPlaysBeforeInterstitials " + NumberPlaysBeforeInterstitials);

        // GameDuration refers to the same list as gameDuration, so the remote durations are
        // written into the serialized list's entries.
        GameDuration = gameDuration;
        float durationClassic = RemoteSettings.GetFloat("DurationClassic", gameDuration[(int)EGameMode.CLASSIC]);
        float durationSolo = RemoteSettings.GetFloat("DurationSolo", gameDuration[(int)EGameMode.SOLO]);
        float durationBattle = RemoteSettings.GetFloat("DurationBattle", gameDuration[(int)EGameMode.BATTLE]);
        GameDuration[(int)EGameMode.CLASSIC] = durationClassic;
        GameDuration[(int)EGameMode.SOLO] = durationSolo;
        GameDuration[(int)EGameMode.BATTLE] = durationBattle;
        Debug.Log("DurationClassic " + GameDuration[(int)EGameMode.CLASSIC]);
        Debug.Log("DurationSolo " + GameDuration[(int)EGameMode.SOLO]);
        Debug.Log("DurationBattle " + GameDuration[(int)EGameMode.BATTLE]);

        ClassicModeInitialExtraPercentage = RemoteSettings.GetFloat("ClassicModeInitialExtraPercentage", cheatSettings[(int)EGameMode.CLASSIC].extraScorePercentage);
        Debug.Log("ClassicModeInitialExtraPercentage " + ClassicModeInitialExtraPercentage);

        ClassicModeCheatFactor = RemoteSettings.GetFloat("ClassicModeCheatFactor", classicModeCheatFactor);
        Debug.Log("ClassicModeCheatFactor " + ClassicModeCheatFactor);

        MinExtraPercentage = RemoteSettings.GetFloat("MinExtraPercentage", minExtraPercentage);
        MaxExtraPercentage = RemoteSettings.GetFloat("MaxExtraPercentage", maxExtraPercentage);
        Debug.Log("MinExtraPercentage " + MinExtraPercentage);
        Debug.Log("MaxExtraPercentage " + MaxExtraPercentage);

        ClassicModeFactorForSingleWin = RemoteSettings.GetFloat("ClassicModeFactorForSingleWin", classicModeFactorForSingleWin);
        PercentageToApplyFactorForSingleWin = RemoteSettings.GetFloat("PercentageToApplyFactorForSingleWin", percentageToApplyFactorForSingleWin);
        Debug.Log("ClassicModeFactorForSingleWin " + ClassicModeFactorForSingleWin);
        Debug.Log("PercentageToApplyFactorForSingleWin " + PercentageToApplyFactorForSingleWin);
        ClassicModeCheatUseLinear = RemoteSettings.GetBool("ClassicModeCheatUseLinear", classicModeCheatUseLinear);
        Debug.Log("ClassicModeCheatUseLinear " + ClassicModeCheatUseLinear);

        CheatSettings classicCheatSettings = cheatSettings[(int)EGameMode.CLASSIC];
        // A percentage saved after an earlier classic match takes precedence over the initial
        // value, so tuning carries across sessions.
        classicCheatSettings.extraScorePercentage = PlayerPrefs.GetFloat("PreviousClassicExtraPercentageScore", ClassicModeInitialExtraPercentage);
        cheatSettings[(int)EGameMode.CLASSIC] = classicCheatSettings;

        // Serialises the default order, e.g. a list 2, 0, 1 becomes "2,0,1", as the fallback for
        // the remote LevelOrder string.
        string stringLevelOrder = string.Join(",", levelOrder.Select(item => item.ToString()).ToArray());
        stringLevelOrder = RemoteSettings.GetString("LevelOrder", stringLevelOrder);
        // The stored order is kept over the remote one only when both have the same number of
        // entries; e.g. stored 1,0,2 against remote 0,1,2,3 gives 0,1,2,3.
        if (PlayerPrefs.HasKey("LevelOrder"))
        {
            string[] newOrderString = stringLevelOrder.Split(',');
            string prefsLevelOrder = PlayerPrefs.GetString("LevelOrder");
            string[] prefsOrderString = prefsLevelOrder.Split(',');
            if (prefsOrderString.Length == newOrderString.Length)
            {
                stringLevelOrder = prefsLevelOrder;
            }
        }
        // Every entry must be a plain integer, or Int32.Parse throws.
        LevelOrder = ParseStringIntoIntList(stringLevelOrder);
        Debug.Log("LevelOrder " + string.Join(",", LevelOrder.Select(item => item.ToString()).ToArray()));
        
        remoteSettingsReady = wasUpdatedFromServer && serverResponse == 200;
    }

    /// <summary>
    /// Splits on commas and parses each piece in order; an empty string yields one empty piece, on
    /// which Int32.Parse throws a FormatException.
    /// </summary>
    private List<int> ParseStringIntoIntList(string text)
    {
        string[] values = text.Split(',');
        List<int> levelOrder = new List<int>();
        foreach (string value in values)
        {
            levelOrder.Add(Int32.Parse(value));
        }
        return levelOrder;
    }

    /// <summary>
    /// Runs the frontend entry work directly with empty from and event, since no transition has
    /// happened yet; map loading waits in the coroutine so remote settings can arrive first.
    /// </summary>
    void Start()
    {
        OnStateChange(String.Empty, "frontend", String.Empty);
        plays = 0;
        // Starts with the serialized threshold; HandleRemoteUpdate may replace it later.
        NumberPlaysBeforeInterstitials = numberPlaysBeforeInterstitials;
        IncludeGrassInTotalPercentage = true;
        StartCoroutine(WaitForRemoteSettingsToLoadLevel());
        FB.Init();
    }

    /// <summary>
    /// Offline, it takes the last saved level order; online, it waits frame by frame until remote
    /// settings are ready or remoteSettingsTimeout seconds since Awake have passed. Either way it
    /// then saves the resulting order, picks the map for the saved Level and loads that map's
    /// main-screen scene in classic mode.
    /// </summary>
    private IEnumerator WaitForRemoteSettingsToLoadLevel()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // When there's no Internet connection
            if (PlayerPrefs.HasKey("LevelOrder"))
            {
                // Obtain order stored in previously loaded configuration and save it.
                string prefsLevelOrder = PlayerPrefs.GetString("LevelOrder");
                LevelOrder = ParseStringIntoIntList(prefsLevelOrder);
            }
        }
        else
        {
            // When there's Internet connection
            while (!remoteSettingsReady && Time.realtimeSinceStartup - remoteSettingsStartTime < remoteSettingsTimeout)
            {
                yield return null;
            }
        }
        // Saving the order lets later offline launches and the length check in HandleRemoteUpdate
        // use it.
        PlayerPrefs.SetString("LevelOrder", string.Join(",", LevelOrder.Select(item => item.ToString()).ToArray()));
        PlayerPrefs.Save();
        Debug.Log("LevelOrder saved: " + string.Join(",", LevelOrder.Select(item => item.ToString()).ToArray()));

        // Level wraps around the order: Level 7 with 3 maps gives index 1.
        currentMapOrderIndex = Level % LevelOrder.Count;
        currentMap = LevelOrder[currentMapOrderIndex];
        SetGameMode(EGameMode.CLASSIC);
        LoadMiniLevel();
    }

    /// <summary>
    /// While in game, shows the start countdown first, then runs the match clock and sends end when
    /// it runs out; the respawn countdown runs alongside either phase.
    /// </summary>
    void Update()
    {
        if(CurrentState == "game")
        {
            // We can use Time.realtimeSinceStartup here because we don't set TimeScale to 0;
            // paused -> overplayed panel, which is not self managed
            if(Time.realtimeSinceStartup - tutorialTimestamp < timeToStart)
            {
                // Start countdown, do not decrease clock
                float t = Time.realtimeSinceStartup - tutorialTimestamp;
                Singleton.Get<GameUI>().UpdateTimeToStart(timeToStart - t);
            }
            else
            {
                // Match time advances only after the countdown; with a duration of 90, end is sent
                // on the first frame past 90 seconds.
                startElapsedTime += Time.deltaTime;
                if(startElapsedTime <= duration)
                {
                    // Update clock
                    Singleton.Get<GameUI>().UpdateRemainingTime(duration - startElapsedTime);
                } else
                {
                    SendEvent("end");
                }
            }
            if(playerMowed)
            {
                float t = Time.realtimeSinceStartup - playerMowedTimestamp;
                Singleton.Get<GameUI>().UpdateRespawnCountdown(respawnTime - t);
            }
        }
    }

    /*
        --- AUXILIAR METHODS ---
    */

    private void InitialiseMainScreen()
    {
        // Refills the remaining colours so the next level starts with every colour free.
        remainingColours.Clear();
        remainingColours.AddRange(characterColours);

        // Replaces any existing player with a fresh menu instance.
        Destroy(player);
        player = Instantiate(playerPrefab);
        
        // The menu character shows the chosen colour with its level label hidden.
        Player.SetColour(remainingColours[currentPlayerColourIndex]);
        Player.ShowLevel(false);

        Singleton.Get<GameUI>().UpdateBestScores();
    }

    /// <summary>
    /// Called on entering game after the level scene has loaded. It fetches the scene objects,
    /// places the player and enemies on distinct random spawn points with distinct colours,
    /// prepares collision rules and starts the countdown. The player's spawn point and colour are
    /// removed before SpawnEnemies runs, so enemies cannot reuse them.
    /// </summary>
    private void InitialiseLevel()
    {
        NumberMowedObjects = 0;

        gameCamera = Singleton.Get<Scene>().gameCamera;
        map = Singleton.Get<Scene>().map.gameObject;
        enemiesContainer = Singleton.Get<Scene>().enemiesContainer;

        remainingSpawnPoints.Clear();
        // Spawn points are requested per mode by the mode's integer value.
        remainingSpawnPoints.AddRange(Map.GetSpawnLocations( (int)GameModeSelected ));
        
        Destroy(player);
        player = Instantiate(playerPrefab);
        // The integer overload of Random.Range excludes its upper bound, so the index always falls
        // inside the list.
        int index = UnityEngine.Random.Range(0, remainingSpawnPoints.Count);
        player.transform.position = remainingSpawnPoints[index].position;

        Player.SetColour(remainingColours[currentPlayerColourIndex]);
        Player.CharacterName = PlayerName; // For Classic Mode
        Player.ShowLevel(true);

        remainingSpawnPoints.RemoveAt(index);
        remainingColours.RemoveAt(currentPlayerColourIndex);
        gameCamera.SetCurrentOffset();
        gameCamera.SetInitialPosition(player.transform.position);

        // Solo has no enemies; its goal is mowing every counted object, so the total is fixed
        // here.
        if(GameModeSelected == EGameMode.SOLO)
        {
            TotalObjectsMap = Map.GetNumberOfMowableObjects(IncludeGrassInTotalPercentage);
        }
        else
        {
            SpawnEnemies();
        }

        // Pick-ups of level 2 and above go to every character's
        // InitialiseIgnoreCollisionsWithObjects; AllCharacters already includes the enemies just
        // spawned.
        List<PickUp> limitedPickUps = new List<PickUp>();
        PickUp[] pickUps = FindObjectsOfType<PickUp>();
        foreach (PickUp pickUp in pickUps)
        {
            if(pickUp.level >= 2)
            {
                limitedPickUps.Add(pickUp);
            }
        }
        foreach (CharacterController character in AllCharacters)
        {
            character.InitialiseIgnoreCollisionsWithObjects(limitedPickUps);
        }

        // The countdown starts here, and StartGame resets startElapsedTime again when it ends.
        Singleton.Get<GameUI>().ShowTutorial(true);
        tutorialTimestamp = Time.realtimeSinceStartup;
        startElapsedTime = 0;

        // Duration comes from the effective per-mode list.
        duration = GameDuration[(int)GameModeSelected];
        // Records the level before the match so frontend can tell whether a win raised it.
        PreviousLevel = Level;
    }

    /// <summary>
    /// Adjusts the classic enemy cheat percentage from the newest stored result and clamps it
    /// between the min and max. After a win it rises by the winning margin times
    /// ClassicModeCheatFactor, scaled further for a wide first win; after a loss it falls by the
    /// player's shortfall from the average of those ahead times the same factor.
    /// </summary>
    private void RecalculateExtraScorePercentageCheat()
    {
        if(!NeedToRecalculateExtraScorePercentageCheat())
        {
            return;
        }
        ResultsClassicMode previousResult = PreviousClassicResults[PreviousClassicResults.Count - 1];
        List<int> scoresSorted = previousResult.leaderboard;
        CheatSettings classicCheatSettings = cheatSettings[(int)EGameMode.CLASSIC];

        // Recalculated past the value to calculate next state, so the remote value is set next excecution.
        if(previousResult.playerPosition == 0)
        {
            // Player won
            float scoreWonPercentage = scoresSorted[0] == 0 ? 0 : (float)scoresSorted[1] / scoresSorted[0];
            // Second place as a fraction of the winner's score, 0 when the winner scored 0; e.g.
            // 100 and 60 give 0.6, a margin of 0.4 and an increase of 0.4 times
            // ClassicModeCheatFactor.
            float factor = (1f - scoreWonPercentage) * ClassicModeCheatFactor;
            // The single-win multiplier applies only when exactly the newest result is a win and
            // its margin reaches PercentageToApplyFactorForSingleWin.
            if(GetNumberConsecutiveWins() == 1 && 1f - scoreWonPercentage >= PercentageToApplyFactorForSingleWin)
            {
                factor *= ClassicModeFactorForSingleWin;
            }
            classicCheatSettings.extraScorePercentage =
                Mathf.Clamp(classicCheatSettings.extraScorePercentage + factor, MinExtraPercentage, MaxExtraPercentage);
        }
        else
        {
            // Player lost, get position
            float sumScores = 0;
            // Averages the scores of everyone ranked above the player; e.g. third place with 50
            // behind 100 and 80 gives an average of 90, a ratio of about 0.56 and a decrease of
            // about 0.44 times the factor.
            for (int i = 0; i < previousResult.playerPosition; i++)
            {
                sumScores += scoresSorted[i];
            }
            sumScores /= previousResult.playerPosition;
            float scorePercentage = sumScores == 0 ? 0 : scoresSorted[previousResult.playerPosition] / sumScores;
            float factor = (1f - scorePercentage) * ClassicModeCheatFactor;
            classicCheatSettings.extraScorePercentage =
                Mathf.Clamp(classicCheatSettings.extraScorePercentage - factor, MinExtraPercentage, MaxExtraPercentage);
        }
        // Logs the list's value before the copy is written back, so old and new can be compared.
        Debug.Log("Previous extra score percentage: " + cheatSettings[(int)EGameMode.CLASSIC].extraScorePercentage + " new: " + classicCheatSettings.extraScorePercentage);
        cheatSettings[(int)EGameMode.CLASSIC] = classicCheatSettings;
    }

    /// <summary>
    /// Decides whether the proportional tuning runs: never under debug difficulty or with no
    /// history, always after a loss, after a first win with a wide enough margin, and otherwise
    /// only when the window is full and every stored result is a win. A win streak shorter than the
    /// window, other than a wide first win, leaves the percentage unchanged.
    /// </summary>
    private bool NeedToRecalculateExtraScorePercentageCheat()
    {
        // When debugging turned on there's no need to recalculate
        if (allowDebug && DebugDifficulty)
        {
            return false;
        }

        if(PreviousClassicResults.Count == 0)
        {
            return false;
        }

        ResultsClassicMode previousResult = PreviousClassicResults[PreviousClassicResults.Count - 1];
        if(previousResult.playerPosition != 0)
        {
            // Player lost: recalculate
            return true;
        }

        // Player won
        if(GetNumberConsecutiveWins() == 1)
        {
            // First win
            float scoreWonPercentage = previousResult.leaderboard[0] == 0 ? 0 : (float)previousResult.leaderboard[1] / previousResult.leaderboard[0];
            // Only if the second's score is far enough behind the player's
            if (1f - scoreWonPercentage >= PercentageToApplyFactorForSingleWin)
            {
                Debug.Log("Difference: " + (1f - scoreWonPercentage) + " percentage to apply: " + PercentageToApplyFactorForSingleWin);
                return true;
            }
        }

        // Less results than required
        if(PreviousClassicResults.Count < numberResultsClassicModeToStore)
        {
            return false;
        }

        // If all stored results where wins, recalculate
        foreach (ResultsClassicMode result in PreviousClassicResults)
        {
            if (result.playerPosition != 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Moves the percentage by a fixed tenth of the min–max range, up after a win and down after a
    /// loss, then clamps; e.g. min 0 and max 0.5 give steps of 0.05.
    /// </summary>
    private void RecalculateExtraScorePercentageCheatLinear()
    {
        if (!NeedToRecalculateExtraScorePercentageCheatLinear())
        {
            return;
        }
        ResultsClassicMode previousResult = PreviousClassicResults[PreviousClassicResults.Count - 1];
        List<int> scoresSorted = previousResult.leaderboard;
        CheatSettings classicCheatSettings = cheatSettings[(int)EGameMode.CLASSIC];

        // Recalculated past the value to calculate next state, so the remote value is set next excecution.
        float increaseDecreaseFactor = (MaxExtraPercentage - MinExtraPercentage) / 10;
        if (previousResult.playerPosition != 0)
        {
            // Player lost
            increaseDecreaseFactor = -increaseDecreaseFactor;
        }
        classicCheatSettings.extraScorePercentage =
            Mathf.Clamp(classicCheatSettings.extraScorePercentage + increaseDecreaseFactor, MinExtraPercentage, MaxExtraPercentage);
        Debug.Log("Previous extra score percentage: " + cheatSettings[(int)EGameMode.CLASSIC].extraScorePercentage + " new: " + classicCheatSettings.extraScorePercentage);
        cheatSettings[(int)EGameMode.CLASSIC] = classicCheatSettings;
    }

    /// <summary>
    /// Linear tuning runs after every stored classic result unless debug difficulty is on.
    /// </summary>
    private bool NeedToRecalculateExtraScorePercentageCheatLinear()
    {
        // When debugging turned on there's no need to recalculate
        if ((allowDebug && DebugDifficulty) || PreviousClassicResults.Count == 0)
        {
            return false;
        }
        return true;
    }

    // Called if player won last match
    private int GetNumberConsecutiveWins()
    {
        // Counts wins backward from the newest result until the first loss; e.g. positions 2, 0, 0
        // give 2, and a newest loss gives 0.
        int numberConsecutiveWins = 0;
        // Find the last results
        for (int i = PreviousClassicResults.Count - 1; i >= 0; i--)
        {
            ResultsClassicMode previousResult = PreviousClassicResults[i];
            // Player won
            if (previousResult.playerPosition == 0)
            {
                numberConsecutiveWins++;
            }
            else
            {
                // Player lost: no more wins
                break;
            }
        }
        return numberConsecutiveWins;
    }

    /// <summary>
    /// Runs once the countdown delay ends: hides the tutorial, sets the player and enemies moving
    /// and restarts the match clock from zero.
    /// </summary>
    private void StartGame()
    {
        Singleton.Get<GameUI>().ShowTutorial(false);
        StartControllingPlayer();
        StartEnemies();
        startElapsedTime = 0;
    }    

    /// <summary>
    /// The camera starts following the player only when play begins; with no player nothing starts.
    /// </summary>
    private void StartControllingPlayer()
    {
        if (Player != null)
        {
            gameCamera.StartFollowingObject(Player.gameObject);
            Player.StartMoving();
        }
    }

    /// <summary>
    /// Creates the mode's enemy count, each with a name from enemiesInfo, the next free colour, a
    /// random free spawn point and a screen pointer handed to GameUI. With too few spawn points it
    /// spawns none, and remainingColours must hold at least as many entries as enemies.
    /// </summary>
    private void SpawnEnemies() 
    {
        int numEnemiesToSpawn = numEnemies[(int)GameModeSelected];
        if (remainingSpawnPoints.Count < numEnemiesToSpawn)
        {
            Debug.LogError("Less number of spawn locations than enemies!!");
            return;
        }
        enemies.Clear();
        pointers.Clear();
        List<EnemiesInfo.EnemyInfo> enemyInfos = enemiesInfo.GetEnemyInfos(numEnemiesToSpawn);
        for (int i = 0; i < numEnemiesToSpawn; ++i)
        {
            GameObject enemyObject = Instantiate(enemyPrefab);
            enemyObject.transform.SetParent(enemiesContainer.transform, false);

            Enemy enemy = enemyObject.GetComponentInChildren<Enemy>();
            enemy.CharacterName = enemyInfos[i].name;
            // Enemies take colours from the front of the list, after the player's colour has been
            // removed.
            enemy.SetColour(remainingColours[0]);
            enemy.ShowLevel(true);
            int index = UnityEngine.Random.Range(0, remainingSpawnPoints.Count);
            enemyObject.transform.position = remainingSpawnPoints[index].position;
            enemies.Add(enemyObject);
            remainingSpawnPoints.RemoveAt(index);
            remainingColours.RemoveAt(0);

            GameObject pointerObject = Instantiate(pointerPrefab);
            EnemyPointer pointer = pointerObject.GetComponent<EnemyPointer>();
            pointer.SetEnemy(enemy);
            Singleton.Get<GameUI>().AddNewEnemyPointer(pointerObject);
        }
    }

    /// <summary>
    /// Called from StartGame so enemies only begin moving after the countdown.
    /// </summary>
    private void StartEnemies()
    {
        for (int i = 0; i < enemies.Count; ++i)
        {
            enemies[i].GetComponentInChildren<Enemy>().StartMoving();
        }
    }

    /// <summary>
    /// Skips entries already destroyed, then empties both lists so a new level starts clean.
    /// </summary>
    private void DestroyEnemies()
    {
        foreach (GameObject enemyObject in enemies)
        {
            if (enemyObject != null)
            {
                Destroy(enemyObject);
            }
        }
        foreach (GameObject pointerObject in pointers)
        {
            Destroy(pointerObject);
        }
        enemies.Clear();
        pointers.Clear();
    }

    /// <summary>
    /// Freezes every remaining character at match end; the null checks cover enemies destroyed
    /// during the match.
    /// </summary>
    private void StopMovingAll()
    {
        foreach (GameObject enemyObject in enemies)
        {
            if (enemyObject != null && enemyObject.GetComponentInChildren<Enemy>() != null)
            {
                enemyObject.GetComponentInChildren<Enemy>().StopMoving();
            }
        }

        if (Player != null)
        {
            Player.StopMoving();
        }
    }

    /*
        --- CALLBACKS ---
    */
    public void OnGrassCut(CharacterController character)
    {
        // The as cast yields null for non-players, and a null Unity object converts to false.
        if(character as Player)
        {
            OnPlayerScore(1);

            if(IncludeGrassInTotalPercentage)
            {
                OnObjectMowedByPlayer();
            }
        }
        else
        {
            Enemy enemy = character as Enemy;
            OnEnemyScore(enemy, 1);
        }
    }

    /// <summary>
    /// Pick-ups score by their level from scoresPerLevel and always count toward the player's mowed
    /// objects, whatever IncludeGrassInTotalPercentage says.
    /// </summary>
    public void OnPickUpCollected(CharacterController character, PickUp pickUp)
    {
        if (character as Player)
        {
            OnPlayerScore(GetScoreForObjectLevel(pickUp.level, scoresPerLevel));
            OnObjectMowedByPlayer();
        }
        else
        {
            OnEnemyScore((Enemy )character, GetScoreForObjectLevel(pickUp.level, scoresPerLevel));
        }
    }

    /// <summary>
    /// In solo mode, mowing the last counted object ends the match early; with 200 objects, the
    /// 200th sends end.
    /// </summary>
    void OnObjectMowedByPlayer()
    {
        NumberMowedObjects++;
        if (GameModeSelected == EGameMode.SOLO && NumberMowedObjects == TotalObjectsMap)
        {
            SendEvent("end");
        }
    }

    /// <summary>
    /// First credits the mower with the kill score for the victim's level, then handles the victim.
    /// In battle mode mowing is final: a mowed player ends the match, and mowed enemies leave the
    /// enemies list until none remain. In other modes victims respawn after respawnTime through a
    /// Future.
    /// </summary>
    public void OnCharacterMowed(CharacterController mower, CharacterController mowed)
    {
        if (mower as Player)
        {
            OnPlayerScore(GetScoreForObjectLevel(mowed.CurrentLevel, scoresPerKill));
        }
        else
        {
            OnEnemyScore((Enemy)mower, GetScoreForObjectLevel(mowed.CurrentLevel, scoresPerKill));
        }

        if (mowed as Player)
        {
            PlayerMowedBy = mower;
            playerMowed = true;
            playerMowedTimestamp = Time.realtimeSinceStartup;
            Player.OnMowed();
            if (GameModeSelected == EGameMode.BATTLE)
            {
                SendEvent("end");
            }
            else
            {
                Singleton.Get<GameUI>().OnPlayerMowed();
                // The respawn callback checks Player again because the player object may be gone
                // by the time it runs.
                new Future(this, respawnTime, () =>
                {
                    playerMowed = false;
                    if (Player != null)
                    {
                        Player.OnRespawned();
                    }
                    Singleton.Get<GameUI>().OnPlayerRespawned();
                });
            }
        }
        else
        {
            mowed.OnMowed();
            if (GameModeSelected == EGameMode.BATTLE)
            {
                Enemy enemy = mowed as Enemy;
                // A mowed cheating enemy passes its cheat to the highest-scoring living enemy
                // without one, keeping the number of cheaters steady.
                if(enemy.IsUsingCheat)
                {
                    PassCheatToNextEnemy();
                }
                // Removal matches by CharacterController component; an index of -1 means the
                // victim was not in the list and nothing is removed.
                int index = enemies.FindIndex(x => x.GetComponentInChildren<CharacterController>() == mowed);
                if (index >= 0)
                {
                    enemies.RemoveAt(index);
                }
                if (enemies.Count == 0)
                {
                    SendEvent("end");
                }
            }
            else
            {
                new Future(this, respawnTime, () =>
                {
                    if (mowed != null)
                    {
                        mowed.OnRespawned();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Walks the leaderboard from the top score down and gives the cheat to the first enemy that is
    /// alive and not already cheating; if none qualifies, nothing changes.
    /// </summary>
    private void PassCheatToNextEnemy()
    {
        List<CharacterController> leaderboard = GetLeaderboard();
        foreach (CharacterController enemyCandidate in leaderboard)
        {
            Enemy enemy = enemyCandidate as Enemy;
            if (enemy != null && enemy.IsAlive() && !enemy.IsUsingCheat)
            {
                enemy.IsUsingCheat = true;
                return;
            }
        }
    }

    /// <summary>
    /// Adds the score and, if it reaches the next threshold, levels the player up once; even when a
    /// large score crosses several thresholds, each call gains at most one level, and under the
    /// classic cap nothing happens at maxCharacterLevel.
    /// </summary>
    private void OnPlayerScore(int score)
    {
        Player.AddScore(score);

        // Check player level up
        if (Score >= GetScoreToNextLevel(Player.CurrentLevel))
        {
            if (!UseCharacterLevelCap || Player.CurrentLevel < maxCharacterLevel)
            {
                OnCharacterLevelUp(Player);
                gameCamera.OnPlayerLevelUp();
                Singleton.Get<GameUI>().OnPlayerLevelUp();
            }
        }
    }

    /// <summary>
    /// Uses the player's level-up rule; after each enemy level-up, if the mode's cheat is on and
    /// fewer enemies than numEnemiesToApplyCheat are cheating, the enemy starts cheating once its
    /// level reaches levelToStartCheat.
    /// </summary>
    private void OnEnemyScore(Enemy enemy, int score)
    {
        enemy.AddScore(score);

        // Check enemy level up
        if (enemy.Score >= GetScoreToNextLevel(enemy.CurrentLevel))
        {
            if (!UseCharacterLevelCap || enemy.CurrentLevel < maxCharacterLevel)
            {
                OnCharacterLevelUp(enemy);
                if (AddCheat() )
                {
                    if(enemy.CurrentLevel >= cheatSettings[(int)GameModeSelected].levelToStartCheat)
                    {
                        enemy.IsUsingCheat = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// After LevelUp, every pick-up whose level equals the character's CurrentLevel is passed to
    /// its IgnoreCollisionsWithObjects.
    /// </summary>
    private void OnCharacterLevelUp(CharacterController character)
    {
        character.LevelUp();
        // Ignore collisions with objects of that level
        List<PickUp> pickUps = new List<PickUp>();
        PickUp[] allPickups = FindObjectsOfType<PickUp>();
        foreach (PickUp pickUp in allPickups)
        {
            if(pickUp.level == character.CurrentLevel)
            {
                pickUps.Add(pickUp);
            }
        }
        character.IgnoreCollisionsWithObjects(pickUps);
    }

    /// <summary>
    /// Evaluates the current mode's quadratic at the given level; e.g. a=10, b=20, c=50 at level 2
    /// gives 40 + 40 + 50 = 130.
    /// </summary>
    public int GetScoreToNextLevel(int currentLevel)
    {
        return levelUpDataPerMode[(int)GameModeSelected].GetValue(currentLevel);
    }

    /*
    --- EXTERNAL QUERIES ---
        Interface for external libraries used by the scripts
    */
    public Bounds GetMapBounds()
    {
        // Returns empty bounds when no map object is set or it has been destroyed.
        if(Map != null)
        {
            return Map.GetMapBounds();
        }
        return new Bounds();
    }

    public Color GetCurrentTrailColour()
    {
        // White is the fallback when no map is available.
        if(Map != null)
        {
            return Map.trailColour;
        }
        return Color.white;
    }

    public Color GetCurrentGrassCutFXColour()
    {
        if (Map != null)
        {
            return Map.grassCutFXColour;
        }
        return Color.white;
    }

    /// <summary>
    /// Loads the full scene for the current map behind the loading screen and sends play once it is
    /// active, which moves the FSM from frontend to game.
    /// </summary>
    public void LoadLevel()
    {
        var sceneName = levels[currentMap];
        StartCoroutine(LoadScene(sceneName, "play", showLoadingScreen:true));
    }

    /// <summary>
    /// Removes the current player and enemies before loading the main-screen scene for the current
    /// map; completion sends home, which is the exit event of the end state.
    /// </summary>
    public void LoadMiniLevel()
    {
        Destroy(player);
        DestroyEnemies();
        Singleton.Get<GameUI>().OnLoadingMainScreen();
        var sceneName = miniLevels[currentMap];
        StartCoroutine(LoadScene(sceneName, "home", showLoadingScreen:false));
    }

    /// <summary>
    /// Loads the scene with activation held back and reports progress to GameUI each frame; Unity
    /// holds async progress at 0.9 until activation is allowed, so reaching 0.9 shows full progress
    /// and releases it. When loading is done it hides the optional loading screen and sends the
    /// event if it is not null.
    /// </summary>
    public IEnumerator LoadScene(string scene, string eventName, bool showLoadingScreen = false)
    {
        if (showLoadingScreen)
        {
            Singleton.Get<GameUI>().ShowLoadingScreen(true);
        }
        var async = SceneManager.LoadSceneAsync(scene);
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            Singleton.Get<GameUI>().UpdateLoadedAmount(async.progress);
            if (async.progress == 0.9f)
            {
                Singleton.Get<GameUI>().UpdateLoadedAmount(1f);
                async.allowSceneActivation = true;
            }
            yield return null;
        }
        if (showLoadingScreen)
        {
            Singleton.Get<GameUI>().ShowLoadingScreen(false);
        }
        if(eventName != null)
        {
            SendEvent(eventName);
        }
    }

    /// <summary>
    /// Living enemies plus the player if alive, in enemies-list order with the player last, built
    /// anew on each call.
    /// </summary>
    public List<CharacterController> AliveCharacters {
        get
        {
            List<CharacterController> allCharacters = new List<CharacterController>();
            foreach (GameObject enemyObject in enemies)
            {
                Enemy enemy = enemyObject != null ? enemyObject.GetComponentInChildren<Enemy>() : null;
                if (enemy != null && enemy.IsAlive())
                {
                    allCharacters.Add(enemy);
                }
            }
            if (Player != null && Player.IsAlive())
            {
                allCharacters.Add(Player);
            }
            return allCharacters;
        }
    }

    /// <summary>
    /// Like AliveCharacters without the alive check, so mowed characters awaiting respawn are
    /// included.
    /// </summary>
    public List<CharacterController> AllCharacters
    {
        get
        {
            List<CharacterController> allCharacters = new List<CharacterController>();
            foreach (GameObject enemyObject in enemies)
            {
                Enemy enemy = enemyObject != null ? enemyObject.GetComponentInChildren<Enemy>() : null;
                if (enemy != null)
                {
                    allCharacters.Add(enemy);
                }
            }
            if (Player != null )
            {
                allCharacters.Add(Player);
            }
            return allCharacters;
        }
    }

    /// <summary>
    /// Linear search returning the first entry whose level matches, or 0 if none; e.g. entries (1,
    /// 5) and (2, 10) with level 2 give 10.
    /// </summary>
    public int GetScoreForObjectLevel(int level, List<ScorePerObjectLevel> scores)
    {
        foreach (ScorePerObjectLevel score in scores)
        {
            if (score.level == level)
            {
                return score.score;
            }
        }
        return 0;
    }

    /// <summary>
    /// The same index is later removed from remainingColours at level start.
    /// </summary>
    private void SetPlayerColour(int index)
    {
        currentPlayerColourIndex = index;
        Player.SetColour(characterColours[index]);
    }

    /// <summary>
    /// Steps backward through the palette, wrapping from 0 to the last index.
    /// </summary>
    public void SetPreviousPlayerColour()
    {
        int previousIndex = (currentPlayerColourIndex == 0) ? characterColours.Count - 1 : currentPlayerColourIndex - 1;
        SetPlayerColour(previousIndex);
    }

    /// <summary>
    /// Steps forward, wrapping from the last index to 0; with 5 colours, index 4 goes to 0.
    /// </summary>
    public void SetNextPlayerColour()
    {
        int nextIndex = (currentPlayerColourIndex >= (characterColours.Count - 1)) ? 0 : currentPlayerColourIndex + 1;
        SetPlayerColour(nextIndex);
    }

    /// <summary>
    /// An empty name is saved as given, but Awake shows it as Player on the next launch.
    /// </summary>
    public void SavePlayerName(string name)
    {
        PlayerName = name;
        PlayerPrefs.SetString("PlayerName", name);
        PlayerPrefs.Save();
    }

    // Descending order by score
    public List<CharacterController> GetLeaderboard()
    {
        // Includes every existing character, alive or not, then sorts by score, highest first;
        // List.Sort is unstable, so tied scores can come out in any order.
        List<CharacterController> allCharacters = new List<CharacterController>();
        foreach (GameObject enemyObject in enemies)
        {
            Enemy enemy = enemyObject != null ? enemyObject.GetComponentInChildren<Enemy>() : null;
            if (enemy != null)
            {
                allCharacters.Add(enemy);
            }
        }
        if(Player != null)
        {
            allCharacters.Add(Player);
        }
        allCharacters.Sort((x, y) => y.Score - x.Score); // Descending order
        return allCharacters;
    }

    /// <summary>
    /// Compares with the top entry, so with tied scores the answer depends on the sort order.
    /// </summary>
    public bool IsCharacterInFirstPosition(CharacterController character)
    {
        List<CharacterController> leaderboard = GetLeaderboard();
        return leaderboard[0] == character;
    }
    
    public int GetNumberOfPlays()
    {
        return plays;
    }

    public void ToggleHapticFeedback()
    {
        HapticFeedbackOn = !HapticFeedbackOn;
        PlayerPrefs.SetString("HapticFeedbackOn", HapticFeedbackOn.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Once plays reaches the threshold, every later call goes through the advertising interstitial
    /// with the action; before that, the action runs at once. With a threshold of 3, the first ad
    /// is offered after the third finished match.
    /// </summary>
    public void ShowInterstitial(Action action)
    {
        if (plays >= NumberPlaysBeforeInterstitials)
        {
            Singleton.Get<Advertising>().ShowInterstitial(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// The level cap applies only in classic mode.
    /// </summary>
    public void SetGameMode(EGameMode newGameMode)
    {
        GameModeSelected = newGameMode;
        UseCharacterLevelCap = GameModeSelected == EGameMode.CLASSIC;
    }

    /// <summary>
    /// Solo best scores are fractions formatted with the P specifier, so 0.75 shows as 75.00% in
    /// the current culture's style; other modes show the raw number.
    /// </summary>
    public string GetCurrentModeBestScore()
    {
        if(GameModeSelected == EGameMode.SOLO)
        {
            return string.Format("{0:P}", BestScores[GameModeSelected][currentMap]);
        }
        // For EGameMode.CLASSIC and EGameMode.BATTLE
        return BestScores[GameModeSelected][currentMap].ToString();
    }

    /// <summary>
    /// Turns the 0-based position into an English ordinal, placing a missing player after all
    /// living characters. 11, 12 and 13 are checked first so they read 11th, 12th and 13th instead
    /// of 11st, 12nd and 13rd, while 21 gives 21st.
    /// </summary>
    public string GetPlayerRank()
    {
        int playerPosition = GetPlayerPosition();
        int positionInLeaderboard = playerPosition > -1 ? playerPosition + 1 : AliveCharacters.Count + 1;
        switch (positionInLeaderboard % 100)
        {
            case 11:
            case 12:
            case 13:
                return positionInLeaderboard + "th";
        }
        switch (positionInLeaderboard % 10)
        {
            case 1:
                return positionInLeaderboard + "st";
            case 2:
                return positionInLeaderboard + "nd";
            case 3:
                return positionInLeaderboard + "rd";
            default:
                return positionInLeaderboard + "th";
        }
    }

    /// <summary>
    /// Index in the score-sorted leaderboard, 0 for first place, or -1 when the player is absent.
    /// </summary>
    public int GetPlayerPosition()
    {
        List<CharacterController> leaderboard = GetLeaderboard();
        for (int i = 0; i < leaderboard.Count; i++)
        {
            if (leaderboard[i] == Player)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Classic mode under debug difficulty returns the debug value and leaves the stored percentage
    /// untouched.
    /// </summary>
    public float GetCheatExtraPercentage()
    {
        if (allowDebug && DebugDifficulty && GameModeSelected == EGameMode.CLASSIC)
        {
            return DebugDifficultyValue;
        }
        return cheatSettings[(int)GameModeSelected].extraScorePercentage;
    }

    public int GetMaxLevelToApplyCheat()
    {
        return cheatSettings[(int)GameModeSelected].levelToFinishCheat;
    }

    /// <summary>
    /// True when the mode's cheat is enabled and fewer enemies than numEnemiesToApplyCheat are
    /// cheating; it does not change any enemy itself.
    /// </summary>
    private bool AddCheat()
    {
        if(!cheatSettings[(int)GameModeSelected].useCheat)
        {
            return false;
        }
        return GetNumberEnemiesUsingCheat() < cheatSettings[(int)GameModeSelected].numEnemiesToApplyCheat;
    }

    /// <summary>
    /// Counts cheating enemies among those still in the enemies list; battle mode has already
    /// removed mowed enemies from it.
    /// </summary>
    private int GetNumberEnemiesUsingCheat()
    {
        int count = 0;
        foreach (GameObject enemyObject in enemies)
        {
            if(enemyObject != null && enemyObject.GetComponentInChildren<Enemy>().IsUsingCheat)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Appends the finished classic match to the rolling window, dropping the oldest once it holds
    /// numberResultsClassicModeToStore entries, then saves the window and the current extra
    /// percentage. The percentage saved is the one used during this match; the next frontend entry
    /// tunes it from this result.
    /// </summary>
    private void AddNewResults()
    {
        if (PreviousClassicResults.Count < numberResultsClassicModeToStore)
        {
            // Add new result
            PreviousClassicResults.Add(new Game.ResultsClassicMode());
        } else
        {
            // Replace oldest result with new one
            PreviousClassicResults.RemoveAt(0);
            PreviousClassicResults.Add(new Game.ResultsClassicMode());
        }
        // ResultsClassicMode is a struct, so the entry is copied out, filled and written back;
        // editing only the copy would leave the list unchanged.
        ResultsClassicMode result = PreviousClassicResults[PreviousClassicResults.Count - 1];
        result.playerPosition = GetPlayerPosition();
        result.leaderboard = new List<int>();
        List<CharacterController> leaderboard = GetLeaderboard();
        foreach (CharacterController character in leaderboard)
        {
            result.leaderboard.Add(character.Score);
        }
        PreviousClassicResults[PreviousClassicResults.Count - 1] = result;

        PlayerPrefs.SetString("PreviousClassicResults", ConvertPreviousResultsToString());
        PlayerPrefs.SetFloat("PreviousClassicExtraPercentageScore", cheatSettings[(int)EGameMode.CLASSIC].extraScorePercentage);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes each result as the position, a dot and comma-separated scores, joining results with
    /// semicolons; a win with 120 and 90 followed by a third place gives 0.120,90;2.150,100,80.
    /// </summary>
    private string ConvertPreviousResultsToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        char posSeparator = '.';
        char scoresSeparator = ',';
        char resultSeparator = ';';
        foreach (ResultsClassicMode result in PreviousClassicResults)
        {
            stringBuilder.Append(result.playerPosition);
            stringBuilder.Append(posSeparator);
            foreach (int score in result.leaderboard)
            {
                stringBuilder.Append(score);
                stringBuilder.Append(scoresSeparator);
            }
            // Remove last score separator
            stringBuilder.Remove(stringBuilder.Length - 1, 1);
            stringBuilder.Append(resultSeparator);
        }
        // Remove last result separator
        stringBuilder.Remove(stringBuilder.Length - 1, 1);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reverses ConvertPreviousResultsToString; an empty string gives an empty list, and any
    /// non-numeric piece makes Int32.Parse throw.
    /// </summary>
    private List<ResultsClassicMode> ParseStringToPreviousResults(string resultsString)
    {
        char posSeparator = '.';
        char scoresSeparator = ',';
        char resultSeparator = ';';
        List<ResultsClassicMode> results = new List<ResultsClassicMode>();
        if(resultsString.Equals(String.Empty))
        {
            return results;
        }
        string[] resultStrings = resultsString.Split(resultSeparator);
        foreach (string resultString in resultStrings)
        {
            string[] subresultString = resultString.Split(posSeparator);
            ResultsClassicMode result = new ResultsClassicMode();
            result.playerPosition = Int32.Parse(subresultString[0]);
            result.leaderboard = new List<int>();
            string[] scoreStrings = subresultString[1].Split(scoresSeparator);
            foreach (string scoreString in scoreStrings)
            {
                result.leaderboard.Add(Int32.Parse(scoreString));
            }
            results.Add(result);
        }

        return results;
    }

    public string GetRank()
    {
        // Each numLevelesPerRank levels advance one rank, and past the last full rank the final
        // title stays; with 3 ranks of 5 levels, Level 7 gives index 1 and Level 20 the last
        // title.
        if(Level >= ranks.Count * numLevelesPerRank)
        {
            return ranks[ranks.Count - 1];
        }
        int rankIndex = (Level / numLevelesPerRank) % ranks.Count;
        return ranks[rankIndex];
    }

    // Level in rank. 0-indexed
    public int GetRankedLevel()
    {
        // Past the final rank the level keeps counting within it: with 3 ranks of 5, Level 20
        // gives 20 - 10 = 10, while Level 7 gives 2.
        if (Level >= ranks.Count * numLevelesPerRank)
        {
            return Level - (ranks.Count - 1) * numLevelesPerRank;
        }
        return Level % numLevelesPerRank;
    }

    public bool NewMapUnlocked()
    {
        // True while Level is below the number of level scenes, e.g. Level 4 with 5 scenes.
        return Level < levels.Count;
    }

    /*
        --- DIFFICULTY ---
    */
    public void DebugDifficultyValueUpdated(float newExtraPercentage)
    {
        DebugDifficultyValue = newExtraPercentage;
    }

    public void EnableDebugDifficulty(bool on)
    {
        DebugDifficulty = on;
    }

    /// <summary>
    /// Integer coefficients of a·x² + b·x + c, set per mode in the inspector.
    /// </summary>
    [Serializable]
    public struct QuadraticEquation
    {
        public int a;
        public int b;
        public int c;

        /// <summary>
        /// x squared comes from Mathf.Pow as a float and is cast back to int; x = 3 gives 9.
        /// </summary>
        public int GetValue(int x)
        {
            return a * (int)Mathf.Pow(x, 2) + b * x + c;
        }
    }

    /// <summary>
    /// Per-mode enemy cheat rules: whether it is on, the level at which an enemy starts cheating,
    /// the level limit reported by GetMaxLevelToApplyCheat, how many enemies may cheat at once, and
    /// the extra score percentage.
    /// </summary>
    [Serializable]
    public struct CheatSettings
    {
        public bool useCheat;
        public int levelToStartCheat;
        public int levelToFinishCheat;
        public int numEnemiesToApplyCheat;

        public float extraScorePercentage;
    }

    /*
        --- DEBUGGING ---
    */
    public void DebugLoadNextLevel()
    {
        // Advances the map order as a classic win does, but without changing Level, then reloads
        // the main screen.
        currentMapOrderIndex = (currentMapOrderIndex + 1) % LevelOrder.Count;
        currentMap = LevelOrder[currentMapOrderIndex];
        LoadMiniLevel();
    }

    /// <summary>
    /// Maps an object or character level to the points it is worth; both score tables use it.
    /// </summary>
    [Serializable]
    public struct ScorePerObjectLevel
    {
        public int level;
        public int score;
    }
}
