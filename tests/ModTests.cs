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
public class ModTests : TestBase
{
    readonly List<string> errors = new List<string>();
    readonly string assets;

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
        string dir = Directory.CreateDirectory(Path.Combine(assets, name)).FullName;
        for (int i = 0; i + 1 < files.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
        }
        return assets + "/" + name;
    }

    static Text NewText(string name) => new GameObject(name).AddComponent<Text>();

    // The main menu object that carries BattleMenu and LoadMods, as the menu scene has it (without armies: the whole menu scene).
    (BattleMenu, LoadMods) MenuWithMods(Army[] armies)
    {
        var prefabs = new Army[2];
        for (int i = 0; i < 2; i++)
        {
            prefabs[i] = EngineLoop.NewPrefab("Base" + i).AddComponent<Army>();
            prefabs[i].HitForce = i + 5;
        }
        BattleMenu bm = null;
        LoadMods lm = null;
        SceneManager.RegisterScene("MenuMain", () =>
        {
            var blank = new GameObject("BlankMaps").AddComponent<MapListing>();
            blank.Maps.Add(new TerrainSettings.MapCreate());
            blank.Maps.Add(new TerrainSettings.MapCreate { GridCorner = new Vector3(2, 0, 3), GridSize = 500, TerrainSize = 800, MapImage = new Texture2D(8, 8) });
            if (armies == null)
            {
                MenuScene.Build();
                bm = Object.FindObjectOfType<BattleMenu>();
            }
            else
            {
                bm = new GameObject("BattleMenu").AddComponent<BattleMenu>();
                bm.Maps = new GameObject("Maps").AddComponent<MapListing>();
                bm.Armies = armies;
            }
            bm.enabled = false;
            var go = bm.gameObject;
            lm = go.AddComponent<LoadMods>();
            lm.BaseModArmy = prefabs;
            lm.BlankMap = blank;
            var window = new GameObject("Error");
            window.SetActive(false);
            lm.ErrorWindow = window.transform;
            lm.ErrorText = NewText("ErrorText");
            lm.NotInitialized = NewText("Steam");
            lm.ModsactiveLabel = NewText("ModsActive");
        });
        SceneManager.LoadScene("MenuMain");
        EngineLoop.Step();
        return (bm, lm);
    }

    [Fact]
    public void ModFoldersAddMapAndUnitToTheBattleMenu()
    {
        string chars = ModFolder("ModCharacterTest", "MODDATA-Knight.bgmod", "animset=2\nhp=250\nattrange=1,5\nunitwidth=0.6\nprojectile=-1\n", "MODDATA-Orc.bgmod", "hp=400\nunitwidth=0.6\n");
        string maps = ModFolder("ModMapTest", "MAPMODDATA-Isle.bgmod", "size=1000\ntersize=900\nMapCornerX=10\n");
        File.WriteAllBytes(Path.Combine(assets, "ModMapTest", "mapimage - Isle.png"), new Texture2D(4, 2).EncodeToPNG());

        var (bm, lm) = MenuWithMods(new Army[0]);

        var map = Assert.Single(bm.Maps.Maps);
        Assert.Equal(("Isle", "BlankMap", maps, 1000, 900f), (map.MapName, map.SceneName, map.SubFolderDirectory, map.GridSize, map.TerrainSize));
        Assert.Equal(12f, map.GridCorner.x);
        Assert.Equal(4, map.MapImage.width);
        var unit = bm.Armies.Single(a => a.name == "Knight");
        Assert.Equal(("Knight", "Knight", "Knight", "Modded Units", chars), (unit.name, unit.PrefabName, unit.BattleUnitSetting.UnitName, unit.BattleUnitSetting.UnitCategory, unit.SubFolder));
        Assert.Equal((250, 1.5f, 1, 6f), (unit.MaxHealth, unit.AttackRange, unit.GridSpace, unit.HitForce));
        Assert.Equal(1f / 1.2f, unit.Animations.RunSpeedMult, 4);
        var orc = bm.Armies.Single(a => a.name == "Orc");
        Assert.Equal((400, 6f), (orc.MaxHealth, orc.HitForce));
        Assert.Equal("Mods Active: 2", lm.ModsactiveLabel.text);
        Assert.True(lm.ErrorWindow.gameObject.activeSelf);
        Assert.Contains("Steam was not initialized", lm.ErrorText.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void MapModWithoutItsImageTakesTheTemplateImageAndTheMenuStillStarts()
    {
        ModFolder("ModMapTest", "MAPMODDATA-Dune.bgmod", "size=1000\n");
        var (bm, _) = MenuWithMods(null);

        bm.enabled = true;
        EngineLoop.Step();

        Assert.Equal(new[] { "Desert", "Dune" }, bm.MapSelect.options.Select(o => o.text));
        Assert.Equal(8, bm.MapSprites[1].texture.width);
        Assert.Empty(errors);
    }

    [Fact]
    public void UnitModWithATakenNameIsRefusedWithAnError()
    {
        ModFolder("ModCharacterTest", "MODDATA-Knight.bgmod", "hp=250\nunitwidth=0.6\n");
        var knight = EngineLoop.NewPrefab("Knight").AddComponent<Army>();
        knight.PrefabName = "Knight";

        var (bm, lm) = MenuWithMods(new[] { knight });

        Assert.Same(knight, Assert.Single(bm.Armies));
        Assert.Contains("Could not import character mod Knight", lm.ErrorText.text);
        Assert.Equal("Mods Active: 0", lm.ModsactiveLabel.text);
    }

    // The BlankMap scene as BattleMenu.StartBattle loads it for a map mod.
    (LoadMapMod, Terrain, NavGrid) LoadBlankMap(string mapName, string folder)
    {
        LoadMapMod.prefabName = mapName;
        LoadMapMod.subFolder = folder;
        var grid = EngineLoop.NewPrefab("Grid").AddComponent<NavGrid>();
        LoadMapMod loader = null;
        Terrain blank = null;
        SceneManager.RegisterScene("BlankMap", () =>
        {
            blank = new GameObject("Blank").AddComponent<Terrain>();
            blank.transform.position = new Vector3(100, 0, 100);
            loader = new GameObject("Loader").AddComponent<LoadMapMod>();
            loader.grid = grid;
            loader.blankterr = blank;
        });
        SceneManager.LoadScene("BlankMap");
        EngineLoop.Step();
        return (loader, blank, grid);
    }

    [Fact]
    public void MapModBundleReplacesTheBlankTerrain()
    {
        File.WriteAllText(Path.Combine(Dir, "Isle"), "bundle");
        var prefab = EngineLoop.NewPrefab("Isle");
        var setup = prefab.AddComponent<MapModSetup>();
        setup.MapSizeSquared = 1200;
        setup.MapCornerOffset = new Vector3(5, 0, 5);
        setup.TerrainMain = EngineLoop.NewPrefab("Ground", prefab.transform).AddComponent<Terrain>();
        var water = EngineLoop.NewPrefab("Water", prefab.transform);
        water.AddComponent<MeshRenderer>();
        water.transform.localScale = new Vector3(40, 4, 60);
        var vol = water.AddComponent<WaterVolume>();
        vol.WaterColor = Color.blue;
        vol.WaterFogMult = 3;
        EngineLoop.NewPrefab("Cam", prefab.transform).AddComponent<Camera>();
        var sun = EngineLoop.NewPrefab("Sun", prefab.transform).AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.shadows = LightShadows.Soft;
        EngineLoop.RegisterAsset("Isle", prefab);

        var (loader, blank, grid) = LoadBlankMap("Isle", Dir);

        var map = loader.SpawnedPrefab;
        Assert.False(blank.enabled);
        Assert.Equal(new Vector3(100, 0, 100), map.transform.position);
        Assert.Equal((1200, new Vector3(5, 0, 5)), (grid.Size, grid.transform.position));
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
        EngineLoop.Run(10);
        Assert.Equal(10f, loader.mapsettings.TerrainMain.heightmapPixelError);
        Assert.Empty(errors);
    }

    [Fact]
    public void MissingMapBundleKeepsTheBlankTerrain()
    {
        var (loader, blank, _) = LoadBlankMap("Gone", Dir);

        Assert.True(blank.enabled);
        Assert.Null(loader.SpawnedPrefab);
    }

    [Fact]
    public void TestLoadSpawnsTheFirstAssetOfABundle()
    {
        Directory.CreateDirectory(assets);
        File.WriteAllText(Path.Combine(assets, "towerpack"), "bundle");
        EngineLoop.RegisterAsset("towerpack", EngineLoop.NewPrefab("Tower"));
        new GameObject("Loader").AddComponent<testload>().loadprefab = "towerpack";

        EngineLoop.Step();

        Assert.NotNull(GameObject.Find("Tower(Clone)"));
    }

    [Fact]
    public void MapSetupKeepsTheSceneSkyWhileAuthoring()
    {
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

        MapModSetup.SaveTextureAsPNG(tex, file);
        var back = LoadMods.LoadPNG(file);

        Assert.Equal((3, 2), (back.width, back.height));
        Assert.Equal(Color.red, back.GetPixel(2, 1));
        MapModSetup.SaveTextureAsPNG(null, Path.Combine(Dir, "none.png"));
        Assert.False(File.Exists(Path.Combine(Dir, "none.png")));
        Assert.Null(LoadMods.LoadPNG(Path.Combine(Dir, "none.png")));
    }

    [Fact]
    public void CompressTickCompressesEveryMapImage()
    {
        EngineLoop.EditMode = true;
        var list = new GameObject("Maps").AddComponent<MapListing>();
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
        var icon = new GameObject("Icon").AddComponent<ManualImageToTexture>();

        EngineLoop.Step();

        var tex = icon.texturefinal;
        Assert.Equal((16, 16), (tex.width, tex.height));
        Assert.Equal(Color.black, tex.GetPixel(0, 15));
        Assert.Equal(Color.green, tex.GetPixel(2, 11));
        Assert.Equal(0.35f, tex.GetPixel(6, 14).r, 2);
    }

    // The upload menu: a folder path field, the new-item and update popups, the error panel.
    UploadMod UploadMenu(string folder)
    {
        var go = new GameObject("Upload");
        go.AddComponent<SteamWorkshopUploadNewItemExamplePopup>();
        var up = go.AddComponent<UploadMod>();
        up.pu2 = go.AddComponent<SteamWorkshopUpdateItemFromFolderExamplePopup>();
        up.inpt = new GameObject("Path").AddComponent<InputField>();
        up.inpt.text = folder;
        up.Menu = new GameObject("Menu").transform;
        up.Error = new GameObject("Error").transform;
        up.Error.gameObject.SetActive(false);
        up.ErrorMessage = NewText("Message");
        EngineLoop.Step();
        return up;
    }

    static uMyGUI_PopupText TextPopup() => GameObject.Find("text")?.GetComponent<uMyGUI_PopupText>();

    [Fact]
    public void NewMapUploadReachesTheStoreAndShowsItsError()
    {
        string folder = ModFolder("Upload", "MAPMODDATA-Isle.bgmod", "size=1000", "icon.png", "");
        var up = UploadMenu(folder);

        up.UpdateString(false);

        Assert.True(UploadMod.IsMap);
        Assert.False(up.Menu.gameObject.activeSelf);
        var ui = SteamWorkshopUIUpload.Instance;
        Assert.Equal((folder, folder + "/icon.png"), (ui.ItemData.ContentPath, ui.ItemData.IconPath));
        var title = new GameObject("Title").AddComponent<InputField>();
        title.text = "Isle";
        new GameObject("Fix").AddComponent<UploadMapNameCorrect>().text = title;
        EngineLoop.Step();
        Assert.Equal("Map - Isle", title.text);
        ui.Upload();
        Assert.Equal("Error", TextPopup().Header);
        Assert.Contains("not signed in", TextPopup().Body);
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
        string folder = ModFolder("Unit", "MODDATA-Knight.bgmod", "hp=1");
        var up = UploadMenu(folder);

        up.UpdateString(true);

        Assert.False(UploadMod.IsMap);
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

        Assert.True(up.Error.gameObject.activeSelf);
        Assert.Equal("Error! Folder location does not exist! ", up.ErrorMessage.text);
        Assert.True(up.Menu.gameObject.activeSelf);
    }
}
