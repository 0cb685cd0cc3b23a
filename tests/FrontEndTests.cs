/*
 * Runs the main menu through simulated frames, clicks, keys and mouse moves, then checks the
 * BattleMenu's widgets, the static battle settings, what survives a reload, and the battle scene
 * the menu loads. Menu resets the statics the menu reads and registers the two scene builders.
 * Restart loads the menu scene and opens the custom-battle panel, so calling it again after saving
 * shows what persisted. The static Errors list collects every logged exception, and many tests end
 * by asserting it is empty. The explicit Dispose resets the same statics so one test's battle
 * settings don't leak into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The main menu ("MenuMain") as the start builds it: intro, battle setup, saved setups, custom units, settings, start.
public class FrontEndTests : TestBase, IDisposable
{
    /// <summary>
    /// Declared with new, so it hides the base class's Errors for this class. It is filled by the
    /// handler below and emptied only by Menu.
    /// </summary>
    static new readonly List<string> Errors = new List<string>();

    static FrontEndTests()
    {
        // The static constructor runs once, so this handler stays attached for every test in the
        // class. Only LogType.Exception messages are kept; errors and warnings logged by the menu
        // do not fail a test.
        Application.logMessageReceived += (m, s, t) =>
        {
            if (t == LogType.Exception)
            {
                Errors.Add(m);
            }
        };
    }

    void IDisposable.Dispose()
    {
        BattleMenu.ArmiesToSpawn = null;
        BattleMenu.weather = 0;
        BattleMenu.time = 0;
        // These static flags are set by the menu's toggles and the start button. Without this
        // reset, for example, a test that left NoGore or EnableRts on would start the next test
        // with them on.
        BattleMenu.DidBattle = ThreadManager.NoGore = NavGrid.EnableRts = NavGrid.DisableRts = NavGrid.FitGridToArmies = FlyCam.PositionToArmy = false;
        LoadMapMod.prefabName = LoadMapMod.subFolder = null;
        // Hands over to the shared teardown after the statics are cleared.
        Dispose();
    }

    BattleMenu Menu(bool intro = false)
    {
        Errors.Clear();
        // Menu(true) clears played so the intro runs. Otherwise it is set, and Restart can click
        // CustomBattle after only two frames.
        LogoCode.played = !intro;
        BattleMenu.DidBattle = false;
        BattleMenu.ArmiesToSpawn = null;
        // Registering again replaces the builder, which is how
        // AUnitWithoutACategoryIsLeftOutOfTheUnitList swaps in its own menu scene after calling
        // Menu.
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        return Restart();
    }

    static BattleMenu Restart()
    {
        SceneManager.LoadScene("MenuMain");
        // Two frames let the new scene's objects finish setting up before the panel button is
        // clicked.
        EngineLoop.Run(2);
        Click("CustomBattle");
        return Object.FindObjectOfType<BattleMenu>();
    }

    static T Get<T>(string name) where T : Component
    {
        // FindObjectsOfTypeAll also returns inactive objects, so hidden panels and the intro can
        // be found. The scene-name filter drops objects that are in no scene, such as prefab
        // assets. Last throws when nothing matches, so a misspelt name fails the test at once.
        return Resources.FindObjectsOfTypeAll<T>().Last(c => c.name == name && c.gameObject.scene.name != null);
    }

    static void Click(Component c)
    {
        // The click goes straight to the object with no raycast, so covering UI does not block it.
        // A Button still ignores clicks while it is not interactable, and
        // StartBattleNeedsArmiesOfTwoTeams relies on this.
        ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    static void Click(string name) => Click(Get<Button>(name));

    /// <summary>
    /// Activating, setting the text and deactivating imitates a finished edit. The menu's clamps
    /// run at that point, so the text read back afterwards is the corrected value ("-5" comes back
    /// as "0").
    /// </summary>
    static void Edit(InputField f, string text)
    {
        f.ActivateInputField();
        f.text = text;
        f.DeactivateInputField();
    }

    static string[] Texts(Dropdown d) => d.options.Select(o => o.text).ToArray();

    [Fact]
    public void IntroPlaysItsKeysThenShowsTheMenuAndSpaceSkipsIt()
    {
        Menu(true);
        var intro = Get<LogoCode>("IntroCredit");
        var logo = intro.transform.Find("Logo");
        var menu = Get<Canvas>("MainCanv").gameObject;
        Assert.True(logo.gameObject.activeSelf);
        Assert.False(menu.activeSelf);
        Assert.True(intro.GetComponent<AudioSource>().isPlaying);
        // After 60 frames the logo has reached about y = 1, and the menu is still hidden.
        EngineLoop.Run(60);
        Assert.InRange(logo.position.y, 0.9f, 1.1f);
        Assert.False(menu.activeSelf);
        // The menu appears within 120 further frames, and the intro object is turned off by then.
        Assert.True(EngineLoop.RunUntil(() => menu.activeSelf, 120));
        Assert.False(intro.gameObject.activeSelf);

        Menu(true);
        menu = Get<Canvas>("MainCanv").gameObject;
        // Space is held for a single frame and released; that one press must be enough to show the
        // menu.
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Space, false);
        EngineLoop.Step();
        Assert.True(menu.activeSelf);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // A key that only moves its object for the burn sweep has nothing to enable.
    [Fact]
    public void AnIntroKeyWithNothingToEnablePlaysThrough()
    {
        Menu(true);
        // The intro must still reach the menu, and log no exception, when the first key has no
        // object.
        Get<LogoCode>("IntroCredit").Keys[0].ObjectToEnable = null;
        var menu = Get<Canvas>("MainCanv").gameObject;
        Assert.True(EngineLoop.RunUntil(() => menu.activeSelf, 240));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void BattleSetupPicksMapWorldRowsAndMovesMarkers()
    {
        var bm = Menu();
        Assert.True(bm.BattleMap.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Desert" }, Texts(bm.MapSelect));
        bm.Weather.value = 3;
        bm.TimeMap.value = 18;
        bm.Freeze.isOn = true;
        // The weather and time statics change as soon as the widgets do, with no frame in between.
        Assert.Equal(3, BattleMenu.weather);
        Assert.Equal(18, BattleMenu.time);

        Click("AddArmy");
        var row = bm.UnitUiList[1];
        Assert.Equal("2", bm.ArmyCount.text);
        // The added row gets team 1, while the first row keeps team 0.
        Assert.Equal(1, row.Team.value);
        Assert.Equal(new[] { "Infantry", "Ranged", "Custom" }, Texts(row.Category));
        row.Category.value = 1;
        Assert.Equal(new[] { "Archer" }, Texts(row.Unit));
        row.Orders.value = 2;
        Edit(row.Rank, "2");
        // The spacing value 0.5 is below the allowed minimum and is read back as "1". The box size
        // follows from rank 2 and that spacing.
        Edit(row.Space, "0.5");
        EngineLoop.Step();
        Assert.Equal(new Vector2(1000, 250), row.ArmyUi.sizeDelta);
        Assert.Equal("1", row.Space.text);

        var drag = row.ArmyUi.GetComponent<ClickDrag>();
        Input.SetMousePosition(row.ArmyUi.position);
        // The left button pressed over the box, followed by a mouse move, drags the box so that
        // its centre follows the pointer to (200, 150).
        Input.SetMouseButton(0, true);
        EngineLoop.Step();
        Input.SetMousePosition(new Vector3(200, 150, 0));
        EngineLoop.Step();
        Assert.Equal(200, row.ArmyUi.position.x, 2);
        Assert.Equal(150, row.ArmyUi.position.y, 2);
        Input.SetMouseButton(0, false);
        Input.SetMouseButton(1, true);
        // Right-drag rotation is driven by calling SaveRot and OnMouseDrag directly. Moving the
        // pointer 60 pixels up from the saved point turns the box to 330 degrees.
        drag.SaveRot();
        Input.SetMousePosition(new Vector3(200, 210, 0));
        drag.OnMouseDrag();
        Assert.Equal(330, row.ArmyUi.eulerAngles.z, 1);

        Click(row.Delete);
        EngineLoop.Step();
        Assert.Single(bm.UnitUiList);
        // Unity's overloaded == reports a destroyed object as null, so this shows that Delete
        // destroyed the row and did not just hide it.
        Assert.True(row == null);
        Assert.Equal("1", bm.ArmyCount.text);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AUnitWithoutACategoryIsLeftOutOfTheUnitList()
    {
        Menu();
        SceneManager.RegisterScene("MenuMain", () =>
        {
            MenuScene.Build();
            var loose = BattleScene.ArmyPrefab("Scout");
            // An empty UnitCategory must not add a blank entry to the category dropdown.
            loose.BattleUnitSetting.UnitCategory = "";
            var menu = Object.FindObjectOfType<BattleMenu>();
            menu.Armies = menu.Armies.Append(loose).ToArray();
        });
        var bm = Restart();
        Assert.Equal(new[] { "Infantry", "Ranged", "Custom" }, Texts(bm.UnitUiList[0].Category));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void NamedBattleSetupsAreSavedLoadedAndDeleted()
    {
        var bm = Menu();
        Click("AddArmy");
        bm.UnitUiList[1].Amount.text = "250";
        bm.UnitUiList[1].ArmyUi.anchoredPosition = new Vector2(700, 200);
        bm.Weather.value = 2;
        bm.BattleNameSave.text = "Siege";
        Click("SaveBattle");
        // Saving selects the new entry in the list of setups.
        Assert.Equal("Siege", bm.BattlesList.options[bm.BattlesList.value].text);
        Click("ResetBattle");
        bm.Weather.value = 0;
        Assert.Single(bm.UnitUiList);

        bm = Restart();
        // After the reload the saved names are read back from storage. "Previous Battle" is always
        // the first entry, and the reset layout still shows one row.
        Assert.Equal(new[] { "Previous Battle", "Siege" }, Texts(bm.BattlesList));
        Assert.Single(bm.UnitUiList);
        bm.BattlesList.value = 1;
        Click("LoadBattle");
        Assert.Equal(2, bm.UnitUiList.Count);
        Assert.Equal("250", bm.UnitUiList[1].Amount.text);
        // Loading brings back the row's amount, its marker position and the weather value.
        Assert.Equal(new Vector2(700, 200), bm.UnitUiList[1].ArmyUi.anchoredPosition);
        Assert.Equal(2, bm.Weather.value);

        Click("DeleteBattle");
        Assert.Equal(new[] { "Previous Battle" }, Texts(bm.BattlesList));
        // Deleting moves the selection to "Previous Battle", and loading that entry gives a single
        // row.
        Assert.Equal("Previous Battle", bm.BattlesList.options[bm.BattlesList.value].text);
        Click("LoadBattle");
        Assert.Single(bm.UnitUiList);
        bm = Restart();
        Assert.Equal(new[] { "Previous Battle" }, Texts(bm.BattlesList));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void SavingOverANamedSetupSelectsThatSetup()
    {
        var bm = Menu();
        // Trace: A is saved. At "B", A exists, so the selected A is deleted and B is saved. C is
        // saved. At the second "B", A is gone, so B is saved over itself. The list ends up without
        // A and without a duplicate B.
        foreach (var name in new[] { "A", "B", "C", "B" })
        {
            if (name == "B" && bm.BattleNames.Contains("A"))
            {
                Click("DeleteBattle");
            }
            bm.BattleNameSave.text = name;
            Click("SaveBattle");
        }
        Assert.Equal(new[] { "Previous Battle", "B", "C" }, Texts(bm.BattlesList));
        Assert.Equal("B", bm.BattlesList.options[bm.BattlesList.value].text);
    }

    [Fact]
    public void CustomUnitIsMadeEditedAndDeletedInTheStatEditor()
    {
        var bm = Menu();
        Click("EditUnits");
        Assert.True(bm.CurrentUnitEdit.activeSelf);
        // The editor opens on the first base unit, which has health 100. Choosing the second base
        // unit turns the ranged toggle on.
        Assert.Equal("100", bm.HealthInput.text);
        bm.AllUnitBrowse.value = 1;
        Assert.True(bm.IsRanged.isOn);
        Edit(bm.HealthInput, "250");
        Edit(bm.DamageInput, "-5");
        // A negative damage value is clamped to 0 when the edit ends.
        Assert.Equal("0", bm.DamageInput.text);
        bm.CustomUnitSaveName.text = "Longbow";
        Click("SaveUnit");
        Assert.Equal(new[] { "None", "Longbow" }, Texts(bm.CustomUnitBrowse));
        bm.UnitUiList[0].Category.value = 2;
        // The Custom category (index 2) lists "Militia" first and then each saved custom unit.
        Assert.Equal(new[] { "Militia", "Longbow" }, Texts(bm.UnitUiList[0].Unit));

        bm = Restart();
        Click("EditUnits");
        bm.CustomUnitBrowse.value = 1;
        // Picking a saved unit fills in its stats, its name and the base unit it was made from.
        Assert.Equal("250", bm.HealthInput.text);
        Assert.Equal("Longbow", bm.CustomUnitSaveName.text);
        Assert.Equal(1, bm.AllUnitBrowse.value);
        Assert.True(bm.CurrentUnitEdit.activeSelf);
        Click("DeleteUnit");
        Assert.Equal(new[] { "None" }, Texts(bm.CustomUnitBrowse));
        // Deleting the last custom unit brings the stored count back to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("CustomCounts"));
        // One more frame runs so that any exception the deletion causes in a later update is still
        // caught.
        EngineLoop.Step();
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void GraphicsFpsAndVolumesAreAppliedAndKept()
    {
        var bm = Menu();
        var details = new[] { bm.CharacterMeshDetail, bm.MaxBoneAnimators, bm.PostProcessing, bm.EnvironmentDetail, bm.ShadowsAndLighting };
        Assert.Equal(3, bm.OverAllGraphics.value);
        bm.OverAllGraphics.value = 1;
        // Setting the overall level copies it into all five detail dropdowns and into the Unity
        // quality level.
        Assert.All(details, d => Assert.Equal(1, d.value));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        bm.CharacterMeshDetail.value = 4;
        // Changing a single detail moves the overall dropdown to 6 rather than leaving it on its
        // old level.
        Assert.Equal(6, bm.OverAllGraphics.value);
        bm.ShowFps.isOn = true;
        Assert.True(UEBSTwoLighting.DisplayFps);
        bm.MusicVol.value = 0.3f;
        Assert.Equal(0.3f, bm.Musics[0].volume);
        bm.MasterVol.value = 0.5f;
        EngineLoop.Run(15);
        // The listener volume is read only after 15 frames. With master volume at 0.5 it settles
        // at 0.4.
        Assert.Equal(0.4f, AudioListener.volume, 3);

        bm = Restart();
        Assert.Equal(6, bm.OverAllGraphics.value);
        Assert.Equal(4, bm.CharacterMeshDetail.value);
        Assert.True(bm.ShowFps.isOn);
        Assert.Equal(0.3f, bm.MusicVol.value);
        Assert.Equal(0.5f, bm.MasterVol.value, 3);
        // With a spawn list set, a new AudioLimit behaves as it does in battle and takes the same
        // 0.4 goal.
        BattleMenu.ArmiesToSpawn = new List<BattleMenu.ArmySpawnSettings>();
        var battleLimit = new GameObject("Limiter").AddComponent<AudioLimit>();
        EngineLoop.Step();
        Assert.Equal(0.4f, battleLimit.Goal, 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void StartBattleLoadsTheMapWithAProgressBarAndSpawnsTheRows()
    {
        var bm = Menu();
        Click("AddArmy");
        bm.UnitUiList[1].Amount.text = "50";
        bm.UnitUiList[1].ArmyUi.anchoredPosition = new Vector2(600, 400);
        bm.UnitUiList[1].Category.value = 1;
        bm.Weather.value = 3;
        bm.EnableRts.isOn = true;
        bm.NoGore.isOn = true;
        EngineLoop.Step();
        Click(bm.StartBattleButton);
        var spawn = BattleMenu.ArmiesToSpawn;
        Assert.Equal(new[] { 0, 1 }, spawn.Select(a => a.Team));
        Assert.Equal(new[] { 100, 50 }, spawn.Select(a => a.Amount));
        // The marker's anchored x and y become world x and z, and the world y is set to 999.
        Assert.Equal(new Vector3(600, 999, 400), spawn[1].WorldPosition);
        Assert.True(NavGrid.EnableRts);
        Assert.True(ThreadManager.NoGore);

        // Holding activation back keeps the load from finishing, so the progress text and bar can
        // be read at 99%.
        bm.asyncLoad.allowSceneActivation = false;
        EngineLoop.Step();
        Assert.Equal("99%", bm.LoadPercent.text);
        Assert.Equal(0.99f, bm.LoadBar.fillAmount, 3);
        bm.asyncLoad.allowSceneActivation = true;
        EngineLoop.Run(3);
        Assert.Equal("DesertMap", SceneManager.GetActiveScene().name);
        var armies = Object.FindObjectsOfType<Army>().OrderBy(a => a.Team).ToArray();
        Assert.Equal(new[] { 0, 1 }, armies.Select(a => a.Team));
        // Each menu row becomes one Army with that row's team and amount.
        Assert.Equal(new[] { 100, 50 }, armies.Select(a => a.ArmyCount));
        var music = GameObject.Find("LoadMusic").GetComponent<AudioSource>();
        float volume = music.volume;
        EngineLoop.Step();
        // The loading music gets quieter every frame once the battle scene is running.
        Assert.True(music.volume < volume);
        EngineLoop.Run(300);
        // Weather 3 shows as rain at an emission rate of 10000 after 300 frames.
        Assert.Equal(10000f, Object.FindObjectOfType<TimeOfDayUEBStwo>().Rain.emissionRate);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ClearWeatherLightsTheBattleWithItsDayAndNightLooks()
    {
        var bm = Menu();
        foreach (int hour in new[] { 12, 20 })
        {
            Click("AddArmy");
            // Weather value 1 is clear, and its looks come from AllWeathers[0], using the Day look
            // at hour 12 and the Night look at hour 20.
            bm.Weather.value = 1;
            bm.TimeMap.value = hour;
            EngineLoop.Step();
            Click(bm.StartBattleButton);
            EngineLoop.Run(5);
            var tod = Object.FindObjectOfType<TimeOfDayUEBStwo>();
            var look = hour == 12 ? tod.AllWeathers[0].Day : tod.AllWeathers[0].Night;
            var fx = Camera.main.GetComponent<UEBSTwoLighting>();
            Assert.Equal((look.SunColor, look.FogColor), (fx.Sun.color, fx.FogColor));
            // Both colours must have some non-zero channel, so the equality above cannot pass on
            // two default black values.
            Assert.True(fx.Sun.color.maxColorComponent > 0 && fx.FogColor.maxColorComponent > 0);
            Assert.NotNull(RenderSettings.skybox.GetTexture("_Tex"));
            Assert.Same(look.CubeM, RenderSettings.skybox.GetTexture("_Tex"));
            // Restart returns to a fresh menu for the next hour, which is why AddArmy runs again
            // at the top of the loop.
            bm = Restart();
        }
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void StartBattleNeedsArmiesOfTwoTeams()
    {
        var bm = Menu();
        EngineLoop.Step();
        // A frame runs before each check because the button's interactable state is read after a
        // step. With one row, or with two rows on the same team, the button stays disabled.
        Assert.False(bm.StartBattleButton.interactable);
        Click(bm.StartBattleButton);
        EngineLoop.Step();
        Assert.Null(BattleMenu.ArmiesToSpawn);
        Assert.Equal("MenuMain", SceneManager.GetActiveScene().name);
        Click("AddArmy");
        EngineLoop.Step();
        Assert.True(bm.StartBattleButton.interactable);
        bm.UnitUiList[1].Team.value = 0;
        EngineLoop.Step();
        Assert.False(bm.StartBattleButton.interactable);
    }

    [Fact]
    public void CustomUnitStatsReachTheSpawnedArmy()
    {
        var bm = Menu();
        Click("EditUnits");
        Edit(bm.HealthInput, "300");
        Edit(bm.MoveSpeed, "10");
        Edit(bm.SplashAmount, "5");
        bm.CustomUnitSaveName.text = "Guard";
        Click("SaveUnit");
        Click("AddArmy");
        bm.UnitUiList[0].Category.value = 2;
        // Unit index 1 in the Custom category is the "Guard" saved above, because index 0 is
        // Militia.
        bm.UnitUiList[0].Unit.value = 1;
        EngineLoop.Step();
        Click(bm.StartBattleButton);
        Assert.True(BattleMenu.ArmiesToSpawn[0].IsCustom);
        EngineLoop.Run(3);
        var army = Object.FindObjectsOfType<Army>().Single(a => a.Team == 0);
        Assert.Equal(300, army.MaxHealth);
        Assert.Equal(10, army.RunSpeed);
        // The typed health and speed reach the spawned army. The splash value typed as 5 arrives
        // as 0.
        Assert.Equal(0, army.SplashDamage);
    }

    [Fact]
    public void TooltipsFadingTextAndFieldClamps()
    {
        var bm = Menu(true);
        var hint = Get<Text>("SkipHint");
        // The skip hint fades in over 65 frames and back out over the next 65.
        Assert.Equal(0, hint.color.a);
        EngineLoop.Run(65);
        Assert.Equal(1, hint.color.a);
        EngineLoop.Run(65);
        Assert.Equal(0, hint.color.a);
        EngineLoop.Run(30);
        Click("CustomBattle");

        var shown = new List<string>();
        // GUI.Drawn records every string the GUI draws, which lets tooltips be checked by text.
        GUI.Drawn = (r, t) => shown.Add(t);
        ExecuteEvents.Execute(bm.StartBattleButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        EngineLoop.Run(10);
        // A tooltip is not drawn after only 10 frames of hovering, and it appears within the
        // following 60 frames.
        Assert.Empty(shown);
        EngineLoop.Run(60);
        Assert.Contains("Armies of two teams are needed", shown);
        ExecuteEvents.Execute(bm.Weather.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        bm.Weather.value = 3;
        EngineLoop.Run(60);
        // The hook is removed before asserting, so later draws can't add to the list.
        GUI.Drawn = null;
        Assert.Contains("Rain", shown);

        var amount = bm.UnitUiList[0].Amount;
        amount.ActivateInputField();
        // Emptying the amount while the field is still being edited must not throw. Clamping waits
        // until the edit ends.
        amount.text = "";
        EngineLoop.Step();
        Assert.Empty(Errors);
        amount.DeactivateInputField();
        // Values above 1000000 are cut to 1000000. Empty or negative values become 1, and values
        // in range are kept.
        foreach (var (typed, kept) in new[] { ("5000000", "1000000"), ("", "1"), ("-3", "1"), ("42", "42") })
        {
            Edit(amount, typed);
            Assert.Equal(kept, amount.text);
        }
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Theory]
    [InlineData("3", 3f)]
    [InlineData("1,5", 1.5f)]
    [InlineData("2.05", 2.05f)]
    public void NumberFieldsReadCommaOrPointDecimals(string text, float value)
    {
        // FloatParse accepts either a comma or a point as the decimal separator.
        Assert.Equal(value, EngineLoop.NewPrefab("Menu").AddComponent<BattleMenu>().FloatParse(text), 4);
    }
}
