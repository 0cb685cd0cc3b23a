/*
 * Exercises battle-time components: nav-grid obstacle refreshes, gates, supply drops, water
 * planes, tsunamis, health and ammo pickups, music and unit audio, boat landings, projectile
 * types, and liquids on the nav grid. Each test builds only the objects and game statics its
 * component reads, advances time with EngineLoop.Run, Step or RunUntil, and checks positions,
 * flags, audio state or buffer contents. Battle and LiquidGrid assemble the heavier shared setups,
 * and several objects are made inside EngineLoop.Build callbacks. Dispose resets many of the
 * statics these tests assign.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Battle extras: projectiles, boat landings, liquids, battle audio, obstacles and pickups.
public class BattleExtrasTests : TestBase, IDisposable
{
    // The game's statics that these tests set outlive the scene.
    void IDisposable.Dispose()
    {
        // The inherited cleanup runs first, then the statics are cleared group by group; the
        // chained assignment sets all five flags to false.
        Dispose();
        GUI.Drawn = null;
        TimeOfDayUEBStwo.Present = ThreadManager.StartBattle = ThreadManager.BattleOver = NavGrid.RainControl = NavGrid.UpdateDynamicGrid = false;
        CampaignLevel.allTriggers = null;
        CampaignLevel.streamedPrefabs = null;
        NavGrid.LiquidEmmitters = null;
        NavGrid.gs = 0;
        ThreadManager.Teams = null;
        ThirdPersoncam.AiId = -1;
        ThirdPersoncam.ControledAi = default;
        ExamplePlayer.Character = null;
        Army.GpuArmies = null;
        Army.AiCompute = ProjectileSettings.ProjectileCompute = null;
        Army.KillCounts = Army.AllAi = Army.AllArmies = null;
    }

    /// <summary>
    /// The cube is one unit tall, so centring it at y - 0.5 puts its top face at y. At 1000 by 1000
    /// it covers every position used here.
    /// </summary>
    static GameObject Ground(float y = 0)
    {
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.transform.position = new Vector3(0, y - 0.5f, 0);
        g.transform.localScale = new Vector3(1000, 1, 1000);
        return g;
    }

    static Camera MainCamera(Vector3 pos, Vector3 forward)
    {
        // The MainCamera tag is what Camera.main looks up.
        var cam = new GameObject("cam").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = pos;
        cam.transform.forward = forward;
        return cam;
    }

    /// <summary>
    /// One channel at 44100 samples per second, so this sample count makes a clip sec seconds long,
    /// with any fractional sample truncated.
    /// </summary>
    static AudioClip Clip(string name, float sec = 1) => AudioClip.Create(name, (int)(44100 * sec), 1, 44100, false);

    static AudioClip[] Clips(string name) => new[] { Clip(name) };

    // An army as a battle holds it (not spawned), registered with its team.
    static void Unit(int team)
    {
        var army = EngineLoop.NewPrefab("army" + team).AddComponent<Army>();
        army.Team = team;
        army.Dead = 10;
        ThreadManager.AddTeam(army);
    }

    // The least of a battle map that ThreadManager runs in: its sound library prefab, a camera and the map terrain.
    static ThreadManager Battle()
    {
        // Statics the battle code reads are set before any object is made. The library holds two
        // sound sections, index 0 empty and index 1 the unit voices, plus block sounds and two
        // five-second songs.
        Army.AiCompute = new ComputeShader();
        Army.KillCounts = new ComputeBuffer(500, 4);
        Army.GameClosed = false;
        ProjectileSettings.ProjectileCompute = new ComputeShader();
        TimeOfDayUEBStwo.Present = true;
        BattleMenu.weather = 0;
        UEBSTwoLighting.CamHeight = 0;
        MainCamera(Vector3.zero, Vector3.forward);
        var terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        TerrainSettings.MapTerrain = terrain;
        var lib = EngineLoop.NewPrefab("SoundLibrary").AddComponent<ThreadManager>();
        lib.BoundsRight = EngineLoop.NewPrefab("Bounds").AddComponent<MeshRenderer>().transform;
        lib.Lake = lib.gameObject.AddComponent<AudioSource>();
        lib.Lake.clip = Clip("lake");
        var voices = new ThreadManager.SoundSection { IdleDialog = Clips("idle"), AttackDialog = Clips("attack"), SwingFire = Clips("swing"), HitMelee = Clips("hit"), DeathSounds = Clips("death") };
        lib.AllSoundLibraries = new[] { new ThreadManager.SoundSection(), voices };
        lib.HitBlockSounds = Clips("block");
        lib.MusicPlaylist = new[] { Clip("song0", 5), Clip("song1", 5) };
        // tm is assigned inside the Build callback and returned once Build has completed.
        ThreadManager tm = null;
        EngineLoop.Build(() =>
        {
            tm = new GameObject("THREADMANAGE").AddComponent<ThreadManager>();
            tm.SoundLibraryRef = lib;
            tm.srcetest = EngineLoop.NewPrefab("Source").AddComponent<AudioSource>();
            tm.Lake = tm.gameObject.AddComponent<AudioSource>();
            tm.CrowdSource = new GameObject("crowd").AddComponent<AudioSource>();
            tm.CrowdSmallSource = tm.gameObject.AddComponent<AudioSource>();
            tm.GunfightSource = new GameObject("guns").AddComponent<AudioSource>();
            tm.SwordfightSource = tm.gameObject.AddComponent<AudioSource>();
            tm.AfterBattleSong = Clip("after", 5);
        });
        return tm;
    }

    [Fact]
    public void MovedObstacleOrTimedRequestRefreshesTheNavGrid()
    {
        NavGrid.UpdateDynamicGrid = false;
        var ob = new GameObject("crate").AddComponent<DynamicObstacle>();
        // The first run fixes the obstacle's starting point. A 0.3 step does not flag a grid
        // refresh, but a second 0.3 step (0.6 in all) does. So the trigger distance lies between
        // those two values and is counted from the start, not from the previous run.
        EngineLoop.Run(1);
        ob.transform.position += Vector3.right * 0.3f;
        EngineLoop.Run(1);
        Assert.False(NavGrid.UpdateDynamicGrid);
        ob.transform.position += Vector3.right * 0.3f;
        EngineLoop.Run(1);
        Assert.True(NavGrid.UpdateDynamicGrid);

        NavGrid.UpdateDynamicGrid = false;
        // A timed request with UpdateDelay 3 has not fired after two runs, fires on the third, and
        // then clears UpdateGrid.
        ob.UpdateDelay = 3;
        ob.UpdateGrid = true;
        EngineLoop.Run(2);
        Assert.False(NavGrid.UpdateDynamicGrid);
        EngineLoop.Run(1);
        Assert.True(NavGrid.UpdateDynamicGrid);
        Assert.False(ob.UpdateGrid);
    }

    [Fact]
    public void GateRisesOnItsTriggerWithSoundAndClearsTheStreamedObstacle()
    {
        var obstacle = new GameObject("DYNAMICOBSTACLE");
        var trigger = new CampaignLevel.Trigger();
        CampaignLevel.allTriggers = new List<CampaignLevel.Trigger> { new CampaignLevel.Trigger(), trigger };
        // The obstacle is found through its streamed-prefab entry named DYNAMICOBSTACLE.
        // TriggerOpenIndex 1 selects the second trigger; the first is never finished.
        CampaignLevel.streamedPrefabs = new List<CampaignLevel.StreamedPrefab>
        {
            new CampaignLevel.StreamedPrefab { PrefabName = "DYNAMICOBSTACLE", prefabEdit = obstacle.transform }
        };
        var go = new GameObject("gate");
        var src = go.AddComponent<AudioSource>();
        var gate = go.AddComponent<GateOpen>();
        gate.TriggerOpenIndex = 1;
        gate.MoveUpSpeed = 60;
        gate.OpenHeight = 5;
        gate.GateOpenSound = Clip("gate");
        // Until the trigger is done, the gate stays at y 0 and its sound is silent.
        EngineLoop.Run(3);
        Assert.Same(obstacle, gate.Obstacle);
        Assert.Equal(0, go.transform.position.y);
        Assert.False(src.isPlaying);

        // Once the trigger is done, the sound starts. The obstacle is still active one run later
        // and inactive two runs after that, and the gate ends at y 6 after ten more runs.
        trigger.TriggerDone = true;
        EngineLoop.Run(1);
        Assert.True(src.isPlaying);
        Assert.True(obstacle.activeSelf);
        EngineLoop.Run(2);
        Assert.False(obstacle.activeSelf);
        EngineLoop.Run(10);
        Assert.Equal(6, go.transform.position.y, 3);
    }

    [Fact]
    public void GateStillRisesWhenNoStreamedObstacleIsFound()
    {
        // Nothing is put in streamedPrefabs here, and the gate is still expected to reach the same
        // height.
        CampaignLevel.allTriggers = new List<CampaignLevel.Trigger> { new CampaignLevel.Trigger { TriggerDone = true } };
        var gate = new GameObject("gate").AddComponent<GateOpen>();
        gate.MoveUpSpeed = 60;
        gate.OpenHeight = 5;
        EngineLoop.Run(12);
        Assert.Equal(6, gate.transform.position.y, 3);
    }

    [Fact]
    public void SupplyCrateFallsLandsDropsChuteOpensLatchShowsTimerAndExpires()
    {
        Ground();
        MainCamera(new Vector3(0, 2, -10), Vector3.forward);
        var crate = new GameObject("crate");
        crate.transform.position = new Vector3(0, 2, 0);
        var chute = new GameObject("chute");
        chute.transform.SetParent(crate.transform, false);
        var latch = new GameObject("latch");
        latch.transform.SetParent(crate.transform, false);
        latch.transform.localEulerAngles = new Vector3(0, 30, 0);
        var drop = crate.AddComponent<SupplyDrop>();
        drop.DestroyTime = 2;
        drop.Parachute = chute.transform;
        drop.Latch = latch.transform;
        var labels = new List<string>();
        // Drawn text is captured through the static GUI.Drawn hook, which Dispose clears.
        GUI.Drawn = (r, t) => labels.Add(t);
        // Five runs in, the crate has dropped from 2 to between 1 and 1.5, with its chute out and
        // "Supply Drop: 1" drawn. Ten more runs land it on the ground top at 0 with the chute
        // hidden.
        EngineLoop.Run(5);
        Assert.InRange(crate.transform.position.y, 1f, 1.5f);
        Assert.True(chute.activeSelf);
        Assert.Contains("Supply Drop: 1", labels);
        EngineLoop.Run(10);
        Assert.Equal(0, crate.transform.position.y, 3);
        Assert.False(chute.activeSelf);
        EngineLoop.Run(40);
        // The latch starts at yaw 30 and must end near 0. localEulerAngles wraps into the range 0
        // to 360, so a value just under 360 also counts.
        float yaw = latch.transform.localEulerAngles.y;
        Assert.True(yaw > 350 || yaw < 1, "latch yaw " + yaw);
        EngineLoop.Run(70);
        // A destroyed object compares equal to null through UnityEngine.Object's == operator.
        Assert.True(crate == null);
    }

    [Fact]
    public void WaterPlaneFollowsTheCameraInSteps()
    {
        var cam = MainCamera(new Vector3(0, 30, 0), Vector3.down);
        var water = GameObject.CreatePrimitive(PrimitiveType.Plane);
        water.AddComponent<WaterVol>();
        cam.transform.position = new Vector3(30, 30, 5);
        // The plane follows the camera to (30, 0, 5), keeping its own height. A further 15 units
        // along x is not enough to move it again.
        EngineLoop.Run(1);
        Assert.Equal(new Vector3(30, 0, 5), water.transform.position);
        cam.transform.position = new Vector3(45, 30, 5);
        EngineLoop.Run(1);
        Assert.Equal(new Vector3(30, 0, 5), water.transform.position);

        var big = GameObject.CreatePrimitive(PrimitiveType.Plane);
        var shared = big.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Water"));
        // With LargeWater set during Build, the renderer ends up with a material other than the
        // shared one, and rnge is 190.
        EngineLoop.Build(() => big.AddComponent<WaterVol>().LargeWater = true);
        Assert.Equal(190, big.GetComponent<Renderer>().sharedMaterial.GetFloat("rnge"));
        Assert.NotSame(shared, big.GetComponent<Renderer>().sharedMaterial);
    }

    [Fact]
    public void TsunamiSweepsInFromItsEdgeLoopsAndDrainsAwayWhenExpired()
    {
        Ground(3);
        // The ground top sits at y 3, NavGrid.gs is 100 and gpos is at the origin.
        NavGrid.gs = 100;
        NavGrid.gpos = Vector3.zero;
        NavGrid.LiquidEmmitters = new List<LiquidEmmitter>();
        NavGrid.UpdateEmitters = false;
        var go = new GameObject("tsunami");
        LiquidEmmitter le = null;
        Tsunami wave = null;
        EngineLoop.Build(() =>
        {
            le = go.AddComponent<LiquidEmmitter>();
            le.EmissionPerSecond = 2;
            wave = go.AddComponent<Tsunami>();
            wave.SpawnCamOff = new Vector2(1, 0);
            wave.MoveSpeed = 60;
        });
        // After one run the emitter is registered, UpdateEmitters is raised, emission drops from 2
        // to 1.4, and the wave starts at x 89, y 53 and z near 68. Fifty more runs bring x to 100.
        EngineLoop.Run(1);
        Assert.Contains(le, NavGrid.LiquidEmmitters);
        Assert.True(NavGrid.UpdateEmitters);
        Assert.Equal(1.4f, le.EmissionPerSecond, 3);
        Vector3 p = go.transform.position;
        Assert.Equal(89, p.x, 2);
        Assert.Equal(53, p.y, 2);
        Assert.InRange(p.z, 65.9f, 70.1f);
        EngineLoop.Run(50);
        Assert.Equal(100, go.transform.position.x, 2);

        // Expiry destroys the object and removes its emitter from the list.
        wave.Expire = true;
        wave.TimeToExpire = 0.1f;
        EngineLoop.Run(40);
        Assert.True(go == null);
        Assert.DoesNotContain(le, NavGrid.LiquidEmmitters);
    }

    [Fact]
    public void HealthPackHealsTheControlledUnitOnTouchOnlyOnce()
    {
        Army.AiCompute = Resources.Load<ComputeShader>("GpuAcc");
        Army.GpuArmies = new List<Army.GPUArmy> { new Army.GPUArmy { MaxHealth = 150 } };
        ThirdPersoncam.AiId = 7;
        // The controlled unit is AI 7 at Position (10, 20) with height 1. Position's y is compared
        // against the pack's z, so the pack at z 25 is 5 away and is not taken.
        ThirdPersoncam.ControledAi = new Army.GPUAi { Position = new Vector2(10, 20), Height = 1 };
        var pack = new GameObject("pack").AddComponent<GiveHealth>();
        pack.transform.position = new Vector3(10, 1, 25);
        pack.IsHealthPack = true;
        pack.GiveToPlayer = true;
        pack.PickSound = Clip("heal");
        // A second GiveHealth with TestGive set uses index 3. The flag is consumed, but that
        // object is neither destroyed nor retargeted, and no one-shot audio appears.
        var test = new GameObject("tester").AddComponent<GiveHealth>();
        test.GiveToIndex = 3;
        test.TestGive = true;
        EngineLoop.Run(2);
        Assert.True(pack != null);
        Assert.False(test.TestGive);
        Assert.True(test != null);
        Assert.Equal(3, test.GiveToIndex);
        Assert.Null(GameObject.Find("One shot audio"));

        // Moving the unit to 24.5 brings it within 0.5 of the pack, which is then destroyed after
        // recording index 7 and playing its sound. The C# object can still be read after
        // destruction, so GiveToIndex is checked.
        ThirdPersoncam.ControledAi.Position = new Vector2(10, 24.5f);
        EngineLoop.Run(1);
        Assert.True(pack == null);
        Assert.Equal(7, pack.GiveToIndex);
        Assert.True(GameObject.Find("One shot audio").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void AmmoPickupPicksItsGunByTriggerPointsAndIsTakenWhenThePlayerWalksIn()
    {
        var points = new CampaignLevel.Trigger { OnPointsComplete = new CampaignLevel.OnPointsComplete { CurrentPoints = 30 } };
        CampaignLevel.allTriggers = new List<CampaignLevel.Trigger> { points };
        var pickup = new GameObject("ammo").AddComponent<GiveAmmo>();
        pickup.transform.position = new Vector3(5, 0, 5);
        pickup.TriggerPointTrack = 0;
        // With 30 points, the (points, gun) pairs pass 10 and 25 but not 50, so gun 2 is chosen.
        pickup.GunUnlocksOnPoints = new[] { new Vector2(10, 1), new Vector2(25, 2), new Vector2(50, 3) };
        pickup.PickSound = Clip("ammo");
        var player = new GameObject("player").AddComponent<KinematicCharacterController.Examples.ExampleCharacterController>();
        player.enabled = false;
        EngineLoop.Run(40);
        Assert.Equal(2, pickup.UnlockGun);
        // The disabled controller becomes ExamplePlayer.Character only after the gun has been
        // chosen.
        ExamplePlayer.Character = player;
        EngineLoop.Run(1);
        Assert.True(pickup != null);
        // The pickup stays until the player stands about 0.7 from it; then it is taken with a
        // one-shot sound.
        player.transform.position = new Vector3(5, 0.5f, 5.5f);
        EngineLoop.Run(1);
        Assert.True(pickup == null);
        Assert.NotNull(GameObject.Find("One shot audio"));
    }

    [Fact]
    public void BattleMusicStartsWithTheBattleCrossfadesToTheNextSongAndEndsOnTheAfterBattleSong()
    {
        // The stored music volume of 0.5 is expected to be the first song's volume.
        PlayerPrefs.SetFloat("musicvolume", 0.5f);
        Battle();
        Unit(0);
        Unit(1);
        EngineLoop.Run(2);
        var players = new List<AudioSource>();
        foreach (var a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            if (a.name == "music player")
            {
                players.Add(a);
            }
        }
        // Two sources named music player exist before StartBattle, and neither is playing.
        Assert.Equal(2, players.Count);
        Assert.DoesNotContain(players, p => p.isPlaying);

        ThreadManager.StartBattle = true;
        EngineLoop.Run(1);
        var first = players.Find(p => p.isPlaying);
        Assert.StartsWith("song", first.clip.name);
        Assert.Equal(0.5f, first.volume);
        // After 70 runs the second source is playing another song while the first fades to between
        // 0.2 and 0.49.
        EngineLoop.Run(70);
        var second = players.Find(p => p != first);
        Assert.True(second.isPlaying);
        Assert.StartsWith("song", second.clip.name);
        Assert.InRange(first.volume, 0.2f, 0.49f);

        // BattleOver switches the first source to the after-battle clip and plays it.
        ThreadManager.BattleOver = true;
        EngineLoop.Run(1);
        Assert.Equal("after", first.clip.name);
        Assert.True(first.isPlaying);
        Assert.Empty(Errors);
    }

    [Fact]
    public void UnitVoicesAndHitsPlayWhereTheGpuSaysAndAmbienceFollowsTheFightCounts()
    {
        var tm = Battle();
        // Twenty runs let the battle set up its sources before any GPU-side data is written.
        EngineLoop.Run(20);
        // Three units with Army -1 carry a sound index in CurrentSound.x and the current sound id
        // in y. They are written into LocalAiBuffer, and per-id counts for the lake, crowd and
        // gunfight ids are written into KillCounts.
        var ais = new Army.GPUAi[3];
        ais[0] = new Army.GPUAi { Army = -1, Position = new Vector2(4, 6), Height = 2, CurrentSound = new Vector2(0, ThreadManager.CurrentSoundId) };
        ais[1] = new Army.GPUAi { Army = -1, Position = new Vector2(9, 9), CurrentSound = new Vector2(3, ThreadManager.CurrentSoundId) };
        ais[2] = new Army.GPUAi { Army = -1, Position = new Vector2(20, 9), CurrentSound = new Vector2(4, ThreadManager.CurrentSoundId) };
        ThreadManager.LocalAiBuffer.SetData(ais);
        var counts = new int[500];
        counts[ThreadManager.LakeID] = 460;
        counts[ThreadManager.CrowdSoundId] = 2000;
        counts[ThreadManager.GunFightId] = 3000;
        Army.KillCounts.SetData(counts);
        EngineLoop.Run(8);

        // The test expects Sources[50] to play the idle line at (4, 3.5, 6), Sources[0] a hit, and
        // Sources[51] a death sound with maxDistance 40.
        var voice = tm.Sources[50];
        Assert.Equal("idle", voice.clip.name);
        Assert.True(voice.isPlaying);
        Assert.Equal(new Vector3(4, 3.5f, 6), voice.transform.position);
        Assert.Equal("hit", tm.Sources[0].clip.name);
        Assert.True(tm.Sources[0].isPlaying);
        Assert.Equal("death", tm.Sources[51].clip.name);
        Assert.Equal(40, tm.Sources[51].maxDistance);

        // With counts of 460, 2000 and 3000, sixty more runs bring the lake to between 0.2 and
        // 0.231, the crowd to between 0.4 and 0.5, and the gunfire to between 0.6 and 0.7.
        EngineLoop.Run(60);
        Assert.True(tm.Lake.isPlaying);
        Assert.InRange(tm.Lake.volume, 0.2f, 0.231f);
        Assert.InRange(tm.CrowdSource.volume, 0.4f, 0.5f);
        Assert.InRange(tm.GunfightSource.volume, 0.6f, 0.7f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void BoatsFerryTheArmiesInTheWaterAshoreInLoadsAndLeave()
    {
        var shore = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shore.transform.position = new Vector3(-50, 0, 0);
        // The shore cube spans x from -100 to 0, and the boat starts at x 6 facing -x toward it.
        shore.transform.localScale = new Vector3(100, 1, 1000);
        ThreadManager.Teams = new List<ThreadManager.Team>();
        Army water = null, land = null;
        BoatSpawner boat = null;
        EngineLoop.Build(() =>
        {
            boat = new GameObject("boat").AddComponent<BoatSpawner>();
            boat.transform.position = new Vector3(6, 0, 0);
            boat.transform.forward = Vector3.left;
            boat.door = new GameObject("door").transform;
            boat.door.SetParent(boat.transform, false);
            var nav = new GameObject("grid").AddComponent<NavGrid>();
            nav.transform.position = new Vector3(-500, 0, -500);
            nav.Size = 1000;
            // The nav grid covers -500 to 500 on x and z and is disabled.
            nav.enabled = false;
            new GameObject("landing").AddComponent<BoatManager>();
            water = new GameObject("marines").AddComponent<Army>();
            water.transform.position = new Vector3(40, 0, 0);
            water.ArmyCount = 3;
            water.modifyBoatSpawn = true;
            water.boatSpawnAmount = 2;
            water.boatSpawnRate = 0.05f;
            land = new GameObject("defenders").AddComponent<Army>();
            land.transform.position = new Vector3(-40, 0, 0);
            land.Team = 1;
        });
        // Both armies are disabled and added to the teams by hand before StartBattle.
        water.enabled = land.enabled = false;
        ThreadManager.AddTeam(water);
        ThreadManager.AddTeam(land);
        ThreadManager.StartBattle = true;
        EngineLoop.Run(1);
        // Only the army out at x 40 is expected on the boat. It is pooled inactive, with its
        // inactive units counted as remaining; the defenders are not pooled, and each load carries
        // boatSpawnAmount 2.
        Assert.True(boat.gameObject.activeSelf);
        Assert.Equal(new[] { boat }, BoatManager.AllBoats);
        Assert.Equal(new[] { water }, boat.armies);
        Assert.True(water.PoolAllInactive && water.InactiveAddtoRemaining);
        Assert.False(land.PoolAllInactive);
        Assert.Equal(2, boat.SpawnPerLoad);

        // The boat must reach the shore edge near x 0 and start spawning within 60 runs. It must
        // turn back within 20 with two units out and its door between 45 and 91 degrees, and be
        // destroyed within 200 once a second load brings the total to ArmyCount 3.
        Assert.True(EngineLoop.RunUntil(() => boat.Spawning, 60));
        Assert.InRange(boat.transform.position.x, -0.2f, 0.01f);
        Assert.True(EngineLoop.RunUntil(() => boat.Returning, 20));
        Assert.Equal(2, water.ActiveSpawned);
        Assert.InRange(boat.door.localEulerAngles.x, 45, 91);
        Assert.True(EngineLoop.RunUntil(() => boat == null, 200));
        Assert.Equal(3, water.ActiveSpawned);
    }

    static ProjectileSettings Projectile(GameObject go)
    {
        // A child cube with a Projectile-shader material supplies the mesh, and the pool starts at
        // 100.
        var shape = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shape.transform.SetParent(go.transform, false);
        shape.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Projectile"));
        var ps = go.AddComponent<ProjectileSettings>();
        ps.ProjRun = new ComputeShader();
        ps.ProjectileMesh = shape.GetComponent<MeshFilter>();
        ps.PoolCount = 100;
        return ps;
    }

    [Fact]
    public void ProjectileTypeRegistersItsSplashLinksItsImpactPoolsItsBuffersAndFiresOnTheDebugKey()
    {
        Army.KillCounts = new ComputeBuffer(500, 4);
        Army.AllAi = new ComputeBuffer(1, 88);
        Army.AllArmies = new ComputeBuffer(1, 208);
        MainCamera(Vector3.zero, Vector3.forward);
        var spark = EngineLoop.NewPrefab("spark");
        EngineLoop.Build(() => Projectile(spark));
        ProjectileSettings shell = null;
        EngineLoop.Build(() =>
        {
            shell = Projectile(new GameObject("shell"));
            shell.Impact = spark.GetComponent<ProjectileSettings>();
            shell.SplashDamageOnHit = true;
            shell.SplashDamage = 40;
            shell.SplashArea = 3;
            shell.gameObject.AddComponent<Testfire>().ProTest = shell;
        });
        // After Build, the shell's Impact is expected to sit in a scene and not be the spark
        // prefab, so an instance of the prefab is used.
        Assert.NotNull(shell.Impact.gameObject.scene.name);
        Assert.NotSame(spark, shell.Impact.gameObject);
        EngineLoop.Run(1);
        Assert.Equal(36u, shell.renderSettings[0]);
        // The latest SplashDamages entry must carry 40 damage over width 3, and its id, the
        // current SplashIdCounter, is stored in MySplash.
        var splash = ThreadManager.SplashDamages[ThreadManager.SplashDamages.Count - 1];
        Assert.Equal(40, splash.Damage);
        Assert.Equal(3, splash.SplashWidth);
        Assert.Equal(ThreadManager.SplashIdCounter, shell.MySplash);
        Assert.Equal(1, shell.Positions.count);

        // After 60 runs the pool has grown from 100 to 105, and both buffers have been resized to
        // match.
        EngineLoop.Run(60);
        Assert.Equal(105, shell.PoolCount);
        Assert.Equal(105, shell.Positions.count);
        Assert.Equal(105, shell.ProjectilesAdd.count);
        // Keypad0 is held as the debug fire key for Testfire, and three runs of firing must log no
        // errors.
        Input.SetKey(KeyCode.Keypad0, true);
        EngineLoop.Run(3);
        Assert.Empty(Errors);
    }

    // A 64-cell grid on its terrain with liquid physics on, as a battle scene holds it.
    static NavGrid LiquidGrid()
    {
        var terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        // The terrain's TerrainSettings component is disabled, and MapTerrain is assigned by hand
        // instead.
        terrain.gameObject.AddComponent<TerrainSettings>().enabled = false;
        TerrainSettings.MapTerrain = terrain;
        var nav = new GameObject("grid").AddComponent<NavGrid>();
        nav.Size = 64;
        nav.NavGpu = new ComputeShader();
        nav.LiquidPhysics = new ComputeShader();
        nav.terr = terrain;
        nav.EnableLiquidPhysics = true;
        nav.SplashParticle = EngineLoop.NewPrefab("splash").AddComponent<ProjectileSettings>();
        return nav;
    }

    [Fact]
    public void NavGridSeedsLakesOncePoursSpringsFollowsMovedSpringsAndTakesRainControl()
    {
        Army.AiCompute = new ComputeShader();
        ThreadManager.Teams = new List<ThreadManager.Team>();
        MainCamera(Vector3.zero, Vector3.forward);
        NavGrid nav = null;
        LiquidEmmitter lake = null, spring = null;
        EngineLoop.Build(() =>
        {
            nav = LiquidGrid();
            nav.LiquidVolumes = true;
            lake = new GameObject("lake").AddComponent<LiquidEmmitter>();
            lake.CreateLake = true;
            lake.transform.localScale = new Vector3(20, 1, 30);
            spring = new GameObject("spring").AddComponent<LiquidEmmitter>();
            spring.transform.position = new Vector3(10, 2, 12);
            spring.EmissionPerSecond = 3;
            spring.Radius = 2;
            spring.Dynamic = true;
        });
        EngineLoop.Run(5);
        // The lake's x and z scale (20, 30) are expected in LakeDimmensions. The lake is left out
        // of LiquidEmmitters, which holds only the spring.
        Assert.Equal(new Vector2(20, 30), lake.LakeDimmensions);
        Assert.Equal(new[] { spring }, NavGrid.LiquidEmmitters);
        // The single emitter entry copies the spring's rate of 3, its radius of 2, and its
        // position as DrainTransfer.
        var e = Assert.Single(nav.EmitStruct);
        Assert.Equal(3, e.EmissionAmount);
        Assert.Equal(2, e.Radiusx);
        Assert.Equal(new Vector3(10, 2, 12), e.DrainTransfer);

        // The dynamic spring's new position reaches EmitStruct within three runs. Disabling the
        // spring removes it from the list at once, without a step.
        spring.transform.position = new Vector3(20, 2, 12);
        EngineLoop.Run(3);
        Assert.Equal(new Vector3(20, 2, 12), nav.EmitStruct[0].Position);
        spring.enabled = false;
        Assert.Empty(NavGrid.LiquidEmmitters);

        // The static rain amount is copied to the grid while RainControl is on; dropping it to 0
        // is expected to switch RainControl off.
        NavGrid.rainAmount = 5;
        NavGrid.RainControl = true;
        EngineLoop.Run(1);
        Assert.Equal(5, nav.RainAmount);
        NavGrid.rainAmount = 0;
        EngineLoop.Run(1);
        Assert.False(NavGrid.RainControl);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LiquidVolumesSwitchedOnWithVGiveTheLiquidKernelsTheirCurrentAndColourTextures()
    {
        Army.AiCompute = new ComputeShader();
        ThreadManager.Teams = new List<ThreadManager.Team>();
        MainCamera(Vector3.zero, Vector3.forward);
        NavGrid nav = null;
        EngineLoop.Build(() => nav = LiquidGrid());
        EngineLoop.Run(2);
        // V is held for exactly one step and then released, a single press that turns
        // LiquidVolumes on. The current texture then becomes the global liquidcurrent, and both
        // textures exist.
        Input.SetKey(KeyCode.V, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.V, false);
        EngineLoop.Run(2);
        Assert.True(nav.LiquidVolumes);
        Assert.Same(nav.LiquidVolumeCurrent, Shader.GetGlobalTexture("liquidcurrent"));
        Assert.True(nav.LiquidVolumeCurrent.IsCreated() && NavGrid.LiquidColor.IsCreated());
        // The joined Errors text becomes the failure message.
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
