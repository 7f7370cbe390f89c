/*
 * Builds and updates every menu, loading screen, in-game display and end-of-level screen from the
 * state held by the Game singleton. Start registers visibility rules on a StateController, sets
 * the starting visibility of each panel and connects buttons and fields to Game calls. Update then
 * reads Game every frame to refresh rank, kills, the live leaderboard, map completion and the
 * frame-time readout. Other code calls the public On*, Update*, Show* and Highlight methods to
 * push one-off events. Start must run before any of them, because gameController is only assigned
 * there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Persistent UI root. Awake marks it DontDestroyOnLoad, so one instance outlives scene loads and
/// keeps its listeners and panels.
/// </summary>
public class GameUI : Singleton
{
    [SerializeField]
    private GameObject ui;

    [SerializeField]
    private GameObject frontend;

    [SerializeField]
    private GameObject game;

    [SerializeField]
    private GameObject levelEnd;

    [SerializeField]
    private GameObject rankUp;
    
    [SerializeField]
    private GameObject mainScreen;

    [SerializeField]
    private GameObject rankContainer;

    [SerializeField]
    private GameObject rankHighlightFX;
    
    [SerializeField]
    private TextMeshProUGUI rank;

    [SerializeField]
    private TextMeshProUGUI level;

    [SerializeField]
    private Button leftArrow;

    [SerializeField]
    private Button rightArrow;
    
    [SerializeField]
    private InputField playerName;

    [SerializeField]
    private Button startButton;

    /// <summary>
    /// Indexed by (int)GameModeSelected in OnGameModeSelected, so it needs one sprite per EGameMode
    /// value, in enum order.
    /// </summary>
    [SerializeField]
    private List<Sprite> startButtonSprites;

    [SerializeField]
    private TextMeshProUGUI selectedModeText;

    [SerializeField]
    private GameObject selectedModeScoreContainer;

    [SerializeField]
    private TextMeshProUGUI selectedModeScore;
    
    [SerializeField]
    private Button hapticFeedbackToggle;

    [SerializeField]
    private Sprite hapticOnSprite;

    [SerializeField]
    private Sprite hapticOffSprite;

    [SerializeField]
    private Button gameModesButton;

    [SerializeField]
    private GameObject gameModesScreen;

    [SerializeField]
    private Transform gameModesContainer;

    [SerializeField]
    private Button gameModesScreenCloseButton;

    [SerializeField]
    private GameObject gameModePrefab;

    /// <summary>
    /// This and the next three lists are indexed by (int)EGameMode. Each needs an entry for every
    /// mode, in enum order; gameModeDescriptions is also read by ShowLoadingScreen.
    /// </summary>
    [SerializeField]
    public List<string> gameModeTitles;

    [SerializeField]
    public List<string> gameModeDescriptions;

    [SerializeField]
    public List<Color> gameModeColors;

    [SerializeField]
    public List<Color> gameModeButtonColors;
    
    [SerializeField]
    private GameObject loadingScreen;

    [SerializeField]
    private Image fill;

    [SerializeField]
    private TextMeshProUGUI tip;

    /// <summary>
    /// Picked by play count modulo its length in ShowLoadingScreen, so it must not be empty.
    /// </summary>
    [SerializeField]
    private List<string> tips;

    [SerializeField]
    private TextMeshProUGUI loadingScreenInfo;

    [SerializeField]
    private GameObject levelUp;

    [SerializeField]
    private GameObject gameTopContainer;

    [SerializeField]
    private GameObject remainingTimeContainer;

    [SerializeField]
    private TextMeshProUGUI remainingTime;
    
    [SerializeField]
    private GameObject remainingPlayersContainer;

    [SerializeField]
    private TextMeshProUGUI remainingPlayers;

    [SerializeField]
    private GameObject killsContainer;

    [SerializeField]
    private TextMeshProUGUI kills;

    [SerializeField]
    private Transform inGameLeaderboard;

    [SerializeField]
    private GameObject leaderboardSpacerPrefab;
    
    [SerializeField]
    private GameObject getReadyContainer;

    [SerializeField]
    private TextMeshProUGUI startCountdown;

    [SerializeField]
    private GameObject tutorial;

    [SerializeField]
    private GameObject timerWarning;

    [SerializeField]
    private TextMeshProUGUI warningSecondsText;

    /// <summary>
    /// Whole-second marks at which UpdateRemainingTime flashes the warning. Battle mode uses only
    /// the last entry; the other modes use every entry.
    /// </summary>
    [SerializeField]
    private List<int> warningTimes;

    [SerializeField]
    private TextMeshProUGUI finalCountdown;

    /// <summary>
    /// Whole-second mark at which the final countdown appears. It is also used as the number of
    /// seconds before the countdown is hidden again.
    /// </summary>
    [SerializeField]
    private int countdownStart;

    [SerializeField]
    private GameObject mapCompletionContainer;

    [SerializeField]
    private Image mapCompletionFill;

    [SerializeField]
    private TextMeshProUGUI mapCompletionPercentage;

    [SerializeField]
    private TextMeshProUGUI inGameBestScore;
    
    [SerializeField]
    private GameObject consecutiveKillsContainer;

    [SerializeField]
    private TextMeshProUGUI consecutiveKillsText;

    [SerializeField]
    private TextMeshProUGUI justKilledName;
    
    [SerializeField]
    private GameObject respawnCountdown;

    [SerializeField]
    private TextMeshProUGUI respawnTimer;
    
    [SerializeField]
    private TextMeshProUGUI mowerName;

    [SerializeField]
    private Transform leaderboard;

    [SerializeField]
    private Button continueButton;

    [SerializeField]
    private GameObject leaderboardEntryPrefab;

    /// <summary>
    /// Sizes passed to each LeaderboardEntryUI. The in-game list uses the first/other widths; the
    /// end-of-level leaderboard uses the End width and height.
    /// </summary>
    [SerializeField]
    private int firstPositionEntryWidth;

    [SerializeField]
    private int otherPositionsEntryWidth;

    [SerializeField]
    private int leaderboardEndEntryWidth;

    [SerializeField]
    private int otherPositionsEntryHeight;

    [SerializeField]
    private int leaderboardEndEntryHeight;
    
    [SerializeField]
    private Transform pointerContainer;

    [SerializeField]
    private GameObject mapCompletionEndContainer;

    [SerializeField]
    private Image mapCompletionEndFill;

    [SerializeField]
    private TextMeshProUGUI mapCompletionEndPercentage;

    [SerializeField]
    private TextMeshProUGUI timeUpText;

    [SerializeField]
    private Color timeUpColor;

    [SerializeField]
    private Color battleModeResultColor;

    [SerializeField]
    private GameObject ranking;

    [SerializeField]
    private TextMeshProUGUI playerRank;

    [SerializeField]
    private Color firstRankColor;

    [SerializeField]
    private Color otherRankColor;

    [SerializeField]
    private GameObject levelEndMowedBy;

    [SerializeField]
    private TextMeshProUGUI levelEndMowerName;

    [SerializeField]
    private GameObject rankUpText;

    [SerializeField]
    private GameObject newRank;

    [SerializeField]
    private GameObject newMap;

    [SerializeField]
    private Button continueButtonRankScreen;

    [SerializeField]
    private GameObject fader;

    [SerializeField]
    private float fadeTime;

    [SerializeField]
    private List<GameObject> iPhoneXSpacers;

    [SerializeField]
    private TextMeshProUGUI fpsText;

    [SerializeField]
    private GameObject debugContainer;

    [SerializeField]
    private Toggle debugDifficultyToggle;

    [SerializeField]
    private Slider debugDifficultySlider;

    [SerializeField]
    private TextMeshProUGUI debugDifficultyValue;

    [SerializeField]
    private Button debugLevelSelectionButton;

    [SerializeField]
    private TextMeshProUGUI debugDifficultyMethod;

    [SerializeField]
    private TextMeshProUGUI debugCurrentDifficultyValue;

    private Game gameController;

    /// <summary>
    /// Smoothed frame time in seconds, kept between frames by the moving average in Update.
    /// </summary>
    private float deltaTime;

    /// <summary>
    /// Canvas size captured once in Start; GetCanvasSize returns this stored value.
    /// </summary>
    private Vector2 canvasSize;

    /// <summary>
    /// Real time at which the kill streak banner was last shown; Update hides the banner once
    /// maxTimeShowingKillsText seconds have passed since then.
    /// </summary>
    private float showKillsTextTimestamp;

    /// <summary>
    /// Holds the condition/show/hide triples registered in Start; controller.Update is called at
    /// the top of every Update.
    /// </summary>
    StateController controller = new StateController();

    private float maxTimeShowingKillsText = 1.0f;
    
    protected override void Awake()
    {
        // Keeps the UI across scene loads. The fader starts active so the screen is covered until
        // FadeIn runs.
        DontDestroyOnLoad(gameObject);
        fader.SetActive(true);
        base.Awake();
    }

	// Use this for initialization
	void Start ()
    {
        // Every later call in this class goes through this reference, so Game must already exist
        // when Start runs.
        gameController = Singleton.Get<Game>();
        // Each Add pairs a condition with an action for when it holds and one for when it does
        // not. The root ui object is shown for any state other than the empty string.
        controller.Add(() => gameController.CurrentState != string.Empty
               , () => ui.SetActive(true)
               , () => ui.SetActive(false));
      
        controller.Add(() => gameController.CurrentState == "frontend"
              , () => frontend.SetActive(true)
              , () => frontend.SetActive(false));

        controller.Add(() => gameController.CurrentState == "game"
              , () => game.SetActive(true)
              , () => game.SetActive(false));

        // Mode rules come in complementary pairs. For example, in BATTLE the remaining-players
        // counter replaces the timer, and in SOLO the map completion bar replaces the kills
        // counter and the in-game leaderboard.
        controller.Add(() => gameController.GameModeSelected != EGameMode.BATTLE
              , () => remainingTimeContainer.SetActive(true)
              , () => remainingTimeContainer.SetActive(false));
        controller.Add(() => gameController.GameModeSelected == EGameMode.BATTLE
              , () => remainingPlayersContainer.SetActive(true)
              , () => remainingPlayersContainer.SetActive(false));

        controller.Add(() => gameController.GameModeSelected != EGameMode.SOLO
              , () => killsContainer.SetActive(true)
              , () => killsContainer.SetActive(false));
        controller.Add(() => gameController.GameModeSelected == EGameMode.SOLO
              , () => mapCompletionContainer.SetActive(true)
              , () => mapCompletionContainer.SetActive(false));

        controller.Add(() => gameController.GameModeSelected != EGameMode.SOLO
              , () => inGameLeaderboard.gameObject.SetActive(true)
              , () => inGameLeaderboard.gameObject.SetActive(false));
        controller.Add(() => gameController.GameModeSelected == EGameMode.SOLO
              , () => mapCompletionEndContainer.SetActive(true)
              , () => mapCompletionEndContainer.SetActive(false));

        controller.Add(() => gameController.GameModeSelected == EGameMode.CLASSIC
              , () => leaderboard.gameObject.SetActive(true)
              , () => leaderboard.gameObject.SetActive(false));
        controller.Add(() => gameController.GameModeSelected == EGameMode.BATTLE
              , () => ranking.SetActive(true)
              , () => ranking.SetActive(false));

        controller.Add(() => gameController.GameModeSelected != EGameMode.BATTLE
              , () => selectedModeScoreContainer.SetActive(true)
              , () => selectedModeScoreContainer.SetActive(false));

        // Debug controls need both the Game debug flag and CLASSIC mode.
        controller.Add(() => gameController.allowDebug && gameController.GameModeSelected == EGameMode.CLASSIC
              , () => debugContainer.SetActive(true)
              , () => debugContainer.SetActive(false));
        
        // Starting visibility for panels that no state rule controls; they are switched later by
        // the event methods below.
        gameTopContainer.SetActive(false);
        respawnCountdown.SetActive(false);
        loadingScreen.SetActive(false);
        mainScreen.SetActive(true);
        timerWarning.SetActive(false);
        finalCountdown.gameObject.SetActive(false);
        gameModesScreen.SetActive(false);
        
        startButton.onClick.AddListener(() => 
        {
            gameController.LoadLevel();
        });

        leftArrow.onClick.AddListener(() => 
        {
            gameController.SetPreviousPlayerColour();
        });
        rightArrow.onClick.AddListener(() => 
        {
            gameController.SetNextPlayerColour();
        });
        
        // Shows the saved name; editing it saves the new name through SubmitName when the edit
        // ends.
        playerName.text = gameController.PlayerName;
        playerName.onEndEdit.AddListener(SubmitName);
        
        // After a level, first place in CLASSIC goes to the rank-up screen. Every other result
        // shows an interstitial whose callback loads the mini level.
        continueButton.onClick.AddListener(() => 
        {
            levelEnd.SetActive(false);
            if (ShouldShowRankUpScreen())
            {
                ShowRankUpScreen();
            }
            else
            {
                gameController.ShowInterstitial(() => gameController.LoadMiniLevel());
            }
        });

        // The rank-up screen ends the same way the direct path does: an interstitial, then the
        // mini level.
        continueButtonRankScreen.onClick.AddListener(() =>
        {
            rankUp.SetActive(false);
            gameController.ShowInterstitial(() => gameController.LoadMiniLevel());
        });

        hapticFeedbackToggle.onClick.AddListener(() =>
        {
            ToggleHapticFeedback();
        });
        // Sets the toggle sprite to the saved haptic setting before the player touches it.
        UpdateHapticFeedbackToggleSprite();

        gameModesButton.onClick.AddListener(() =>
        {
            OpenGameModesScreen();
        });

        gameModesScreenCloseButton.onClick.AddListener(() =>
        {
            gameModesScreen.SetActive(false);
        });

        // Reads the size of this object's RectTransform, so it reflects the layout at Start.
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        canvasSize = new Vector2(rt.rect.width, rt.rect.height);

        // Applies the colours, title, start sprite and best score of the mode already selected.
        OnGameModeSelected();

        debugDifficultyToggle.onValueChanged.AddListener((bool on) => { gameController.EnableDebugDifficulty(on); });

        // The slider range comes from Game's extra-percentage bounds; each change updates the
        // label to two decimals and is forwarded to Game.
        debugDifficultySlider.minValue = gameController.minExtraPercentage;
        debugDifficultySlider.maxValue = gameController.maxExtraPercentage;
        debugDifficultySlider.onValueChanged.AddListener((float value) =>
        {
            debugDifficultyValue.text = string.Format("{0:0.00}", value);
            gameController.DebugDifficultyValueUpdated(value);
        });
        // Pushes the starting toggle and slider values to Game only when debug is allowed, so Game
        // begins in step with the controls.
        if (gameController.allowDebug)
        {
            gameController.EnableDebugDifficulty(debugDifficultyToggle.isOn);
            gameController.DebugDifficultyValueUpdated(debugDifficultySlider.value);
        }

        debugLevelSelectionButton.onClick.AddListener(() => gameController.DebugLoadNextLevel());
    }
    
    // Update is called once per frame
    void Update ()
    {
        // Applies the visibility rules registered in Start before the texts below are refreshed.
        controller.Update();

        rank.text = gameController.GetRank();
        // GetRankedLevel is zero-based for display, so 0 is shown as "1".
        level.text = string.Format("{0}", gameController.GetRankedLevel() + 1);

        kills.text = string.Format("Kills: {0}", gameController.Kills);

        // The top display is hidden once the level reaches the end state.
        if (gameController.CurrentState == "end")
        {
            gameTopContainer.SetActive(false);
        }

        if (gameController.CurrentState == "game")
        {
            if (gameController.GameModeSelected == EGameMode.SOLO)
            {
                // Fraction of map objects mowed. For example, 30 of 120 gives 0.25, a
                // quarter-filled bar and a label such as "25.00 %" from the P format. The division
                // is done in float, so a zero total gives NaN or Infinity instead of an exception.
                float percentage = (float)gameController.NumberMowedObjects / gameController.TotalObjectsMap;
                mapCompletionFill.fillAmount = percentage;
                mapCompletionPercentage.text = string.Format("{0:P}", percentage);

            }
            else
            {
                // The live leaderboard is rebuilt from scratch every frame. Destroy takes effect
                // at the end of the frame, so old and new entries exist together until then.
                foreach (Transform child in inGameLeaderboard)
                {
                    Destroy(child.gameObject);
                }
                List<CharacterController> leaderboardList = gameController.GetLeaderboard();
                bool contains = false;
                // The bound is min(Count, 3) - 1, so at most the top three entries are created,
                // each with a 1-based position.
                for (int i = 0; i <= (leaderboardList.Count < 3 ? leaderboardList.Count : 3) - 1; ++i)
                {
                    CreateLeaderboardEntry(leaderboardList[i], i + 1, inGameLeaderboard);
                    if (leaderboardList[i] == gameController.Player)
                    {
                        contains = true;
                    }
                }

                // When the player is outside the top three, a spacer is added and then the
                // player's own entry at its real position; index 6, for example, is shown as 7th.
                // This needs the player to be in the list, since FindIndex returns -1 when it is
                // not.
                if (!contains)
                {
                    GameObject spacerEntry = Instantiate(leaderboardSpacerPrefab);
                    spacerEntry.transform.SetParent(inGameLeaderboard, false);
                    int position = leaderboardList.FindIndex(x => x == gameController.Player);
                    CreateLeaderboardEntry(leaderboardList[position], position + 1, inGameLeaderboard);
                }
                remainingPlayers.text = string.Format("Players: {0}", gameController.AliveCharacters.Count);
            }
        }

        // Exponential moving average that moves 10% toward the latest unscaled frame time. For
        // example, 0.020 followed by a 0.010 frame gives 0.019, shown as "19.0 ms (53 fps)". It
        // starts at 0, so the fps reading begins about ten times too high and settles over the
        // following frames.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float ms = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        fpsText.text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);

        // Uses real time, so the banner disappears one second after ShowNumberKillsText regardless
        // of time scale.
        if (consecutiveKillsContainer.activeInHierarchy && Time.realtimeSinceStartup - showKillsTextTimestamp >= maxTimeShowingKillsText)
        {
            consecutiveKillsContainer.SetActive(false);
        }

        // The debug difficulty labels are refreshed only on the front end.
        if (gameController.CurrentState == "frontend")
        {
            debugDifficultyMethod.text = gameController.ClassicModeCheatUseLinear ? "LINEAR" : "ORIGINAL";
            debugCurrentDifficultyValue.text = string.Format("Current value: {0:0.00}", gameController.GetCheatExtraPercentage());
        }
    }

    public void OnPlayerLevelUp()
    {
        // "Max Level!" appears only when the player is exactly at the maximum level and the level
        // cap is in use; every other case shows "Level Up!".
        string text = (gameController.Player.CurrentLevel == gameController.maxCharacterLevel && gameController.UseCharacterLevelCap) ? "Max Level!" : "Level Up!";
        levelUp.GetComponentInChildren<TextMeshProUGUI>().text = text;
        levelUp.SetActive(true);

        // The banner is hidden again by a Future given 0.5 as its delay.
        new Future(this, 0.5f,
            () =>
            {
                levelUp.SetActive(false);
            });
    }
    
    public void UpdateRemainingTime(float time)
    {
        // Only the Minutes and Seconds parts are shown, so 75.4 becomes "01:15", and 3700 becomes
        // "01:40" because the hours are dropped.
        TimeSpan ts = TimeSpan.FromSeconds(time);
        remainingTime.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);

        // The whole seconds, truncated from the float, are matched against warningTimes. This
        // method can run several times within the same second, and each matching call reactivates
        // the warning and starts another hide Future. BATTLE needs warningTimes to be non-empty,
        // since it reads the last entry.
        if ((gameController.GameModeSelected == EGameMode.BATTLE && warningTimes[warningTimes.Count-1] == (int)ts.TotalSeconds) || (gameController.GameModeSelected != EGameMode.BATTLE && warningTimes.Contains((int)ts.TotalSeconds)))
        {
            timerWarning.SetActive(true);
            warningSecondsText.text = string.Format("{0:D2}s", (int)ts.TotalSeconds);
            new Future(this, 2.0f,
            () =>
            {
                timerWarning.SetActive(false);
            });
        }

        // The final countdown appears when the whole seconds equal countdownStart and is hidden by
        // a Future given countdownStart as its delay, roughly when the timer reaches zero.
        if (countdownStart == (int)ts.TotalSeconds)
        {
            finalCountdown.gameObject.SetActive(true);
            new Future(this, countdownStart,
            () =>
            {
                finalCountdown.gameObject.SetActive(false);
            });
        }

        // While the countdown is visible, it shows the same mm:ss text as the timer.
        if(finalCountdown.gameObject.activeInHierarchy)
        {
            finalCountdown.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
        }
    }

    public void UpdateTimeToStart(float time)
    {
        TimeSpan ts = TimeSpan.FromSeconds(time);
        // Adding one makes the display count down to 1 rather than 0. For example, 2.3 seconds
        // left has a Seconds part of 2 and is shown as "3". Only the Seconds part is used, so
        // values of 60 or more wrap.
        startCountdown.text = string.Format("{0}", ts.Seconds + 1);
    }

    public void UpdateRespawnCountdown(float time)
    {
        TimeSpan ts = TimeSpan.FromSeconds(time);
        // Seconds is truncated, so 2.7 shows "2" and the last second before respawn shows "0".
        respawnTimer.text = string.Format("Respawn in: {0}", ts.Seconds);
    }

    public void OnPlayerMowed()
    {
        respawnCountdown.SetActive(true);

        // Needs PlayerMowedBy to be set by the caller before this runs; the name text takes the
        // mower's main colour.
        CharacterController mower = gameController.PlayerMowedBy;

        mowerName.text = mower.CharacterName;
        mowerName.color = mower.MainColor;
    }

    public void OnPlayerRespawned()
    {
        respawnCountdown.SetActive(false);
    }

    public void ShowLoadingScreen(bool show)
    {
        loadingScreen.SetActive(show);

        // The loading screen replaces the main screen, and OnLoadingMainScreen brings the main
        // screen back.
        if (show)
        {
            mainScreen.SetActive(false);
            // Tips rotate with the play count: 7 plays and 3 tips show tips[1]. An empty tips list
            // throws, because an int modulo by zero throws.
            tip.text = tips[gameController.GetNumberOfPlays() % tips.Count];
            loadingScreenInfo.text = gameModeDescriptions[(int)gameController.GameModeSelected];
        }
    }

    public void UpdateLoadedAmount(float amount)
    {
        fill.fillAmount = amount;
    }

    public void OnLoadingMainScreen()
    {
        mainScreen.SetActive(true);
    }

    private void SubmitName(string name)
    {
        gameController.SavePlayerName(name);
    }

    public void OnLevelEnd()
    {
        // Each mode fills a different part of the end screen; the state rules from Start decide
        // which of those parts are visible.
        levelEnd.SetActive(true);

        switch (gameController.GameModeSelected)
        {
            case EGameMode.CLASSIC:
                // CLASSIC lists every character, not just the top three, and uses the End sizes
                // because the parent is leaderboard.
                foreach (Transform child in leaderboard)
                {
                    Destroy(child.gameObject);
                }

                List<CharacterController> leaderboardList = gameController.GetLeaderboard();

                int k = 0;
                foreach (CharacterController character in leaderboardList)
                {
                    CreateLeaderboardEntry(character, k + 1, leaderboard);
                    k++;
                }
                timeUpText.text = "Time Up!";
                timeUpText.color = timeUpColor;
                levelEndMowedBy.SetActive(false);
                break;

            case EGameMode.SOLO:
                // Same fraction as the in-game bar. Two separate 1.5 s linear tweens animate the
                // bar and the percentage label from 0 to that value.
                float percentage = (float)gameController.NumberMowedObjects / gameController.TotalObjectsMap;
                new Tween(0.0f, percentage, 1.5f)
                    .Linear()
                    .OnUpdate((float f) => { mapCompletionEndFill.fillAmount = f; })
                    .Start(this);

                new Tween(0.0f, percentage, 1.5f)
                    .Linear()
                    .OnUpdate((float f) => { mapCompletionEndPercentage.text = string.Format("{0:P}", f); })
                    .Start(this);

                // "Completed!" appears only when every object was mowed, so the fraction reaches
                // 1.
                timeUpText.text = percentage < 1.0f ? "Time Up!" : "Completed!";
                timeUpText.color = timeUpColor;

                levelEndMowedBy.SetActive(false);
                break;

            case EGameMode.BATTLE:
                playerRank.text = gameController.GetPlayerRank();
                // No mower means the player survived; position 0 counts as a victory, and any
                // other position counts as time up.
                if (gameController.PlayerMowedBy == null)
                {
                    bool isFirst = (gameController.GetPlayerPosition() == 0);
                    timeUpText.text = isFirst ? "Victory" : "Time Up!";
                    playerRank.color = isFirst ? firstRankColor : otherRankColor;

                    levelEndMowedBy.SetActive(false);
                }
                else
                {
                    timeUpText.text = "Eaten";
                    playerRank.color = otherRankColor;

                    CharacterController mower = gameController.PlayerMowedBy;
                    levelEndMowerName.text = mower.CharacterName;
                    levelEndMowerName.color = mower.MainColor;

                    levelEndMowedBy.SetActive(true);
                }
                timeUpText.color = battleModeResultColor;
                break;

            default:
                break;
        }

        // Enemy pointers are cleared in every mode, including modes without a case above.
        foreach(Transform child in pointerContainer)
        {
            Destroy(child.gameObject);
        }
    }

    private void CreateLeaderboardEntry(CharacterController character, int position, Transform parent)
    {
        GameObject entry = Instantiate(leaderboardEntryPrefab);
        entry.transform.SetParent(parent, false);
        // Entries under the end-of-level leaderboard use the end sizes. In the in-game list, the
        // first-place entry is wider than the others.
        int width = parent == leaderboard ? leaderboardEndEntryWidth : (position == 1 ? firstPositionEntryWidth : otherPositionsEntryWidth);
        int height = parent == leaderboard ? leaderboardEndEntryHeight : otherPositionsEntryHeight;
        LeaderboardEntryUI entryUI = entry.GetComponent<LeaderboardEntryUI>();
        entryUI.Initialise(character, position, width, height);
    }

    public void ShowTutorial(bool show)
    {
        // The tutorial and the get-ready display are shown together, and the top display takes the
        // opposite state.
        getReadyContainer.SetActive(show);
        tutorial.SetActive(show);
        gameTopContainer.SetActive(!show);
    }

    void ToggleHapticFeedback()
    {
        gameController.ToggleHapticFeedback();
        // The sprite is refreshed after the toggle so it matches Game's new HapticFeedbackOn
        // value.
        UpdateHapticFeedbackToggleSprite();
    }

    void UpdateHapticFeedbackToggleSprite()
    {
        hapticFeedbackToggle.gameObject.GetComponentInChildren<Image>().sprite = gameController.HapticFeedbackOn ? hapticOnSprite : hapticOffSprite;
    }

    public void AddNewEnemyPointer(GameObject pointer)
    {
        // Passing false to SetParent keeps the pointer's local layout under the container;
        // OnLevelEnd destroys every pointer placed here.
        pointer.transform.SetParent(pointerContainer, false);
    }

    public Vector2 GetCanvasSize()
    {
        return canvasSize;
    }

    void OpenGameModesScreen()
    {
        // The mode list is rebuilt each time the screen opens, with one GameModeUI entry per
        // EGameMode value. Enum.GetValues returns them sorted by value.
        foreach(Transform child in gameModesContainer)
        {
            Destroy(child.gameObject);
        }

        EGameMode[] gameModes = (EGameMode[])Enum.GetValues(typeof(EGameMode));
        foreach(EGameMode gm in gameModes)
        {
            GameObject modeEntry = Instantiate(gameModePrefab);
            modeEntry.transform.SetParent(gameModesContainer, false);
            GameModeUI modeEntryUI = modeEntry.GetComponent<GameModeUI>();
            modeEntryUI.GameMode = gm;
        }

        gameModesScreen.SetActive(true);
    }

    public void OnGameModeSelected()
    {
        gameModesScreen.SetActive(false);
        // Every list lookup below uses the mode's integer value, so these lists must follow enum
        // order.
        Color color = gameModeColors[(int)gameController.GameModeSelected];
        
        selectedModeText.text = gameModeTitles[(int)gameController.GameModeSelected];
        selectedModeText.color = color;
        selectedModeScore.color = color;

        gameModesButton.gameObject.GetComponentInChildren<Image>().color = gameModeButtonColors[(int)gameController.GameModeSelected];
        startButton.gameObject.GetComponentInChildren<Image>().sprite = startButtonSprites[(int)gameController.GameModeSelected];

        // Refreshes the best score for the newly selected mode.
        UpdateBestScores();
    }

    public void UpdateBestScores()
    {
        // Both the menu label and the in-game label show the current mode's best score; the menu
        // label puts it on a second line.
        selectedModeScore.text = string.Format("Best:\n{0}", gameController.GetCurrentModeBestScore());
        inGameBestScore.text = string.Format("Best: {0}", gameController.GetCurrentModeBestScore());
    }

    public void ShowNumberKillsText(int number, bool firstKill, CharacterController justKilledCharacter)
    {
        string text = string.Empty;

        // A first kill always reads "First blood!", whatever the count.
        if (firstKill)
        {
            text = "First blood!";
        }
        else
        {
            // Counts from 1 to 16 have a named word; any other count, including 0 and numbers
            // above 16, falls to "N-tuple".
            switch (number)
            {
                case 1: text = "Single"; break;
                case 2: text = "Double"; break;
                case 3: text = "Triple"; break;
                case 4: text = "Quadruple"; break;
                case 5: text = "Quintuple"; break;
                case 6: text = "Sextuple"; break;
                case 7: text = "Septuple"; break;
                case 8: text = "Octuple"; break;
                case 9: text = "Nonuple"; break;
                case 10: text = "Decuple"; break;
                case 11: text = "Undecuple"; break;
                case 12: text = "Duodecuple"; break;
                case 13: text = "Tredecuple"; break;
                case 14: text = "Quattuordecuple"; break;
                case 15: text = "Quindecuple"; break;
                case 16: text = "Sexdecuple"; break;
                default: text = "N-tuple"; break;
            }

            text += " kill!";
        }

        consecutiveKillsText.text = text;
        consecutiveKillsContainer.SetActive(true);

        justKilledName.text = justKilledCharacter.CharacterName;
        justKilledName.color = justKilledCharacter.MainColor;

        // Starts the one-second window that Update checks before hiding the banner.
        showKillsTextTimestamp = Time.realtimeSinceStartup;
    }

    bool ShouldShowRankUpScreen()
    {
        // Rank-up happens only for first place, position 0, in CLASSIC mode.
        return (gameController.GetPlayerPosition() == 0 && gameController.GameModeSelected == EGameMode.CLASSIC);
    }

    void ShowRankUpScreen()
    {
        // Every element starts hidden, then appears at one-second steps: the heading bounces in
        // from 0 to 1 s, the new rank at 1 s, the new map at 2 s and the continue button at 3 s.
        rankUp.SetActive(true);
        newRank.SetActive(false);
        newMap.SetActive(false);
        continueButtonRankScreen.gameObject.SetActive(false);

        float tweenTime = 1.0f;

        new Tween(0.0f, 1.0f, tweenTime)
            .BounceOut()
            .OnUpdate((float f) => { rankUpText.transform.localScale = new Vector3(f, f, f); })
            .Start(this);

        float time = tweenTime;

        // The rank text is filled in before it appears; the level uses the same 1-based display as
        // Update.
        newRank.GetComponent<TextMeshProUGUI>().text = string.Format("{0} {1}", gameController.GetRank(), gameController.GetRankedLevel() + 1);
        new Future(this, time,
            () =>
            {
                newRank.SetActive(true);
                new Tween(0.0f, 1.0f, tweenTime)
                    .BounceOut()
                    .OnUpdate((float f) => { newRank.transform.localScale = new Vector3(f, f, f); })
                    .Start(this);
            });

        time += tweenTime;
        new Future(this, time,
            () =>
            {
                newMap.SetActive(true);
                new Tween(0.0f, 1.0f, tweenTime)
                    .BounceOut()
                    .OnUpdate((float f) => { newMap.transform.localScale = new Vector3(f, f, f); })
                    .Start(this);
            });

        time += tweenTime;
        new Future(this, time,
            () =>
            {
                continueButtonRankScreen.gameObject.SetActive(true);
            });
    }

    public void HighlightRank()
    {
        // Each call adds its own UIPulse and effect instance, and the Future started in the same
        // call removes both after 3 s.
        UIPulse pulse = rankContainer.AddComponent<UIPulse>();
        pulse.MaxScale = 1.2f;
        pulse.FadeOutTime = 0.3f;

        GameObject fx = Instantiate(rankHighlightFX);
        // The effect is placed beside the rank container, under its parent, rather than inside it.
        fx.transform.SetParent(rankContainer.transform.parent, false);

        new Future(this, 3.0f,
            () =>
            {
                pulse.Remove();
                Destroy(fx);
            });
    }

    public void FadeIn()
    {
        // Runs only while the fader is active; since it deactivates itself at the end, only the
        // first call after Awake fades.
        if (!fader.activeInHierarchy)
        {
            return;
        }

        new Tween(0.0f, 1.0f, fadeTime)
            .Linear()
            .OnUpdate((float f) =>
            {
                Image i = fader.GetComponent<Image>();
                Color c = i.color;
                // Alpha falls as 1 - f, from opaque to fully transparent over fadeTime; the fader
                // is then disabled so it no longer covers the UI.
                i.color = new Color(c.r, c.g, c.b, 1 - f);
            })
            .OnFinished(() => { fader.SetActive(false); })
            .Start(this);
    }
}
