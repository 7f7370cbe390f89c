/*
 * Builds every scene and prefab the game loads, and registers them with Engine by name. Register
 * has to run before any scene loads, because it stores the debug flag and the shared trail and
 * level-label prefabs that Boot and Map read later. Boot makes the UI canvas. FillUI creates one
 * object per Layout entry and assigns each one to the private GameUI field of the same name
 * through reflection. Boot then sets the remaining fields and adds the Game, analytics and
 * advertising objects. Each map index gets a full play map and a small home map, built from the
 * size, seed and colour at that index.
 */
using System.Collections.Generic;
using System.Linq;
using DanielLochner.Assets.SimpleCrossPlatformAdvertising;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

// The scenes and prefabs that the Unity editor would hold, with a working value for every field the scripts read.
// Art is a blank placeholder: plain boxes, blank sprites and particle systems.
public static class Scenes
{
    /// <summary>
    /// Levels[i] and MiniLevels[i] are registered as a pair for the same map index i, which also
    /// indexes MapSizes and TrailColours. All four arrays therefore need an entry for every index
    /// of Levels.
    /// </summary>
    public static readonly string[] Levels = { "Map1", "Map2" };
    public static readonly string[] MiniLevels = { "Home1", "Home2" };
    /// <summary>
    /// Side length of each map's square ground. The inner and outer areas, gardens, pick-up grid
    /// and walls are all derived from this value.
    /// </summary>
    private static readonly int[] MapSizes = { 120, 100 };
    private static readonly Color[] TrailColours = { Rgb(0x7CB342), Rgb(0x9CCC65) };

    /// <summary>
    /// Set by Register and read when Boot and Map run, to fill the debug fields of Game and Scene.
    /// </summary>
    private static bool debug;
    /// <summary>
    /// Created once in Register and shared by every map and character, so they hold values only
    /// after Register has run.
    /// </summary>
    private static GameObject trailPiece;
    private static GameObject levelUI;

    // Each object named after the GameUI field it fills, under its parent; panels are parents.
    private static readonly string[] Layout =
    {
        "ui:GameUI", "frontend:ui", "mainScreen:frontend", "rankContainer:mainScreen", "rank:rankContainer", "level:rankContainer",
        "selectedModeText:mainScreen", "selectedModeScoreContainer:mainScreen", "selectedModeScore:selectedModeScoreContainer",
        "gameModesButton:mainScreen", "leftArrow:mainScreen", "rightArrow:mainScreen", "playerName:mainScreen",
        "hapticFeedbackToggle:mainScreen", "startButton:mainScreen", "debugContainer:mainScreen", "debugDifficultyToggle:debugContainer",
        "debugDifficultySlider:debugContainer", "debugDifficultyValue:debugContainer", "debugDifficultyMethod:debugContainer",
        "debugCurrentDifficultyValue:debugContainer", "debugLevelSelectionButton:debugContainer", "fpsText:debugContainer",
        "gameModesScreen:frontend", "gameModesContainer:gameModesScreen", "gameModesScreenCloseButton:gameModesScreen",
        "loadingScreen:ui", "tip:loadingScreen", "loadingScreenInfo:loadingScreen", "fill:loadingScreen",
        "game:ui", "gameTopContainer:game", "remainingTimeContainer:gameTopContainer", "remainingTime:remainingTimeContainer",
        "remainingPlayersContainer:gameTopContainer", "remainingPlayers:remainingPlayersContainer", "killsContainer:gameTopContainer",
        "kills:killsContainer", "mapCompletionContainer:gameTopContainer", "mapCompletionPercentage:mapCompletionContainer",
        "mapCompletionFill:mapCompletionContainer", "inGameBestScore:gameTopContainer", "inGameLeaderboard:gameTopContainer",
        "getReadyContainer:game", "startCountdown:getReadyContainer", "tutorial:game", "levelUp:game", "timerWarning:game",
        "warningSecondsText:timerWarning", "finalCountdown:game", "consecutiveKillsContainer:game",
        "consecutiveKillsText:consecutiveKillsContainer", "justKilledName:consecutiveKillsContainer", "respawnCountdown:game",
        "respawnTimer:respawnCountdown", "mowerName:respawnCountdown", "pointerContainer:game",
        "levelEnd:ui", "timeUpText:levelEnd", "ranking:levelEnd", "playerRank:ranking", "levelEndMowedBy:levelEnd",
        "levelEndMowerName:levelEndMowedBy", "leaderboard:levelEnd", "mapCompletionEndContainer:levelEnd",
        "mapCompletionEndPercentage:mapCompletionEndContainer", "mapCompletionEndFill:mapCompletionEndContainer", "continueButton:levelEnd",
        "rankUp:ui", "rankUpText:rankUp", "newRank:rankUp", "newMap:rankUp", "continueButtonRankScreen:rankUp", "fader:GameUI",
    };

    /// <summary>
    /// Pairs of object name and starting text. Every name must also appear in Layout, or the lookup
    /// in FillUI throws KeyNotFoundException. An empty text still adds a text component, but Screen
    /// skips it while it is empty.
    /// </summary>
    private static readonly string[] Labels = { "rankUpText", "Rank Up!", "newMap", "New map unlocked!", "tutorial", "Drag to steer", "levelUp", "", "newRank", "" };
    /// <summary>
    /// These objects start inactive. Session's Shown stops at an inactive object, so these objects
    /// and all their children stay off the printed screen until the game activates them.
    /// </summary>
    private static readonly string[] Hidden = { "levelEnd", "rankUp", "levelUp", "consecutiveKillsContainer" };

    // --debug turns on what a development build has.
    public static void Register(bool debugBuild)
    {
        // Stored before the scene builders are registered, because the closures read it only when
        // a scene actually loads.
        debug = debugBuild;
        // Engine.Prefab is handed a builder function and returns the GameObject that fields then
        // hold as the prefab.
        trailPiece = Engine.Prefab(() =>
        {
            GameObject piece = new GameObject("TrailPiece");
            Mesh(piece, new Vector3(1f, 0.02f, 1f));
            return piece;
        });
        levelUI = Engine.Prefab(() =>
        {
            GameObject label = new GameObject("LevelUI");
            // The LevelUI on the root gets its "level" field pointed at the text component on its
            // child named "level".
            return Add<LevelUI>(label, "level", Obj("level", label.transform).AddComponent<TextMeshProUGUI>()).gameObject;
        });
        Engine.Register("Boot", Boot);
        for (int i = 0; i < Levels.Length; i++)
        {
            // A fresh copy of i for each pass. Capturing the loop variable itself would make every
            // lambda see its final value, Levels.Length, which would index past the end of
            // MapSizes.
            int map = i;
            Engine.Register(Levels[i], () => Map(map));
            Engine.Register(MiniLevels[i], () => Home(map));
        }
    }

    private static void Boot()
    {
        GameObject canvas = new GameObject("GameUI");
        // The canvas RectTransform covers the whole screen, from (0, 0) to the screen width and
        // height.
        canvas.AddComponent<RectTransform>().rect = new Rect(0f, 0f, Screen.width, Screen.height);
        canvas.AddComponent<Canvas>();
        // GameUI is added before FillUI because FillUI writes into its private fields.
        GameUI gameUI = canvas.AddComponent<GameUI>();
        FillUI(gameUI, canvas);
        // The same list object goes to both gameModeColors and gameModeButtonColors. Its three
        // entries line up with the three titles, descriptions and start sprites below.
        List<Color> modeColours = new List<Color> { Rgb(0x43A047), Rgb(0x1E88E5), Rgb(0xE53935) };
        // Each Set returns the GameUI, so the calls chain. A name that no class in GameUI's chain
        // declares throws ArgumentException while Boot runs.
        gameUI.Set("startButtonSprites", new List<Sprite> { Blank("StartClassic"), Blank("StartSolo"), Blank("StartBattle") })
            .Set("hapticOnSprite", Blank("HapticOn")).Set("hapticOffSprite", Blank("HapticOff"))
            .Set("gameModePrefab", GameModePrefab()).Set("leaderboardEntryPrefab", LeaderboardEntryPrefab())
            .Set("leaderboardSpacerPrefab", Engine.Prefab(() => Label(new GameObject("LeaderboardSpacer"), "...")))
            .Set("rankHighlightFX", Effect("RankHighlightFX"))
            .Set("gameModeTitles", new List<string> { "Classic", "Solo", "Battle" })
            .Set("gameModeDescriptions", new List<string> { "Mow the most in time, mow the smaller ones", "Mow the whole map alone", "Last one standing" })
            .Set("gameModeColors", modeColours).Set("gameModeButtonColors", modeColours)
            .Set("tips", new List<string> { "Tip: bigger characters mow smaller ones head-on", "Tip: mow objects of your level to grow", "Tip: gardens give a point for each new patch" })
            .Set("warningTimes", new List<int> { 30, 10 }).Set("countdownStart", 5)
            .Set("firstPositionEntryWidth", 400).Set("otherPositionsEntryWidth", 350).Set("leaderboardEndEntryWidth", 800)
            .Set("otherPositionsEntryHeight", 60).Set("leaderboardEndEntryHeight", 80)
            .Set("timeUpColor", Rgb(0xFDD835)).Set("battleModeResultColor", Rgb(0xE53935))
            .Set("firstRankColor", Rgb(0xFFD700)).Set("otherRankColor", Color.white).Set("fadeTime", 0.5f)
            .Set("iPhoneXSpacers", new List<GameObject>());

        // The per-mode lists (levelUpDataPerMode, gameDuration, numEnemies, cheatSettings, and
        // each character's initialSpeed) have three entries, in the same order as the mode titles.
        // The second mode has zero enemies and a default CheatSettings. Scores produces entries
        // for levels 1 to 5, matching maxCharacterLevel.
        Add<Game>(new GameObject("Game"),
            "playerPrefab", Character("Player", true), "enemyPrefab", Character("Enemy", false),
            "timeToStart", 3f, "respawnTime", 3f,
            "scoresPerKill", Scores(30, 60, 100, 150, 200), "scoresPerLevel", Scores(2, 5, 10, 20, 40),
            "cellSizeForTrailSize", 2f, "maxCharacterLevel", 5,
            "characterColours", new[] { 0xFFFFFF, 0xF44336, 0x2196F3, 0xFFEB3B, 0x9C27B0, 0xFF9800, 0x00BCD4, 0x795548 }.Select(Rgb).ToList(),
            "debugShowCharacterLevels", debug, "pointerPrefab", PointerPrefab(), "numberPlaysBeforeInterstitials", 2,
            "levelUpDataPerMode", Enumerable.Repeat(new Game.QuadraticEquation { a = 20, b = 40, c = 0 }, 3).ToList(),
            "gameDuration", new List<float> { 60f, 60f, 60f }, "numEnemies", new List<int> { 5, 0, 5 },
            "cheatSettings", new List<Game.CheatSettings>
            {
                new Game.CheatSettings { useCheat = true, levelToStartCheat = 2, levelToFinishCheat = 5, numEnemiesToApplyCheat = 2, extraScorePercentage = 0.1f },
                new Game.CheatSettings(),
                new Game.CheatSettings { useCheat = true, levelToStartCheat = 2, levelToFinishCheat = 5, numEnemiesToApplyCheat = 1, extraScorePercentage = 0.1f },
            },
            "minExtraPercentage", 0f, "maxExtraPercentage", 0.5f, "classicModeCheatFactor", 0.2f,
            "numberResultsClassicModeToStore", 3, "classicModeFactorForSingleWin", 2f, "percentageToApplyFactorForSingleWin", 0.3f,
            "ranks", new List<string> { "Bronze", "Silver", "Gold" }, "numLevelesPerRank", 3, "allowDebug", debug,
            "levels", Levels.ToList(), "miniLevels", MiniLevels.ToList(), "maxTimeBetweenKills", 5,
            "classicModeCheatUseLinear", false, "levelOrder", new List<int> { 0, 1 });
        new GameObject("Analytics").AddComponent<Analytics>();
        // The Advertising component and NoAdsProvider sit on the same object.
        GameObject advertising = new GameObject("Advertising");
        advertising.AddComponent<Advertising>();
        advertising.AddComponent<NoAdsProvider>();
    }

    private static void FillUI(GameUI gameUI, GameObject canvas)
    {
        // Maps each name to the object made for it, seeded with the canvas under "GameUI" so
        // top-level entries have a parent. Each entry looks up its parent here, so a parent must
        // come earlier in Layout than its children.
        Dictionary<string, GameObject> made = new Dictionary<string, GameObject> { ["GameUI"] = canvas };
        foreach (string entry in Layout)
        {
            string[] names = entry.Split(':');
            made[names[0]] = Obj(names[0], made[names[1]].transform);
        }
        // Only non-public instance fields are matched. Fields with no Layout entry of the same
        // name are left for the Set chain in Boot.
        foreach (System.Reflection.FieldInfo f in typeof(GameUI).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
        {
            if (made.TryGetValue(f.Name, out GameObject go))
            {
                // The field type decides what is assigned. A GameObject field gets the object and
                // a Transform field gets its transform. Any other type gets a new component of
                // that type added to the object, so a TextMeshProUGUI field named "rank" gets a
                // text component on the object "rank".
                f.SetValue(gameUI, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Transform) ? go.transform : (object)go.AddComponent(f.FieldType));
                // Buttons also get an Image, whose sprite Screen prints beside the button's name.
                if (f.FieldType == typeof(Button))
                {
                    go.AddComponent<Image>();
                }
            }
        }
        // new Color with three arguments sets alpha to 1, so the fader is opaque black.
        made["fader"].AddComponent<Image>().color = new Color(0f, 0f, 0f);
        for (int i = 0; i < Labels.Length; i += 2)
        {
            Label(made[Labels[i]], Labels[i + 1]);
        }
        foreach (string name in Hidden)
        {
            made[name].SetActive(false);
        }
    }

    /// <summary>
    /// Returns the same object, so the call can be the result of a prefab builder, as with the
    /// leaderboard spacer.
    /// </summary>
    private static GameObject Label(GameObject go, string text)
    {
        go.AddComponent<TextMeshProUGUI>().text = text;
        return go;
    }

    /// <summary>
    /// Sprites that carry only a name. Screen prints that name for buttons, so the names are all a
    /// user sees of them.
    /// </summary>
    private static Sprite Blank(string name) => new Sprite { name = name };

    /// <summary>
    /// The position in the argument list becomes the level: Scores(30, 60, 100) gives {level 1,
    /// 30}, {level 2, 60}, {level 3, 100}.
    /// </summary>
    private static List<Game.ScorePerObjectLevel> Scores(params int[] scores) =>
        scores.Select((score, i) => new Game.ScorePerObjectLevel { level = i + 1, score = score }).ToList();

    /// <summary>
    /// A particle system on the root and a second one on a child named "Sparks".
    /// </summary>
    private static GameObject Effect(string name) => Engine.Prefab(() =>
    {
        GameObject fx = new GameObject(name);
        fx.AddComponent<ParticleSystem>();
        Obj("Sparks", fx.transform).AddComponent<ParticleSystem>();
        return fx;
    });

    private static GameObject GameModePrefab() => Engine.Prefab(() =>
    {
        GameObject entry = new GameObject("GameMode");
        // The root Image is the entry's background. Title, description and button each sit on
        // their own child.
        return Add<GameModeUI>(entry, "bg", entry.AddComponent<Image>(),
            "title", Obj("title", entry.transform).AddComponent<TextMeshProUGUI>(),
            "description", Obj("description", entry.transform).AddComponent<TextMeshProUGUI>(),
            "button", Obj("modeButton", entry.transform).AddComponent<Button>()).gameObject;
    });

    private static GameObject LeaderboardEntryPrefab() => Engine.Prefab(() =>
    {
        GameObject entry = new GameObject("LeaderboardEntry");
        entry.AddComponent<LayoutElement>();
        // The LayoutElement on the root lets a layout group size the entry, for example from the
        // entry width and height fields set on GameUI.
        return Add<LeaderboardEntryUI>(entry, "bg", entry.AddComponent<Image>(), "enemyBGSprite", Blank("EnemyEntry"),
            "playerBGSprite", Blank("PlayerEntry"), "playerInfo", Obj("playerInfo", entry.transform).AddComponent<TextMeshProUGUI>()).gameObject;
    });

    private static GameObject PointerPrefab() => Engine.Prefab(() =>
    {
        GameObject pointer = new GameObject("EnemyPointer");
        return Add<EnemyPointer>(pointer, "name", Obj("name", pointer.transform).AddComponent<TextMeshProUGUI>(),
            "arrow", Obj("arrow", pointer.transform).AddComponent<Image>(), "bottomSpace", 150, "extraBottomSpaceForIPhone", 60).gameObject;
    });

    private static GameObject FloatyPrefab(string name, float size) => Engine.Prefab(() =>
    {
        GameObject floaty = new GameObject(name);
        floaty.AddComponent<TextMeshProUGUI>();
        // The rise scales with size: FloatyScore (1.5) gets translation y = 150, and
        // FloatyScoreSmall (1) gets y = 100.
        return Add<FloatyText>(floaty, "fadeTime", 1f, "translation", new Vector3(0f, 100f * size, 0f), "offset", new Vector3(0f, 20f, 0f)).gameObject;
    });

    // The prefab's root holds the mower, its trails are made beside it.
    private static GameObject Character(string name, bool isPlayer) => Engine.Prefab(() =>
    {
        GameObject prefab = new GameObject(name);
        GameObject root = Obj("Mower", prefab.transform);
        // Two materials, both white, on the mower's body. The same renderer is listed later under
        // renderersToDisableOnMowed.
        MeshRenderer body = Mesh(root, Vector3.one, Color.white, Color.white);
        root.AddComponent<Rigidbody>();
        Box(root, Vector3.one);
        Transform t = root.transform;
        // UI sits 1.5 above the mower. Name text, crown and progress bar are children of it, so
        // the per-level UI offsets move them together.
        GameObject ui = Obj("UI", t, new Vector3(0f, 1.5f, 0f));
        GameObject progressBar = Obj("ProgressBar", ui.transform);
        // Two entries with maxLevel 2 and 5; the 5 matches maxCharacterLevel in Boot. The one list
        // is assigned to both mangleFXPrefabs and dustFXPrefabs.
        List<CharacterController.FXPrefabPerLevel> fx = new List<CharacterController.FXPrefabPerLevel>
        {
            new CharacterController.FXPrefabPerLevel { maxLevel = 2, FXPrefab = Effect("SmallFX") },
            new CharacterController.FXPrefabPerLevel { maxLevel = 5, FXPrefab = Effect("BigFX") },
        };
        // Player or Enemy is typed as CharacterController so the shared fields go through one
        // chain. Set searches from the runtime type upward, so fields declared on
        // CharacterController are found from either subclass.
        CharacterController character = isPlayer ? root.AddComponent<Player>() : root.AddComponent<Enemy>();
        // trailPrefab is the TrailRenderer of its own small prefab. initialSpeed has one entry per
        // mode, and the player's speeds are set higher than the enemies'.
        character.Set("trailPrefab", Engine.Prefab(() => new GameObject("Trail")).AddComponent<TrailRenderer>())
            .Set("initialSpeed", isPlayer ? new List<float> { 5f, 6f, 5f } : new List<float> { 2.5f, 2.5f, 2.5f }).Set("trailLocation", Obj("TrailLocation", t, new Vector3(0f, 0f, -0.5f)).transform)
            .Set("trailHeight", 0.01f).Set("grassCutFX", Obj("GrassCutFX", t).AddComponent<ParticleSystem>()).Set("initialLevel", 1)
            .Set("scaleIncreasePerLevel", 0.3f).Set("massIncreasePerLevel", 1f).Set("speedIncreasePerLevel", new List<float> { 0.3f, 0.3f, 0.3f })
            .Set("uiOffsetYIncreasePerLevel", 0.3f).Set("uiOffsetZIncreasePerLevel", 0.1f).Set("uiOffsetScaleIncreasePerLevel", 0.1f)
            .Set("uiObject", ui).Set("nameText", Obj("NameText", ui.transform).AddComponent<TextMeshProUGUI>())
            .Set("crown", Obj("Crown", ui.transform, new Vector3(0f, 0.5f, 0f))).Set("mangleFXLocation", Obj("MangleFXLocation", t).transform)
            .Set("mangleFXPrefabs", fx).Set("dustFXPrefabs", fx).Set("renderersToDisableOnMowed", new List<Renderer> { body })
            .Set("frontCollider", Box(Obj("Front", t, new Vector3(0f, 0f, 0.5f)), Vector3.one, true)).Set("levelUIPrefab", levelUI);
        if (isPlayer)
        {
            // Player-only fields. The enemy instead gets the following and area settings in the
            // else branch.
            GameObject ghost = Obj("Ghost", t);
            ghost.SetActive(false);
            character.Set("floatyScore", FloatyPrefab("FloatyScore", 1.5f)).Set("floatyScoreSmall", FloatyPrefab("FloatyScoreSmall", 1f))
                .Set("floatyScorePosition", Obj("FloatyScorePosition", t, new Vector3(0f, 2f, 0f)).transform)
                .Set("floatyScoreArea", Mesh(Obj("FloatyScoreArea", t, new Vector3(0f, 2f, 0f)), new Vector3(3f, 1f, 0.1f)))
                .Set("ghostModel", ghost).Set("progressFill", Obj("progressFill", progressBar.transform).AddComponent<Image>())
                .Set("levelToStopShowingGrassScore", 2);
        }
        else
        {
            character.Set("maxTimeFollowingCharacter", 6f).Set("levelCapToFollowCharacter", 10)
                .Set("probabilityToFollowCharacter", 0.5f).Set("levelCapToStayInnerArea", 2);
        }
        return prefab;
    });

    // A full map: ground, spawn groups, areas, two gardens, pick-ups of every level, walls, something between camera and player, a terrain.
    private static void Map(int index)
    {
        // The size is read as a float, so halves and fractions of it, such as size / 2 or size *
        // 0.9, are exact for both sizes.
        float size = MapSizes[index];
        // Seeded by index + 1, so each map gets the same pick-up layout on every load, and the two
        // maps differ from each other.
        System.Random random = new System.Random(index + 1);
        GameObject camera = Obj("Camera", null, new Vector3(0f, 14f, -10f));
        // The camera sits 14 up and 10 back, tilted 55 degrees down toward the origin.
        camera.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        camera.AddComponent<Camera>();
        GameObject mapObject = Obj("Map");
        Transform m = mapObject.transform;
        MeshRenderer inner = Mesh(Obj("InnerArea", m), new Vector3(size / 2f, 1f, size / 2f));
        MeshRenderer outer = Mesh(Obj("OuterArea", m), new Vector3(size * 0.9f, 1f, size * 0.9f));
        // Inner and outer area renderers only mark bounds (half and 0.9 of the ground side) and
        // are never drawn.
        inner.enabled = outer.enabled = false;
        // 24 points in two rows of 12, spaced 8 apart along x and 6 apart along z. For example, i
        // = 0 gives (-44, 0, -20), i = 11 gives (44, 0, -20) and i = 12 gives (-44, 0, -26). All
        // three modes get these same points.
        List<Vector3> spawns = Enumerable.Range(0, 24).Select(i => new Vector3(-44f + 8f * (i % 12), 0f, -20f - 6f * (i / 12))).ToList();
        Add<Scene>(new GameObject("Scene"), "gameCamera", Add<GameCamera>(camera, "amountToZoomOutPerLevel", 2f),
            "map", Add<Map>(mapObject, "mapMesh", Mesh(Obj("Ground", m, new Vector3(0f, -0.5f, 0f)), new Vector3(size, 0.1f, size)),
                "spawnLocations", new[] { "Classic", "Solo", "Battle" }.Select(mode => SpawnGroup(mode, m, spawns)).ToList(),
                "innerAreas", new List<Renderer> { inner }, "outerAreas", new List<Renderer> { outer },
                "trailColour", TrailColours[index], "grassCutFXColour", Rgb(0x558B2F)),
            "enemiesContainer", new GameObject("Enemies"), "levelUIPrefab", levelUI, "debugShowLevels", debug);

        for (int g = 0; g < 2; g++)
        {
            // x = (g - 0.5) * size / 2 places the two gardens side by side. For size 120 they sit
            // at x = -30 and 30, each 60 wide and 120 deep, together covering the ground. Each
            // garden has a trigger box 1 high.
            GameObject garden = Obj("Garden" + (g + 1), null, new Vector3((g - 0.5f) * size / 2f, 0f, 0f));
            Mesh(garden, new Vector3(size / 2f, 0.2f, size));
            Box(garden, new Vector3(size / 2f, 1f, size), true);
            Add<Garden2>(garden, "trailPrefab", trailPiece, "trailContainer", Obj("Trails", garden.transform).transform);
        }

        string[] kinds = { "Flower", "Bush", "Bench", "Tree", "Shed" };
        // A grid every 10 units, starting 5 in from the edge. For size 120, x runs -55, -45, ...,
        // 55: 12 columns and 12 rows, so 144 cells before skips. random.Next(-2, 3) shifts each
        // point by -2 to 2, because the upper bound is exclusive.
        for (float x = -size / 2f + 5f; x < size / 2f; x += 10f)
        {
            for (float z = -size / 2f + 5f; z < size / 2f; z += 10f)
            {
                Vector3 at = new Vector3(x + random.Next(-2, 3), 0f, z + random.Next(-2, 3));
                // Cells within 5 units of any spawn point are skipped, so no pick-up starts on top
                // of a character.
                if (spawns.Any(s => Vector3.Distance(s, at) < 5f))
                {
                    continue;
                }
                int roll = random.Next(100);
                // roll is 0 to 99: 0–49 gives level 1 (50%), 50–71 level 2 (22%), 72–86 level 3
                // (15%), 87–94 level 4 (8%) and 95–99 level 5 (5%). The kind follows from the
                // level.
                int level = roll < 50 ? 1 : roll < 72 ? 2 : roll < 87 ? 3 : roll < 95 ? 4 : 5;
                PickUp(kinds[level - 1], level, at);
            }
        }
        // Level 1 to the top level at least once each.
        for (int level = 1; level <= kinds.Length; level++)
        {
            // A row just inside the far edge, level L at x = -size/2 + 4 + 3L and z = size/2 - 3.
            // For size 120, level 1 is at (-53, 57) and level 5 at (-41, 57).
            PickUp(kinds[level - 1], level, new Vector3(-size / 2f + 4f + 3f * level, 0f, size / 2f - 3f));
        }

        // Walls on the obstacle layer turn the enemies back at the edges.
        for (int side = 0; side < 4; side++)
        {
            // Rotating forward by 0, 90, 180 and 270 degrees gives normals +z, +x, -z and -x. Each
            // wall is centred 1 unit beyond that edge.
            Vector3 normal = Quaternion.Euler(0f, 90f * side, 0f) * Vector3.forward;
            GameObject wall = Obj("Wall", null, normal * (size / 2f + 1f));
            wall.layer = 13;
            // Even sides face along z, so their wall runs along x, and odd sides the reverse. The
            // extra 4 in length makes neighbouring walls overlap at the corners.
            Vector3 extent = side % 2 == 0 ? new Vector3(size + 4f, 2f, 2f) : new Vector3(2f, 2f, size + 4f);
            Mesh(wall, extent);
            Box(wall, extent);
        }

        // Tree tops over the spawn rows, between the camera and the player.
        GameObject canopy = Obj("Canopy", null, new Vector3(0f, 7f, -28f));
        canopy.layer = 11;
        Mesh(canopy, new Vector3(size, 1f, 8f), Rgb(0x2E7D32));
        Box(canopy, new Vector3(size, 1f, 8f));

        // The terrain's origin is its corner, so placing it at (-size/2, -size/2) centres its size
        // × size area on the ground.
        GameObject terrain = Obj("Terrain", null, new Vector3(-size / 2f, -0.5f, -size / 2f));
        terrain.AddComponent<Terrain>().terrainData = Engine.TerrainData(64, 2, new Vector3(size, 10f, size));
        terrain.AddComponent<Garden>();
    }

    private static GameObject SpawnGroup(string mode, Transform map, List<Vector3> spawns)
    {
        GameObject group = Obj(mode + "Spawns", map);
        // One child named "Spawn" per point, at the same local positions for each mode's group.
        spawns.ForEach(s => Obj("Spawn", group.transform, s));
        return group;
    }

    private static void PickUp(string kind, int level, Vector3 at)
    {
        GameObject pickUp = Obj(kind, null, at);
        pickUp.layer = 26;
        // Side grows by 0.5 per level: level 1 is 0.4, level 3 is 1.4, level 5 is 2.4.
        Vector3 size = Vector3.one * (0.4f + 0.5f * (level - 1));
        Mesh(pickUp, size, Rgb(0xE91E63), Rgb(0x4CAF50));
        // Every pick-up gets a trigger box. Level 2 and up also get a solid box, while level 1
        // instead gets a "Petals" particle child.
        Box(pickUp, size, true);
        if (level >= 2)
        {
            Box(pickUp, size);
        }
        else
        {
            Obj("Petals", pickUp.transform).AddComponent<ParticleSystem>();
        }
        // childrenContainers starts as an empty list.
        Add<PickUp>(pickUp, "level", level, "childrenContainers", new List<GameObject>());
    }

    // The small map behind the main screen.
    private static void Home(int index)
    {
        // The home map has a closer, shallower camera and a 10 × 10 ground. Its spawn and area
        // lists are empty, and unlike Map it adds no Scene, walls or pick-ups.
        GameObject camera = Obj("Camera", null, new Vector3(0f, 4f, -6f));
        camera.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
        camera.AddComponent<Camera>();
        GameObject home = Obj("Map");
        Add<Map>(home, "mapMesh", Mesh(Obj("Ground", home.transform, new Vector3(0f, -0.5f, 0f)), new Vector3(10f, 0.1f, 10f)),
            "spawnLocations", new List<GameObject>(), "innerAreas", new List<Renderer>(), "outerAreas", new List<Renderer>(),
            "trailColour", TrailColours[index], "grassCutFXColour", Rgb(0x558B2F));
    }
}
