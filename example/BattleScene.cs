// Builds the battle map scene ("DesertMap"): the objects its scripts look up, with the placeholders a scene assigns.
using System.Collections.Generic;
using HorizonBasedAmbientOcclusion;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Static builders for the battle scenes; MenuScene also calls ArmyPrefab from here to make every
/// army it lists.
/// </summary>
public static class BattleScene
{
    /// <summary>
    /// Builds the terrain, the camera rig, the sound managers, the nav grid and the player, in that
    /// order, and adds ThirdPersoncam to the camera only after the Player exists.
    /// </summary>
    public static void Build()
    {
        var ground = new GameObject("Terrain");
        var terrain = ground.AddComponent<Terrain>();
        // The Terrain and its TerrainCollider share one TerrainData object, so both describe the
        // same heights.
        terrain.terrainData = new TerrainData();
        ground.AddComponent<TerrainCollider>().terrainData = terrain.terrainData;
        terrain.materialTemplate = new Material(Shader.Find("Terrain"));
        var ts = ground.AddComponent<TerrainSettings>();
        // The settings point at the same material the Terrain renders with, not a copy.
        ts.TerrainMat = terrain.materialTemplate;
        ts.HeightSummed = new Texture2D(1, 1);
        ts.MapSetup.SceneName = "DesertMap";
        // The map listing is its own NewPrefab object, and its single entry carries the same scene
        // name, "DesertMap", as the settings above.
        ts.MapSetup.MapList = EngineLoop.NewPrefab("MapListing").AddComponent<MapListing>();
        ts.MapSetup.MapList.Maps = new List<TerrainSettings.MapCreate> { new TerrainSettings.MapCreate { SceneName = "DesertMap", MapImage = new Texture2D(64, 64) } };

        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(500, 60, 400);
        cam.AddComponent<Camera>();
        // The post-processing behaviour gets a fresh default profile created at run time.
        cam.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        cam.AddComponent<HBAO>();
        var fx = cam.AddComponent<UEBSTwoLighting>();
        // The sun is its own root object carrying a Light, with BGUEBSLight added beside it.
        fx.Sun = new GameObject("Sun", typeof(Light)).AddComponent<BGUEBSLight>();
        fx.SkyMat = new Material(Shader.Find("Skybox"));
        fx.ApplyLight = new Material(Shader.Find("Unlit/UEBSApplyLight"));
        // The shadow camera and the reflection probe are separate root objects, not children of
        // the main camera.
        fx.ShadowCam = new GameObject("ShadowCam").AddComponent<Camera>();
        fx.MainProb = new GameObject("ReflectionProbe").AddComponent<ReflectionProbe>();
        fx.BounceProcess = new ComputeShader();
        cam.AddComponent<Selectionrender>();
        // The free-fly RTS camera and its order-menu canvas go on this same camera object.
        RtsCamera(cam);

        // Two ThreadManager components are made here: this one, on a NewPrefab object named
        // SoundLibrary, holds the sound, weather and god-power data, and the scene's THREADMANAGE
        // instance below reaches it through SoundLibraryRef.
        var library = EngineLoop.NewPrefab("SoundLibrary").AddComponent<ThreadManager>();
        var bounds = EngineLoop.NewPrefab("Bounds").AddComponent<MeshRenderer>();
        bounds.sharedMaterial = new Material(Shader.Find("Bounds"));
        library.BoundsRight = bounds.transform;
        library.Lake = library.gameObject.AddComponent<AudioSource>();
        library.TimeOfDay = EngineLoop.NewPrefab("TimeOfDay").AddComponent<TimeOfDayUEBStwo>();
        // The rain particle object is parented under the time-of-day object.
        library.TimeOfDay.Rain = EngineLoop.NewPrefab("Rain", library.TimeOfDay.transform).AddComponent<ParticleSystem>();
        library.TimeOfDay.SkyMat = new Material(Shader.Find("Skybox"));
        // The three weathers come in the order Clear, Cloudy, Rain, and only Rain has a rain
        // amount of 1. The menu's weather dropdown lists Default and then these same three names.
        library.TimeOfDay.AllWeathers = new[] { Weather("Clear", 1.1f, 0, 0), Weather("Cloudy", 0.6f, 0, 0.6f), Weather("Rain", 0.4f, 1, 0.8f) };
        // Nuke is a one-shot spawn with cooldown 10 and a maximum spawn distance of 300, while
        // Twister stays active while the click is held; both start unlocked.
        library.Powers = new[]
        {
            new ThreadManager.GodPower { Unlocked = true, GodPowerName = "Nuke", SpawnOb = Power("Nuke", false), CoolDown = 10, MaxSpawnDist = 300 },
            new ThreadManager.GodPower { Unlocked = true, GodPowerName = "Twister", SpawnOb = Power("Twister", true), ActiveDuringHoldClick = true }
        };
        // One sound section named Default, where each dialog or effect array holds a single
        // one-second clip from Clips.
        library.AllSoundLibraries = new[] { new ThreadManager.SoundSection { LibraryName = "Default", IdleDialog = Clips("Idle"), AttackDialog = Clips("Attack"), SwingFire = Clips("SwingFire"), HitMelee = Clips("HitMelee"), DeathSounds = Clips("Death") } };
        library.Floody = EngineLoop.NewPrefab("Flood");
        // The scene's own manager: its five audio sources are all on its one object, while
        // srcetest is a separate NewPrefab object.
        var tm = new GameObject("THREADMANAGE").AddComponent<ThreadManager>();
        tm.SoundLibraryRef = library;
        tm.srcetest = EngineLoop.NewPrefab("Source").AddComponent<AudioSource>();
        tm.Lake = tm.gameObject.AddComponent<AudioSource>();
        tm.CrowdSource = tm.gameObject.AddComponent<AudioSource>();
        tm.CrowdSmallSource = tm.gameObject.AddComponent<AudioSource>();
        tm.GunfightSource = tm.gameObject.AddComponent<AudioSource>();
        tm.SwordfightSource = tm.gameObject.AddComponent<AudioSource>();

        var nav = new GameObject("NavGrid").AddComponent<NavGrid>();
        nav.NavGpu = new ComputeShader();
        nav.LiquidPhysics = new ComputeShader();
        nav.terr = terrain;
        // ~0 sets every bit of the mask.
        nav.Walkable = ~0;

        var player = new GameObject("Player").AddComponent<ExamplePlayer>();
        player.characterPrefab = Character();
        // The damage text has no parent, so Ui creates it through EngineLoop.NewPrefab.
        player.damagePrefab = Ui<Text>("Damage", null);
        // The HUD canvas is a child of the Player scene object, so Ui makes it and its elements as
        // plain scene objects. FillBar sits under the Health text.
        var hud2 = Ui<Canvas>("HUD", player.transform).transform;
        Ui<Image>("FillBar", Ui<Text>("Health", hud2).transform);
        Ui<Text>("Kills", hud2);
        Ui<Text>("WeaponName", hud2);
        Ui<Text>("AmmoCount", hud2);
        Ui<Image>("ForwardDamageIndicator", hud2);
        player.menuCanvas = MenuCanvas();
        // ~0 again: every bit of the attack mask is set.
        player.attackLayers = ~0;
        // Recoil rises from 0 to its peak of 1 at time 0.2 and falls back to 0 at time 1.
        player.camOffsetManager.curves.recoil = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 1), new Keyframe(1, 0));
        // The Player's Update runs before ThirdPersoncam's (script execution order), so a possession reads this frame's unit.
        cam.AddComponent<ThirdPersoncam>();
    }

    /// <summary>
    /// One mono clip of 44100 samples at 44100 Hz, so one second long, named after the sound kind.
    /// </summary>
    static AudioClip[] Clips(string name) => new[] { AudioClip.Create(name, 44100, 1, 44100, false) };

    // The Player's character prefab for a possessed unit: motor, controller, combat, animator, follow point and its camera.
    static GameObject Character()
    {
        var ch = EngineLoop.NewPrefab("Character");
        ch.AddComponent<KinematicCharacterMotor>();
        var ecc = ch.AddComponent<ExampleCharacterController>();
        ch.AddComponent<CombatController>();
        ch.AddComponent<CharacterAnimator>();
        // The camera follow point sits 1.6 units above the character root.
        ecc.CameraFollowPoint = EngineLoop.NewPrefab("Follow", ch.transform).transform;
        ecc.CameraFollowPoint.localPosition = new Vector3(0, 1.6f, 0);
        ecc.MeshRoot = EngineLoop.NewPrefab("Mesh", ch.transform).transform;
        // The character carries its own child camera with ExampleCharacterCamera.
        EngineLoop.NewPrefab("Camera", ch.transform).AddComponent<Camera>().gameObject.AddComponent<ExampleCharacterCamera>();
        return ch;
    }

    // The map-mod scene ("BlankMap"): the battle scene whose blank terrain LoadMapMod replaces; LoadMapMod runs
    // ahead of NavGrid, so the mod map's grid reaches NavGrid.
    public static void BlankMap()
    {
        // The loader is created before Build, so it precedes every object Build makes.
        var loader = new GameObject("MapModLoader").AddComponent<LoadMapMod>();
        Build();
        // Build adds exactly one NavGrid and one Terrain, so these lookups return the ones it just
        // made; they must run after Build.
        loader.grid = Object.FindObjectOfType<NavGrid>();
        loader.blankterr = Object.FindObjectOfType<Terrain>();
    }

    // One weather of the time-of-day object: its day, sunset and night looks, greyed by its clouds; each look's sky
    // material holds its sky cube.
    static TimeOfDayUEBStwo.Weather Weather(string type, float sun, float rain, float grey)
    {
        // Look builds one time-of-day look and captures type, rain and grey from Weather, so all
        // three looks share the weather's rain amount and grey.
        TimeOfDayUEBStwo.WeatherOne Look(string time, float intensity, Color light, Color tint, Color top, Color horizon, Color ground)
        {
            // Moves a color toward its own grey by the fraction grey. A grey of 0 keeps the color
            // (Clear), while 0.8 moves each channel 80% of the way (Rain). Alpha also moves toward
            // 1.
            Color Dull(Color c) => Color.Lerp(c, new Color(c.grayscale, c.grayscale, c.grayscale, 1), grey);
            // Every look gets its own skybox material and 64-pixel cubemap, named for example
            // "RainNight".
            var sky = new Material(Shader.Find("Skybox/Cubemap"));
            sky.SetTexture("_Tex", new Cubemap(64, TextureFormat.RGBA32, false) { name = type + time });
            // The fog color reuses the horizon color.
            return new TimeOfDayUEBStwo.WeatherOne
            {
                SkyMat = sky, SunIntensity = intensity, RainAmount = rain, SunColor = Dull(light), CubeTint = Dull(tint),
                SkyTop = Dull(top), SkyHorz = Dull(horizon), FogColor = Dull(horizon), Ground = Dull(ground)
            };
        }
        // Sun intensity is scaled by time of day: Day keeps it, Sunset takes 0.7 of it and Night
        // 0.2. For Clear (1.1) that gives 1.1, 0.77 and 0.22; for Rain (0.4) it gives 0.4, 0.28
        // and 0.08.
        return new TimeOfDayUEBStwo.Weather
        {
            WeatherType = type,
            Day = Look("Day", sun, new Color(1, 0.96f, 0.88f), Color.white, new Color(0.38f, 0.56f, 0.85f), new Color(0.72f, 0.8f, 0.88f), new Color(0.42f, 0.38f, 0.32f)),
            Sunset = Look("Sunset", sun * 0.7f, new Color(1, 0.6f, 0.32f), new Color(1, 0.78f, 0.66f), new Color(0.32f, 0.34f, 0.55f), new Color(0.9f, 0.58f, 0.4f), new Color(0.3f, 0.22f, 0.18f)),
            Night = Look("Night", sun * 0.2f, new Color(0.55f, 0.65f, 0.95f), new Color(0.2f, 0.24f, 0.4f), new Color(0.03f, 0.05f, 0.12f), new Color(0.08f, 0.1f, 0.18f), new Color(0.03f, 0.03f, 0.05f))
        };
    }

    /// <summary>
    /// One flag picks the power. A twister gets no sound, kill time 0, radius 15 and only twister
    /// force 25; otherwise (Nuke) it gets kill time 8, radius 40 and add-force 60.
    /// </summary>
    static GameObject Power(string name, bool twister)
    {
        var ev = EngineLoop.NewPrefab(name).AddComponent<PhysicsEvent>();
        ev.gameObject.AddComponent<AudioSource>();
        ev.AtStart = true;
        ev.NoSound = twister;
        ev.KillTime = twister ? 0 : 8;
        ev.MyPhysics = new PhysicsEvent.BGPhysicsEvent { Radius = twister ? 15 : 40, ForceAdd = twister ? 0 : 60, TwisterForce = twister ? 25 : 0 };
        return ev.gameObject;
    }

    // An army as the menu lists it (a prefab), with its soldier character registered under Resources.
    public static Army ArmyPrefab(string unit)
    {
        // Each call makes a new Army plus a character named unit + "Character", for example
        // "SwordsmanCharacter". MenuScene later loads mod characters by that name.
        var army = EngineLoop.NewPrefab(unit).AddComponent<Army>();
        army.GpuAiCompute = new ComputeShader();
        army.PrefabName = unit + "Character";
        army.BattleUnitSetting.UnitName = unit;
        // Each army gets its own blood projectile object with a one-triangle mesh and its own
        // material.
        army.BloodParticle = EngineLoop.NewPrefab("Blood").AddComponent<ProjectileSettings>();
        army.BloodParticle.ProjRun = new ComputeShader();
        army.BloodParticle.ProjectileMesh = army.BloodParticle.gameObject.AddComponent<MeshFilter>();
        army.BloodParticle.ProjectileMesh.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        army.BloodParticle.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Blood"));
        // Animation indices 0, 4 and 5 all fall inside the six clips built below (0 to 5); there
        // are no charge attacks.
        army.Animations = new Army.AnimationList { Idle = new[] { 0 }, Attacks = new[] { 4 }, ChargeAttacks = new int[0], Deaths = new[] { 5 } };
        var ch = EngineLoop.NewPrefab(army.PrefabName);
        ch.AddComponent<Animator>();
        var setup = ch.AddComponent<CharacterSetup3>();
        // The body is a single-triangle skinned mesh under the character.
        var skin = EngineLoop.NewPrefab("Body", ch.transform).AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        // A single LOD, drawn up to distance 500, with no combine groups or excluded materials.
        setup.MeshData.Lods = new[] { new CharacterSetup3.Lod { SkinnedMeshes = new[] { skin }, CombineGroups = new CharacterSetup3.Combiners[0], ExcludeMaterials = new int[0], MaxRenderDist = 500 } };
        setup.MeshData.Animations = new CharacterSetup3.AnimationData[6];
        // Six clips named clip0 to clip5, each with 10 key frames and no offsets.
        for (int i = 0; i < 6; i++)
        {
            setup.MeshData.Animations[i] = new CharacterSetup3.AnimationData { Clip = new AnimationClip { name = "clip" + i }, KeyFrames = 10, OtherOffsets = new CharacterSetup3.OffSets[0] };
        }
        var render = ch.AddComponent<CharacterRenderer3>();
        render.SkinCompute = new ComputeShader { name = "GpuAcc" };
        render.LodCompute = new ComputeShader { name = "ProcessLod" };
        // The key is PrefabName, so changing its format changes the name MenuScene loads mod
        // characters by.
        EngineLoop.RegisterAsset(army.PrefabName, ch);
        return army;
    }

    static GameObject MenuCanvas()
    {
        // UIManager and MenuFunctions share one canvas object, and most menu elements below are
        // parented to it.
        var ui = EngineLoop.NewPrefab("MenuCanvas").AddComponent<UIManager>();
        ui.gameObject.AddComponent<MenuFunctions>();
        var t = ui.transform;
        ui.mainMenu = Ui<Image>("MainMenu", t).gameObject;
        ui.inventoryHeader = Ui<Image>("InventoryHeader", t).gameObject;
        // The toggles are stored by their RectTransform, not by the Toggle component.
        ui.toggleSprintToggle = Ui<Toggle>("Sprint", t).transform as RectTransform;
        ui.toggleWalkToggle = Ui<Toggle>("Walk", t).transform as RectTransform;
        ui.invertYToggle = Ui<Toggle>("InvertY", t).transform as RectTransform;
        ui.matchSensitivitiesToggle = Ui<Toggle>("Match", t).transform as RectTransform;
        ui.horzSlider = Ui<Slider>("HorzSlider", t);
        ui.vertSlider = Ui<Slider>("VertSlider", t);
        ui.horzInputField = Ui<InputField>("HorzField", t);
        ui.vertInputField = Ui<InputField>("VertField", t);
        // One "Rows" rect is assigned to all six row fields, so they all refer to the same object.
        ui.horzSens = ui.vertSens = ui.remapController = ui.defaultKeyboard = ui.defaultController = ui.defaultMapping = Ui<Image>("Rows", t).rectTransform;
        ui.customScrollView = Ui<ScrollRect>("Scroll", t);
        // The scroll content is a child of the scroll view itself.
        ui.customScrollView.content = Ui<Image>("Content", ui.customScrollView.transform).rectTransform;
        // With a null parent these two are made at the root through EngineLoop.NewPrefab, not
        // under the canvas.
        ui.customizeText = Ui<Text>("CustomizeText", null).gameObject;
        ui.customizeButton = Ui<Image>("CustomizeButton", null).gameObject;
        ui.customizeButton.AddComponent<CustomizeButton>();
        Ui<Text>("Label", ui.customizeButton.transform);
        return ui.gameObject;
    }

    // The free-fly and RTS camera with its order menu, as the map's camera carries it.
    public static FlyCam RtsCamera(GameObject cam)
    {
        var fly = cam.AddComponent<FlyCam>();
        // The RTS canvas is a child of the camera, so Ui makes its elements as plain scene
        // objects.
        var hud = new GameObject("RtsCanvas", typeof(Canvas)).transform;
        hud.SetParent(cam.transform);
        fly.OrderMenu = Ui<Image>("OrderMenu", hud).transform;
        fly.TeamOrderMenu = Ui<Image>("TeamOrderMenu", hud).transform;
        // The team text goes under the team order menu; the selection count and average-hp texts
        // go under the order menu.
        fly.TeamText = Ui<Text>("TeamText", fly.TeamOrderMenu);
        fly.SelectedAmountText = Ui<Text>("SelectedAmount", fly.OrderMenu);
        fly.AverageHpText = Ui<Text>("AverageHp", fly.OrderMenu);
        // Five order buttons, each an Image child of the order menu.
        fly.RtsButtons = new FlyCam.Buttons
        {
            HoldGround = Ui<Image>("HoldGround", fly.OrderMenu), Defend = Ui<Image>("Defend", fly.OrderMenu),
            Charge = Ui<Image>("Charge", fly.OrderMenu), Goto = Ui<Image>("Goto", fly.OrderMenu), GotoAttack = Ui<Image>("GotoAttack", fly.OrderMenu)
        };
        return fly;
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        // With no parent, or under a parent whose scene has no name, the object comes from
        // EngineLoop.NewPrefab(name, parent). Under a parent in a named scene it is a plain
        // GameObject.
        var go = parent == null || parent.gameObject.scene.name == null ? EngineLoop.NewPrefab(name, parent) : new GameObject(name);
        // Adding a RectTransform replaces the object's Transform, as UI elements need.
        go.AddComponent<RectTransform>();
        // A false worldPositionStays keeps local values, and a null parent leaves the object at
        // the root.
        go.transform.SetParent(parent, false);
        // Reuses a component already present instead of adding a second one, for example the
        // RectTransform just added when T is RectTransform.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
