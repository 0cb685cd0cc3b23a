/*
 * Drives the battle scene through the engine loop: StartBattle puts the menu rows into the static
 * BattleMenu.ArmiesToSpawn list, registers the battle and menu scenes, loads the battle and runs
 * 20 frames before any assertion. Work the GPU would do is imitated by writing into
 * Army.KillCounts through GpuCounts and by reading unit records back from Army.AllAi through
 * Units. Input goes through Input.SetKey and SetMousePosition with explicit frame steps, so the
 * order of setting, stepping and releasing in each test decides what the game sees. Results are
 * read from static state on ThreadManager, FlyCam, NavGrid and PhysicsEvent, and from PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The battle map ("DesertMap") started from the menu's army list: spawning, scores, RTS orders, god powers, leaving.
public class BattleTests : TestBase
{
    /// <summary>
    /// Spacing 2 and RankShape 1 are fixed for every row; the rank positions checked in the first
    /// test rely on that spacing of 2, and the world height is always 0.
    /// </summary>
    static BattleMenu.ArmySpawnSettings Row(Army prefab, int team, int amount, float x, float z)
    {
        return new BattleMenu.ArmySpawnSettings { ArmyTospawn = prefab, Team = team, Amount = amount, Spacing = 2, RankShape = 1, WorldPosition = new Vector3(x, 0, z) };
    }

    /// <summary>
    /// The row list is assigned before LoadScene so the battle scene finds it; the menu scene is
    /// registered too because QuitToMenu loads MenuMain from inside the battle.
    /// </summary>
    static void StartBattle(params BattleMenu.ArmySpawnSettings[] rows)
    {
        BattleMenu.ArmiesToSpawn = rows.ToList();
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.LoadScene("DesertMap");
        EngineLoop.Run(20);
    }

    /// <summary>
    /// The key is down for exactly one engine step and up for the two steps after it, so code that
    /// polls the key sees a single press and then has frames to react.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Step();
        Input.SetKey(key, false);
        EngineLoop.Run(2);
    }

    // Writes counters into the shared count buffer the way the GPU kernels do, then lets the readback run.
    static void GpuCounts(params (int slot, int value)[] counts)
    {
        // The whole buffer is read first so slots not named keep their current values; after the
        // write, two frames run so the game's readback reaches the armies.
        var data = new int[500];
        Army.KillCounts.GetData(data);
        foreach (var c in counts)
        {
            data[c.slot] = c.value;
        }
        Army.KillCounts.SetData(data);
        EngineLoop.Run(2);
    }

    static Army.GPUAi[] Units()
    {
        // The array is sized from AllGpuAi.Count, so GetData copies one record per spawned unit.
        var ai = new Army.GPUAi[Army.AllGpuAi.Count];
        Army.AllAi.GetData(ai);
        return ai;
    }

    [Fact]
    public void ArmiesSpawnInRanksAndTheScoresNameTheWinner()
    {
        StartBattle(Row(BattleScene.ArmyPrefab("Archers"), 1, 4, 500, 550), Row(BattleScene.ArmyPrefab("Spearmen"), 0, 9, 500, 450));
        // The battle camera's lighting composite runs as the camera renders: the sun and fog reach its passes.
        var fx = Camera.main.GetComponent<UEBSTwoLighting>();
        Assert.Equal(-fx.Sun.transform.forward, (Vector3)fx.ApplyLight.GetVector("SunDir"));
        Assert.InRange(fx.FogMult, 1f, 1.4f);
        Assert.Equal(fx.FogMult, Shader.GetGlobalFloat("fogmlt"));
        var armies = ThreadManager.AllArmies;
        var spear = armies.Single(a => a.Team == 0);
        var archers = armies.Single(a => a.Team == 1);
        var units = Units();
        // Thirteen records: the 4 archers plus the 9 spearmen.
        Assert.Equal(13, units.Length);
        var ranks = units.Where(u => u.Army == spear.MyArmyIndex).ToArray();
        Assert.Equal(9, ranks.Length);
        // Units keep spawn order, so for i = 5 the expectation is x = 503 - 2 * 1 = 501 and
        // Position.y = 450 - 2 * 1 = 448, Position.y carrying the ground z; every unit starts at
        // Health 100.
        for (int i = 0; i < 9; i++)
        {
            // Three a row plus one (rows break past the lane count), spacing 2, jitter up to a quarter spacing.
            Assert.InRange(ranks[i].Position.x, 503 - 2 * (i % 4) - 0.5f, 503 - 2 * (i % 4) + 0.5f);
            Assert.InRange(ranks[i].Position.y, 450 - 2 * (i / 4) - 0.5f, 450 - 2 * (i / 4) + 0.5f);
            Assert.Equal(100, ranks[i].Health);
        }

        var drawn = new List<string>();
        GUI.Drawn = (r, t) => drawn.Add(t);
        // Kill counts sit at each army's index and the second counter at index + n; for the
        // spearmen, slot index gives TotalKills 4 and slot index + n gives Dead 7.
        int n = Army.GpuArmies.Count;
        GpuCounts((spear.MyArmyIndex, 4), (spear.MyArmyIndex + n, 7), (archers.MyArmyIndex, 2), (archers.MyArmyIndex + n, 1), (ThreadManager.LakeID, 460));
        Assert.Equal((4, 7), (spear.TotalKills, spear.Dead));
        // Display numbers are team + 1, so team 0's line shows its slot values 4 and 7.
        Assert.Contains("Team 1.  Total Kills: 4. Troops remaining: 7", drawn);
        Assert.Contains("Team 2.  Total Kills: 2. Troops remaining: 1", drawn);
        Assert.False(ThreadManager.BattleOver);

        // K starts the battle; until then BattleOver stays false even with counts present.
        Press(KeyCode.K);
        Assert.True(ThreadManager.StartBattle);
        drawn.Clear();
        // Zeroing the archers' second slot ends the battle in favour of the spearmen; team 0's
        // TotalLost of 2 matches the archers' kill slot.
        GpuCounts((archers.MyArmyIndex + n, 0));
        Assert.True(ThreadManager.BattleOver);
        Assert.Contains("Team 1 (Spearmen) Won!", drawn);
        Assert.Equal(2, ThreadManager.Teams.Single(t => t.TeamNumber == 0).TotalLost);
        // The lake's sound, on its own source, swells with the lake cells the GPU counted.
        EngineLoop.Run(60);
        Assert.InRange(Object.FindObjectOfType<ThreadManager>().Lake.volume, 0.2f, 0.231f);
    }

    [Fact]
    public void RtsBoxSelectShowsTheSelectionAndRightClickSendsThemToTheGround()
    {
        StartBattle(Row(BattleScene.ArmyPrefab("Spearmen"), 0, 9, 500, 450), Row(BattleScene.ArmyPrefab("Archers"), 1, 4, 500, 550));
        var fly = Object.FindObjectOfType<FlyCam>();
        // R switches the fly camera into RTS controls and keeps cinematic mode off.
        Press(KeyCode.R);
        Assert.True(fly.RtsControls);
        Assert.False(FlyCam.CinematicMode);
        // Placed above and behind the armies, pitched 50 degrees down, so both drag corners hit
        // the ground.
        Camera.main.transform.SetPositionAndRotation(new Vector3(500, 34, 380), Quaternion.Euler(50, 0, 0));

        // The drag takes three steps: press at (100, 100), move to (600, 400) while held, release;
        // the selection center must come within 1 unit of the midpoint of the ground hits under
        // the two corners.
        Input.SetMousePosition(new Vector3(100, 100, 0));
        Input.SetKey(KeyCode.Mouse0, true);
        EngineLoop.Step();
        Input.SetMousePosition(new Vector3(600, 400, 0));
        EngineLoop.Step();
        Input.SetKey(KeyCode.Mouse0, false);
        EngineLoop.Step();
        Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(100, 100, 0)), out var from);
        Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(600, 400, 0)), out var to);
        Assert.True(Vector3.Distance((from.point + to.point) / 2, FlyCam.SelectCenter) < 1f, FlyCam.SelectCenter + " " + from.point + to.point);

        // The selection kernel counts the units in the box and sums their health.
        GpuCounts((Army.AttackStateIndex + 1, 6), (Army.AvHpIndex, 6 * 75));
        Assert.True(fly.OrderMenu.gameObject.activeInHierarchy);
        Assert.Equal("Units Selected: 6", fly.SelectedAmountText.text);
        Assert.Equal("Average Health: 75", fly.AverageHpText.text);

        // A right-click at a third of the screen height moves the Target onto the ground hit
        // there, records the selection center as its LastPosition, and the target turns Active
        // within 40 frames.
        var screen = new Vector3(Screen.width / 2f, Screen.height / 3f, 0);
        Physics.Raycast(Camera.main.ScreenPointToRay(screen), out var ground);
        Input.SetMousePosition(screen);
        Press(KeyCode.Mouse1);
        var target = Object.FindObjectOfType<Target>();
        Assert.True(Vector3.Distance(ground.point, target.transform.position) < 1f);
        Assert.Same(target, NavGrid.TargetList[Target.LatestTarg]);
        Assert.Equal(FlyCam.SelectCenter, target.LastPosition);
        Assert.True(EngineLoop.RunUntil(() => target.Active, 40));

        // Each order colours its own button green and turns the one it replaces back to white.
        fly.Charge();
        Assert.Equal(Color.green, fly.RtsButtons.Charge.color);
        Assert.Equal(Color.white, fly.RtsButtons.Defend.color);
        fly.HoldGround();
        Assert.Equal((Color.green, Color.white), (fly.RtsButtons.HoldGround.color, fly.RtsButtons.Charge.color));
    }

    [Fact]
    public void GodPowersLandWhereTheViewRayHitsAndWaitForTheirCoolDown()
    {
        StartBattle(Row(BattleScene.ArmyPrefab("Spearmen"), 0, 4, 500, 450), Row(BattleScene.ArmyPrefab("Archers"), 1, 4, 500, 550));
        Press(KeyCode.Space);
        var cam = Camera.main.transform;
        // Alpha1 picks the first power, which the assertion expects to be the nuke.
        Press(KeyCode.Alpha1);
        Assert.Equal("Nuke", ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].GodPowerName);

        // The hit is 400 away, so the nuke comes down 300 along the view ray (its MaxSpawnDist).
        cam.position = new Vector3(500, 40, 100);
        cam.rotation = Quaternion.LookRotation(new Vector3(0, -10, 100));
        var fly = cam.GetComponent<FlyCam>();
        fly.GetRotation();
        Press(KeyCode.Mouse0);
        Assert.Single(PhysicsEvent.CurrentPhysicsEvents);
        var nuke = PhysicsEvent.CurrentPhysicsEvents[0].SourcePosition;
        // 300 along the unit ray (0, -0.0995, 0.995) from (500, 40, 100) gives (500, 10.15,
        // 398.5).
        Assert.True(Vector3.Distance(new Vector3(500, 10.2f, 398.5f), nuke) < 1f, nuke.ToString());
        // A second click at once adds no event: the cooldown is still running.
        Press(KeyCode.Mouse0);
        Assert.Single(PhysicsEvent.CurrentPhysicsEvents);

        Press(KeyCode.Alpha2);
        // This ray reaches y = 0 at z = 100 + 100 = 200, about 108 away and so within range, so
        // the second power lands exactly on the hit while the nuke's event stays at index 0.
        cam.rotation = Quaternion.LookRotation(new Vector3(0, -40, 100));
        fly.GetRotation();
        Input.SetKey(KeyCode.Mouse0, true);
        EngineLoop.Run(3);
        Assert.Equal(new Vector3(500, 0, 200), PhysicsEvent.CurrentPhysicsEvents[1].SourcePosition);
        Input.SetKey(KeyCode.Mouse0, false);
        // Three frames after release the list is back to one event.
        EngineLoop.Run(3);
        Assert.Single(PhysicsEvent.CurrentPhysicsEvents);
    }

    [Fact]
    public void OneMenuRowSplitsAcrossItsSiblingArmies()
    {
        // A parent army with MultiArmyManage and two child Legion armies makes one menu row spawn
        // three sibling armies.
        var group = BattleScene.ArmyPrefab("Legion");
        group.gameObject.AddComponent<MultiArmyManage>();
        BattleScene.ArmyPrefab("Legion").transform.SetParent(group.transform);
        BattleScene.ArmyPrefab("Legion").transform.SetParent(group.transform);
        StartBattle(Row(group, 1, 30, 500, 450), Row(BattleScene.ArmyPrefab("Archers"), 0, 4, 500, 550));
        var legion = ThreadManager.AllArmies.Where(a => a.BattleUnitSetting.UnitName == "Legion").ToArray();
        Assert.Equal(3, legion.Length);
        // The row's 30 units split evenly, 10 to each of the three armies, all on the row's team;
        // the 4 spacing asserted here is not the row's Spacing of 2.
        Assert.All(legion, a => Assert.Equal((1, 10, 4f), (a.Team, a.ArmyCount, a.Spacing)));
        // 30 legionaries plus 4 archers.
        Assert.Equal(34, Army.AllGpuAi.Count);
        var offsets = legion.Select(a => a.transform.position - new Vector3(500, 0, 450)).OrderBy(v => v.x).ToArray();
        // Sorted by x, each sibling sits 6 further along x and 6 back along z from the one before
        // it, starting at the row's own position.
        Assert.Equal(new Vector3(0, 0, 0), offsets[0]);
        Assert.Equal(new Vector3(6, 0, -6), offsets[1]);
        Assert.Equal(new Vector3(12, 0, -12), offsets[2]);
    }

    [Fact]
    public void QuitToMenuRestoresTimeAndLoadsTheMenu()
    {
        StartBattle(Row(BattleScene.ArmyPrefab("Spearmen"), 0, 4, 500, 450));
        // Time is frozen before quitting so the test can see QuitToMenu set timeScale back to 1.
        Time.timeScale = 0;
        Object.FindObjectOfType<MenuFunctions>().QuitToMenu();
        EngineLoop.Step();
        Assert.Equal("MenuMain", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Time.timeScale);
        // After one step the battle's ThreadManager is gone and the spawn list is cleared.
        Assert.Null(Object.FindObjectOfType<ThreadManager>());
        Assert.Null(BattleMenu.ArmiesToSpawn);
    }

    [Fact]
    public void TheCopyCheckFloodComesWhenItsSavedTimeRunsOut()
    {
        Assert.True(TestDxElev.DxElevenGood);
        // A saved time of 0.5 under DXT; the first battle must not yet spawn the flood.
        PlayerPrefs.SetFloat("DXT", 0.5f);
        var row = Row(BattleScene.ArmyPrefab("Spearmen"), 0, 4, 500, 450);
        StartBattle(row);
        Assert.Null(GameObject.Find("Flood(Clone)"));
        Object.FindObjectOfType<MenuFunctions>().QuitToMenu();
        EngineLoop.Step();
        // The default 60 is returned only when the key is missing; the saved value must have
        // fallen into 0.1 to 0.2 during the first battle.
        float left = PlayerPrefs.GetFloat("DXT", 60);
        Assert.InRange(left, 0.1f, 0.2f);

        StartBattle(row);
        // Starting again with that lower saved time brings the flood, placed at the origin.
        Assert.NotNull(GameObject.Find("Flood(Clone)"));
        Assert.Equal(Vector3.zero, GameObject.Find("Flood(Clone)").transform.position);
    }

    // Stands in for NavGrid's grab kernel: fills the height read-back buffer before NavGrid's LateUpdate reads it.
    class GroundGrab : MonoBehaviour
    {
        public float Height;

        void Update()
        {
            // GHeights is private and static on NavGrid, so reflection reads it; before NavGrid
            // creates it the value is null and the null-conditional call skips SetData together
            // with its argument, so buf.count is never read on null.
            var buf = (ComputeBuffer)typeof(NavGrid).GetField("GHeights", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            buf?.SetData(Enumerable.Repeat(Height, buf.count).ToArray());
        }
    }

    [Fact]
    public void TheLocalCollisionPlaneLiesOnTheGroundUnderTheCameraAndFollowsIt()
    {
        StartBattle(Row(BattleScene.ArmyPrefab("Spearmen"), 0, 4, 500, 450));
        var cam = Camera.main.transform;
        var gpu = new GameObject("grab").AddComponent<GroundGrab>();
        // Two camera spots with ground heights 30 and 24: after three frames at each, a downward
        // ray from 100 above the camera must hit the local collision plane's MeshCollider at that
        // height to 3 decimal places, so the plane has moved and re-levelled with the camera.
        foreach (var (pos, height) in new[] { (new Vector3(500, 60, 400), 30f), (new Vector3(540, 60, 430), 24f) })
        {
            gpu.Height = height;
            cam.position = pos;
            EngineLoop.Run(3);
            Assert.True(Physics.Raycast(cam.position + Vector3.up * 100, Vector3.down, out var hit, 1000));
            Assert.Same(ThreadManager.LocalPlayerCollision.GetComponent<MeshCollider>(), hit.collider);
            Assert.Equal(height, hit.point.y, 3);
        }
    }
}
