// Builds the main menu scene ("MenuMain"): the objects its scripts look up, wired as the scene wires them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Static builder for the main menu. Program presses buttons by their object names through
/// GameObject.Find, so names such as CustomBattle, AddArmy and StartBattle must stay unique.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// Builds the camera, projectiles, map list, BattleMenu and LoadMods, then the canvas and its
    /// controls, then the intro. Only at the end does it hook the controls' events to BattleMenu,
    /// once every field they use is assigned.
    /// </summary>
    public static void Build()
    {
        var cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
        cam.tag = "MainCamera";
        // The camera looks straight at the overlay canvas, so the mouse's ray meets the army markers' colliders.
        cam.GetComponent<Camera>().orthographic = true;
        // The orthographic size is half the view height, so one world unit is one pixel. On a
        // 1080-pixel screen the size is 540, and the camera centre sits at y 540, 10 units in
        // front of the canvas plane.
        cam.GetComponent<Camera>().orthographicSize = Screen.height / 2f;
        cam.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10);
        // The master volume slider is hooked to this AudioLimit's ChangeVolume at the end.
        var limit = cam.AddComponent<AudioLimit>();
        limit.Goal = 0.8f;
        // An EventSystem lets the UI receive clicks and edits.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The Arrow and BloodVolume settings are children of one Projectiles object.
        var shots = EngineLoop.NewPrefab("Projectiles").transform;
        var arrow = EngineLoop.NewPrefab("Arrow", shots).AddComponent<ProjectileSettings>();
        arrow.ProjRun = new ComputeShader();
        // A capsule primitive supplies the arrow mesh and is moved under the arrow.
        arrow.ProjectileMesh = GameObject.CreatePrimitive(PrimitiveType.Capsule).GetComponent<MeshFilter>();
        arrow.ProjectileMesh.transform.SetParent(arrow.transform);
        var blood = EngineLoop.NewPrefab("BloodVolume", shots).AddComponent<ProjectileSettings>();
        // One map, Desert, whose scene name "DesertMap" is one that Program registers; its grid
        // and terrain size are both 1000.
        var maps = EngineLoop.NewPrefab("MapListing").AddComponent<MapListing>();
        maps.Maps = new List<TerrainSettings.MapCreate>();
        maps.Maps.Add(new TerrainSettings.MapCreate
        {
            MapName = "Desert", SceneName = "DesertMap", SubFolderDirectory = "", MapImage = new Texture2D(64, 64),
            GridSize = 1000, TerrainSize = 1000
        });

        var menu = new GameObject("BattleMenu");
        var mods = menu.AddComponent<LoadMods>();
        // LoadMods and BattleMenu share the BattleMenu object.
        var bm = menu.AddComponent<BattleMenu>();
        bm.Maps = maps;
        // Each NewArmy call also registers that army's character; only Archer carries a
        // projectile, the arrow.
        bm.Armies = new[] { NewArmy("Swordsman", "Infantry", null), NewArmy("Archer", "Ranged", arrow) };
        bm.BgCustomArmies = new[] { NewArmy("Militia", "Custom", null) };
        bm.AllProjectiles = new List<ProjectileSettings> { arrow };
        bm.MapSprites = new List<Sprite>();
        bm.UnitUiList = new List<ParentUnitMenu>();
        bm.BloodVolumeSet = blood;
        bm.DefaultController = new RuntimeAnimatorController();
        // Five team colors.
        bm.Cols = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.white };
        bm.CharacterSpawnPos = new GameObject("CharacterSpawnPos").transform;

        var music = new GameObject("LoadMusic", typeof(AudioSource));
        music.AddComponent<MusicFade>();
        bm.LoadMusic = music;
        bm.Musics = new[] { music.GetComponent<AudioSource>() };
        // The music starts playing as soon as the scene is built.
        music.GetComponent<AudioSource>().Play();

        // The main canvas is made with no parent, at the root.
        var canvas = Ui<Canvas>("MainCanv", null).transform;
        bm.MainCanv = canvas;
        // Two mod armies in the category "Modded Units". They are built like the others, so their
        // characters are registered before the loop below loads them.
        mods.BaseModArmy = new[] { NewArmy("ModSet1", "Modded Units", null), NewArmy("ModSet2", "Modded Units", null) };
        var lods = ModLods();
        foreach (var a in mods.BaseModArmy)
        {
            // Each mod army is deactivated and flagged as mod and streaming asset, and all of them
            // share the one LOD set from ModLods.
            a.gameObject.SetActive(false);
            a.IsMod = true;
            a.StreamingAsset = true;
            // Loads, by PrefabName, the character that ArmyPrefab registered for this army, for
            // example "ModSet1Character".
            a.ModAnimationCopy = Resources.Load<GameObject>(a.PrefabName).GetComponent<CharacterSetup3>();
            a.ModLodDefaultSettings = lods;
        }
        mods.BlankMap = EngineLoop.NewPrefab("BlankMaps").AddComponent<MapListing>();
        // A new list copying the Desert entry, so adding Blank below leaves the BattleMenu's own
        // map list with Desert alone.
        mods.BlankMap.Maps = new List<TerrainSettings.MapCreate>(maps.Maps);
        mods.BlankMap.Maps.Add(new TerrainSettings.MapCreate
        {
            MapName = "Blank", SceneName = "BlankMap", SubFolderDirectory = "", MapImage = new Texture2D(64, 64), GridSize = 1000, TerrainSize = 1000
        });
        mods.SoundLookUp = new[] { 0 };
        mods.ErrorWindow = Ui<Image>("ModError", canvas).transform;
        // The error window starts hidden; its text is a child of it.
        mods.ErrorWindow.gameObject.SetActive(false);
        mods.ErrorText = Ui<Text>("ModErrorText", mods.ErrorWindow);
        mods.NotInitialized = Ui<Text>("SteamStatus", canvas);
        mods.ModsactiveLabel = Ui<Text>("ModsActive", canvas);
        bm.MainStart = Ui<Image>("MainStart", canvas).transform;
        var map = Ui<Image>("BattleMap", canvas).transform;
        bm.BattleMap = map;
        var custom = Ui<Button>("CustomBattle", bm.MainStart);
        // CustomBattle hides the start panel and shows the battle map panel; it is the first
        // button Program presses.
        custom.onClick.AddListener(() => { bm.MainStart.gameObject.SetActive(false); map.gameObject.SetActive(true); });

        // ContentType 0 is Standard, so the battle name accepts any text.
        bm.BattleNameSave = Field("BattleName", map, "", 0);
        bm.BattlesList = Drop("Battles", map);
        // Four options: Default first, then Clear, Cloudy and Rain in the same order as the battle
        // scene's weathers.
        bm.Weather = Drop("Weather", map, "Default", "Clear", "Cloudy", "Rain");
        var weatherTip = bm.Weather.gameObject.AddComponent<ToolTip>();
        weatherTip.Tip = "";
        // One tip per weather option in option order, and an empty tip for the dropdown itself.
        weatherTip.DropDownTips = new[] { "Map weather", "Sun", "Clouds", "Rain" };
        var hours = new string[24];
        // Options run from "0:00" to "23:00", so each option's index equals its hour.
        for (int i = 0; i < 24; i++)
        {
            hours[i] = i + ":00";
        }
        bm.TimeMap = Drop("Time", map, hours);
        bm.Freeze = Ui<Toggle>("Freeze", map);
        // The map and saved-battle dropdowns start with no options.
        bm.MapSelect = Drop("MapSelect", map);
        bm.EnableRts = Ui<Toggle>("Rts", map);
        bm.BloodVolumes = Ui<Toggle>("Blood", map);
        bm.MapBoundary = Ui<Toggle>("Bounds", map);
        bm.NoGore = Ui<Toggle>("NoGore", map);
        bm.StartBattleButton = Ui<Button>("StartBattle", map);
        var tip = bm.StartBattleButton.gameObject.AddComponent<ToolTip>();
        tip.Tip = "Armies of two teams are needed";
        tip.OnButtonDisable = true;
        tip.DropDownTips = new string[0];
        bm.ArmyCount = Ui<Text>("ArmyCount", map);
        bm.PerformanceWarning = Ui<Text>("PerformanceWarning", map);
        bm.DistanceMeasure = Ui<Text>("Distance", map);
        bm.LoadPercent = Ui<Text>("LoadPercent", map);
        bm.LoadBar = Ui<Image>("LoadBar", map);
        // Ui reuses the RectTransform it just added, so Center and Zoom are bare rects. The map
        // image, the bounds and the army markers sit under Zoom.
        bm.Center = Ui<RectTransform>("Center", map);
        bm.Zoom = Ui<RectTransform>("Zoom", map);
        bm.MapSprite = Ui<Image>("MapImage", bm.Zoom);
        // The map image is 1000 by 1000, the same number as the Desert map's grid and terrain
        // size.
        bm.MapSprite.rectTransform.sizeDelta = new Vector2(1000, 1000);
        bm.BoundsLeft = Ui<RectTransform>("BoundsLeft", bm.Zoom);
        bm.BoundsRight = Ui<RectTransform>("BoundsRight", bm.Zoom);
        bm.BoundsTop = Ui<RectTransform>("BoundsTop", bm.Zoom);
        bm.BoundsBottom = Ui<RectTransform>("BoundsBottom", bm.Zoom);

        // The one starting army row, wired to this BattleMenu; it joins UnitUiList at the end.
        var row = Ui<ParentUnitMenu>("Army", map);
        row.Bm = bm;
        row.Category = Drop("Category", row.transform);
        row.Unit = Drop("Unit", row.transform);
        // Four teams; the team dropdown also gets an Image.
        row.Team = Drop("Team", row.transform, "Team 1", "Team 2", "Team 3", "Team 4");
        row.Team.gameObject.AddComponent<Image>();
        row.Amount = Field("Amount", row.transform, "100", InputField.ContentType.IntegerNumber);
        var clamp = row.Amount.gameObject.AddComponent<MinMaxValues>();
        clamp.MinValue = 1;
        // Amount starts at 100, and MinMaxValues holds it to the range 1 to 1,000,000.
        clamp.MaxValue = 1000000;
        row.Orders = Drop("Orders", row.transform, "Attack", "Hold", "Defend", "Charge");
        // Space and rank start at 1 as decimal fields.
        row.Space = Field("Space", row.transform, "1", InputField.ContentType.DecimalNumber);
        row.Rank = Field("Rank", row.transform, "1", InputField.ContentType.DecimalNumber);
        row.Delete = Ui<Button>("Delete", row.transform);
        // AddComponent runs Awake at once on this active object, so RowEvents must be added only
        // after every row field it reads is set. Added earlier, its Awake would read fields not
        // yet assigned.
        row.gameObject.AddComponent<RowEvents>();
        row.ArmyUi = Ui<Image>("ArmyMarker", bm.MapSprite.transform).rectTransform;
        // The anchors sit at the map image's bottom-left, so the marker is 300 right and 500 up
        // from that corner.
        row.ArmyUi.anchorMin = row.ArmyUi.anchorMax = Vector2.zero;
        row.ArmyUi.anchoredPosition = new Vector2(300, 500);
        row.ArmyUi.gameObject.AddComponent<ClickDrag>();
        // Gives the mouse's ray a 100 by 100 target on the marker.
        row.ArmyUi.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
        bm.UnitUiList.Add(row);

        bm.AllUnitBrowse = Drop("AllUnits", map);
        bm.CustomUnitBrowse = Drop("CustomUnits", map);
        bm.CustomUnitSaveName = Field("CustomName", map, "", 0);
        bm.ProjectileDrop = Drop("Projectile", map);
        bm.IsRanged = Ui<Toggle>("IsRanged", map);
        var ints = new List<InputField>();
        var decimals = new List<InputField>();
        // Stat makes a field starting at "0" and files it into ints or decimals by its type.
        InputField Stat(string name, bool dec)
        {
            var f = Field(name, map, "0", dec ? InputField.ContentType.DecimalNumber : InputField.ContentType.IntegerNumber);
            (dec ? decimals : ints).Add(f);
            return f;
        }
        bm.HealthInput = Stat("Health", false);
        bm.DamageInput = Stat("Damage", false);
        bm.AttackSpeedInput = Stat("AttackSpeed", true);
        bm.AttackRange = Stat("AttackRange", true);
        bm.Impact = Stat("Impact", true);
        bm.SplashAmount = Stat("SplashAmount", false);
        bm.SplashRadius = Stat("SplashRadius", false);
        bm.Accuracy = Stat("Accuracy", true);
        bm.ProjectileSpeed = Stat("ProjectileSpeed", true);
        bm.MeleeBlock = Stat("MeleeBlock", false);
        bm.RangeBlock = Stat("RangeBlock", false);
        bm.RangeblockForce = Stat("RangeBlockForce", false);
        bm.MeleeArmor = Stat("MeleeArmor", false);
        bm.RangeArmor = Stat("RangeArmor", false);
        bm.RangeArmorForce = Stat("RangeArmorForce", false);
        bm.MoveSpeed = Stat("MoveSpeed", true);
        // Integers come first, then decimals. That gives 10 integer fields (Health to
        // RangeArmorForce, in creation order) and 6 decimal ones (AttackSpeed to MoveSpeed), 16 in
        // all. Health is index 0 and AttackSpeed index 10.
        ints.AddRange(decimals);
        bm.InputsAboveZero = ints.ToArray();

        bm.MasterVol = Ui<Slider>("MasterVolume", map);
        // Master volume starts at 1 and music at 0.8, the same value as AudioLimit's goal.
        bm.MasterVol.value = 1;
        bm.MusicVol = Ui<Slider>("MusicVolume", map);
        bm.MusicVol.value = 0.8f;
        // Six detail levels, indices 0 to 5.
        string[] levels = { "Lowest", "Low", "Medium", "High", "Higher", "Ultra" };
        bm.OverAllGraphics = Drop("Graphics", map, levels);
        // Only the overall dropdown gets a seventh option, Custom, at index 6.
        bm.OverAllGraphics.options.Add(new Dropdown.OptionData("Custom"));
        bm.CharacterMeshDetail = Drop("CharacterDetail", map, levels);
        bm.MaxBoneAnimators = Drop("BoneAnimators", map, levels);
        bm.PostProcessing = Drop("PostProcessing", map, levels);
        bm.EnvironmentDetail = Drop("Environment", map, levels);
        bm.ShadowsAndLighting = Drop("Shadows", map, levels);
        bm.ShowFps = Ui<Toggle>("ShowFps", map);

        var intro = new GameObject("IntroCredit", typeof(AudioSource));
        bm.IntroCredit = intro.transform;
        var logo = new GameObject("Logo");
        logo.transform.SetParent(intro.transform);
        // The logo stays hidden until the first intro key shows it.
        logo.SetActive(false);
        var hint = Ui<Text>("SkipHint", intro.transform);
        hint.text = "Space to skip";
        var fade = hint.gameObject.AddComponent<FadeText>();
        fade.FadeIn = fade.FadeOut = true;
        // The skip hint fades both in and out, with a 0.5-second start pause and a 0.5-second
        // fade.
        fade.StartPauseTime = fade.FadeTime = 0.5f;
        var lc = intro.AddComponent<LogoCode>();
        lc.PlayOnStart = true;
        // 44100 × 3 samples at 44100 Hz make a three-second stereo clip, as long as the two keys
        // together (2.5 + 0.5 seconds).
        lc.music = AudioClip.Create("IntroMusic", 44100 * 3, 2, 44100, false);
        // The first key shows the logo for 2.5 seconds. The second, lasting 0.5 seconds, enables
        // the main canvas and disables the intro object.
        lc.Keys = new[]
        {
            Key(logo, 2.5f, new GameObject[0], new GameObject[0]),
            Key(null, 0.5f, new[] { canvas.gameObject }, new[] { intro })
        };
        // Only the first key moves its object, by Vector3.up.
        lc.Keys[0].MoveObject = Vector3.up;

        // These lambdas drop the new value and call BattleMenu methods without it.
        bm.Weather.onValueChanged.AddListener(v => bm.ChangeWeather());
        bm.TimeMap.onValueChanged.AddListener(v => bm.ChangeTime());
        bm.MapSelect.onValueChanged.AddListener(v => bm.ChangeMapSelect());
        bm.NoGore.onValueChanged.AddListener(v => bm.SaveGore());
        // Method groups pass the new value straight on.
        bm.MusicVol.onValueChanged.AddListener(bm.ChangeMusicVolume);
        bm.MasterVol.onValueChanged.AddListener(limit.ChangeVolume);
        bm.OverAllGraphics.onValueChanged.AddListener(bm.ChangeGraphics);
        // Each of the five detail dropdowns calls CheckAllGraphics with its own new index.
        foreach (var d in new[] { bm.CharacterMeshDetail, bm.MaxBoneAnimators, bm.PostProcessing, bm.EnvironmentDetail, bm.ShadowsAndLighting })
        {
            d.onValueChanged.AddListener(bm.CheckAllGraphics);
        }
        // The FPS toggle passes the overall dropdown's index instead of its bool.
        bm.ShowFps.onValueChanged.AddListener(v => bm.CheckAllGraphics(bm.OverAllGraphics.value));
        bm.AllUnitBrowse.onValueChanged.AddListener(bm.LoadSelectUnit);
        bm.CustomUnitBrowse.onValueChanged.AddListener(bm.LoadCustomUnit);
        // Every one of the 16 stat fields calls CheckInputValues when editing ends.
        foreach (var f in bm.InputsAboveZero)
        {
            f.onEndEdit.AddListener(v => bm.CheckInputValues());
        }
        // AddArmy is the second button Program presses.
        Button("AddArmy", map, bm.AddArmy);
        Button("RemoveArmy", map, bm.RemoveLastArmy);
        Button("ResetBattle", map, bm.ResetBattle);
        Button("SaveBattle", map, bm.SaveCustomBattle);
        Button("LoadBattle", map, bm.LoadCustomBattle);
        Button("DeleteBattle", map, bm.DeleteCustomBattle);
        Button("EditUnits", map, bm.OpenCustomMenu);
        Button("CloseUnits", map, bm.CloseCustomMenu);
        Button("SaveUnit", map, bm.SaveCustomUnit);
        Button("DeleteUnit", map, bm.DeleteCustomUnit);
        // Quit sits on the main canvas, not on the battle map panel.
        Button("Quit", canvas, bm.ExitGame);
        // StartBattleButton already exists, so only its listener is added here.
        bm.StartBattleButton.onClick.AddListener(bm.StartBattle);
    }

    static Army NewArmy(string name, string category, ProjectileSettings shot)
    {
        // ArmyPrefab sets the unit name; NewArmy adds the category and the projectile, which is
        // null for Swordsman and for the custom and mod armies.
        var army = BattleScene.ArmyPrefab(name);
        army.BattleUnitSetting.UnitCategory = category;
        army.Projectile = shot;
        return army;
    }

    // The LOD levels a mod character gets: three crunched meshes, the low-poly body and its billboard.
    static LodProcedural ModLods()
    {
        // Five levels by distance: 4000, 1500, 500 and 150 triangles at 15, 40, 90 and 200, with
        // the 150-triangle level using the low-poly body, and a sprite at 1000.
        var lods = EngineLoop.NewPrefab("ModLodDefaults").AddComponent<LodProcedural>();
        lods.LodToGenerate = new List<LodProcedural.LodSettings>
        {
            new LodProcedural.LodSettings { GoalTris = 4000, Distance = 15 },
            new LodProcedural.LodSettings { GoalTris = 1500, Distance = 40 },
            new LodProcedural.LodSettings { GoalTris = 500, Distance = 90 },
            new LodProcedural.LodSettings { GoalTris = 150, Distance = 200, UseLowPolyDude = true },
            new LodProcedural.LodSettings { Distance = 1000, IsSprite = true }
        };
        var body = EngineLoop.NewPrefab("LowPolyHuman");
        body.AddComponent<Animator>();
        var skin = EngineLoop.NewPrefab("LowBody", body.transform).AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        skin.sharedMaterial = new Material(Shader.Find("Standard"));
        // GenerateLowTex is added disabled.
        skin.gameObject.AddComponent<GenerateLowTex>().enabled = false;
        var board = EngineLoop.NewPrefab("Billboard").AddComponent<SkinnedMeshRenderer>();
        // Four vertices make two triangles that share the edge between vertices 1 and 2.
        board.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right, Vector3.one }, triangles = new[] { 0, 1, 2, 2, 1, 3 } };
        board.sharedMaterial = new Material(Shader.Find("Billboard"));
        board.sharedMaterial.SetFloat("scl", 1);
        // Marks the set humanoid and gives it the low-poly body and billboard object that the last
        // two levels refer to.
        lods.otherSettings.Humanoid = true;
        lods.otherSettings.LowPolyHuman = body;
        lods.otherSettings.SpriteOb = board.gameObject;
        return lods;
    }

    static LogoCode.AnimKey Key(GameObject show, float length, GameObject[] enable, GameObject[] disable)
    {
        // Every key gets an empty RemoveBurn array.
        return new LogoCode.AnimKey { ObjectToEnable = show, KeyTimeLength = length, ObjectsToEnable = enable, ObjectsToDisable = disable, RemoveBurn = new Renderer[0] };
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        // Unlike BattleScene's Ui, this one always creates a plain GameObject, whatever the
        // parent.
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        // Reuses an existing component, such as the RectTransform just added, instead of adding a
        // second one.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static Dropdown Drop(string name, Transform parent, params string[] options)
    {
        // With no option strings the dropdown starts empty.
        var d = Ui<Dropdown>(name, parent);
        d.AddOptions(new List<string>(options));
        return d;
    }

    static InputField Field(string name, Transform parent, string text, InputField.ContentType type)
    {
        var f = Ui<InputField>(name, parent);
        f.contentType = type;
        // The content type is set before the starting text.
        f.text = text;
        return f;
    }

    static void Button(string name, Transform parent, UnityEngine.Events.UnityAction click)
    {
        // The button is created and wired in one step, and no reference to it is kept.
        Ui<Button>(name, parent).onClick.AddListener(click);
    }

    // The row's inspector-wired events: a row cloned by AddArmy carries them too.
    public class RowEvents : MonoBehaviour
    {
        void Awake()
        {
            // The lambdas capture this object's own ParentUnitMenu, so a cloned row's events act
            // on the clone, not on the row it was copied from.
            var row = GetComponent<ParentUnitMenu>();
            row.Category.onValueChanged.AddListener(v => row.ChangeCategory());
            // Unit, amount, space and rank changes all call the BattleMenu's UpdateArmies, while
            // Category calls the row's own ChangeCategory.
            row.Unit.onValueChanged.AddListener(v => row.Bm.UpdateArmies());
            row.Amount.onEndEdit.AddListener(v => row.Bm.UpdateArmies());
            row.Space.onEndEdit.AddListener(v => row.Bm.UpdateArmies());
            row.Rank.onEndEdit.AddListener(v => row.Bm.UpdateArmies());
            // Delete removes this row through the BattleMenu.
            row.Delete.onClick.AddListener(() => row.Bm.RemoveArmy(row));
        }
    }
}
