/*
 * Builds the in-game options menu in code and drives InputManager, MenuManager and MenuFunctions
 * with simulated keys, pad buttons and axes. The tests check key rebinding rows, conflict prompts,
 * controller remapping, sensitivity sliders, pausing and menu tabs. Options must run before any
 * input is sent, and it needs one step so the rebinding rows exist. A call to EngineLoop.Reset
 * followed by a second Options call checks which settings were stored and survive a restart.
 * Dispose uses reflection to clear two statics, the open-menu flag and the pad type, so that they
 * start fresh in the next test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputTests : TestBase, System.IDisposable
{
    // A menu left open outlives the scene (a static) and would hold every later test's input; so does a pad's type.
    void System.IDisposable.Dispose()
    {
        Dispose();
        // The MenuOpen setter is not public. GetSetMethod(true) includes non-public accessors,
        // which lets the property be reset here.
        typeof(MenuManager).GetProperty("MenuOpen").GetSetMethod(true).Invoke(null, new object[] { false });
        // The pad type is kept in a private static field, so it is reset by name with the matching
        // binding flags.
        typeof(InputManager).GetField("controller", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, InputManager.ControllerName.None);
    }

    static T Ui<T>(string name, bool prefab = false) where T : Component
    {
        // The row text and row button are made as prefabs, because the menu copies them into the
        // scroll view's rows. The other UI objects are plain scene objects.
        var go = prefab ? EngineLoop.NewPrefab(name) : new GameObject(name);
        // The RectTransform is added before the component, so UI components such as Image or Text
        // get a rect transform and not a plain transform.
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    static RectTransform Rt(Component c) => c.GetComponent<RectTransform>();

    // The in-game options menu as its scene holds it: the player, the UI references and the MenuFunctions glue.
    static MenuFunctions Options()
    {
        MenuFunctions mf = null;
        EngineLoop.Build(() =>
        {
            new GameObject("THREADMANAGE");
            var player = new GameObject("Player");
            // The player's menu canvas is a prefab.
            player.AddComponent<ExamplePlayer>().menuCanvas = EngineLoop.NewPrefab("menu");
            var hud = new GameObject("hud", typeof(RectTransform), typeof(Canvas)).transform;
            hud.SetParent(player.transform);
            // The HUD children are found by these exact names, so each name here has to match.
            foreach (var n in new[] { "Health", "Kills", "WeaponName", "AmmoCount" })
            {
                new GameObject(n, typeof(RectTransform), typeof(Text)).transform.SetParent(hud);
            }
            new GameObject("FillBar", typeof(RectTransform), typeof(Image)).transform.SetParent(hud.Find("Health"));
            new GameObject("ForwardDamageIndicator", typeof(RectTransform), typeof(Image)).transform.SetParent(hud);

            var ui = new GameObject("UI").AddComponent<UIManager>();
            mf = ui.gameObject.AddComponent<MenuFunctions>();
            ui.mainMenu = new GameObject("mainMenu");
            ui.menuWindow = new GameObject("menuWindow");
            ui.inventoryParent = new GameObject("inventory");
            ui.statsParent = new GameObject("stats");
            ui.inventoryHeader = Ui<Image>("inventoryHeader").gameObject;
            ui.statsHeader = Ui<Image>("statsHeader").gameObject;
            ui.inventoryHeader.AddComponent<Button>();
            ui.statsHeader.AddComponent<Button>();
            ui.customInputMenu = new GameObject("customInputMenu", typeof(RectTransform));
            ui.customInputMatchWindow = new GameObject("matchWindow");
            ui.customInputMatchText = Ui<Text>("matchText");
            ui.remapParent = new GameObject("remap", typeof(RectTransform));
            ui.remapHeader = Ui<Text>("remapHeader");
            ui.remapPrompt = Ui<Text>("remapPrompt");
            ui.remapFeedback = Ui<Text>("remapFeedback");
            ui.controllerList = Ui<Text>("controllers");
            ui.controllerList.gameObject.AddComponent<ContentSizeFitter>();
            var sprint = Ui<Toggle>("sprint");
            var walk = Ui<Toggle>("walk");
            var invert = Ui<Toggle>("invert");
            var match = Ui<Toggle>("match");
            // Matching sensitivities starts on, so the sliders are linked until a test turns it
            // off.
            match.isOn = true;
            ui.toggleSprintToggle = Rt(sprint);
            ui.toggleWalkToggle = Rt(walk);
            ui.invertYToggle = Rt(invert);
            ui.matchSensitivitiesToggle = Rt(match);
            // The listeners connect the widgets to MenuFunctions in the same way as the menu's
            // scene, so setting a widget value runs the menu's own handler.
            sprint.onValueChanged.AddListener(_ => mf.ToggleSprint());
            walk.onValueChanged.AddListener(_ => mf.ToggleWalk());
            invert.onValueChanged.AddListener(_ => mf.ToggleInvertY());
            match.onValueChanged.AddListener(_ => mf.ToggleMatchSensitivity());
            ui.horzSlider = Ui<Slider>("horzSlider");
            ui.vertSlider = Ui<Slider>("vertSlider");
            ui.horzInputField = Ui<InputField>("horzField");
            ui.vertInputField = Ui<InputField>("vertField");
            // Both sliders run from 0.1 to 5, which is the range the sensitivity values are
            // checked against.
            ui.horzSlider.minValue = ui.vertSlider.minValue = 0.1f;
            ui.horzSlider.maxValue = ui.vertSlider.maxValue = 5;
            ui.horzSlider.onValueChanged.AddListener(_ => mf.HorizontalSensitivitySliderChange());
            ui.vertSlider.onValueChanged.AddListener(_ => mf.VerticalSensitivitySliderChange());
            ui.horzInputField.onEndEdit.AddListener(_ => mf.HorizontalSensitivityInputFieldChange());
            ui.vertInputField.onEndEdit.AddListener(_ => mf.VerticalSensitivityInputFieldChange());
            ui.horzSens = Rt(Ui<Image>("horzSens"));
            ui.vertSens = Rt(Ui<Image>("vertSens"));
            ui.defaultKeyboard = Rt(Ui<Button>("defaultKeyboard"));
            ui.defaultController = Rt(Ui<Button>("defaultController"));
            ui.defaultMapping = Rt(Ui<Button>("defaultMapping"));
            ui.remapController = Rt(Ui<Button>("remapController"));
            ui.customScrollView = Ui<ScrollRect>("scroll");
            ui.customScrollView.content = Rt(Ui<Image>("content"));
            ui.customizeText = Ui<Text>("rowText", true).gameObject;
            ui.customizeButton = Ui<Image>("rowButton", true).gameObject;
            ui.customizeButton.AddComponent<CustomizeButton>();
            var label = EngineLoop.NewPrefab("label", ui.customizeButton.transform);
            label.AddComponent<RectTransform>();
            label.AddComponent<Text>();
        });
        // One frame lets the menu build its rebinding rows before the tests index into them.
        EngineLoop.Step();
        return mf;
    }

    /// <summary>
    /// Rows are taken in child order, so the index constants below pick out specific actions in the
    /// scroll view.
    /// </summary>
    static CustomizeButton Row(int i) => UIManager.UI.customScrollView.content.GetComponentsInChildren<CustomizeButton>()[i];

    static string Label(int i) => Row(i).GetComponentInChildren<Text>().text;

    static void Click(Component c)
    {
        var e = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        ExecuteEvents.Execute(c.gameObject, e, ExecuteEvents.pointerClickHandler);
    }

    static void Tap(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Step();
        Input.SetKey(key, false);
        EngineLoop.Step();
    }

    /// <summary>
    /// These are row positions in the scroll view and are not indices into AllFreeCamInputs.
    /// FreeSlow - 1 is the "Fast Fly" row.
    /// </summary>
    const int FreeForward = 7, FreeUp = 11, FreeDown = 12, FreeSlow = 16;

    [Fact]
    public void ReboundFlyKeyMovesTheCameraAndIsKeptAfterARestart()
    {
        Options();
        Input.SetKey(KeyCode.W, true);
        EngineLoop.Step();
        Assert.Equal(1f, InputManager.freeMoveVertical.Check());
        // Holding W counts as a press on the first frame and reads as full forward.
        Assert.True(InputManager.freeMoveVertical.checkDown);
        Input.SetKey(KeyCode.W, false);
        EngineLoop.Step();

        Assert.Equal("W", Label(FreeForward));
        Click(Row(FreeForward));
        // Clicking a row puts it into waiting mode, and the next key tapped becomes its binding.
        Assert.Equal("<Input new key>", Label(FreeForward));
        Tap(KeyCode.UpArrow);
        Assert.Equal("UpArrow", Label(FreeForward));
        Input.SetKey(KeyCode.W, true);
        EngineLoop.Step();
        // After rebinding, W no longer moves the camera and only UpArrow does.
        Assert.Equal(0f, InputManager.freeMoveVertical.Check());
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Step();
        Assert.Equal(1f, InputManager.freeMoveVertical.Check());

        EngineLoop.Reset();
        Options();
        // The new binding was stored, so it comes back after the restart.
        Assert.Equal("UpArrow", Label(FreeForward));
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Step();
        Assert.Equal(1f, InputManager.freeMoveVertical.Check());
    }

    [Fact]
    public void TakenKeyAsksToMoveItThenDefaultsRestoreBoth()
    {
        var mf = Options();
        Click(Row(FreeUp));
        Tap(KeyCode.E);
        Assert.True(UIManager.UI.customInputMatchWindow.activeSelf);
        // E is already bound to Move Down, so binding it to Move Up opens the conflict window and
        // does not bind at once.
        Assert.Equal("Input matches 'Move Down'.", UIManager.UI.customInputMatchText.text);
        mf.CustomInputMatchConfirm();
        Assert.Equal("E", Label(FreeUp));
        Assert.Equal("<Input new key>", Label(FreeDown));
        // Confirming gives E to Move Up and leaves Move Down unbound, shown in red, and waiting
        // for a key. Tapping Q then fills it.
        Assert.Equal(Color.red, Row(FreeDown).GetComponent<Image>().color);
        Tap(KeyCode.Q);
        Assert.Equal("Q", Label(FreeDown));

        mf.RestoreDefaultKeyboard();
        Assert.Equal(new[] { "Q", "E" }, new[] { Label(FreeUp), Label(FreeDown) });
        // Restoring the keyboard defaults puts Q back on Move Up and E on Move Down, also in the
        // stored input at index 4.
        Assert.Equal(KeyCode.Q, ((InputManager.InputButton)InputManager.AllFreeCamInputs[4].key1).key);
    }

    [Fact]
    public void PadButtonTakenFromAnotherActionIsBoundAndTheLoserTakesAnotherPadButton()
    {
        Input.SetJoystickNames("Pad");
        var mf = Options();
        Click(Row(FreeSlow));
        Tap(KeyCode.JoystickButton8);
        Assert.Equal("Input matches 'Fast Fly'.", UIManager.UI.customInputMatchText.text);
        mf.CustomInputMatchConfirm();
        Tap(KeyCode.JoystickButton1);
        // The label shows the keyboard key first and then the pad button. The action that lost its
        // button takes the next pad button tapped.
        Assert.Equal(new[] { "LeftControl, L3", "LeftShift, Button 2" }, new[] { Label(FreeSlow), Label(FreeSlow - 1) });
    }

    [Fact]
    public void EscapePausesIntoTheOptionsAndSensitivitiesAreSavedAsSet()
    {
        var mf = Options();
        var ui = UIManager.UI;
        Input.SetKey(KeyCode.W, true);
        Tap(KeyCode.Escape);
        Assert.True(MenuManager.MenuOpen && ui.mainMenu.activeSelf);
        // While the menu is open, fly input reads 0 even though W is still held.
        Assert.Equal(0f, InputManager.freeMoveVertical.Check());
        Input.SetKey(KeyCode.W, false);
        Assert.Equal(0.05f, Time.timeScale);
        mf.OpenCustomizeMenu();
        Assert.True(ui.customInputMenu.activeSelf && !ui.mainMenu.activeSelf);
        Tap(KeyCode.Escape);
        // Escape from the customise menu goes back to the main menu and does not close the pause.
        Assert.True(ui.mainMenu.activeSelf && !ui.customInputMenu.activeSelf && MenuManager.MenuOpen);

        ui.horzSlider.value = 3;
        // With matching on, moving one slider copies its value to the other slider and into the
        // other input field.
        Assert.Equal(3f, ui.vertSlider.value);
        Assert.Equal("3", ui.vertInputField.text);
        ui.matchSensitivitiesToggle.GetComponent<Toggle>().isOn = false;
        ui.vertInputField.text = "1.5";
        ui.vertInputField.onEndEdit.Invoke("1.5");
        // With matching off, ending an edit in one field changes only its own slider.
        Assert.Equal(new[] { 3f, 1.5f }, new[] { ui.horzSlider.value, ui.vertSlider.value });
        mf.CloseMainMenu();
        Assert.False(MenuManager.MenuOpen || ui.mainMenu.activeSelf);
        // Closing the menu restores normal time from the 0.05 used while paused.
        Assert.Equal(1f, Time.timeScale);

        EngineLoop.Reset();
        Options();
        Assert.Equal(new[] { 3f, 1.5f }, new[] { UIManager.UI.horzSlider.value, UIManager.UI.vertSlider.value });
        Assert.False(UIManager.UI.matchSensitivitiesToggle.GetComponent<Toggle>().isOn);
    }

    static bool Selects(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Step();
        // This returns whether Select registered a press on the frame the key went down, and it
        // releases the key before returning.
        bool down = InputManager.AllMenuInputs[(int)InputManager.MenuInputNames.Select].checkDown;
        Input.SetKey(key, false);
        EngineLoop.Step();
        return down;
    }

    [Fact]
    public void ControllerRemapBindsPressedButtonsKeepsThemAndRestoresTheFactoryLayout()
    {
        Input.SetJoystickNames("Pad");
        var mf = Options();
        Tap(KeyCode.Escape);
        mf.OpenCustomizeMenu();
        mf.RemapController();
        var ui = UIManager.UI;
        Assert.True(ui.remapParent.activeSelf && !ui.customScrollView.gameObject.activeSelf);
        Assert.Equal("Remapping Other Controller", ui.remapHeader.text);
        Assert.Equal("Press Left Joystick Up", ui.remapPrompt.text);
        // The remap asks for 24 inputs. i % 20 cycles through buttons 0 to 19 and then reuses 0 to
        // 3, and the remap closes after the last prompt.
        for (int i = 0; i < 24; i++)
        {
            Tap(KeyCode.JoystickButton0 + i % 20);
        }
        Assert.False(ui.remapParent.activeSelf || InputManager.remappingController);
        Assert.Equal("Detected Controllers:\nPad", ui.controllerList.text);
        // After the remap, button 12 works as Select.
        Assert.True(Selects(KeyCode.JoystickButton12));

        EngineLoop.Reset();
        Input.SetJoystickNames("Pad");
        mf = Options();
        Tap(KeyCode.Escape);
        Assert.True(Selects(KeyCode.JoystickButton12));
        mf.RestoreDefaultController();
        // Restoring the controller defaults keeps the remapped layout, so button 12 still selects.
        // Restoring the mapping brings back the factory layout, where button 0 selects instead.
        Assert.True(Selects(KeyCode.JoystickButton12));
        mf.RestoreDefaultMapping();
        Assert.False(Selects(KeyCode.JoystickButton12));
        Assert.True(Selects(KeyCode.JoystickButton0));
    }

    [Fact]
    public void ControllerRemapTakesATriggerRestingAtMinusOneAndMovesOnOnceItIsReleased()
    {
        Input.SetJoystickNames("Pad");
        Input.SetAxis("Axis 9", -1);
        var mf = Options();
        Tap(KeyCode.Escape);
        mf.OpenCustomizeMenu();
        mf.RemapController();
        // Axis 9 rests at -1. A full pull followed by a release answers the first prompt, and the
        // next prompt appears only after the release.
        Input.SetAxis("Axis 9", 1);
        EngineLoop.Step();
        Input.SetAxis("Axis 9", -1);
        EngineLoop.Step();
        Tap(KeyCode.JoystickButton0);
        Assert.Equal("Press Left Joystick Left", UIManager.UI.remapPrompt.text);
        // The axis and button 0 answered the first two prompts, so the loop starts at 2 to finish
        // the remaining prompts.
        for (int i = 2; i < 24; i++)
        {
            Tap(KeyCode.JoystickButton0 + i % 20);
        }
        Assert.False(InputManager.remappingController);

        // After a restart the trigger still reads 0 at rest and flies the camera forward when pulled.
        EngineLoop.Reset();
        Input.SetJoystickNames("Pad");
        Input.SetAxis("Axis 9", -1);
        mf = Options();
        EngineLoop.Step();
        Assert.Equal(0f, InputManager.freeMoveVertical.Check());
        Input.SetAxis("Axis 9", 1);
        EngineLoop.Step();
        Assert.Equal(1f, InputManager.freeMoveVertical.Check());
        // So it does once the controller's defaults are rebuilt from the remapped layout.
        Input.SetAxis("Axis 9", -1);
        mf.RestoreDefaultController();
        EngineLoop.Step();
        Assert.Equal(0f, InputManager.freeMoveVertical.Check());
    }

    [Fact]
    public void EachPadPluggedInFliesTheCameraWithItsStickOpensTheMenuWithStartAndRestoresItsDefaults()
    {
        Input.SetJoystickNames("Pad");
        var mf = Options();
        // The type comes from the name's length: other, Xbox One, PS4, Switch Pro; then that pad's Start.
        foreach (var (pad, start) in new[] { ("Pad", 7), ("Controller (Xbox One For Windows)", 7), ("Wireless Controller", 9), ("Pro Contr", 9) })
        {
            Input.SetJoystickNames(pad);
            Input.SetAxis("Y Axis", 1);
            EngineLoop.Step();
            Assert.Equal(1f, InputManager.freeMoveVertical.Check());
            Input.SetAxis("Y Axis", 0);
            Tap(KeyCode.JoystickButton0 + start);
            Assert.True(MenuManager.MenuOpen);
            mf.RestoreDefaultController();
            mf.CloseMainMenu();
            Input.SetAxis("Y Axis", 1);
            EngineLoop.Step();
            Assert.Equal(1f, InputManager.freeMoveVertical.Check());
            Input.SetAxis("Y Axis", 0);
        }
        Assert.Empty(Errors);
    }

    [Fact]
    public void ShiftKeysStepThroughTheMenuTabsAndALeftTabKeepsItsHeaderColour()
    {
        Options();
        var ui = UIManager.UI;
        // MenuManager.OpenInventory is called directly to open the inventory tab.
        MenuManager.OpenInventory(); // no key opens a tab in a battle; a calling class does
        // RightShift moves to the next tab and LeftShift moves back. The tab that was left keeps a
        // white header.
        Tap(KeyCode.RightShift);
        Assert.True(ui.statsParent.activeSelf && !ui.inventoryParent.activeSelf);
        Assert.Equal(Color.white, ui.inventoryHeader.GetComponent<Image>().color);
        Tap(KeyCode.LeftShift);
        Assert.True(ui.inventoryParent.activeSelf && !ui.statsParent.activeSelf);
        Assert.Equal(Color.white, ui.statsHeader.GetComponent<Image>().color);
    }
}
