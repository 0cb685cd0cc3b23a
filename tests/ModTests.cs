/*
 * Runs the mod loaders end to end through a StreamingAssets folder under the test directory.
 * ModFolder writes .bgmod key=value files, Menu builds the main menu and runs its start-up, and
 * the tests then read the maps, units, labels and error text that result. The battle tests start a
 * scene from that menu and inspect the loaded map or character. Logged exceptions are gathered in
 * errors so each test can assert that none were thrown, and Dispose puts back the static flags
 * that menu and battle code leave set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LapinerTools.Steam.UI;
using LapinerTools.uMyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Mods and workshop: finding and loading character and map mods, map images, uploads.
public class ModTests : TestBase, IDisposable
{
    /// <summary>
    /// Only messages logged as exceptions land here; other log types are ignored.
    /// </summary>
    readonly List<string> errors = new List<string>();
    readonly string assets;

    /// <summary>
    /// Pointing streamingAssetsPath at the test directory means the loaders see only the mods a
    /// test writes.
    /// </summary>
    public ModTests()
    {
        assets = Path.Combine(Dir, "StreamingAssets");
        Application.streamingAssetsPath = assets;
        Application.logMessageReceived += (t, s, type) =>
        {
            if (type == LogType.Exception)
            {
                errors.Add(t);
            }
        };
    }

    string ModFolder(string name, params string[] files)
    {
        // CreateDirectory also succeeds when the folder already exists, so a test may call
        // ModFolder twice with the same name.
        string dir = Directory.CreateDirectory(Path.Combine(assets, name)).FullName;
        // Files come as name and content pairs; a trailing name without content is skipped.
        for (int i = 0; i + 1 < files.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
        }
        // The path is returned with a forward slash, the form the tests compare against SubFolder
        // and SubFolderDirectory.
        return assets + "/" + name;
    }

    static Text NewText(string name) => new GameObject(name).AddComponent<Text>();

    void IDisposable.Dispose()
    {
        // Static fields outlive the test instance, so they are reset before the base cleanup;
        // otherwise a battle or map mod from one test would leave these values set for the next.
        BattleMenu.ArmiesToSpawn = null;
        BattleMenu.DidBattle = ThreadManager.NoGore = NavGrid.EnableRts = NavGrid.DisableRts = NavGrid.FitGridToArmies = FlyCam.PositionToArmy = false;
        LoadMapMod.prefabName = LoadMapMod.subFolder = null;
        Dispose();
    }

    // The main menu as the start builds it: LoadMods sits on the BattleMenu object.
    (BattleMenu, LoadMods) Menu()
    {
        // Scene builders are registered by name before the load, and one Step runs the menu's
        // start-up, after which the mod scan results are in place.
        LogoCode.played = true;
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.RegisterScene("BlankMap", BattleScene.BlankMap);
        SceneManager.LoadScene("MenuMain");
        EngineLoop.Step();
        var bm = Object.FindObjectOfType<BattleMenu>();
        return (bm, bm.GetComponent<LoadMods>());
    }

    [Fact]
    public void ModFoldersAddMapAndUnitToTheBattleMenu()
    {
        // Knight sets every key the test checks; Orc sets only hp, so its other values fall back
        // to the defaults asserted further down.
        string chars = ModFolder("ModCharacterTest", "MODDATA-Knight.bgmod", "animset=2\nhp=250\nattrange=1,5\nunitwidth=0.6\nprojectile=-1\n", "MODDATA-Orc.bgmod", "hp=400\n");
        string maps = ModFolder("ModMapTest", "MAPMODDATA-Isle.bgmod", "size=1000\ntersize=900\nMapCornerX=10\n");
        // The image is matched to the map by the name after "mapimage - "; a width of 4 shows this
        // file was read, since the fallback template is 64 wide.
        File.WriteAllBytes(Path.Combine(assets, "ModMapTest", "mapimage - Isle.png"), new Texture2D(4, 2).EncodeToPNG());

        var (bm, lm) = Menu();

        // The built-in Desert stays first and the mod map is appended, so Maps[1] is Isle.
        Assert.Equal(new[] { "Desert", "Isle" }, bm.MapSelect.options.Select(o => o.text));
        var map = bm.Maps.Maps[1];
        // size is expected to become GridSize 1000 and tersize TerrainSize 900, with map mods
        // played in the BlankMap scene.
        Assert.Equal(("Isle", "BlankMap", maps, 1000, 900f), (map.MapName, map.SceneName, map.SubFolderDirectory, map.GridSize, map.TerrainSize));
        Assert.Equal(10f, map.GridCorner.x);
        Assert.Equal(4, map.MapImage.width);
        var unit = bm.Armies.Single(a => a.name == "Knight");
        Assert.Equal(("Knight", "Knight", "Modded Units", chars), (unit.PrefabName, unit.BattleUnitSetting.UnitName, unit.BattleUnitSetting.UnitCategory, unit.SubFolder));
        // attrange=1,5 is expected to read as 1.5, and unitwidth=0.6 to give a GridSpace of 1.
        Assert.Equal((250, 1.5f, 1), (unit.MaxHealth, unit.AttackRange, unit.GridSpace));
        // Modded units share the GpuAiCompute of the base mod army at index 1 rather than getting
        // their own.
        Assert.Same(lm.BaseModArmy[1].GpuAiCompute, unit.GpuAiCompute);
        // animset=2 is expected to give a run speed multiplier of 1/1.2, about 0.8333, compared to
        // four places; Orc, with no animset, keeps 1.
        Assert.Equal(1f / 1.2f, unit.Animations.RunSpeedMult, 4);
        var row = bm.UnitUiList[0];
        // Picking the Modded Units category refills the row's unit dropdown, here with Knight and
        // then Orc.
        row.Category.value = row.Category.options.FindIndex(o => o.text == "Modded Units");
        Assert.Equal(new[] { "Knight", "Orc" }, row.Unit.options.Select(o => o.text));
        var orc = bm.Armies.Single(a => a.name == "Orc");
        Assert.Equal((400, 1f), (orc.MaxHealth, orc.Animations.RunSpeedMult));
        Assert.Same(lm.BaseModArmy[1].GpuAiCompute, orc.GpuAiCompute);
        Assert.Equal("Mods Active: 2", lm.ModsactiveLabel.text);
        // Steam isn't initialized here, so the loader opens its error window with that message,
        // yet the mods still load and five more frames raise no exception.
        Assert.True(lm.ErrorWindow.gameObject.activeSelf);
        Assert.Contains("Steam was not initialized", lm.ErrorText.text);
        EngineLoop.Run(5);
        Assert.Empty(errors);
    }

    // A character mod as a modder exports it: a skinned rig with CharacterModSetup in a bundle named after the character.
    // The second case adds an entry without a renderer, which the mod setup's null checks allow.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CharacterModArmyFightsABuiltInUnitWithItsBundledCharacter(bool emptyMeshEntry)
    {
        // Next to the data file, a file named after the character is the bundle the loader opens;
        // RegisterAsset makes the rig built below the asset that bundle yields.
        ModFolder("ModCharacterTest", "MODDATA-Knight.bgmod", "animset=1\nhp=250\nunitwidth=0.6\n");
        File.WriteAllText(Path.Combine(assets, "ModCharacterTest", "Knight"), "bundle");
        var rig = EngineLoop.NewPrefab("Knight");
        rig.AddComponent<Animator>();
        // Armature and Hips under the rig give the skinned mesh its one bone and root bone, the
        // same transform that HeadBone and RootBone point at.
        var hips = EngineLoop.NewPrefab("Hips", EngineLoop.NewPrefab("Armature", rig.transform).transform).transform;
        var skin = EngineLoop.NewPrefab("Body", rig.transform).AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        skin.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        skin.bones = new[] { hips };
        skin.rootBone = hips;
        var mod = rig.AddComponent<CharacterModSetup>();
        mod.AllMeshes = emptyMeshEntry ? new[] { new CharacterModSetup.MeshProps { Skinned = skin }, new CharacterModSetup.MeshProps() } : new[] { new CharacterModSetup.MeshProps { Skinned = skin } };
        mod.HeadBone = mod.RootBone = hips;
        EngineLoop.RegisterAsset("Knight", rig);
        // Registering DesertMap lets the Start button load the built-in map, which is the menu's
        // first entry.
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        var (bm, _) = Menu();
        // AddArmy creates a unit row; switching its category to Modded Units puts the Knight mod
        // unit into the battle.
        bm.AddArmy();
        var row = bm.UnitUiList[0];
        row.Category.value = row.Category.options.FindIndex(o => o.text == "Modded Units");
        bm.StartBattleButton.onClick.Invoke();
        // 300 frames give the scene time to load and the armies time to spawn before the Knight
        // army is looked up.
        EngineLoop.Run(300);

        var knights = Object.FindObjectsOfType<Army>().Single(a => a.PrefabName == "Knight");
        Assert.NotNull(knights.CharacterMesh.GetComponent<CharacterModSetup>());
        // In both variants of AllMeshes, the Knight's character mesh is expected to carry five LOD
        // levels.
        Assert.Equal(5, knights.CharacterMesh.MeshData.Lods.Length);
        // Passing the joined errors as the message shows the exception texts if the check fails.
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Fact]
    public void MapModWithoutItsImageTakesTheTemplateImageAndTheMenuStillStarts()
    {
        // No mapimage file is written, so the menu falls back to a template sprite that is 64
        // pixels wide.
        ModFolder("ModMapTest", "MAPMODDATA-Dune.bgmod", "size=1000\n");
        var (bm, _) = Menu();

        Assert.Equal(new[] { "Desert", "Dune" }, bm.MapSelect.options.Select(o => o.text));
        Assert.Equal(64, bm.MapSprites[1].texture.width);
        Assert.Empty(errors);
    }

    [Fact]
    public void UnitModWithATakenNameIsRefusedWithAnError()
    {
        // The test calls SwordsmanCharacter a taken name: the loader must refuse it, leave the
        // three built-in units as they are, report the failure and count no active mod.
        ModFolder("ModCharacterTest", "MODDATA-SwordsmanCharacter.bgmod", "hp=250\nunitwidth=0.6\n");

        var (bm, lm) = Menu();

        Assert.Equal(new[] { "Swordsman", "Archer", "Militia" }, bm.Armies.Select(a => a.BattleUnitSetting.UnitName));
        Assert.Contains("Could not import character mod SwordsmanCharacter", lm.ErrorText.text);
        Assert.Equal("Mods Active: 0", lm.ModsactiveLabel.text);
    }

    // Picks the installed map mod "Isle" in the menu and starts a battle on it: BattleMenu loads "BlankMap".
    LoadMapMod MapModBattle()
    {
        ModFolder("ModMapTest", "MAPMODDATA-Isle.bgmod", "size=1000\n");
        File.WriteAllBytes(Path.Combine(assets, "ModMapTest", "mapimage - Isle.png"), new Texture2D(4, 4).EncodeToPNG());
        var (bm, _) = Menu();
        // Index 1 is the mod map, behind the built-in Desert at 0.
        bm.MapSelect.value = 1;
        bm.AddArmy();
        bm.StartBattleButton.onClick.Invoke();
        // Three frames cover the scene switch, which the active scene name confirms.
        EngineLoop.Run(3);
        Assert.Equal("BlankMap", SceneManager.GetActiveScene().name);
        // LoadMapMod belongs to the BlankMap scene and holds what was spawned from the map bundle,
        // or null when nothing was.
        return Object.FindObjectOfType<LoadMapMod>();
    }

    [Fact]
    public void MapModBundleReplacesTheBlankTerrainAndSetsTheGrid()
    {
        // With no files, ModFolder only creates the folder, so the bundle can be written before
        // MapModBattle adds the data file to the same folder.
        File.WriteAllText(Path.Combine(ModFolder("ModMapTest"), "Isle"), "bundle");
        var prefab = EngineLoop.NewPrefab("Isle");
        var setup = prefab.AddComponent<MapModSetup>();
        // MapSizeSquared 1200 and corner (5, 0, 5) are expected to become the grid's Size and its
        // position, raised to a height of 1500.
        setup.MapSizeSquared = 1200;
        setup.MapCornerOffset = new Vector3(5, 0, 5);
        setup.TerrainMain = EngineLoop.NewPrefab("Ground", prefab.transform).AddComponent<Terrain>();
        var water = EngineLoop.NewPrefab("Water", prefab.transform);
        water.AddComponent<MeshRenderer>();
        // The water object is 4 units tall at the origin; the loader is expected to turn its
        // WaterVolume into a LiquidEmmitter lake at height 2 and hide its own renderer.
        water.transform.localScale = new Vector3(40, 4, 60);
        var vol = water.AddComponent<WaterVolume>();
        vol.WaterColor = Color.blue;
        vol.WaterFogMult = 3;
        // The prefab carries its own camera and a soft-shadow sun; the loader must remove the
        // camera and disable the light with its shadows off.
        EngineLoop.NewPrefab("Cam", prefab.transform).AddComponent<Camera>();
        var sun = EngineLoop.NewPrefab("Sun", prefab.transform).AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.shadows = LightShadows.Soft;
        EngineLoop.RegisterAsset("Isle", prefab);

        var loader = MapModBattle();

        var map = loader.SpawnedPrefab;
        // With a bundle present, the blank terrain is switched off and the grid takes the mod's
        // size and corner.
        Assert.False(loader.blankterr.enabled);
        Assert.Equal((1200, new Vector3(5, 1500, 5)), (loader.grid.Size, loader.grid.transform.position));
        // The grid's centre (605, 605) and size reach the bounds check.
        Assert.True(NavGrid.CheckBounds(new Vector3(1150, 0, 58)));
        Assert.False(NavGrid.CheckBounds(new Vector3(1160, 0, 605)));
        var lake = map.GetComponentInChildren<LiquidEmmitter>();
        Assert.True(lake.CreateLake && lake.Dynamic);
        Assert.Equal(new Color(0, 0, 1, 0.3f), lake.ColorClarity);
        Assert.Equal(2f, lake.transform.position.y, 4);
        Assert.False(lake.GetComponent<MeshRenderer>().enabled);
        Assert.Contains(lake, NavGrid.LiquidEmmitters);
        Assert.Empty(map.GetComponentsInChildren<Camera>());
        var light = map.GetComponentInChildren<Light>();
        Assert.Equal(LightShadows.None, light.shadows);
        Assert.False(light.enabled);
        // heightmapPixelError is only expected to be 10 after some frames have run, so it is
        // checked after Run(10).
        EngineLoop.Run(10);
        Assert.Equal(10f, loader.mapsettings.TerrainMain.heightmapPixelError);
        Assert.Empty(errors);
    }

    [Fact]
    public void MissingMapBundleKeepsTheBlankTerrain()
    {
        // No bundle file named Isle is written here, so nothing is spawned and the blank terrain
        // stays on.
        var loader = MapModBattle();

        Assert.True(loader.blankterr.enabled);
        Assert.Null(loader.SpawnedPrefab);
    }

    [Fact]
    public void TestLoadSpawnsTheFirstAssetOfABundle()
    {
        // The folder is created here because no ModFolder call in this test creates
        // StreamingAssets.
        Directory.CreateDirectory(assets);
        File.WriteAllText(Path.Combine(assets, "towerpack"), "bundle");
        EngineLoop.RegisterAsset("towerpack", EngineLoop.NewPrefab("Tower"));
        // testload opens the bundle named in loadprefab and instantiates its first asset, which
        // gets the "(Clone)" suffix on its name.
        new GameObject("Loader").AddComponent<testload>().loadprefab = "towerpack";

        EngineLoop.Step();

        Assert.NotNull(GameObject.Find("Tower(Clone)"));
    }

    [Fact]
    public void MapSetupKeepsTheSceneSkyWhileAuthoring()
    {
        // EditMode with EditStep runs the edit-time update, in which MapModSetup is expected to
        // copy the scene's skybox and ambient colours into its fields.
        EngineLoop.EditMode = true;
        var sky = new Material(Shader.Find("Skybox/Cubemap"));
        RenderSettings.skybox = sky;
        RenderSettings.ambientSkyColor = Color.cyan;
        RenderSettings.ambientGroundColor = Color.gray;
        var setup = new GameObject("Isle").AddComponent<MapModSetup>();

        EngineLoop.EditStep();

        Assert.Same(sky, setup.SkyMat);
        Assert.Equal((Color.cyan, Color.gray), (setup.AmbientSky, setup.AmbientGround));
    }

    [Fact]
    public void ExportedMapImageLoadsBackForTheMenu()
    {
        var tex = new Texture2D(3, 2);
        tex.SetPixel(2, 1, Color.red);
        string file = Path.Combine(Dir, "mapimage - isle.png");

        // Saving and loading back must keep both size and pixel colours, and the red pixel at (2,
        // 1) checks the layout.
        MapModSetup.SaveTextureAsPNG(tex, file);
        var back = LoadMods.LoadPNG(file);

        Assert.Equal((3, 2), (back.width, back.height));
        Assert.Equal(Color.red, back.GetPixel(2, 1));
        // A null texture writes no file, and LoadPNG of a missing file gives null instead of
        // throwing.
        MapModSetup.SaveTextureAsPNG(null, Path.Combine(Dir, "none.png"));
        Assert.False(File.Exists(Path.Combine(Dir, "none.png")));
        Assert.Null(LoadMods.LoadPNG(Path.Combine(Dir, "none.png")));
    }

    [Fact]
    public void CompressTickCompressesEveryMapImage()
    {
        EngineLoop.EditMode = true;
        var list = new GameObject("Maps").AddComponent<MapListing>();
        // One image has alpha (ARGB32) and one has none (RGB24); a single edit step must compress
        // them to DXT5 and DXT1 and clear Compress, so the work runs once.
        list.Maps.Add(new TerrainSettings.MapCreate { MapImage = new Texture2D(8, 8, TextureFormat.ARGB32, true) });
        list.Maps.Add(new TerrainSettings.MapCreate { MapImage = new Texture2D(8, 8, TextureFormat.RGB24, true) });
        var cmp = new GameObject("Compress").AddComponent<CompressMapImages>();
        cmp.Maps = list;
        cmp.Compress = true;

        EngineLoop.EditStep();

        Assert.False(cmp.Compress);
        Assert.Equal((TextureFormat.DXT5, TextureFormat.DXT1), (list.Maps[0].MapImage.format, list.Maps[1].MapImage.format));
    }

    [Fact]
    public void PixelArtIconIsBuiltTopRowFirst()
    {
        // The component needs no setup: one Step builds a 16 by 16 texture, and since texture y
        // counts from the bottom, the first row written is expected at y 15.
        var icon = new GameObject("Icon").AddComponent<ManualImageToTexture>();

        EngineLoop.Step();

        var tex = icon.texturefinal;
        Assert.Equal((16, 16), (tex.width, tex.height));
        Assert.Equal(Color.black, tex.GetPixel(0, 15));
        Assert.Equal(Color.green, tex.GetPixel(2, 11));
        // The red value of 0.35 is compared to two places to allow for rounding of the stored
        // colour.
        Assert.Equal(0.35f, tex.GetPixel(6, 14).r, 2);
    }

    // The upload menu: a folder path field, the new-item and update popups, the error panel.
    UploadMod UploadMenu(string folder)
    {
        // The new-item popup sits on the same object as UploadMod, while the update-from-folder
        // popup is handed over through pu2.
        var go = new GameObject("Upload");
        go.AddComponent<SteamWorkshopUploadNewItemExamplePopup>();
        var up = go.AddComponent<UploadMod>();
        up.pu2 = go.AddComponent<SteamWorkshopUpdateItemFromFolderExamplePopup>();
        up.inpt = new GameObject("Path").AddComponent<InputField>();
        up.inpt.text = folder;
        up.Menu = new GameObject("Menu").transform;
        up.Error = new GameObject("Error").transform;
        // The error panel starts hidden so the tests can see UpdateString turn it on.
        up.Error.gameObject.SetActive(false);
        up.ErrorMessage = NewText("Message");
        // One Step runs the components' start-up before a test calls UpdateString.
        EngineLoop.Step();
        return up;
    }

    /// <summary>
    /// Null when no object named "text" exists, that is, when no text popup has been opened.
    /// </summary>
    static uMyGUI_PopupText TextPopup() => GameObject.Find("text")?.GetComponent<uMyGUI_PopupText>();

    [Fact]
    public void NewMapUploadReachesTheStoreAndShowsItsError()
    {
        // The folder holds map data and an icon.png; the icon's content is empty because only its
        // path is checked.
        string folder = ModFolder("Upload", "MAPMODDATA-Isle.bgmod", "size=1000", "icon.png", "");
        var up = UploadMenu(folder);

        // false starts a new upload; the update test passes true for an item already owned.
        up.UpdateString(false);

        Assert.True(UploadMod.IsMap);
        Assert.False(up.Menu.gameObject.activeSelf);
        var ui = SteamWorkshopUIUpload.Instance;
        Assert.Equal((folder, folder + "/icon.png"), (ui.ItemData.ContentPath, ui.ItemData.IconPath));
        var title = new GameObject("Title").AddComponent<InputField>();
        title.text = "Isle";
        // UploadMapNameCorrect is expected to prefix "Map - " to the title on its next frame while
        // IsMap holds, and to leave a unit's title as it is.
        new GameObject("Fix").AddComponent<UploadMapNameCorrect>().text = title;
        EngineLoop.Step();
        Assert.Equal("Map - Isle", title.text);
        // No user is signed in to Steam here, so Upload ends in an error popup.
        ui.Upload();
        Assert.Equal("Error", TextPopup().Header);
        Assert.Contains("not signed in", TextPopup().Body);
        // Calling UpdateString on a unit folder clears IsMap before the second title fix runs.
        up.inpt.text = ModFolder("Unit", "MODDATA-Knight.bgmod", "hp=1");
        up.UpdateString(false);
        title.text = "Knight";
        new GameObject("Fix").AddComponent<UploadMapNameCorrect>().text = title;
        EngineLoop.Step();
        Assert.Equal("Knight", title.text);
    }

    [Fact]
    public void UpdatingAnOwnedItemAsksTheStoreAndShowsItsError()
    {
        // A file named MAP next to unit data must not make the folder count as a map.
        string folder = ModFolder("Unit", "MODDATA-Knight.bgmod", "hp=1", "MAP", "notes");
        var up = UploadMenu(folder);

        up.UpdateString(true);

        Assert.False(UploadMod.IsMap);
        // Once the store refuses, the loading popup is expected hidden again and no upload object
        // is created.
        Assert.False(uMyGUI_PopupManager.Instance.transform.Find("loading").gameObject.activeSelf);
        Assert.Equal("Error", TextPopup().Header);
        Assert.Contains("not signed in", TextPopup().Body);
        Assert.Null(GameObject.Find("steam_ugc_upload"));
    }

    [Fact]
    public void UploadFromAMissingFolderShowsTheErrorPanel()
    {
        var up = UploadMenu(Path.Combine(Dir, "nothere"));

        up.UpdateString(false);

        // For a missing folder, the error panel shows its message and the menu stays visible.
        Assert.True(up.Error.gameObject.activeSelf);
        Assert.Equal("Error! Folder location does not exist! ", up.ErrorMessage.text);
        Assert.True(up.Menu.gameObject.activeSelf);
    }
}
