/*
 * Drives the campaign code through the simulated engine loop. It covers the campaign menu's
 * progress and lock display, starting a chosen level until its scene loads and its armies spawn,
 * and trigger-driven objectives ending in victory or defeat. It also covers edit-mode markers that
 * write moves back and save settings to a mod file. The constructor resets shared static state and
 * routes every drawn GUI label into a list, so tests can assert on on-screen text. Helpers build a
 * campaign whose first level alone is unlocked, a trigger whose every condition and result is
 * non-null, a level under a tagged main camera, and a menu wired to placeholder UI. Level
 * completion is read back from PlayerPrefs keys of the form "<campaign>levelunlocked <index>".
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CampaignTests : TestBase, System.IDisposable
{
    /// <summary>
    /// Holds every text passed to GUI.Drawn, in draw order, for the lifetime of one test;
    /// assertions only check membership, and the win test clears it before checking the stats
    /// screen.
    /// </summary>
    readonly List<string> labels = new List<string>();

    public CampaignTests()
    {
        // The rectangle argument is ignored; only the drawn text matters to the assertions.
        GUI.Drawn = (r, t) => labels.Add(t);
        // These statics outlive a test instance, so nulling them keeps triggers, streamed prefabs
        // and teams from an earlier test out of this one.
        CampaignLevel.allTriggers = null;
        CampaignLevel.streamedPrefabs = null;
        ThreadManager.Teams = null;
        // MenuOpen has a non-public setter, so it is reached by reflection with
        // GetSetMethod(true); the null target works because the property is static.
        typeof(MenuManager).GetProperty("MenuOpen").GetSetMethod(true).Invoke(null, new object[] { false });
    }

    // A test's teams stand in for a battle's, which its ThreadManager clears when it ends.
    void System.IDisposable.Dispose()
    {
        // The unqualified call resolves to the base TestBase.Dispose, not back into this explicit
        // interface method, so it does not recurse; teams are cleared after the base cleanup.
        Dispose();
        ThreadManager.Teams = null;
    }

    /// <summary>
    /// Builds a bare UI component on its own RectTransform object. Buttons also get a Text on the
    /// same object, because the menu tests read a campaign button's label through
    /// GetComponent&lt;Text&gt;().
    /// </summary>
    static T Ui<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (typeof(T) == typeof(Button))
        {
            go.AddComponent<Text>();
        }
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Each mission becomes a child CampaignLevel whose scene is the mission name plus "Map" and
    /// whose single objective is "Win &lt;mission&gt;". For example, "Siege" loads "SiegeMap" and
    /// lists "-Win Siege". At least one mission is required, since Levels[0] is marked as the only
    /// level unlocked by default.
    /// </summary>
    static CampaignFull Campaign(string name, params string[] missions)
    {
        var c = EngineLoop.NewPrefab(name).AddComponent<CampaignFull>();
        c.CampaignName = name;
        c.Levels = new List<CampaignLevel>();
        foreach (var m in missions)
        {
            var l = EngineLoop.NewPrefab(m, c.transform).AddComponent<CampaignLevel>();
            l.MissionName = m;
            l.SceneName = m + "Map";
            l.Objectives.Add(new CampaignLevel.Objective { ObjectiveName = "Win " + m });
            c.Levels.Add(l);
        }
        c.Levels[0].UnlockedByDefault = true;
        return c;
    }

    /// <summary>
    /// Every condition and every result array or list starts as an empty instance, so a test only
    /// overwrites the parts it uses and everything else stays non-null.
    /// </summary>
    static CampaignLevel.Trigger Trigger()
    {
        var t = new CampaignLevel.Trigger
        {
            OnTeamWon = new CampaignLevel.OnTeamWon(), OnArmyLoss = new CampaignLevel.OnArmyDeath(),
            OnTeamDeathCount = new CampaignLevel.OnTeamDeathCount(), OnPlayerCharacterDeath = new CampaignLevel.PlayerDie(),
            OnTriggerEnter = new CampaignLevel.ObjectEnter(), OnTimerComplete = new CampaignLevel.OnTimer(),
            OnPointsComplete = new CampaignLevel.OnPointsComplete(),
            ResultOutcome = new CampaignLevel.TriggerResult
            {
                ArmiesOrderChange = new CampaignLevel.OrderArmy[0], SpawnObjects = new CampaignLevel.SpawnObject[0],
                ToggleEnabled = new GameObject[0], AddPoints = new List<CampaignLevel.AddPoints>(),
                TriggersChange = new List<CampaignLevel.TriggerDisable>(), SpawnUnits = new List<CampaignLevel.SpawnAi>(),
                changeTeamDeathCountTrigger = new CampaignLevel.ChangeTeamDeathCountTrigger(),
                AddNewUnitsToSpawner = new CampaignLevel.AddToUnitSpawn(), TextPrompt = new CampaignLevel.TextPromp(),
                SpawnProjectiles = new CampaignLevel.ProjectileSpawner[0], SpawnAirstrikes = new CinematicProjectile[0]
            }
        };
        return t;
    }

    static Camera MainCamera()
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        // The MainCamera tag is what lets Camera.main find this camera, which the area-trigger
        // test later moves.
        cam.tag = "MainCamera";
        return cam;
    }

    /// <summary>
    /// Creates a main camera, then a level built inside EngineLoop.Build with MyLevel 1 in a
    /// one-mission "Birds" campaign. Triggers keep the order given, so their indices in AllTriggers
    /// are what TriggerPointsIndex and TriggerOpenIndex refer to elsewhere.
    /// </summary>
    CampaignLevel Level(params CampaignLevel.Trigger[] triggers)
    {
        MainCamera();
        CampaignLevel level = null;
        EngineLoop.Build(() =>
        {
            level = new GameObject("Level").AddComponent<CampaignLevel>();
            level.ParentCampaign = Campaign("Birds", "Ambush");
            level.MyLevel = 1;
            level.AllTriggers.AddRange(triggers);
        });
        return level;
    }

    /// <summary>
    /// The menu starts with a single campaign button as a template, three level buttons and two
    /// objective texts. One frame is run so the menu builds its buttons before the caller asserts,
    /// and the later check that there are two campaign buttons shows the menu adds one per
    /// campaign.
    /// </summary>
    static CampaignMenu Menu(params CampaignFull[] campaigns)
    {
        CampaignMenu menu = null;
        EngineLoop.Build(() =>
        {
            menu = new GameObject("Campaigns").AddComponent<CampaignMenu>();
            var first = Ui<Button>("Campaign");
            first.transform.SetParent(menu.transform);
            menu.AllMainCampaigns = new List<CampaignFull>(campaigns);
            menu.CampaignSelect = new List<Button> { first };
            menu.LevelSelect = new[] { Ui<Button>("L1"), Ui<Button>("L2"), Ui<Button>("L3") };
            menu.MissionTitle = Ui<Text>("Title");
            menu.Progress = Ui<Text>("Progress");
            menu.Map = Ui<Text>("Map");
            menu.FullDescription = Ui<Text>("Desc");
            menu.Genre = Ui<Text>("Genre");
            menu.MissionDescription = Ui<Text>("MDesc");
            menu.Objectives = new List<Text> { Ui<Text>("O1"), Ui<Text>("O2") };
            menu.BattmeMen = EngineLoop.NewPrefab("BattleMenu").AddComponent<BattleMenu>();
        });
        EngineLoop.Run(1);
        return menu;
    }

    [Fact]
    public void MenuShowsProgressAndLocksThenStartsTheChosenLevelWhoseArmiesSpawnInTheBattle()
    {
        // Recording Birds level 0 as done makes progress read 1/3 and leaves the first two level
        // buttons interactable while the third stays locked.
        PlayerPrefs.SetInt("Birdslevelunlocked 0", 1);
        var birds = Campaign("Birds", "Ambush", "Siege", "Last Stand");
        var goblins = Campaign("Goblins", "Raid");
        var menu = Menu(birds, goblins);
        Assert.Equal("Goblins", menu.CampaignSelect[1].GetComponent<Text>().text);
        Assert.Equal("Levels Completed: 1/3", menu.Progress.text);
        Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(menu.LevelSelect, b => b.interactable));
        menu.ChangeLevel(1);
        Assert.Equal("Mission: Siege", menu.MissionTitle.text);
        Assert.Equal("-Win Siege", menu.Objectives[0].text);
        // Siege has one objective, so the second objective slot is blanked rather than keeping
        // stale text.
        Assert.Equal("", menu.Objectives[1].text);

        // Disabling and re-enabling the menu re-runs its enable path; the count check shows
        // campaign buttons are not added a second time.
        menu.gameObject.SetActive(false);
        menu.gameObject.SetActive(true);
        Assert.Equal(2, menu.CampaignSelect.Count);
        menu.ChangeCampaign(menu.CampaignSelect[1]);
        Assert.Equal("Levels Completed: 0/1", menu.Progress.text);
        // Goblins has one mission, so the second level button is hidden, not just made
        // non-interactable.
        Assert.False(menu.LevelSelect[1].gameObject.activeSelf);
        // Switching back to Birds and choosing index 1 makes Siege the level that StartCampaign
        // will load.
        menu.ChangeCampaign(menu.CampaignSelect[0]);
        menu.ChangeLevel(1);

        // Orcs on team 1 (6 units) and Knights on team 0 (4 units) together give the 10 GPU agents
        // asserted after loading. Their order sets the team order [1, 0], and Knights' Orders 1 is
        // checked as HoldPosition.
        birds.Levels[1].ArmiesToSpawn.Add(new BattleMenu.ArmySpawnSettings { ArmyTospawn = BattleScene.ArmyPrefab("Orcs"), Team = 1, Amount = 6, Spacing = 2, RankShape = 1, WorldPosition = new Vector3(500, 0, 560) });
        birds.Levels[1].ArmiesToSpawn.Add(new BattleMenu.ArmySpawnSettings { ArmyTospawn = BattleScene.ArmyPrefab("Knights"), Team = 0, Amount = 4, Spacing = 2, RankShape = 1, WorldPosition = new Vector3(480, 0, 450), Orders = 1 });
        var reinforce = Trigger();
        // A 0.1 second timer that is already started, so it fires soon after the level's triggers
        // go live.
        reinforce.OnTimerComplete = new CampaignLevel.OnTimer { Enabled = true, TimerStarted = true, TimeRequired = 0.1f };
        // Spawns SpawnAmount 2 at the level's own transform from armies 0 and 1; the reflection
        // check later expects one unit per listed army.
        reinforce.ResultOutcome.SpawnUnits.Add(new CampaignLevel.SpawnAi { SpawnLocations = new List<Transform> { birds.Levels[1].transform }, Armies = new List<int> { 0, 1 }, SpawnAmount = 2 });
        birds.Levels[1].AllTriggers.Add(reinforce);
        // Ambush gets the same armies plus an empty trigger and an army-enter trigger, so the
        // replay at the end starts Ambush with triggers of its own.
        birds.Levels[0].ArmiesToSpawn.AddRange(birds.Levels[1].ArmiesToSpawn);
        var enter = Trigger();
        enter.OnTriggerEnter = new CampaignLevel.ObjectEnter { Enable = true, ArmyEnter = true, AreaRadius = 10 };
        birds.Levels[0].AllTriggers.AddRange(new[] { Trigger(), enter });
        // The scene name matches Siege's SceneName, so StartCampaign's async load resolves to a
        // battle scene built by BattleScene.Build.
        SceneManager.RegisterScene("SiegeMap", BattleScene.Build);
        menu.StartCampaign();
        EngineLoop.Run(20);
        Assert.True(menu.BattmeMen.asyncLoad.isDone);
        Assert.Equal("SiegeMap", SceneManager.GetActiveScene().name);
        var level = Object.FindObjectOfType<CampaignLevel>();
        Assert.Equal("Siege", level.MissionName);
        string saved = level.Serialize();
        // The parent campaign is written as its GameObject instance ID inside a field-name/value
        // pair.
        Assert.Contains("\"ParentCampaign\",\"fieldValue\":\"" + level.ParentCampaign.gameObject.GetInstanceID() + "\"", saved);
        level.MyLevel = 7;
        // Deserializing the saved text restores MyLevel from 7 back to 1, Siege's index in the
        // campaign.
        level.Deserialize(saved);
        Assert.Equal(1, level.MyLevel);
        Assert.True(CampaignLevel.CampaignActive);
        var knights = level.ArmiesToSpawn[1].ArmyEdit;
        Assert.Same(level.transform, knights.transform.parent);
        Assert.True(knights.HoldPosition);
        Assert.Equal(new[] { 1, 0 }, ThreadManager.Teams.ConvertAll(t => t.TeamNumber));
        Assert.Equal(10, Army.AllGpuAi.Count);
        Assert.DoesNotContain(Errors, e => e.Contains("Campaign") || e.Contains("FlyCam") || e.Contains("Army"));

        // Once the second level's triggers are live (past 25 frames), its spawner sends one unit from each listed army,
        // and replaying the first level starts from its own.
        EngineLoop.Run(20);
        // CurrentSpawnInactive is a private instance field, so it is read through reflection with
        // NonPublic | Instance flags.
        var spawned = typeof(Army).GetField("CurrentSpawnInactive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Equal(new object[] { 1, 1 }, level.ArmiesToSpawn.ConvertAll(a => spawned.GetValue(a.ArmyEdit)));
        // A fresh menu starts on Birds' first level, so this run loads AmbushMap and leaves an
        // Ambush level in the scene.
        menu = Menu(birds);
        SceneManager.RegisterScene("AmbushMap", BattleScene.Build);
        menu.StartCampaign();
        EngineLoop.Run(60);
        Assert.Equal("Ambush", Object.FindObjectOfType<CampaignLevel>().MissionName);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TimerAndAreaTriggersCompleteObjectivesWinShowStatsAndUnlockTheNextLevel()
    {
        var timer = Trigger();
        // With FrameStep set to 0.1, this 1 second timer needs about 10 frames once triggers are
        // live past frame 25. It is therefore still counting after 20 frames but done by 40.
        timer.OnTimerComplete = new CampaignLevel.OnTimer { Enabled = true, TimerStarted = true, TimeRequired = 1, displayCountdown = true, TextDisplay = "Hold:" };
        timer.ResultOutcome.TextPrompt = new CampaignLevel.TextPromp { text = "Reinforcements!", ShowFor = 1 };
        var hill = Trigger();
        hill.TriggerPosition = new Vector3(100, 0, 0);
        // The hill reacts to the camera within radius 10 of (100, 0, 0) and completes objective 1
        // ("Hill"). It adds 5 points to the trigger at index 2, which is the score trigger.
        hill.OnTriggerEnter = new CampaignLevel.ObjectEnter { Enable = true, Camera = true, AreaRadius = 10, ShowScreenWaypoint = true };
        hill.ResultOutcome.ObjectiveToAffect = 1;
        hill.ResultOutcome.AddPoints.Add(new CampaignLevel.AddPoints { PointsToAdd = 5, TriggerPointsIndex = 2 });
        var score = Trigger();
        // RequiredPoints 99 is never reached, so the score trigger only displays its running total
        // and ends at 5 from the hill.
        score.OnPointsComplete = new CampaignLevel.OnPointsComplete { Enable = true, RequiredPoints = 99, DisplayPoints = true, PointHeader = "Gold:" };
        var level = Level(timer, hill, score);
        // With linear instructions, the "V" screen waypoint for the hill is drawn only after the
        // first objective is done, as the 20- and 40-frame checks show.
        level.ShowLinearObjectiveInstructions = true;
        // Each objective needs one point, so the timer completes "Hold" and the hill completes
        // "Hill", and both are needed for victory.
        level.Objectives.Add(new CampaignLevel.Objective { ObjectiveName = "Hold", ObjectivePointsRequired = 1 });
        level.Objectives.Add(new CampaignLevel.Objective { ObjectiveName = "Hill", ObjectivePointsRequired = 1 });
        var gate = new GameObject("gate").AddComponent<GateOpen>();
        // Index 1 is the hill trigger, so the gate rises and its wall is disabled only when the
        // hill completes.
        gate.TriggerOpenIndex = 1;
        gate.Obstacle = new GameObject("wall");
        EngineLoop.FrameStep = 0.1f;

        EngineLoop.Run(20);
        Assert.Contains("Hold: 1", labels);
        Assert.Contains("Gold: 0", labels);
        Assert.DoesNotContain("V", labels);
        EngineLoop.Run(20);
        Assert.True(timer.TriggerDone);
        Assert.True(level.Objectives[0].IsComplete);
        Assert.Contains("Reinforcements!", labels);
        Assert.False(level.victory);
        Assert.False(hill.TriggerDone);
        Assert.Contains("V", labels);

        // (95, 0, 0) is 5 units from the hill at (100, 0, 0), inside its radius of 10.
        Camera.main.transform.position = new Vector3(95, 0, 0);
        EngineLoop.Run(15);
        Assert.True(level.victory);
        Assert.Equal(5, score.OnPointsComplete.CurrentPoints);
        // Winning a level with MyLevel 1 records key index 1 as done, the same key the defeat test
        // expects to stay 0.
        Assert.Equal(1, PlayerPrefs.GetInt("Birdslevelunlocked 1"));
        Assert.Contains("Victory!", labels);
        Assert.Contains("Objective Complete: Hold", labels);
        Assert.True(gate.transform.position.y > 1);
        Assert.False(gate.Obstacle.activeSelf);
        labels.Clear();
        EngineLoop.Run(40);
        // The test expects timeScale to drop to 0.1 and a stats screen with both objectives to
        // appear after victory.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Contains("Stats", labels);
        Assert.Contains("Objectives Completed: 2/2", labels);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TeamDeathCountCountsOnlyNewDeathsOfThatTeamBeforeDefeat()
    {
        // Both teams start with 4 losses before the level goes live, and the trigger is expected
        // to count only losses added after that.
        var enemy = new ThreadManager.Team { TeamNumber = 1, TotalLost = 4 };
        var player = new ThreadManager.Team { TeamNumber = 0, TotalLost = 4 };
        ThreadManager.Teams = new List<ThreadManager.Team> { enemy, player };
        var loss = Trigger();
        // One new death of team 0 fails the mission; ObjectivePointsAdd 0 keeps the fail from also
        // scoring the objective.
        loss.OnTeamDeathCount = new CampaignLevel.OnTeamDeathCount { Enable = true, TeamNumber = 0, DeathAmount = 1 };
        loss.ResultOutcome.MissionFail = true;
        loss.ResultOutcome.ObjectivePointsAdd = 0;
        var level = Level(loss);
        level.Objectives.Add(new CampaignLevel.Objective { ObjectiveName = "Survive" });
        // Running 30 frames lets the triggers go live, past 25 frames, with the initial losses
        // already in place.
        EngineLoop.Run(30);
        Assert.False(level.defeat);
        // Enemy losses rise 4 to 9, yet the team 0 trigger must not fire.
        enemy.TotalLost = 9;
        EngineLoop.Run(2);
        Assert.False(level.defeat);
        // Player losses rise 4 to 5, one new death, which meets DeathAmount 1 and causes defeat.
        player.TotalLost = 5;
        EngineLoop.Run(2);
        Assert.True(level.defeat);
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Contains("Defeat!", labels);
        Assert.Equal(0, PlayerPrefs.GetInt("Birdslevelunlocked 1"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ReopenedEditSceneKeepsOneLinkedMarkerPerSpawn()
    {
        var drop = Trigger();
        drop.ResultOutcome.SpawnObjects = new[]
        {
            new CampaignLevel.SpawnObject { PrefabName = "Tower", Position = new Vector3(3, 0, 3), TransArray = new List<Transform>(),
                Positions = new List<Vector3>(), Rotations = new List<Quaternion>() }
        };
        // In edit mode each EditStep runs the editor-side update; two steps are used so the level
        // builds its trigger and spawn markers.
        EngineLoop.EditMode = true;
        var level = new GameObject("Level").AddComponent<CampaignLevel>();
        level.AllTriggers.Add(drop);
        level.EditCampaign = true;
        EngineLoop.EditStep();
        EngineLoop.EditStep();
        // Reopening the saved scene: a serialized copy of the level with its trigger objects and markers.
        var copy = Object.Instantiate(level.gameObject).GetComponent<CampaignLevel>();
        Object.DestroyImmediate(level.gameObject);
        EngineLoop.EditStep();
        EngineLoop.EditStep();
        var trig = copy.AllTriggers[0].TriggerEdit;
        // After two more edit steps the copy's trigger marker holds exactly one spawn marker, not
        // the copied one plus a rebuilt one.
        Assert.Equal(1, trig.childCount);
        trig.GetChild(0).position = new Vector3(8, 0, 2);
        EngineLoop.EditStep();
        // Moving that single marker writes its position back into the spawn's Position, showing it
        // is linked to the data.
        Assert.Equal(new Vector3(8, 0, 2), copy.AllTriggers[0].ResultOutcome.SpawnObjects[0].Position);
    }

    [Fact]
    public void EditModeBuildsMarkersWritesMovesBackAndSavesSettingsToAModFile()
    {
        // The mod file is written under Application.dataPath, so pointing it at the test directory
        // is where "ambush.txt" is expected.
        Application.dataPath = Dir;
        EngineLoop.RegisterAsset("Tower", EngineLoop.NewPrefab("Tower"));
        var army = EngineLoop.NewPrefab("Knights").AddComponent<Army>();
        var drop = Trigger();
        var a = new GameObject("spotA").transform;
        var b = new GameObject("spotB").transform;
        drop.ResultOutcome.SpawnObjects = new[]
        {
            new CampaignLevel.SpawnObject { PrefabName = "Tower", Position = new Vector3(3, 0, 3), TransArray = new List<Transform> { a, b },
                Positions = new List<Vector3>(), Rotations = new List<Quaternion>() }
        };
        EngineLoop.EditMode = true;
        var level = new GameObject("Level").AddComponent<CampaignLevel>();
        level.AllTriggers.Add(drop);
        // Orders 2 is checked as HoldGuard on the edit army, and the count 50 as its ArmyCount.
        level.ArmiesToSpawn.Add(new BattleMenu.ArmySpawnSettings { ArmyTospawn = army, Amount = 50, Team = 1, WorldPosition = new Vector3(10, 0, 10), Orders = 2 });
        level.Prefabs.Add(new CampaignLevel.StreamedPrefab { PrefabName = "Tower", Position = new Vector3(1, 2, 3), Scale = Vector3.one });
        level.EditCampaign = true;
        EngineLoop.EditStep();
        EngineLoop.EditStep();

        var edit = level.ArmiesToSpawn[0].ArmyEdit;
        Assert.Equal(50, edit.ArmyCount);
        Assert.True(edit.HoldGuard);
        Assert.Same(level.transform, drop.TriggerEdit.parent);
        Assert.Equal(new Vector3(3, 0, 3), drop.ResultOutcome.SpawnObjects[0].CopyTransform.position);
        Assert.Equal(new Vector3(1, 2, 3), level.Prefabs[0].prefabEdit.position);

        edit.transform.position = new Vector3(20, 0, 5);
        edit.ArmyCount = 80;
        drop.TriggerEdit.position = new Vector3(7, 0, 7);
        level.Prefabs[0].prefabEdit.position = new Vector3(4, 0, 4);
        // Spot a moves to (9, 0, 1) while b stays at the origin, so the written-back Positions
        // list is [(9, 0, 1), zero].
        a.position = new Vector3(9, 0, 1);
        EngineLoop.EditStep();
        Assert.Equal(new Vector3(20, 0, 5), level.ArmiesToSpawn[0].WorldPosition);
        Assert.Equal(80, level.ArmiesToSpawn[0].Amount);
        // Orders is not edited through the marker and keeps its value of 2.
        Assert.Equal(2, level.ArmiesToSpawn[0].Orders);
        Assert.Equal(new Vector3(7, 0, 7), drop.TriggerPosition);
        Assert.Equal(new Vector3(4, 0, 4), level.Prefabs[0].Position);
        Assert.Equal(new List<Vector3> { new Vector3(9, 0, 1), Vector3.zero }, drop.ResultOutcome.SpawnObjects[0].Positions);

        level.EditCampaign = false;
        // Turning editing off destroys the army marker and every other child the level made,
        // leaving no children.
        EngineLoop.EditStep();
        Assert.True(edit == null);
        Assert.Equal(0, level.transform.childCount);

        level.ModName = "ambush";
        level.playerSettings.PlayerTeam = 2;
        level.playerSettings.RtsOnly = true;
        level.SaveToModFile = true;
        EngineLoop.EditStep();
        Assert.True(File.Exists(Path.Combine(Dir, "ambush.txt")));
        // Replacing the settings with defaults before loading proves that PlayerTeam 2 and RtsOnly
        // come from the file.
        level.playerSettings = new CampaignLevel.PlayerSettings();
        level.LoadModFile = true;
        EngineLoop.EditStep();
        Assert.Equal(2, level.playerSettings.PlayerTeam);
        Assert.True(level.playerSettings.RtsOnly);
        Assert.Empty(Errors);
    }
}
