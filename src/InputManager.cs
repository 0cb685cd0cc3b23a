/*
 * Holds every action's keyboard-or-mouse and controller bindings as static state, turns their
 * readings into per-frame down, up and hold flags, and lets the player rebind single actions or
 * remap a controller's physical layout, saving both in PlayerPrefs. ForcedStart must run first: it
 * builds each layout's physical mapping table, derives default bindings from it, detects the
 * controller and creates one InputClass per action. UpdateAll then runs each frame, re-detecting
 * the controller, driving capture through CheckInputs, and polling global actions plus either menu
 * actions or the active mode's. Directional actions also feed signed movement axes that
 * UpdateMovementInputs rebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every method declared directly on InputManager is static and works on its static fields, so one
/// set of bindings and one input state is shared by the whole program; the nested types model
/// single actions and the kinds of binding they read.
/// </summary>
public class InputManager
{
    /// <summary>
    /// Trigger kinds a UserInput can be tested for; UserInput.Check switches on its type field over
    /// these values.
    /// </summary>
    public enum InputMethod { PressDown, PressUp, Hold, DoubleTap, DoubleHold, Combination }

    /// <summary>
    /// Groups several InputClass entries under one name and one trigger kind, so they can be
    /// advanced together.
    /// </summary>
    public class UserInput
    {
        public string name;
        InputMethod type;
        InputClass[] inputs;

        /// <summary>
        /// Calls UpdateCheck on each entry in array order, so every entry's down, up and hold flags
        /// move forward by exactly one frame per call; inputs must be assigned before the first
        /// call.
        /// </summary>
        public void Update(float deltaTime)
        {
            for(int i = 0; i < inputs.Length; i++)
            {
                inputs[i].UpdateCheck(deltaTime);
            }
        }
        public bool Check(out float result)
        {
            result = 0f;
            switch (type) {
                case InputMethod.PressDown:
                    break;
                case InputMethod.PressUp:
                    break;
                case InputMethod.Hold:
                    break;
                case InputMethod.DoubleTap:
                    break;
                case InputMethod.DoubleHold:
                    break;
                case InputMethod.Combination:
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Layouts the code can tell apart. SetControllerType is the only code shown that assigns
    /// controller, and it only uses None, Xbone, PS4, SwitchPro and Other.
    /// </summary>
    public enum ControllerName { None, Xbox, X360, Xbone, PS3, PS4, SwitchPro, Other }

    /// <summary>
    /// Action groups. The first five each own an All*Inputs array, a default table per layout and a
    /// PlayerPrefs key prefix; Movement marks the eight synthesized axis entries, which sit in no
    /// array, have no case in SetDefaultInput and are never written by SaveAllInputs.
    /// </summary>
    public enum InputType { Global, Character, Menu, FreeCam, RTSCam, Movement }


    /// <summary>
    /// Member order is the index into AllGlobalInputs and every *GlobalDefaults table, and the
    /// member name becomes InputClass.name, which is part of each PlayerPrefs key and is parsed
    /// back with Enum.Parse in SetDefaultInput, so renaming a member loses the binding saved under
    /// the old name.
    /// </summary>
    public enum GlobalInputNames { OpenMainMenu, PossessUnit, RTSMode, UseGodPower, NextGodPower, PreviousGodPower, SlowMotion, CinematicMode }
    /// <summary>
    /// Order matters here: UpdateAll polls only from LookVertical onward while possessing, so the
    /// four Move* members must stay first; they are read through moveVertical and moveHorizontal
    /// instead. Each name is also a PlayerPrefs key part, as with the other groups.
    /// </summary>
    public enum CharacterInputNames { MoveForwards, MoveBackwards, MoveLeft, MoveRight, LookVertical, LookHorizontal, Attack, BlockScope, Sprint, Walk, ZoomIn, Cheer, Reload, NextWeapon,
                                       SwitchToWeapon1, SwitchToWeapon2, SwitchToWeapon3, SwitchToWeapon4, SwitchToWeapon5,
                                       SwitchToWeapon6, SwitchToWeapon7, SwitchToWeapon8, SwitchToWeapon9, SwitchToWeapon10 }
    /// <summary>
    /// MenuUp, MenuDown, MenuLeft and MenuRight also feed menuVertical and menuHorizontal; unlike
    /// the mode groups, UpdateAll polls every menu entry, these four included.
    /// </summary>
    public enum MenuInputNames { MenuUp, MenuDown, MenuLeft, MenuRight, Select, Cancel, Move, Drop, PreviousTab, NextTab, PreviousSort, NextSort }
    /// <summary>
    /// UpdateAll starts polling at MoveUp in free-camera mode, so the four horizontal Move* members
    /// must stay before it; freeMoveVertical and freeMoveHorizontal read them instead.
    /// </summary>
    public enum FreeCameraInputNames { MoveForwards, MoveBackwards, MoveLeft, MoveRight, MoveUp, MoveDown, LookVertical, LookHorizontal, FastFly, SlowFly, SuperFastFly }
    /// <summary>
    /// In RTS mode UpdateAll starts at Select, leaving the four Move* members to rtsMoveVertical
    /// and rtsMoveHorizontal, so Select must directly follow them.
    /// </summary>
    public enum RTSCameraInputNames { MoveForwards, MoveBackwards, MoveLeft, MoveRight, Select, Order, CursorVertical, CursorHorizontal,
                                      ZoomIn, ZoomOut, FreeLook, FastFly, SlowFly }
    /// <summary>
    /// Short aliases whose values are the matching GlobalInputNames indices, so (int)Gc.Rts indexes
    /// AllGlobalInputs exactly like (int)GlobalInputNames.RTSMode.
    /// </summary>
    public enum Gc { Rts = (int)GlobalInputNames.RTSMode, SpellCast = (int)GlobalInputNames.UseGodPower, SpellChange = (int)GlobalInputNames.NextGodPower, Cinematic = (int)GlobalInputNames.CinematicMode }
    /// <summary>
    /// Aliases holding FreeCameraInputNames indices for use with AllFreeCamInputs; each value is
    /// derived from its source member, so it follows that member if the source enum is reordered.
    /// </summary>
    public enum Fc { Up = (int)FreeCameraInputNames.MoveUp, Dwon = (int)FreeCameraInputNames.MoveDown, Boost = (int)FreeCameraInputNames.FastFly, Slow = (int)FreeCameraInputNames.SlowFly }
    /// <summary>
    /// Aliases holding RTSCameraInputNames indices for AllRTSCamInputs, derived from the source
    /// members so they stay in step with them.
    /// </summary>
    public enum Rtsc { Rotate = (int)RTSCameraInputNames.FreeLook, Boost = (int)RTSCameraInputNames.FastFly, Slow = (int)RTSCameraInputNames.SlowFly }

    /// <summary>
    /// Physical inputs of the XBone layout in remap order: StartRemap and CheckInputs prompt for
    /// them from the first member to the last, the member index is the slot in XBoneMapping, and
    /// "XBone" plus the member name is the slot's PlayerPrefs key. Prompts show the name with
    /// underscores turned into spaces.
    /// </summary>
    private enum XBoneInputNames {  Left_Joystick_Up, Left_Joystick_Down, Left_Joystick_Left, Left_Joystick_Right, Right_Joystick_Up, Right_Joystick_Down, Right_Joystick_Left, Right_Joystick_Right,
                                    DPad_Up, DPad_Down, DPad_Left, DPad_Right, A, B, X, Y, LB, RB, LT, RT, L3, R3, Start, Select }
    /// <summary>
    /// Same role for the PS4 layout under the "PS4" prefix; it has 25 slots, one more than XBone,
    /// and its L2 and R2 slots hold buttons rather than named axes.
    /// </summary>
    private enum PS4InputNames { Left_Joystick_Up, Left_Joystick_Down, Left_Joystick_Left, Left_Joystick_Right, Right_Joystick_Up, Right_Joystick_Down, Right_Joystick_Left, Right_Joystick_Right,
                                    DPad_Up, DPad_Down, DPad_Left, DPad_Right, X, O, Square, Triangle, L1, R1, L2, R2, L3, R3, Options, Share, Touch_Pad }
    /// <summary>
    /// Same role for the SwitchPro layout, stored under the "SwitP" prefix; 25 slots, with ZL and
    /// ZR held as buttons.
    /// </summary>
    private enum SwitchProInputNames { Left_Joystick_Up, Left_Joystick_Down, Left_Joystick_Left, Left_Joystick_Right, Right_Joystick_Up, Right_Joystick_Down, Right_Joystick_Left, Right_Joystick_Right,
                                    DPad_Up, DPad_Down, DPad_Left, DPad_Right, B, A, Y, X, L, R, ZL, ZR, L3, R3, Plus, Minus, Screenshot }
    /// <summary>
    /// Fallback layout for any other controller, stored under the "Other" prefix; 24 slots with
    /// generic names for the four face buttons.
    /// </summary>
    private enum OtherInputNames {  Left_Joystick_Up, Left_Joystick_Down, Left_Joystick_Left, Left_Joystick_Right, Right_Joystick_Up, Right_Joystick_Down, Right_Joystick_Left, Right_Joystick_Right,
                                    DPad_Up, DPad_Down, DPad_Left, DPad_Right, Button_1, Button_2, Button_3, Button_4, L1, R1, L2, R2, L3, R3, Start, Select }

    /// <summary>
    /// Seconds a nonzero reading must last before InputClass.UpdateCheck raises checkHold; the flag
    /// fires once per press, and this one value applies to every entry.
    /// </summary>
    public static float inputHoldTime = 1.0f;
    /// <summary>
    /// Seconds the cancel key (Backspace in the editor, Escape in a build) has been held during a
    /// controller remap; reaching 2 cancels the remap, while releasing it earlier skips the current
    /// slot.
    /// </summary>
    private static float cancelRemapTimer = 0f;
    /// <summary>
    /// Active-mode flags: SetPossession, SetFreeCam and SetRTSCam each set one of freeCam, rtsCam
    /// and possession and clear the other two, and UpdateAll tests them in the order freeCam,
    /// rtsCam, possession. freeCam starts true so free camera is active before any mode call.
    /// </summary>
    private static bool freeCam = true;

    private Event keyEvent;
    private Text buttonText;
    private KeyCode newKey;

    private static ExamplePlayer player;

    private bool waitingForKey;

    /// <summary>
    /// Layout found by the latest SetControllerType; it picks the mapping array, the default tables
    /// and the PlayerPrefs prefix used for every controller binding.
    /// </summary>
    private static ControllerName controller;

    /// <summary>
    /// One InputClass per member of the matching *InputNames enum, indexed by the member's value;
    /// null until InitializeAll runs, which the Reset*InputChecks methods test for.
    /// </summary>
    public static InputClass[] AllGlobalInputs, AllCharacterInputs, AllMenuInputs, AllFreeCamInputs, AllRTSCamInputs;
    /// <summary>
    /// Synthesized Movement entries that each join two opposite directional actions into one signed
    /// axis, with key1 from the keyboard bindings and key2 from the controller bindings; UpdateAll
    /// polls the pair belonging to the menu or the active mode.
    /// </summary>
    public static InputClass moveVertical,      moveHorizontal,
                             freeMoveVertical,  freeMoveHorizontal,
                             rtsMoveVertical,   rtsMoveHorizontal,
                             menuVertical,      menuHorizontal;

    /// <summary>
    /// Twenty-eight axis names, "X Axis", "Y Axis", then "Axis 3" to "Axis 28", so index i names
    /// axis number i + 1. Each must exist in the project's input settings, since Input.GetAxis
    /// throws ArgumentException for an unknown name and remap capture reads every one.
    /// </summary>
    static string[] controllerAxisNames;
    /// <summary>
    /// Rest readings taken by SetDefaultControllerInputValues when a remap starts, and the latest
    /// readings sampled by GetRemapKey; both arrays run parallel to controllerAxisNames.
    /// </summary>
    static float[] defaultControllerInputValues, currentControllerInputValues;
    /// <summary>
    /// Default binding tables per layout and group, each indexed by that group's enum with unused
    /// slots left null, plus one physical mapping array per layout indexed by its *InputNames enum.
    /// Controller tables copy references out of the mapping arrays, so they must be rebuilt
    /// whenever a mapping slot is replaced. remapMapping refers to the same array as the layout
    /// being remapped, so captures edit it in place.
    /// </summary>
    private static InputKey[]
                                KeyboardGlobalDefaults,         XBoneGlobalDefaults,           PS4GlobalDefaults,             SwitchProGlobalDefaults,           OtherGlobalDefaults,
                                KeyboardCharacterDefaults,      XBoneCharacterDefaults,        PS4CharacterDefaults,          SwitchProCharacterDefaults,        OtherCharacterDefaults,
                                KeyboardMenuDefaults,           XBoneMenuDefaults,             PS4MenuDefaults,               SwitchProMenuDefaults,             OtherMenuDefaults,
                                KeyboardFreeCamDefaults,        XBoneFreeCamDefaults,          PS4FreeCamDefaults,            SwitchProFreeCamDefaults,          OtherFreeCamDefaults,
                                KeyboardRtsCamDefaults,         XBoneRtsCamDefaults,           PS4RtsCamDefaults,             SwitchProRtsCamDefaults,           OtherRtsCamDefaults,

                                XBoneMapping,                   PS4Mapping,                    SwitchProMapping,              OtherMapping,                      remapMapping;

    /// <summary>
    /// Keyboard and controller defaults for the eight movement axes; keyboard ones come from
    /// SetDefaultKeyboard, controller ones from SetDefaultControllerMoveAxes, and the
    /// DefaultAll*Inputs methods copy them into the axis entries.
    /// </summary>
    static InputKey moveVerticalKeyboardDefault, moveVerticalControllerDefault,       moveHorizontalKeyboardDefault, moveHorizontalControllerDefault,
                    freeMoveVerticalKeyboardDefault, freeMoveVerticalControllerDefault, freeMoveHorizontalKeyboardDefault, freeMoveHorizontalControllerDefault,
                    rtsMoveVerticalKeyboardDefault,  rtsMoveVerticalControllerDefault,  rtsMoveHorizontalKeyboardDefault,  rtsMoveHorizontalControllerDefault,
                    menuVerticalKeyboardDefault,     menuVerticalControllerDefault,     menuHorizontalKeyboardDefault,    menuHorizontalControllerDefault;

    /// <summary>
    /// Layout seen on the previous ControllerCheck; a difference from the current one triggers
    /// reloading of every controller binding.
    /// </summary>
    private static ControllerName lastController;
    /// <summary>
    /// Layout whose mapping is being captured; it is None outside a remap, and CheckInputs only
    /// captures while the connected layout still equals it.
    /// </summary>
    public static ControllerName remapType;
    /// <summary>
    /// Group of the action whose binding is being captured on the rebind screen, with customKeyID
    /// as its index; CompareKeyDown and CompareAxis search only this group for conflicts.
    /// </summary>
    public static InputType customKeyType;

    /// <summary>
    /// Location of the binding that conflicts with the captured input: its group, its index and, in
    /// matchingKeyController, whether it sat in key2. Set by CompareKeyDown or CompareAxis and read
    /// by the conflict dialog methods.
    /// </summary>
    private static InputType matchingKeyType;
    private static int matchingKeyIndex;
    private static bool matchingKeyController;

    /// <summary>
    /// After a conflict swap, customKeyControllerRequired forces the next capture onto one side and
    /// customKeyController says which: true accepts only controller buttons, false only keyboard or
    /// mouse keys. CustomButtonPressed clears the requirement for a fresh capture.
    /// </summary>
    private static bool customKeyController, customKeyControllerRequired;
    /// <summary>
    /// remappingController is true for the whole of a controller remap and getCustomInput while one
    /// action's binding is being captured; CheckInputs and CloseCustomizeMenu branch on both.
    /// </summary>
    public static bool remappingController, getCustomInput;
    /// <summary>
    /// nextRemap holds capture until the input just captured returns near rest; customInputMatch is
    /// true while the conflict dialog waits for confirmation.
    /// </summary>
    private static bool nextRemap, customInputMatch;
    private static int customKeyID;
    /// <summary>
    /// True only when SetControllerType found a name it could classify; InputClass.SetCheck reads
    /// key2 only while this is true, and SaveInput writes key2 only then.
    /// </summary>
    public static bool controllerConnected;
    private static bool customInputScreen;
    /// <summary>
    /// Index of the mapping slot currently being captured, counting up from 0 until it reaches the
    /// mapping's length.
    /// </summary>
    private static int remapInt;
    /// <summary>
    /// Loaded in ForcedStart from the PlayerPrefs int "yinvert"; only the value 1 means inverted,
    /// and a missing key reads as 0.
    /// </summary>
    public static bool yInverted;
    private static bool possession;
    private static bool rtsCam;

    /// <summary>
    /// Startup sequence that must run before UpdateAll, which indexes the arrays built here.
    /// InitializeDefaults comes first because default tables and controller movement defaults are
    /// built from the mapping arrays; SetControllerType precedes SetDefaultControllerMoveAxes
    /// because that picks its tables by layout; InitializeAll then falls back on the keyboard
    /// defaults wherever no saved binding exists.
    /// </summary>
    public static void ForcedStart()
    {
        // GameObject.Find returns null when no active object is called Player, and GetComponent is
        // called on its result directly, so such an object must exist when this runs.
        player = GameObject.Find("Player").GetComponent<ExamplePlayer>();
        if (player)
        {
            freeCam = true;
        }
        yInverted = PlayerPrefs.GetInt("yinvert", 0) == 1 ? true : false;
        InitializeDefaults();
        SetControllerType();
        SetDefaultControllerMoveAxes();
        InitializeAll();
        // Fresh bindings hold no controller, so the next ControllerCheck loads the connected one's.
        lastController = ControllerName.None;
    }

    /// <summary>
    /// Switches to possession mode and clears the state of the free and RTS camera entries, so a
    /// key still held when leaving those modes reads as a fresh press, not a continuing hold, if
    /// that mode is entered again.
    /// </summary>
    public static void SetPossession()
    {
        possession = true;
        freeCam = false;
        rtsCam = false;
        ResetFreeCamInputChecks();
        ResetRTSCamInputChecks();
    }

    /// <summary>
    /// Same pattern for free-camera mode: the RTS and character entries, including moveVertical and
    /// moveHorizontal, are cleared as they stop being polled.
    /// </summary>
    public static void SetFreeCam()
    {
        freeCam = true;
        possession = false;
        rtsCam = false;
        ResetRTSCamInputChecks();
        ResetCharacterInputChecks();
    }

    /// <summary>
    /// Same pattern for RTS mode, clearing the free-camera and character entries.
    /// </summary>
    public static void SetRTSCam()
    {
        rtsCam = true;
        freeCam = false;
        possession = false;
        ResetFreeCamInputChecks();
        ResetCharacterInputChecks();
    }

    /// <summary>
    /// Runs at the start of every UpdateAll. When the layout differs from last frame's, every
    /// action's key2 is replaced, then the controller movement defaults and the key2 of the
    /// movement axes are rebuilt from those bindings and MenuManager.UpdateAllInputText is called.
    /// </summary>
    private static void ControllerCheck()
    {
        SetControllerType();
        if (controller != lastController)
        {
            // No controller clears key2 everywhere; every other layout takes the same path,
            // because LoadControllerInput reads controller itself to choose its PlayerPrefs prefix
            // and default table.
            switch (controller) {
                case ControllerName.None:
                    NullControllerInputs();
                    break;
                case ControllerName.Xbone:
                    SetControllerInputs();
                    break;
                case ControllerName.PS4:
                    SetControllerInputs();
                    break;
                case ControllerName.SwitchPro:
                    SetControllerInputs();
                    break;
                default:
                    SetControllerInputs();
                    break;
            }
            // Rebuilt after the bindings so the controller movement defaults match the new layout;
            // UpdateMovementInputs(false) then recombines key2 of the axis entries from the
            // freshly loaded directional bindings.
            SetDefaultControllerMoveAxes();
            UpdateMovementInputs(false);
            MenuManager.UpdateAllInputText();
        }
        // Stored on every call, changed or not, so the next frame compares against the current
        // layout.
        lastController = controller;
    }

    /// <summary>
    /// Classifies the connected controller from Input.GetJoystickNames. Entries are scanned in
    /// order and the first non-empty name decides the layout by its exact length, any other
    /// non-empty name counting as Other; an empty entry sets None and the scan moves on.
    /// controllerConnected is cleared first and set only together with a classified layout.
    /// </summary>
    private static void SetControllerType()
    {
        controllerConnected = false;
        string[] inputNames = Input.GetJoystickNames();
        for(int i = 0; i < inputNames.Length; i++)
        {
            if (inputNames[i].Length == 33)
            {
                controller = ControllerName.Xbone;
                controllerConnected = true;
                break;
            }
            else if (inputNames[i].Length == 19)
            {
                controller = ControllerName.PS4;
                controllerConnected = true;
                break;
            }
            else if(inputNames[i].Length == 9)
            {
                controller = ControllerName.SwitchPro;
                controllerConnected = true;
                break;
            }
            else if(inputNames[i].Length > 0)
            {
                controller = ControllerName.Other;
                controllerConnected = true;
                break;
            }
            // Reached only for an empty name; a later non-empty entry in the list can still
            // override it.
            controller = ControllerName.None;
        }
        // During a remap the raw name list goes to MenuManager.UpdateRemapControllers each time
        // this runs, which is every frame through ControllerCheck.
        if (remappingController)
        {
            MenuManager.UpdateRemapControllers(inputNames);
        }
    }

    /// <summary>
    /// Loads key2 of every action in all five groups for the current layout. Requires the
    /// All*Inputs arrays from InitializeAll and the layout's default tables, which
    /// LoadControllerInput falls back on when no complete saved record exists.
    /// </summary>
    private static void SetControllerInputs()
    {
        for(int i = 0; i < AllGlobalInputs.Length; i++)
        {
            LoadControllerInput(AllGlobalInputs[i], InputType.Global);
        }
        for(int i = 0; i < AllCharacterInputs.Length; i++)
        {
            LoadControllerInput(AllCharacterInputs[i], InputType.Character);
        }
        for (int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            LoadControllerInput(AllFreeCamInputs[i], InputType.FreeCam);
        }
        for (int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            LoadControllerInput(AllRTSCamInputs[i], InputType.RTSCam);
        }
        for(int i = 0; i < AllMenuInputs.Length; i++)
        {
            LoadControllerInput(AllMenuInputs[i], InputType.Menu);
        }
    }

    /// <summary>
    /// Builds the eight controller-side default movement axes from the current layout's default
    /// tables by pairing each positive direction slot with its opposite through
    /// CreateDualInputAxis; with no controller they become dual-key axes on KeyCode.None. Example:
    /// in XBoneCharacterDefaults MoveForwards and MoveBackwards are both "Y Axis" with opposite
    /// direction flags, so CreateDualInputAxis returns the forwards entry itself, one axis reading
    /// both directions.
    /// </summary>
    private static void SetDefaultControllerMoveAxes()
    {

        switch (controller) {
            case ControllerName.None:
                moveVerticalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                moveHorizontalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                menuVerticalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                menuHorizontalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                freeMoveVerticalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                freeMoveHorizontalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                rtsMoveVerticalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                rtsMoveHorizontalControllerDefault = new InputDualKeyAxis(KeyCode.None, KeyCode.None);
                break;
            case ControllerName.Xbone:
                moveVerticalControllerDefault = CreateDualInputAxis(XBoneCharacterDefaults, (int)CharacterInputNames.MoveForwards, (int)CharacterInputNames.MoveBackwards);
                moveHorizontalControllerDefault = CreateDualInputAxis(XBoneCharacterDefaults, (int)CharacterInputNames.MoveRight, (int)CharacterInputNames.MoveLeft);
                menuVerticalControllerDefault = CreateDualInputAxis(XBoneMenuDefaults, (int)MenuInputNames.MenuUp, (int)MenuInputNames.MenuDown);
                menuHorizontalControllerDefault = CreateDualInputAxis(XBoneMenuDefaults, (int)MenuInputNames.MenuRight, (int)MenuInputNames.MenuLeft);
                freeMoveVerticalControllerDefault = CreateDualInputAxis(XBoneFreeCamDefaults, (int)FreeCameraInputNames.MoveForwards, (int)FreeCameraInputNames.MoveBackwards);
                freeMoveHorizontalControllerDefault = CreateDualInputAxis(XBoneFreeCamDefaults, (int)FreeCameraInputNames.MoveRight, (int)FreeCameraInputNames.MoveLeft);
                rtsMoveVerticalControllerDefault = CreateDualInputAxis(XBoneRtsCamDefaults, (int)RTSCameraInputNames.MoveForwards, (int)RTSCameraInputNames.MoveBackwards);
                rtsMoveHorizontalControllerDefault = CreateDualInputAxis(XBoneRtsCamDefaults, (int)RTSCameraInputNames.MoveRight, (int)RTSCameraInputNames.MoveLeft);
                break;
            case ControllerName.PS4:
                moveVerticalControllerDefault = CreateDualInputAxis(PS4CharacterDefaults, (int)CharacterInputNames.MoveForwards, (int)CharacterInputNames.MoveBackwards);
                moveHorizontalControllerDefault = CreateDualInputAxis(PS4CharacterDefaults, (int)CharacterInputNames.MoveRight, (int)CharacterInputNames.MoveLeft);
                menuVerticalControllerDefault = CreateDualInputAxis(PS4MenuDefaults, (int)MenuInputNames.MenuUp, (int)MenuInputNames.MenuDown);
                menuHorizontalControllerDefault = CreateDualInputAxis(PS4MenuDefaults, (int)MenuInputNames.MenuRight, (int)MenuInputNames.MenuLeft);
                freeMoveVerticalControllerDefault = CreateDualInputAxis(PS4FreeCamDefaults, (int)FreeCameraInputNames.MoveForwards, (int)FreeCameraInputNames.MoveBackwards);
                freeMoveHorizontalControllerDefault = CreateDualInputAxis(PS4FreeCamDefaults, (int)FreeCameraInputNames.MoveRight, (int)FreeCameraInputNames.MoveLeft);
                rtsMoveVerticalControllerDefault = CreateDualInputAxis(PS4RtsCamDefaults, (int)RTSCameraInputNames.MoveForwards, (int)RTSCameraInputNames.MoveBackwards);
                rtsMoveHorizontalControllerDefault = CreateDualInputAxis(PS4RtsCamDefaults, (int)RTSCameraInputNames.MoveRight, (int)RTSCameraInputNames.MoveLeft);
                break;
            case ControllerName.SwitchPro:
                moveVerticalControllerDefault = CreateDualInputAxis(SwitchProCharacterDefaults, (int)CharacterInputNames.MoveForwards, (int)CharacterInputNames.MoveBackwards);
                moveHorizontalControllerDefault = CreateDualInputAxis(SwitchProCharacterDefaults, (int)CharacterInputNames.MoveRight, (int)CharacterInputNames.MoveLeft);
                menuVerticalControllerDefault = CreateDualInputAxis(SwitchProMenuDefaults, (int)MenuInputNames.MenuUp, (int)MenuInputNames.MenuDown);
                menuHorizontalControllerDefault = CreateDualInputAxis(SwitchProMenuDefaults, (int)MenuInputNames.MenuRight, (int)MenuInputNames.MenuLeft);
                freeMoveVerticalControllerDefault = CreateDualInputAxis(SwitchProFreeCamDefaults, (int)FreeCameraInputNames.MoveForwards, (int)FreeCameraInputNames.MoveBackwards);
                freeMoveHorizontalControllerDefault = CreateDualInputAxis(SwitchProFreeCamDefaults, (int)FreeCameraInputNames.MoveRight, (int)FreeCameraInputNames.MoveLeft);
                rtsMoveVerticalControllerDefault = CreateDualInputAxis(SwitchProRtsCamDefaults, (int)RTSCameraInputNames.MoveForwards, (int)RTSCameraInputNames.MoveBackwards);
                rtsMoveHorizontalControllerDefault = CreateDualInputAxis(SwitchProRtsCamDefaults, (int)RTSCameraInputNames.MoveRight, (int)RTSCameraInputNames.MoveLeft);
                break;
            default:
                moveVerticalControllerDefault = CreateDualInputAxis(OtherCharacterDefaults, (int)CharacterInputNames.MoveForwards, (int)CharacterInputNames.MoveBackwards);
                moveHorizontalControllerDefault = CreateDualInputAxis(OtherCharacterDefaults, (int)CharacterInputNames.MoveRight, (int)CharacterInputNames.MoveLeft);
                menuVerticalControllerDefault = CreateDualInputAxis(OtherMenuDefaults, (int)MenuInputNames.MenuUp, (int)MenuInputNames.MenuDown);
                menuHorizontalControllerDefault = CreateDualInputAxis(OtherMenuDefaults, (int)MenuInputNames.MenuRight, (int)MenuInputNames.MenuLeft);
                freeMoveVerticalControllerDefault = CreateDualInputAxis(OtherFreeCamDefaults, (int)FreeCameraInputNames.MoveForwards, (int)FreeCameraInputNames.MoveBackwards);
                freeMoveHorizontalControllerDefault = CreateDualInputAxis(OtherFreeCamDefaults, (int)FreeCameraInputNames.MoveRight, (int)FreeCameraInputNames.MoveLeft);
                rtsMoveVerticalControllerDefault = CreateDualInputAxis(OtherRtsCamDefaults, (int)RTSCameraInputNames.MoveForwards, (int)RTSCameraInputNames.MoveBackwards);
                rtsMoveHorizontalControllerDefault = CreateDualInputAxis(OtherRtsCamDefaults, (int)RTSCameraInputNames.MoveRight, (int)RTSCameraInputNames.MoveLeft);
                break;
        }
    }

    /// <summary>
    /// Drops the controller binding of every action in the five groups when no controller is
    /// detected; ControllerCheck then turns the movement axes' key2 into KeyCode.None axes, since
    /// CreateDualInputAxis maps two nulls to that.
    /// </summary>
    private static void NullControllerInputs()
    {
        for (int i = 0; i < AllGlobalInputs.Length; i++)
        {
            AllGlobalInputs[i].key2 = null;
        }
        for (int i = 0; i < AllCharacterInputs.Length; i++)
        {
            AllCharacterInputs[i].key2 = null;
        }
        for (int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            AllFreeCamInputs[i].key2 = null;
        }
        for (int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            AllRTSCamInputs[i].key2 = null;
        }
        for (int i = 0; i < AllMenuInputs.Length; i++)
        {
            AllMenuInputs[i].key2 = null;
        }
    }

    /// <summary>
    /// Creates every action entry: name is the enum member name, used for PlayerPrefs keys and for
    /// finding defaults, and displayName comes from GetInputName(int, InputType). Each entry's key1
    /// is loaded or defaulted here, while key2 stays null until ControllerCheck loads it.
    /// </summary>
    private static void InitializeAll()
    {
        AllGlobalInputs = new InputClass[Enum.GetNames(typeof(GlobalInputNames)).Length];
        for(int i = 0; i < AllGlobalInputs.Length; i++)
        {
            // Enum.GetName with the loop index relies on the enum values running 0, 1, 2 without
            // gaps, which holds for all five group enums since none assigns explicit values.
            AllGlobalInputs[i] = new InputClass(Enum.GetName(typeof(GlobalInputNames), i), GetInputName(i, InputType.Global), InputType.Global);
            LoadKeyboardInput(AllGlobalInputs[i], InputType.Global);
        }
        AllCharacterInputs = new InputClass[Enum.GetNames(typeof(CharacterInputNames)).Length];
        for (int i = 0; i < AllCharacterInputs.Length; i++)
        {
            AllCharacterInputs[i] = new InputClass(Enum.GetName(typeof(CharacterInputNames), i), GetInputName(i, InputType.Character), InputType.Character);
            LoadKeyboardInput(AllCharacterInputs[i], InputType.Character);
        }
        AllFreeCamInputs = new InputClass[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        for (int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            AllFreeCamInputs[i] = new InputClass(Enum.GetName(typeof(FreeCameraInputNames), i), GetInputName(i, InputType.FreeCam), InputType.FreeCam);
            LoadKeyboardInput(AllFreeCamInputs[i], InputType.FreeCam);
        }
        AllRTSCamInputs = new InputClass[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        for (int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            AllRTSCamInputs[i] = new InputClass(Enum.GetName(typeof(RTSCameraInputNames), i), GetInputName(i, InputType.RTSCam), InputType.RTSCam);
            LoadKeyboardInput(AllRTSCamInputs[i], InputType.RTSCam);
        }
        AllMenuInputs = new InputClass[Enum.GetNames(typeof(MenuInputNames)).Length];
        for(int i = 0; i < AllMenuInputs.Length; i++)
        {
            AllMenuInputs[i] = new InputClass(Enum.GetName(typeof(MenuInputNames), i), GetInputName(i, InputType.Menu), InputType.Menu);
            LoadKeyboardInput(AllMenuInputs[i], InputType.Menu);
        }
        // The eight movement axes carry the Movement type; the free and RTS pairs reuse the
        // character pair's names, which does not collide in PlayerPrefs because SaveAllInputs
        // never writes Movement entries.
        moveVertical = new InputClass("MoveVertical", "Move Vertical", InputType.Movement);
        moveHorizontal = new InputClass("MoveHorizontal", "Move Horizontal", InputType.Movement);
        menuVertical = new InputClass("MenuVertical", "Menu Vertical", InputType.Movement);
        menuHorizontal = new InputClass("MenuHorizontal", "Menu Horizontal", InputType.Movement);
        freeMoveVertical = new InputClass("MoveVertical", "Move Vertical", InputType.Movement);
        freeMoveHorizontal = new InputClass("MoveHorizontal", "Move Horizontal", InputType.Movement);
        rtsMoveVertical = new InputClass("MoveVertical", "Move Vertical", InputType.Movement);
        rtsMoveHorizontal = new InputClass("MoveHorizontal", "Move Horizontal", InputType.Movement);

        // Keyboard side first, then controller side. All key2 bindings are still null at this
        // point, so the controller halves come out as KeyCode.None dual-key axes until the first
        // ControllerCheck loads real bindings.
        UpdateMovementInputs(true);
        UpdateMovementInputs(false);
    }

    /// <summary>
    /// Resets key1 of every action to its keyboard default, leaving controller bindings alone. The
    /// movement axes take the precomputed keyboard defaults rather than being rebuilt, which gives
    /// the same pairs because SetDefaultKeyboard derived them from the same default directional
    /// keys.
    /// </summary>
    private static void DefaultAllKeyboardInputs()
    {
        for (int i = 0; i < AllGlobalInputs.Length; i++)
        {
            SetDefaultInput(AllGlobalInputs[i], true);
        }
        for (int i = 0; i < AllCharacterInputs.Length; i++)
        {
            SetDefaultInput(AllCharacterInputs[i], true);
        }
        for (int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            SetDefaultInput(AllFreeCamInputs[i], true);
        }
        for (int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            SetDefaultInput(AllRTSCamInputs[i], true);
        }
        for (int i = 0; i < AllMenuInputs.Length; i++)
        {
            SetDefaultInput(AllMenuInputs[i], true);
        }
        moveVertical.key1 = moveVerticalKeyboardDefault;
        moveHorizontal.key1 = moveHorizontalKeyboardDefault;
        freeMoveVertical.key1 = freeMoveVerticalKeyboardDefault;
        freeMoveHorizontal.key1 = freeMoveHorizontalKeyboardDefault;
        rtsMoveVertical.key1 = rtsMoveVerticalKeyboardDefault;
        rtsMoveHorizontal.key1 = rtsMoveHorizontalKeyboardDefault;
        menuVertical.key1 = menuVerticalKeyboardDefault;
        menuHorizontal.key1 = menuHorizontalKeyboardDefault;
    }

    /// <summary>
    /// Controller counterpart of DefaultAllKeyboardInputs: key2 of every action goes back to the
    /// current layout's default, and SetDefaultControllerMoveAxes is rerun so the axis entries
    /// receive defaults built from that layout's current tables. Every caller rebuilds the layout's
    /// tables just before calling this.
    /// </summary>
    private static void DefaultAllControllerInputs()
    {
        Debug.Log("defAllConInputs");
        for (int i = 0; i < AllGlobalInputs.Length; i++)
        {
            SetDefaultInput(AllGlobalInputs[i], false);
        }
        for (int i = 0; i < AllCharacterInputs.Length; i++)
        {
            SetDefaultInput(AllCharacterInputs[i], false);
        }
        for (int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            SetDefaultInput(AllFreeCamInputs[i], false);
        }
        for (int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            SetDefaultInput(AllRTSCamInputs[i], false);
        }
        for (int i = 0; i < AllMenuInputs.Length; i++)
        {
            SetDefaultInput(AllMenuInputs[i], false);
        }
        SetDefaultControllerMoveAxes();

        moveVertical.key2 = moveVerticalControllerDefault;
        moveHorizontal.key2 = moveHorizontalControllerDefault;
        freeMoveVertical.key2 = freeMoveVerticalControllerDefault;
        freeMoveHorizontal.key2 = freeMoveHorizontalControllerDefault;
        rtsMoveVertical.key2 = rtsMoveVerticalControllerDefault;
        rtsMoveHorizontal.key2 = rtsMoveHorizontalControllerDefault;
        menuVertical.key2 = menuVerticalControllerDefault;
        menuHorizontal.key2 = menuHorizontalControllerDefault;
    }

    /// <summary>
    /// Builds all static lookup data in dependency order: axis names, the two reading arrays sized
    /// to them, the four mapping arrays sized from their enums and loaded with saved remaps, and
    /// finally the default tables, which copy references out of the mapping arrays and so must come
    /// after them.
    /// </summary>
    private static void InitializeDefaults()
    {
        controllerAxisNames = new string[28];
        controllerAxisNames[0] = "X Axis";
        controllerAxisNames[1] = "Y Axis";
        // Starts at 3 and writes index i - 1, so indexes 2 to 27 receive "Axis 3" to "Axis 28".
        // Example: i = 3 writes controllerAxisNames[2] = "Axis 3", and the last pass, i = 28,
        // fills index 27.
        for (int i = 3; i < controllerAxisNames.Length + 1; i++)
        {
            controllerAxisNames[i - 1] = "Axis " + i;
        }

        defaultControllerInputValues = new float[controllerAxisNames.Length];
        currentControllerInputValues = new float[controllerAxisNames.Length];

        XBoneMapping = new InputKey[Enum.GetNames(typeof(XBoneInputNames)).Length];
        PS4Mapping = new InputKey[Enum.GetNames(typeof(PS4InputNames)).Length];
        SwitchProMapping = new InputKey[Enum.GetNames(typeof(SwitchProInputNames)).Length];
        OtherMapping = new InputKey[Enum.GetNames(typeof(OtherInputNames)).Length];

        LoadXBoneMapping(true);
        LoadPS4Mapping(true);
        LoadSwitchMapping(true);
        LoadOtherMapping(true);

        SetDefaultKeyboard();
        SetDefaultXBox();
        SetDefaultX360();
        SetDefaultXBone();
        SetDefaultPS3();
        SetDefaultPS4();
        SetDefaultSwitchPro();
        SetDefaultOther();
    }

    /// <summary>
    /// Fills XBoneMapping with the built-in XBone layout, then, when load is true, replaces each
    /// slot that has a complete saved record. Passing false gives the built-in layout only, which
    /// RestoreDefaultControllerMapping uses before overwriting the saved records. Stick and pad
    /// directions are InputNameAxis halves of one named axis told apart by the negativeAxis flag;
    /// buttons are the any-joystick JoystickButton codes.
    /// </summary>
    private static void LoadXBoneMapping(bool load)
    {
        //XBone
        XBoneMapping[(int)XBoneInputNames.Left_Joystick_Up] = new InputNameAxis("Y Axis", false); //1
        XBoneMapping[(int)XBoneInputNames.Left_Joystick_Down] = new InputNameAxis("Y Axis", true); //1
        XBoneMapping[(int)XBoneInputNames.Left_Joystick_Left] = new InputNameAxis("X Axis", true); //0
        XBoneMapping[(int)XBoneInputNames.Left_Joystick_Right] = new InputNameAxis("X Axis", false); //0
        XBoneMapping[(int)XBoneInputNames.Right_Joystick_Up] = new InputNameAxis("Axis 5", false); //4
        XBoneMapping[(int)XBoneInputNames.Right_Joystick_Down] = new InputNameAxis("Axis 5", true); //4
        XBoneMapping[(int)XBoneInputNames.Right_Joystick_Left] = new InputNameAxis("Axis 4", true); //3
        XBoneMapping[(int)XBoneInputNames.Right_Joystick_Right] = new InputNameAxis("Axis 4", false); //3
        XBoneMapping[(int)XBoneInputNames.DPad_Up] = new InputNameAxis("Axis 7", false); //6
        XBoneMapping[(int)XBoneInputNames.DPad_Down] = new InputNameAxis("Axis 7", true); //6
        XBoneMapping[(int)XBoneInputNames.DPad_Left] = new InputNameAxis("Axis 6", true); //5
        XBoneMapping[(int)XBoneInputNames.DPad_Right] = new InputNameAxis("Axis 6", false); //5
        XBoneMapping[(int)XBoneInputNames.A] = new InputButton(KeyCode.JoystickButton0);
        XBoneMapping[(int)XBoneInputNames.B] = new InputButton(KeyCode.JoystickButton1);
        XBoneMapping[(int)XBoneInputNames.X] = new InputButton(KeyCode.JoystickButton2);
        XBoneMapping[(int)XBoneInputNames.Y] = new InputButton(KeyCode.JoystickButton3);
        XBoneMapping[(int)XBoneInputNames.LB] = new InputButton(KeyCode.JoystickButton4);
        XBoneMapping[(int)XBoneInputNames.RB] = new InputButton(KeyCode.JoystickButton5);
        // LT and RT are named axes rather than buttons in this layout, so actions bound to them
        // read the axis value.
        XBoneMapping[(int)XBoneInputNames.LT] = new InputNameAxis("Axis 9", false); //8
        XBoneMapping[(int)XBoneInputNames.RT] = new InputNameAxis("Axis 10", false); //9
        XBoneMapping[(int)XBoneInputNames.L3] = new InputButton(KeyCode.JoystickButton8);
        XBoneMapping[(int)XBoneInputNames.R3] = new InputButton(KeyCode.JoystickButton9);
        XBoneMapping[(int)XBoneInputNames.Start] = new InputButton(KeyCode.JoystickButton7);
        XBoneMapping[(int)XBoneInputNames.Select] = new InputButton(KeyCode.JoystickButton6);

        if (load)
        {
            for (int i = 0; i < XBoneMapping.Length; i++)
            {
                // LoadMapping writes through ref into the array slot and leaves it untouched when
                // no usable record exists; the key is the prefix plus the member name, such as
                // "XBoneLeft_Joystick_Up".
                LoadMapping(ref XBoneMapping[i], "XBone" + (XBoneInputNames)i);
            }
        }
    }

    /// <summary>
    /// PS4 counterpart of LoadXBoneMapping under the "PS4" prefix. L2 and R2 are buttons here, and
    /// the right stick's vertical slots flip the direction flag compared with the left stick: Up is
    /// the negative side of Axis 6.
    /// </summary>
    private static void LoadPS4Mapping(bool load)
    {
        //PS4
        PS4Mapping[(int)PS4InputNames.Left_Joystick_Up] = new InputNameAxis("Y Axis", false); //1
        PS4Mapping[(int)PS4InputNames.Left_Joystick_Down] = new InputNameAxis("Y Axis", true); //1
        PS4Mapping[(int)PS4InputNames.Left_Joystick_Left] = new InputNameAxis("X Axis", true); //0
        PS4Mapping[(int)PS4InputNames.Left_Joystick_Right] = new InputNameAxis("X Axis", false); //0
        PS4Mapping[(int)PS4InputNames.Right_Joystick_Up] = new InputNameAxis("Axis 6", true); //5
        PS4Mapping[(int)PS4InputNames.Right_Joystick_Down] = new InputNameAxis("Axis 6", false); //5
        PS4Mapping[(int)PS4InputNames.Right_Joystick_Left] = new InputNameAxis("Axis 3", true); //2
        PS4Mapping[(int)PS4InputNames.Right_Joystick_Right] = new InputNameAxis("Axis 3", false); //2
        PS4Mapping[(int)PS4InputNames.DPad_Up] = new InputNameAxis("Axis 8", false); //7
        PS4Mapping[(int)PS4InputNames.DPad_Down] = new InputNameAxis("Axis 8", true); //7
        PS4Mapping[(int)PS4InputNames.DPad_Left] = new InputNameAxis("Axis 7", true); //6
        PS4Mapping[(int)PS4InputNames.DPad_Right] = new InputNameAxis("Axis 7", false); //6
        PS4Mapping[(int)PS4InputNames.X] = new InputButton(KeyCode.JoystickButton1);
        PS4Mapping[(int)PS4InputNames.O] = new InputButton(KeyCode.JoystickButton2);
        PS4Mapping[(int)PS4InputNames.Square] = new InputButton(KeyCode.JoystickButton0);
        PS4Mapping[(int)PS4InputNames.Triangle] = new InputButton(KeyCode.JoystickButton3);
        PS4Mapping[(int)PS4InputNames.L1] = new InputButton(KeyCode.JoystickButton4);
        PS4Mapping[(int)PS4InputNames.R1] = new InputButton(KeyCode.JoystickButton5);
        PS4Mapping[(int)PS4InputNames.L2] = new InputButton(KeyCode.JoystickButton6);
        PS4Mapping[(int)PS4InputNames.R2] = new InputButton(KeyCode.JoystickButton7);
        PS4Mapping[(int)PS4InputNames.L3] = new InputButton(KeyCode.JoystickButton10);
        PS4Mapping[(int)PS4InputNames.R3] = new InputButton(KeyCode.JoystickButton11);
        PS4Mapping[(int)PS4InputNames.Options] = new InputButton(KeyCode.JoystickButton9);
        PS4Mapping[(int)PS4InputNames.Share] = new InputButton(KeyCode.JoystickButton8);
        PS4Mapping[(int)PS4InputNames.Touch_Pad] = new InputButton(KeyCode.JoystickButton13);

        if (load)
        {
            for (int i = 0; i < PS4Mapping.Length; i++)
            {
                LoadMapping(ref PS4Mapping[i], "PS4" + (PS4InputNames)i);
            }
        }
    }

    /// <summary>
    /// SwitchPro counterpart, saved under "SwitP"; like the PS4 layout it holds ZL and ZR as
    /// buttons and maps right-stick Up to the negative side of its axis.
    /// </summary>
    private static void LoadSwitchMapping(bool load)
    {
        SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Up] = new InputNameAxis("Y Axis", false); //1
        SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Down] = new InputNameAxis("Y Axis", true); //1
        SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Left] = new InputNameAxis("X Axis", true); //0
        SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Right] = new InputNameAxis("X Axis", false); //0
        SwitchProMapping[(int)SwitchProInputNames.Right_Joystick_Up] = new InputNameAxis("Axis 4", true); //3
        SwitchProMapping[(int)SwitchProInputNames.Right_Joystick_Down] = new InputNameAxis("Axis 4", false); //3
        SwitchProMapping[(int)SwitchProInputNames.Right_Joystick_Left] = new InputNameAxis("Axis 3", true); //2
        SwitchProMapping[(int)SwitchProInputNames.Right_Joystick_Right] = new InputNameAxis("Axis 3", false); //2
        SwitchProMapping[(int)SwitchProInputNames.DPad_Up] = new InputNameAxis("Axis 6", false); //5
        SwitchProMapping[(int)SwitchProInputNames.DPad_Down] = new InputNameAxis("Axis 6", true); //5
        SwitchProMapping[(int)SwitchProInputNames.DPad_Left] = new InputNameAxis("Axis 5", true); //4
        SwitchProMapping[(int)SwitchProInputNames.DPad_Right] = new InputNameAxis("Axis 5", false); //4
        SwitchProMapping[(int)SwitchProInputNames.B] = new InputButton(KeyCode.JoystickButton1);
        SwitchProMapping[(int)SwitchProInputNames.A] = new InputButton(KeyCode.JoystickButton2);
        SwitchProMapping[(int)SwitchProInputNames.Y] = new InputButton(KeyCode.JoystickButton0);
        SwitchProMapping[(int)SwitchProInputNames.X] = new InputButton(KeyCode.JoystickButton3);
        SwitchProMapping[(int)SwitchProInputNames.L] = new InputButton(KeyCode.JoystickButton4);
        SwitchProMapping[(int)SwitchProInputNames.R] = new InputButton(KeyCode.JoystickButton5);
        SwitchProMapping[(int)SwitchProInputNames.ZL] = new InputButton(KeyCode.JoystickButton6);
        SwitchProMapping[(int)SwitchProInputNames.ZR] = new InputButton(KeyCode.JoystickButton7);
        SwitchProMapping[(int)SwitchProInputNames.L3] = new InputButton(KeyCode.JoystickButton10);
        SwitchProMapping[(int)SwitchProInputNames.R3] = new InputButton(KeyCode.JoystickButton11);
        SwitchProMapping[(int)SwitchProInputNames.Plus] = new InputButton(KeyCode.JoystickButton9);
        SwitchProMapping[(int)SwitchProInputNames.Minus] = new InputButton(KeyCode.JoystickButton8);
        SwitchProMapping[(int)SwitchProInputNames.Screenshot] = new InputButton(KeyCode.JoystickButton13);

        if (load)
        {
            for (int i = 0; i < SwitchProMapping.Length; i++)
            {
                LoadMapping(ref SwitchProMapping[i], "SwitP" + (SwitchProInputNames)i);
            }
        }
    }

    /// <summary>
    /// Fallback layout for unrecognised controllers, saved under "Other"; it matches the XBone
    /// layout slot for slot, with generic names for the four face buttons.
    /// </summary>
    private static void LoadOtherMapping(bool load)
    {
        OtherMapping[(int)OtherInputNames.Left_Joystick_Up] = new InputNameAxis("Y Axis", false); //1
        OtherMapping[(int)OtherInputNames.Left_Joystick_Down] = new InputNameAxis("Y Axis", true); //1
        OtherMapping[(int)OtherInputNames.Left_Joystick_Left] = new InputNameAxis("X Axis", true); //0
        OtherMapping[(int)OtherInputNames.Left_Joystick_Right] = new InputNameAxis("X Axis", false); //0
        OtherMapping[(int)OtherInputNames.Right_Joystick_Up] = new InputNameAxis("Axis 5", false); //4
        OtherMapping[(int)OtherInputNames.Right_Joystick_Down] = new InputNameAxis("Axis 5", true); //4
        OtherMapping[(int)OtherInputNames.Right_Joystick_Left] = new InputNameAxis("Axis 4", true); //3
        OtherMapping[(int)OtherInputNames.Right_Joystick_Right] = new InputNameAxis("Axis 4", false); //3
        OtherMapping[(int)OtherInputNames.DPad_Up] = new InputNameAxis("Axis 7", false); //6
        OtherMapping[(int)OtherInputNames.DPad_Down] = new InputNameAxis("Axis 7", true); //6
        OtherMapping[(int)OtherInputNames.DPad_Left] = new InputNameAxis("Axis 6", true); //5
        OtherMapping[(int)OtherInputNames.DPad_Right] = new InputNameAxis("Axis 6", false); //5
        OtherMapping[(int)OtherInputNames.Button_1] = new InputButton(KeyCode.JoystickButton0);
        OtherMapping[(int)OtherInputNames.Button_2] = new InputButton(KeyCode.JoystickButton1);
        OtherMapping[(int)OtherInputNames.Button_3] = new InputButton(KeyCode.JoystickButton2);
        OtherMapping[(int)OtherInputNames.Button_4] = new InputButton(KeyCode.JoystickButton3);
        OtherMapping[(int)OtherInputNames.L1] = new InputButton(KeyCode.JoystickButton4);
        OtherMapping[(int)OtherInputNames.R1] = new InputButton(KeyCode.JoystickButton5);
        OtherMapping[(int)OtherInputNames.L2] = new InputNameAxis("Axis 9", false); //8
        OtherMapping[(int)OtherInputNames.R2] = new InputNameAxis("Axis 10", false); //9
        OtherMapping[(int)OtherInputNames.L3] = new InputButton(KeyCode.JoystickButton8);
        OtherMapping[(int)OtherInputNames.R3] = new InputButton(KeyCode.JoystickButton9);
        OtherMapping[(int)OtherInputNames.Start] = new InputButton(KeyCode.JoystickButton7);
        OtherMapping[(int)OtherInputNames.Select] = new InputButton(KeyCode.JoystickButton6);

        if (load)
        {
            for (int i = 0; i < OtherMapping.Length; i++)
            {
                LoadMapping(ref OtherMapping[i], "Other" + (OtherInputNames)i);
            }
        }
    }

    /// <summary>
    /// Restores the built-in layout for the connected controller. The mapping is rebuilt without
    /// saved overrides, each slot is written back so later loads also get the built-in layout, the
    /// default tables are rebuilt because the old ones still reference the replaced slot objects,
    /// and every key2 returns to those defaults. With no controller the default branch applies the
    /// Other layout.
    /// </summary>
    public static void RestoreDefaultControllerMapping()
    {
        Debug.Log("restoreDefConMapping called");
        switch (controller) {
            case ControllerName.Xbone:
                LoadXBoneMapping(false);
                for (int i = 0; i < XBoneMapping.Length; i++)
                {
                    SaveMapping(XBoneMapping[i], "XBone" + (XBoneInputNames)i);
                }
                SetDefaultXBone();
                DefaultAllControllerInputs();
                break;
            case ControllerName.PS4:
                LoadPS4Mapping(false);
                for (int i = 0; i < PS4Mapping.Length; i++)
                {
                    SaveMapping(PS4Mapping[i], "PS4" + (PS4InputNames)i);
                }
                SetDefaultPS4();
                DefaultAllControllerInputs();
                break;
            case ControllerName.SwitchPro:
                LoadSwitchMapping(false);
                for (int i = 0; i < SwitchProMapping.Length; i++)
                {
                    SaveMapping(SwitchProMapping[i], "SwitP" + (SwitchProInputNames)i);
                }
                SetDefaultSwitchPro();
                DefaultAllControllerInputs();
                break;
            default:
                LoadOtherMapping(false);
                for (int i = 0; i < OtherMapping.Length; i++)
                {
                    SaveMapping(OtherMapping[i], "Other" + (OtherInputNames)i);
                }
                SetDefaultOther();
                DefaultAllControllerInputs();
                break;
        }
        // key1 is always written and key2 only while a controller is connected, so the reset
        // controller bindings reach PlayerPrefs only in that case.
        SaveAllInputs();
        MenuManager.UpdateAllInputText();
    }

    //We don't need a mouse/keyboard mapping because things are currently static
    public static void RestoreDefaultKeyboardInputs()
    {
        // Rebuilds the keyboard tables before resetting, so every action gets freshly built
        // default objects, then saves every binding and calls MenuManager.UpdateAllInputText.
        SetDefaultKeyboard();
        DefaultAllKeyboardInputs();
        SaveAllInputs();
        MenuManager.UpdateAllInputText();
    }

    /// <summary>
    /// Like RestoreDefaultControllerMapping but keeps the current, possibly remapped, physical
    /// layout: the default tables are rebuilt from the mapping as it stands and every key2 is reset
    /// to them. With no controller the Other tables are used.
    /// </summary>
    public static void RestoreDefaultControllerInputs()
    {
        Debug.Log("restoreDefConInputs called");
        switch (controller) {
            case ControllerName.Xbone:
                SetDefaultXBone();
                DefaultAllControllerInputs();
                break;
            case ControllerName.PS4:
                SetDefaultPS4();
                DefaultAllControllerInputs();
                break;
            case ControllerName.SwitchPro:
                SetDefaultSwitchPro();
                DefaultAllControllerInputs();
                break;
            default:
                SetDefaultOther();
                DefaultAllControllerInputs();
                break;
        }
        SaveAllInputs();
        MenuManager.UpdateAllInputText();
    }

    /// <summary>
    /// Captures the rest position of all 28 axes as the baseline for remap capture.
    /// Mathf.RoundToInt makes each baseline a whole number. Example: a stick drifting at 0.04
    /// stores 0, and an axis resting at -0.98 stores -1.
    /// </summary>
    public static void SetDefaultControllerInputValues()
    {
        for(int i = 0; i < defaultControllerInputValues.Length; i++)
        {
            defaultControllerInputValues[i] = Mathf.RoundToInt(Input.GetAxis(controllerAxisNames[i]));
        }
    }

    /// <summary>
    /// Builds the five keyboard default tables, filling every slot of each, and the keyboard
    /// movement axis defaults. OpenMainMenu uses Backspace in the editor and Escape in a build, the
    /// same key CheckInputs and GetCustomInput treat as cancel.
    /// </summary>
    private static void SetDefaultKeyboard()
    {
        KeyboardGlobalDefaults = new InputKey[Enum.GetNames(typeof(GlobalInputNames)).Length];
        KeyboardGlobalDefaults[(int)GlobalInputNames.OpenMainMenu] = new InputButton(Application.isEditor ? KeyCode.Backspace : KeyCode.Escape);
        KeyboardGlobalDefaults[(int)GlobalInputNames.CinematicMode] = new InputButton(KeyCode.C);
        // NextGodPower takes the negative direction of the scroll wheel and PreviousGodPower the
        // positive one; each Check turns its own direction into a positive value.
        KeyboardGlobalDefaults[(int)GlobalInputNames.NextGodPower] = new InputNameAxis("Mouse ScrollWheel", true);
        KeyboardGlobalDefaults[(int)GlobalInputNames.PossessUnit] = new InputButton(KeyCode.F);
        KeyboardGlobalDefaults[(int)GlobalInputNames.PreviousGodPower] = new InputNameAxis("Mouse ScrollWheel", false);
        KeyboardGlobalDefaults[(int)GlobalInputNames.RTSMode] = new InputButton(KeyCode.R);
        KeyboardGlobalDefaults[(int)GlobalInputNames.SlowMotion] = new InputButton(KeyCode.P);
        KeyboardGlobalDefaults[(int)GlobalInputNames.UseGodPower] = new InputButton(KeyCode.Mouse0);

        KeyboardCharacterDefaults = new InputKey[Enum.GetNames(typeof(CharacterInputNames)).Length];
        KeyboardCharacterDefaults[(int)CharacterInputNames.MoveForwards] = new InputButton(KeyCode.W);
        KeyboardCharacterDefaults[(int)CharacterInputNames.MoveBackwards] = new InputButton(KeyCode.S);
        KeyboardCharacterDefaults[(int)CharacterInputNames.MoveRight] = new InputButton(KeyCode.D);
        KeyboardCharacterDefaults[(int)CharacterInputNames.MoveLeft] = new InputButton(KeyCode.A);
        KeyboardCharacterDefaults[(int)CharacterInputNames.LookHorizontal] = new InputNameAxis("Mouse X", false);
        KeyboardCharacterDefaults[(int)CharacterInputNames.LookVertical] = new InputNameAxis("Mouse Y", false);
        KeyboardCharacterDefaults[(int)CharacterInputNames.Attack] = new InputButton(KeyCode.Mouse0);
        KeyboardCharacterDefaults[(int)CharacterInputNames.BlockScope] = new InputButton(KeyCode.Mouse1);
        KeyboardCharacterDefaults[(int)CharacterInputNames.Sprint] = new InputButton(KeyCode.LeftShift);
        KeyboardCharacterDefaults[(int)CharacterInputNames.Walk] = new InputButton(KeyCode.LeftControl);
        KeyboardCharacterDefaults[(int)CharacterInputNames.ZoomIn] = new InputNameAxis("Mouse ScrollWheel", true);
        KeyboardCharacterDefaults[(int)CharacterInputNames.Cheer] = new InputButton(KeyCode.C);
        KeyboardCharacterDefaults[(int)CharacterInputNames.Reload] = new InputButton(KeyCode.R);
        KeyboardCharacterDefaults[(int)CharacterInputNames.NextWeapon] = new InputButton(KeyCode.Q);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon1] = new InputButton(KeyCode.Alpha1);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon2] = new InputButton(KeyCode.Alpha2);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon3] = new InputButton(KeyCode.Alpha3);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon4] = new InputButton(KeyCode.Alpha4);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon5] = new InputButton(KeyCode.Alpha5);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon6] = new InputButton(KeyCode.Alpha6);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon7] = new InputButton(KeyCode.Alpha7);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon8] = new InputButton(KeyCode.Alpha8);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon9] = new InputButton(KeyCode.Alpha9);
        KeyboardCharacterDefaults[(int)CharacterInputNames.SwitchToWeapon10] = new InputButton(KeyCode.Alpha0);

        // Keyboard movement defaults pair the forward and backward keys into a dual-key axis: W
        // gives +1, S gives -1, both or neither give 0. These lines depend on the movement slots
        // above being InputButton instances.
        moveVerticalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardCharacterDefaults[(int)CharacterInputNames.MoveForwards]).key, InputButton.Parse(KeyboardCharacterDefaults[(int)CharacterInputNames.MoveBackwards]).key);
        moveHorizontalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardCharacterDefaults[(int)CharacterInputNames.MoveRight]).key, InputButton.Parse(KeyboardCharacterDefaults[(int)CharacterInputNames.MoveLeft]).key);

        KeyboardMenuDefaults = new InputKey[Enum.GetNames(typeof(MenuInputNames)).Length];
        KeyboardMenuDefaults[(int)MenuInputNames.MenuUp] = new InputButton(KeyCode.W);
        KeyboardMenuDefaults[(int)MenuInputNames.MenuDown] = new InputButton(KeyCode.S);
        KeyboardMenuDefaults[(int)MenuInputNames.MenuRight] = new InputButton(KeyCode.D);
        KeyboardMenuDefaults[(int)MenuInputNames.MenuLeft] = new InputButton(KeyCode.A);
        KeyboardMenuDefaults[(int)MenuInputNames.Select] = new InputButton(KeyCode.E);
        KeyboardMenuDefaults[(int)MenuInputNames.Cancel] = new InputButton(KeyCode.Q);
        KeyboardMenuDefaults[(int)MenuInputNames.Move] = new InputButton(KeyCode.F);
        KeyboardMenuDefaults[(int)MenuInputNames.Drop] = new InputButton(KeyCode.X);
        KeyboardMenuDefaults[(int)MenuInputNames.PreviousTab] = new InputButton(KeyCode.LeftShift);
        KeyboardMenuDefaults[(int)MenuInputNames.NextTab] = new InputButton(KeyCode.RightShift);
        KeyboardMenuDefaults[(int)MenuInputNames.PreviousSort] = new InputButton(KeyCode.LeftControl);
        KeyboardMenuDefaults[(int)MenuInputNames.NextSort] = new InputButton(KeyCode.RightControl);

        menuVerticalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardMenuDefaults[(int)MenuInputNames.MenuUp]).key, InputButton.Parse(KeyboardMenuDefaults[(int)MenuInputNames.MenuDown]).key);
        menuHorizontalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardMenuDefaults[(int)MenuInputNames.MenuRight]).key, InputButton.Parse(KeyboardMenuDefaults[(int)MenuInputNames.MenuLeft]).key);

        KeyboardFreeCamDefaults = new InputKey[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveForwards] = new InputButton(KeyCode.W);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards] = new InputButton(KeyCode.S);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveRight] = new InputButton(KeyCode.D);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveLeft] = new InputButton(KeyCode.A);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveUp] = new InputButton(KeyCode.Q);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveDown] = new InputButton(KeyCode.E);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.LookHorizontal] = new InputNameAxis("Mouse X", false);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.LookVertical] = new InputNameAxis("Mouse Y", false);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.FastFly] = new InputButton(KeyCode.LeftShift);
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.SlowFly] = new InputButton(KeyCode.LeftControl);
        // SuperFastFly is given the same key as FastFly, so by default both read LeftShift.
        KeyboardFreeCamDefaults[(int)FreeCameraInputNames.SuperFastFly] = new InputButton(KeyCode.LeftShift);

        freeMoveVerticalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveForwards]).key, InputButton.Parse(KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards]).key);
        freeMoveHorizontalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveRight]).key, InputButton.Parse(KeyboardFreeCamDefaults[(int)FreeCameraInputNames.MoveLeft]).key);

        KeyboardRtsCamDefaults = new InputKey[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveForwards] = new InputButton(KeyCode.W);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards] = new InputButton(KeyCode.S);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveRight] = new InputButton(KeyCode.D);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveLeft] = new InputButton(KeyCode.A);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.Select] = new InputButton(KeyCode.Mouse0);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.Order] = new InputButton(KeyCode.Mouse1);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.CursorHorizontal] = new InputNameAxis("Mouse X", false);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.CursorVertical] = new InputNameAxis("Mouse Y", false);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.ZoomOut] = new InputNameAxis("Mouse ScrollWheel", false);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.ZoomIn] = new InputNameAxis("Mouse ScrollWheel", true);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.FreeLook] = new InputButton(KeyCode.Mouse2);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.FastFly] = new InputButton(KeyCode.LeftShift);
        KeyboardRtsCamDefaults[(int)RTSCameraInputNames.SlowFly] = new InputButton(KeyCode.LeftControl);

        rtsMoveVerticalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveForwards]).key, InputButton.Parse(KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards]).key);
        rtsMoveHorizontalKeyboardDefault = new InputDualKeyAxis(InputButton.Parse(KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveRight]).key, InputButton.Parse(KeyboardRtsCamDefaults[(int)RTSCameraInputNames.MoveLeft]).key);
    }

    private static void SetDefaultXBox()
    {

    }

    private static void SetDefaultX360()
    {

    }

    /// <summary>
    /// Builds the XBone default tables by referencing slots of XBoneMapping, so a remapped slot
    /// carries into every action that uses it; slots not assigned stay null, meaning no controller
    /// binding for that action. Must run after the mapping is loaded and again after any slot is
    /// replaced.
    /// </summary>
    private static void SetDefaultXBone()
    {
        XBoneGlobalDefaults = new InputKey[Enum.GetNames(typeof(GlobalInputNames)).Length];
        // Only OpenMainMenu has a global controller default; the other global actions start with
        // no key2.
        XBoneGlobalDefaults[(int)GlobalInputNames.OpenMainMenu] = XBoneMapping[(int)XBoneInputNames.Start];

        XBoneCharacterDefaults = new InputKey[Enum.GetNames(typeof(CharacterInputNames)).Length];
        XBoneCharacterDefaults[(int)CharacterInputNames.MoveForwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Up];
        XBoneCharacterDefaults[(int)CharacterInputNames.MoveBackwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Down];
        XBoneCharacterDefaults[(int)CharacterInputNames.MoveRight] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Right];
        XBoneCharacterDefaults[(int)CharacterInputNames.MoveLeft] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Left];
        // Example: Right_Joystick_Up and Right_Joystick_Down are both "Axis 5", so the Up slot
        // itself is returned and one named axis covers both directions; after a remap that puts
        // them on different axes, an InputDualRandomAxis combining the two is returned instead.
        XBoneCharacterDefaults[(int)CharacterInputNames.LookVertical] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Up, (int)XBoneInputNames.Right_Joystick_Down);
        XBoneCharacterDefaults[(int)CharacterInputNames.LookHorizontal] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Right, (int)XBoneInputNames.Right_Joystick_Left);
        XBoneCharacterDefaults[(int)CharacterInputNames.Reload] = XBoneMapping[(int)XBoneInputNames.A];
        XBoneCharacterDefaults[(int)CharacterInputNames.Sprint] = XBoneMapping[(int)XBoneInputNames.L3];
        XBoneCharacterDefaults[(int)CharacterInputNames.Walk] = XBoneMapping[(int)XBoneInputNames.R3];
        // RT is an axis slot in this layout, so Attack reads the axis value, and
        // InputClass.UpdateCheck starts a press only when that value is positive.
        XBoneCharacterDefaults[(int)CharacterInputNames.Attack] = XBoneMapping[(int)XBoneInputNames.RT];
        XBoneCharacterDefaults[(int)CharacterInputNames.NextWeapon] = XBoneMapping[(int)XBoneInputNames.DPad_Down];

        XBoneMenuDefaults = new InputKey[Enum.GetNames(typeof(MenuInputNames)).Length];
        XBoneMenuDefaults[(int)MenuInputNames.MenuUp] = XBoneMapping[(int)XBoneInputNames.DPad_Up];
        XBoneMenuDefaults[(int)MenuInputNames.MenuDown] = XBoneMapping[(int)XBoneInputNames.DPad_Down];
        XBoneMenuDefaults[(int)MenuInputNames.MenuRight] = XBoneMapping[(int)XBoneInputNames.DPad_Right];
        XBoneMenuDefaults[(int)MenuInputNames.MenuLeft] = XBoneMapping[(int)XBoneInputNames.DPad_Left];
        XBoneMenuDefaults[(int)MenuInputNames.Select] = XBoneMapping[(int)XBoneInputNames.A];
        XBoneMenuDefaults[(int)MenuInputNames.Cancel] = XBoneMapping[(int)XBoneInputNames.B];
        XBoneMenuDefaults[(int)MenuInputNames.Move] = XBoneMapping[(int)XBoneInputNames.X];
        XBoneMenuDefaults[(int)MenuInputNames.Drop] = XBoneMapping[(int)XBoneInputNames.Y];
        XBoneMenuDefaults[(int)MenuInputNames.PreviousTab] = XBoneMapping[(int)XBoneInputNames.LT];
        XBoneMenuDefaults[(int)MenuInputNames.NextTab] = XBoneMapping[(int)XBoneInputNames.RT];
        XBoneMenuDefaults[(int)MenuInputNames.PreviousSort] = XBoneMapping[(int)XBoneInputNames.LB];
        XBoneMenuDefaults[(int)MenuInputNames.NextSort] = XBoneMapping[(int)XBoneInputNames.RB];

        XBoneFreeCamDefaults = new InputKey[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveForwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Up];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Down];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveRight] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Right];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveLeft] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Left];
        // MoveUp and MoveDown reuse LT and RT, which the menu table also uses for tabs; UpdateAll
        // polls menu and mode entries in separate branches, so the two never read them in the same
        // frame.
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveUp] = XBoneMapping[(int)XBoneInputNames.LT];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.MoveDown] = XBoneMapping[(int)XBoneInputNames.RT];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.LookVertical] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Up, (int)XBoneInputNames.Right_Joystick_Down);
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.LookHorizontal] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Right, (int)XBoneInputNames.Right_Joystick_Left);
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.FastFly] = XBoneMapping[(int)XBoneInputNames.L3];
        XBoneFreeCamDefaults[(int)FreeCameraInputNames.SlowFly] = XBoneMapping[(int)XBoneInputNames.B];

        XBoneRtsCamDefaults = new InputKey[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.MoveForwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Up];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Down];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.MoveRight] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Right];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.MoveLeft] = XBoneMapping[(int)XBoneInputNames.Left_Joystick_Left];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.Select] = XBoneMapping[(int)XBoneInputNames.A];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.Order] = XBoneMapping[(int)XBoneInputNames.X];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.CursorVertical] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Up, (int)XBoneInputNames.Right_Joystick_Down);
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.CursorHorizontal] = CreateDualInputAxis(XBoneMapping, (int)XBoneInputNames.Right_Joystick_Right, (int)XBoneInputNames.Right_Joystick_Left);
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.ZoomOut] = XBoneMapping[(int)XBoneInputNames.LT];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.ZoomIn] = XBoneMapping[(int)XBoneInputNames.RT];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.FastFly] = XBoneMapping[(int)XBoneInputNames.L3];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.SlowFly] = XBoneMapping[(int)XBoneInputNames.B];
        XBoneRtsCamDefaults[(int)RTSCameraInputNames.FreeLook] = XBoneMapping[(int)XBoneInputNames.R3];
    }

    private static void SetDefaultPS3()
    {

    }

    /// <summary>
    /// PS4 counterpart built from PS4Mapping, covering the same actions as SetDefaultXBone; Attack,
    /// the tab keys, MoveUp and MoveDown and the zoom actions sit on the L2 and R2 button slots.
    /// </summary>
    private static void SetDefaultPS4()
    {
        PS4GlobalDefaults = new InputKey[Enum.GetNames(typeof(GlobalInputNames)).Length];
        PS4GlobalDefaults[(int)GlobalInputNames.OpenMainMenu] = PS4Mapping[(int)PS4InputNames.Options];

        PS4CharacterDefaults = new InputKey[Enum.GetNames(typeof(CharacterInputNames)).Length];
        PS4CharacterDefaults[(int)CharacterInputNames.MoveForwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Up];
        PS4CharacterDefaults[(int)CharacterInputNames.MoveBackwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Down];
        PS4CharacterDefaults[(int)CharacterInputNames.MoveRight] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Right];
        PS4CharacterDefaults[(int)CharacterInputNames.MoveLeft] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Left];
        // Here Up is the negative side of Axis 6 and Down the positive side; both share the name,
        // so the Up slot is returned and LookVertical reads the axis sign-flipped through its
        // negativeAxis flag.
        PS4CharacterDefaults[(int)CharacterInputNames.LookVertical] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Up, (int)PS4InputNames.Right_Joystick_Down);
        PS4CharacterDefaults[(int)CharacterInputNames.LookHorizontal] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Right, (int)PS4InputNames.Right_Joystick_Left);
        PS4CharacterDefaults[(int)CharacterInputNames.Reload] = PS4Mapping[(int)PS4InputNames.X];
        PS4CharacterDefaults[(int)CharacterInputNames.Sprint] = PS4Mapping[(int)PS4InputNames.L3];
        PS4CharacterDefaults[(int)CharacterInputNames.Walk] = PS4Mapping[(int)PS4InputNames.R3];
        PS4CharacterDefaults[(int)CharacterInputNames.Attack] = PS4Mapping[(int)PS4InputNames.R2];
        PS4CharacterDefaults[(int)CharacterInputNames.NextWeapon] = PS4Mapping[(int)PS4InputNames.DPad_Down];

        PS4MenuDefaults = new InputKey[Enum.GetNames(typeof(MenuInputNames)).Length];
        PS4MenuDefaults[(int)MenuInputNames.MenuUp] = PS4Mapping[(int)PS4InputNames.DPad_Up];
        PS4MenuDefaults[(int)MenuInputNames.MenuDown] = PS4Mapping[(int)PS4InputNames.DPad_Down];
        PS4MenuDefaults[(int)MenuInputNames.MenuRight] = PS4Mapping[(int)PS4InputNames.DPad_Right];
        PS4MenuDefaults[(int)MenuInputNames.MenuLeft] = PS4Mapping[(int)PS4InputNames.DPad_Left];
        PS4MenuDefaults[(int)MenuInputNames.Select] = PS4Mapping[(int)PS4InputNames.X];
        PS4MenuDefaults[(int)MenuInputNames.Cancel] = PS4Mapping[(int)PS4InputNames.O];
        PS4MenuDefaults[(int)MenuInputNames.Move] = PS4Mapping[(int)PS4InputNames.Square];
        PS4MenuDefaults[(int)MenuInputNames.Drop] = PS4Mapping[(int)PS4InputNames.Triangle];
        PS4MenuDefaults[(int)MenuInputNames.PreviousTab] = PS4Mapping[(int)PS4InputNames.L2];
        PS4MenuDefaults[(int)MenuInputNames.NextTab] = PS4Mapping[(int)PS4InputNames.R2];
        PS4MenuDefaults[(int)MenuInputNames.PreviousSort] = PS4Mapping[(int)PS4InputNames.L1];
        PS4MenuDefaults[(int)MenuInputNames.NextSort] = PS4Mapping[(int)PS4InputNames.R1];

        PS4FreeCamDefaults = new InputKey[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveForwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Up];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Down];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveRight] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Right];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveLeft] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Left];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveUp] = PS4Mapping[(int)PS4InputNames.L2];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.MoveDown] = PS4Mapping[(int)PS4InputNames.R2];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.LookVertical] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Up, (int)PS4InputNames.Right_Joystick_Down);
        PS4FreeCamDefaults[(int)FreeCameraInputNames.LookHorizontal] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Right, (int)PS4InputNames.Right_Joystick_Left);
        PS4FreeCamDefaults[(int)FreeCameraInputNames.FastFly] = PS4Mapping[(int)PS4InputNames.L3];
        PS4FreeCamDefaults[(int)FreeCameraInputNames.SlowFly] = PS4Mapping[(int)PS4InputNames.O];

        PS4RtsCamDefaults = new InputKey[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.MoveForwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Up];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Down];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.MoveRight] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Right];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.MoveLeft] = PS4Mapping[(int)PS4InputNames.Left_Joystick_Left];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.Select] = PS4Mapping[(int)PS4InputNames.X];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.Order] = PS4Mapping[(int)PS4InputNames.Square];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.CursorVertical] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Up, (int)PS4InputNames.Right_Joystick_Down);
        PS4RtsCamDefaults[(int)RTSCameraInputNames.CursorHorizontal] = CreateDualInputAxis(PS4Mapping, (int)PS4InputNames.Right_Joystick_Right, (int)PS4InputNames.Right_Joystick_Left);
        PS4RtsCamDefaults[(int)RTSCameraInputNames.ZoomOut] = PS4Mapping[(int)PS4InputNames.L2];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.ZoomIn] = PS4Mapping[(int)PS4InputNames.R2];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.FastFly] = PS4Mapping[(int)PS4InputNames.L3];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.SlowFly] = PS4Mapping[(int)PS4InputNames.O];
        PS4RtsCamDefaults[(int)RTSCameraInputNames.FreeLook] = PS4Mapping[(int)PS4InputNames.R3];
    }

    /// <summary>
    /// SwitchPro counterpart built from SwitchProMapping with the same set of actions, using ZL and
    /// ZR where the XBone tables use LT and RT, and B, A, Y, X for menu select, cancel, move and
    /// drop.
    /// </summary>
    private static void SetDefaultSwitchPro()
    {
        SwitchProGlobalDefaults = new InputKey[Enum.GetNames(typeof(GlobalInputNames)).Length];
        SwitchProGlobalDefaults[(int)GlobalInputNames.OpenMainMenu] = SwitchProMapping[(int)SwitchProInputNames.Plus];

        SwitchProCharacterDefaults = new InputKey[Enum.GetNames(typeof(CharacterInputNames)).Length];
        SwitchProCharacterDefaults[(int)CharacterInputNames.MoveForwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Up];
        SwitchProCharacterDefaults[(int)CharacterInputNames.MoveBackwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Down];
        SwitchProCharacterDefaults[(int)CharacterInputNames.MoveRight] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Right];
        SwitchProCharacterDefaults[(int)CharacterInputNames.MoveLeft] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Left];
        SwitchProCharacterDefaults[(int)CharacterInputNames.LookVertical] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Up, (int)SwitchProInputNames.Right_Joystick_Down);
        SwitchProCharacterDefaults[(int)CharacterInputNames.LookHorizontal] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Right, (int)SwitchProInputNames.Right_Joystick_Left);
        SwitchProCharacterDefaults[(int)CharacterInputNames.Reload] = SwitchProMapping[(int)SwitchProInputNames.B];
        SwitchProCharacterDefaults[(int)CharacterInputNames.Sprint] = SwitchProMapping[(int)SwitchProInputNames.L3];
        SwitchProCharacterDefaults[(int)CharacterInputNames.Walk] = SwitchProMapping[(int)SwitchProInputNames.R3];
        SwitchProCharacterDefaults[(int)CharacterInputNames.Attack] = SwitchProMapping[(int)SwitchProInputNames.ZR];
        SwitchProCharacterDefaults[(int)CharacterInputNames.NextWeapon] = SwitchProMapping[(int)SwitchProInputNames.DPad_Down];

        SwitchProMenuDefaults = new InputKey[Enum.GetNames(typeof(MenuInputNames)).Length];
        SwitchProMenuDefaults[(int)MenuInputNames.MenuUp] = SwitchProMapping[(int)SwitchProInputNames.DPad_Up];
        SwitchProMenuDefaults[(int)MenuInputNames.MenuDown] = SwitchProMapping[(int)SwitchProInputNames.DPad_Down];
        SwitchProMenuDefaults[(int)MenuInputNames.MenuRight] = SwitchProMapping[(int)SwitchProInputNames.DPad_Right];
        SwitchProMenuDefaults[(int)MenuInputNames.MenuLeft] = SwitchProMapping[(int)SwitchProInputNames.DPad_Left];
        SwitchProMenuDefaults[(int)MenuInputNames.Select] = SwitchProMapping[(int)SwitchProInputNames.B];
        SwitchProMenuDefaults[(int)MenuInputNames.Cancel] = SwitchProMapping[(int)SwitchProInputNames.A];
        SwitchProMenuDefaults[(int)MenuInputNames.Move] = SwitchProMapping[(int)SwitchProInputNames.Y];
        SwitchProMenuDefaults[(int)MenuInputNames.Drop] = SwitchProMapping[(int)SwitchProInputNames.X];
        SwitchProMenuDefaults[(int)MenuInputNames.PreviousTab] = SwitchProMapping[(int)SwitchProInputNames.ZL];
        SwitchProMenuDefaults[(int)MenuInputNames.NextTab] = SwitchProMapping[(int)SwitchProInputNames.ZR];
        SwitchProMenuDefaults[(int)MenuInputNames.PreviousSort] = SwitchProMapping[(int)SwitchProInputNames.L];
        SwitchProMenuDefaults[(int)MenuInputNames.NextSort] = SwitchProMapping[(int)SwitchProInputNames.R];

        SwitchProFreeCamDefaults = new InputKey[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveForwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Up];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Down];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveRight] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Right];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveLeft] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Left];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveUp] = SwitchProMapping[(int)SwitchProInputNames.ZL];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.MoveDown] = SwitchProMapping[(int)SwitchProInputNames.ZR];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.LookVertical] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Up, (int)SwitchProInputNames.Right_Joystick_Down);
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.LookHorizontal] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Right, (int)SwitchProInputNames.Right_Joystick_Left);
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.FastFly] = SwitchProMapping[(int)SwitchProInputNames.L3];
        SwitchProFreeCamDefaults[(int)FreeCameraInputNames.SlowFly] = SwitchProMapping[(int)SwitchProInputNames.A];

        SwitchProRtsCamDefaults = new InputKey[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.MoveForwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Up];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Down];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.MoveRight] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Right];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.MoveLeft] = SwitchProMapping[(int)SwitchProInputNames.Left_Joystick_Left];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.Select] = SwitchProMapping[(int)SwitchProInputNames.B];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.Order] = SwitchProMapping[(int)SwitchProInputNames.Y];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.CursorVertical] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Up, (int)SwitchProInputNames.Right_Joystick_Down);
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.CursorHorizontal] = CreateDualInputAxis(SwitchProMapping, (int)SwitchProInputNames.Right_Joystick_Right, (int)SwitchProInputNames.Right_Joystick_Left);
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.ZoomOut] = SwitchProMapping[(int)SwitchProInputNames.ZL];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.ZoomIn] = SwitchProMapping[(int)SwitchProInputNames.ZR];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.FastFly] = SwitchProMapping[(int)SwitchProInputNames.L3];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.SlowFly] = SwitchProMapping[(int)SwitchProInputNames.A];
        SwitchProRtsCamDefaults[(int)RTSCameraInputNames.FreeLook] = SwitchProMapping[(int)SwitchProInputNames.R3];
    }

    /// <summary>
    /// Fallback defaults built from OtherMapping; unlike the other layouts, its character table
    /// also fills ZoomIn, Cheer and BlockScope.
    /// </summary>
    private static void SetDefaultOther()
    {
        OtherGlobalDefaults = new InputKey[Enum.GetNames(typeof(GlobalInputNames)).Length];
        OtherGlobalDefaults[(int)GlobalInputNames.OpenMainMenu] = OtherMapping[(int)OtherInputNames.Start];

        OtherCharacterDefaults = new InputKey[Enum.GetNames(typeof(CharacterInputNames)).Length];
        OtherCharacterDefaults[(int)CharacterInputNames.MoveForwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Up];
        OtherCharacterDefaults[(int)CharacterInputNames.MoveBackwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Down];
        OtherCharacterDefaults[(int)CharacterInputNames.MoveRight] = OtherMapping[(int)OtherInputNames.Left_Joystick_Right];
        OtherCharacterDefaults[(int)CharacterInputNames.MoveLeft] = OtherMapping[(int)OtherInputNames.Left_Joystick_Left];
        OtherCharacterDefaults[(int)CharacterInputNames.LookVertical] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Up, (int)OtherInputNames.Right_Joystick_Down);
        OtherCharacterDefaults[(int)CharacterInputNames.LookHorizontal] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Right, (int)OtherInputNames.Right_Joystick_Left);
        OtherCharacterDefaults[(int)CharacterInputNames.Reload] = OtherMapping[(int)OtherInputNames.Button_1];
        OtherCharacterDefaults[(int)CharacterInputNames.ZoomIn] = OtherMapping[(int)OtherInputNames.DPad_Up];
        OtherCharacterDefaults[(int)CharacterInputNames.Sprint] = OtherMapping[(int)OtherInputNames.L3];
        OtherCharacterDefaults[(int)CharacterInputNames.Walk] = OtherMapping[(int)OtherInputNames.R3];
        OtherCharacterDefaults[(int)CharacterInputNames.Cheer] = OtherMapping[(int)OtherInputNames.Button_4];
        OtherCharacterDefaults[(int)CharacterInputNames.NextWeapon] = OtherMapping[(int)OtherInputNames.DPad_Down];
        OtherCharacterDefaults[(int)CharacterInputNames.Attack] = OtherMapping[(int)OtherInputNames.R2];
        OtherCharacterDefaults[(int)CharacterInputNames.BlockScope] = OtherMapping[(int)OtherInputNames.L2];

        OtherMenuDefaults = new InputKey[Enum.GetNames(typeof(MenuInputNames)).Length];
        OtherMenuDefaults[(int)MenuInputNames.MenuUp] = OtherMapping[(int)OtherInputNames.DPad_Up];
        OtherMenuDefaults[(int)MenuInputNames.MenuDown] = OtherMapping[(int)OtherInputNames.DPad_Down];
        OtherMenuDefaults[(int)MenuInputNames.MenuRight] = OtherMapping[(int)OtherInputNames.DPad_Right];
        OtherMenuDefaults[(int)MenuInputNames.MenuLeft] = OtherMapping[(int)OtherInputNames.DPad_Left];
        OtherMenuDefaults[(int)MenuInputNames.Select] = OtherMapping[(int)OtherInputNames.Button_1];
        OtherMenuDefaults[(int)MenuInputNames.Cancel] = OtherMapping[(int)OtherInputNames.Button_2];
        OtherMenuDefaults[(int)MenuInputNames.Move] = OtherMapping[(int)OtherInputNames.Button_3];
        OtherMenuDefaults[(int)MenuInputNames.Drop] = OtherMapping[(int)OtherInputNames.Button_4];
        OtherMenuDefaults[(int)MenuInputNames.PreviousTab] = OtherMapping[(int)OtherInputNames.L2];
        OtherMenuDefaults[(int)MenuInputNames.NextTab] = OtherMapping[(int)OtherInputNames.R2];
        OtherMenuDefaults[(int)MenuInputNames.PreviousSort] = OtherMapping[(int)OtherInputNames.L1];
        OtherMenuDefaults[(int)MenuInputNames.NextSort] = OtherMapping[(int)OtherInputNames.R1];

        OtherFreeCamDefaults = new InputKey[Enum.GetNames(typeof(FreeCameraInputNames)).Length];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveForwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Up];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveBackwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Down];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveRight] = OtherMapping[(int)OtherInputNames.Left_Joystick_Right];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveLeft] = OtherMapping[(int)OtherInputNames.Left_Joystick_Left];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveUp] = OtherMapping[(int)OtherInputNames.L2];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.MoveDown] = OtherMapping[(int)OtherInputNames.R2];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.LookVertical] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Up, (int)OtherInputNames.Right_Joystick_Down);
        OtherFreeCamDefaults[(int)FreeCameraInputNames.LookHorizontal] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Right, (int)OtherInputNames.Right_Joystick_Left);
        OtherFreeCamDefaults[(int)FreeCameraInputNames.FastFly] = OtherMapping[(int)OtherInputNames.L3];
        OtherFreeCamDefaults[(int)FreeCameraInputNames.SlowFly] = OtherMapping[(int)OtherInputNames.Button_2];

        OtherRtsCamDefaults = new InputKey[Enum.GetNames(typeof(RTSCameraInputNames)).Length];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.MoveForwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Up];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.MoveBackwards] = OtherMapping[(int)OtherInputNames.Left_Joystick_Down];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.MoveRight] = OtherMapping[(int)OtherInputNames.Left_Joystick_Right];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.MoveLeft] = OtherMapping[(int)OtherInputNames.Left_Joystick_Left];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.Select] = OtherMapping[(int)OtherInputNames.Button_1];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.Order] = OtherMapping[(int)OtherInputNames.Button_3];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.CursorVertical] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Up, (int)OtherInputNames.Right_Joystick_Down);
        OtherRtsCamDefaults[(int)RTSCameraInputNames.CursorHorizontal] = CreateDualInputAxis(OtherMapping, (int)OtherInputNames.Right_Joystick_Right, (int)OtherInputNames.Right_Joystick_Left);
        OtherRtsCamDefaults[(int)RTSCameraInputNames.ZoomOut] = OtherMapping[(int)OtherInputNames.L2];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.ZoomIn] = OtherMapping[(int)OtherInputNames.R2];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.FastFly] = OtherMapping[(int)OtherInputNames.L3];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.SlowFly] = OtherMapping[(int)OtherInputNames.Button_2];
        OtherRtsCamDefaults[(int)RTSCameraInputNames.FreeLook] = OtherMapping[(int)OtherInputNames.R3];
    }

    /// <summary>
    /// Runs once per frame. It re-detects the controller and handles remap and rebind capture
    /// first, then always updates the global actions, then either the menu actions or the actions
    /// of the one active mode.
    /// </summary>
    public static void UpdateAll(float deltaTime)
    {
        // Layout detection comes first so the bindings polled below already belong to the
        // controller connected this frame.
        ControllerCheck();
        // Remap and rebind capture run before polling, and polling still happens afterwards, so an
        // input pressed for capture can also register on any polled action bound to it this frame.
        CheckInputs(deltaTime);

        // Global actions are polled in every state, whether a menu is open or not.
        for(int i = 0; i < AllGlobalInputs.Length; i++)
        {
            AllGlobalInputs[i].UpdateCheck(deltaTime);
        }

        // Menu and mode polling are exclusive: while MenuManager.MenuOpen reports true, only the
        // menu entries and the menu axes are updated.
        if (MenuManager.MenuOpen)
        {
            for(int i = 0; i < AllMenuInputs.Length; i++)
            {
                AllMenuInputs[i].UpdateCheck(deltaTime);
            }
            // The menu axes combine MenuUp with MenuDown and MenuRight with MenuLeft into signed
            // values.
            menuVertical.UpdateCheck(deltaTime);
            menuHorizontal.UpdateCheck(deltaTime);
            // Tab switching reacts to checkDown, which is true only on the first polled frame of a
            // press, so holding a tab key changes tabs once; PreviousTab wins if both go down
            // together.
            if (AllMenuInputs[(int)MenuInputNames.PreviousTab].checkDown)
            {
                MenuManager.PreviousTab();
            }
            else if (AllMenuInputs[(int)MenuInputNames.NextTab].checkDown)
            {
                MenuManager.NextTab();
            }
        }
        else
        {
            if(freeCam)
            {
                // Starts at MoveUp: the four horizontal move actions before it are read through
                // freeMoveVertical and freeMoveHorizontal, so their own entries are not polled
                // here.
                for(int i = (int)FreeCameraInputNames.MoveUp; i < AllFreeCamInputs.Length; i++)
                {
                    AllFreeCamInputs[i].UpdateCheck(deltaTime);
                }
                freeMoveVertical.UpdateCheck(deltaTime);
                freeMoveHorizontal.UpdateCheck(deltaTime);
            }
            else if(rtsCam)
            {
                // Starts at Select for the same reason; the four move actions reach the RTS camera
                // through rtsMoveVertical and rtsMoveHorizontal.
                for (int i = (int)RTSCameraInputNames.Select; i < AllRTSCamInputs.Length; i++)
                {
                    AllRTSCamInputs[i].UpdateCheck(deltaTime);
                }
                rtsMoveVertical.UpdateCheck(deltaTime);
                rtsMoveHorizontal.UpdateCheck(deltaTime);
            }
            else if(possession)
            {
                // Starts at LookVertical, skipping the four move actions, which are read through
                // moveVertical and moveHorizontal.
                for (int i = (int)CharacterInputNames.LookVertical; i < AllCharacterInputs.Length; i++)
                {
                    AllCharacterInputs[i].UpdateCheck(deltaTime);
                }
                moveVertical.UpdateCheck(deltaTime);
                moveHorizontal.UpdateCheck(deltaTime);
            }
        }
    }

    /// <summary>
    /// Clears the per-frame state of every global action; the null test lets it run before
    /// InitializeAll has created the array.
    /// </summary>
    public static void ResetGlobalInputChecks()
    {
        if(AllGlobalInputs != null)
        {
            for(int i = 0; i < AllGlobalInputs.Length; i++)
            {
                AllGlobalInputs[i].ResetCheck();
            }
        }
    }

    /// <summary>
    /// Clears every character entry and the character movement axes. The axes are only touched
    /// inside the null test, and InitializeAll creates them in the same run that creates the array.
    /// </summary>
    public static void ResetCharacterInputChecks()
    {
        if (AllCharacterInputs != null)
        {
            for (int i = 0; i < AllCharacterInputs.Length; i++)
            {
                AllCharacterInputs[i].ResetCheck();
            }
            moveVertical.ResetCheck();
            moveHorizontal.ResetCheck();
        }
    }

    /// <summary>
    /// Clears every menu entry once the array exists.
    /// </summary>
    public static void ResetMenuInputChecks()
    {
        if(AllMenuInputs != null)
        {
            for(int i = 0; i < AllMenuInputs.Length; i++)
            {
                AllMenuInputs[i].ResetCheck();
            }
        }
    }

    /// <summary>
    /// Clears every free-camera entry and its two movement axes, guarded like the other reset
    /// methods.
    /// </summary>
    public static void ResetFreeCamInputChecks()
    {
        if (AllFreeCamInputs != null)
        {
            for (int i = 0; i < AllFreeCamInputs.Length; i++)
            {
                AllFreeCamInputs[i].ResetCheck();
            }
            freeMoveVertical.ResetCheck();
            freeMoveHorizontal.ResetCheck();
        }
    }

    /// <summary>
    /// Clears every RTS camera entry and its two movement axes, guarded like the other reset
    /// methods.
    /// </summary>
    public static void ResetRTSCamInputChecks()
    {
        if (AllRTSCamInputs != null)
        {
            for (int i = 0; i < AllRTSCamInputs.Length; i++)
            {
                AllRTSCamInputs[i].ResetCheck();
            }
            rtsMoveVertical.ResetCheck();
            rtsMoveHorizontal.ResetCheck();
        }
    }


    #region Remapping

    /// <summary>
    /// Begins a controller remap when a controller is connected, and does nothing otherwise. The
    /// capture target becomes the live mapping array of the connected layout, the prompt asks for
    /// its first slot, and the rest readings of all axes are sampled as the baseline; an axis held
    /// at this moment therefore counts as its rest position. CheckInputs then captures one slot per
    /// accepted input.
    /// </summary>
    public static void StartRemap()
    {
        Debug.Log(Time.frameCount + ": startRemap called");
        if (controllerConnected)
        {
            remappingController = true;
            nextRemap = false;
            remapInt = 0;
            switch (controller) {
                case ControllerName.Xbone:
                    remapType = ControllerName.Xbone;
                    // The array itself, not a copy: captures overwrite XBoneMapping slots
                    // immediately, and CancelRemap restores them by reloading from PlayerPrefs.
                    remapMapping = XBoneMapping;
                    // Example: slot 0 of the XBone layout shows "Press Left Joystick Up".
                    MenuManager.SetRemapPrompt("Press " + ((XBoneInputNames)remapInt).ToString().Replace("_", " "));
                    break;
                case ControllerName.PS4:
                    remapType = ControllerName.PS4;
                    remapMapping = PS4Mapping;
                    MenuManager.SetRemapPrompt("Press " + ((PS4InputNames)remapInt).ToString().Replace("_", " "));
                    break;
                case ControllerName.SwitchPro:
                    remapType = ControllerName.SwitchPro;
                    remapMapping = SwitchProMapping;
                    MenuManager.SetRemapPrompt("Press " + ((SwitchProInputNames)remapInt).ToString().Replace("_", " "));
                    break;
                default:
                    remapType = ControllerName.Other;
                    remapMapping = OtherMapping;
                    MenuManager.SetRemapPrompt("Press " + ((OtherInputNames)remapInt).ToString().Replace("_", " "));
                    break;
            }
            SetDefaultControllerInputValues();
        }
    }

    /// <summary>
    /// Shows the remap screen's live readout: each axis whose latest sample differs from its rest
    /// baseline, and each any-joystick button held now. The samples are refreshed by GetRemapKey,
    /// which CheckInputs calls before this in the same frame unless the cancel key is involved. The
    /// comparison is exact, so any drift from the rounded baseline is listed.
    /// </summary>
    private static void UpdateRemapText()
    {
        List<string> inputs = new List<string>();
        for(int i = 0; i < currentControllerInputValues.Length; i++)
        {
            if ((currentControllerInputValues[i] != defaultControllerInputValues[i]))
            {
                // Labels follow controllerAxisNames: index 0 is the X axis, index 1 the Y axis,
                // and any other index i is "Axis i+1". Example: index 4 is shown as Axis 5, both
                // values formatted to at most two decimals.
                if (i == 0)
                {
                    inputs.Add("\nX Axis: " + IDCodeManager.TwoPlace(currentControllerInputValues[i]) + "; Default: " + IDCodeManager.TwoPlace(defaultControllerInputValues[i]));
                }
                else if (i == 1)
                {
                    inputs.Add("\nY Axis: " + IDCodeManager.TwoPlace(currentControllerInputValues[i]) + "; Default: " + IDCodeManager.TwoPlace(defaultControllerInputValues[i]));
                }
                else
                {
                    inputs.Add("\nAxis " + (i + 1) + ": " + IDCodeManager.TwoPlace(currentControllerInputValues[i]) + "; Default: " + IDCodeManager.TwoPlace(defaultControllerInputValues[i]));
                }
            }
        }
        // KeyCode places JoystickButton0 to JoystickButton19 directly before Joystick1Button0, so
        // this loop covers the twenty buttons of any joystick; subtracting JoystickButton0 gives
        // the button number, for example JoystickButton7 is shown as Button 7.
        for (int i = (int)KeyCode.JoystickButton0; i < (int)KeyCode.Joystick1Button0; i++)
        {
            if (Input.GetKey((KeyCode)i))
            {
                inputs.Add("\nButton " + ((KeyCode)i - KeyCode.JoystickButton0) + " pressed");
            }
        }
        if (inputs.Count > 0)
        {
            MenuManager.UpdateRemapText(inputs.ToArray());
        }
        else
        {
            MenuManager.UpdateRemapText();
        }
    }

    private static void UpdateRemapText(string error)
    {
        MenuManager.UpdateRemapText(error);
    }

    /// <summary>
    /// Leaves remap mode without saving. Captured slots were written into the live mapping array,
    /// so reloading it with load = true puts back the built-in layout overlaid with the saved
    /// records, discarding the unsaved captures. remapType then returns to None.
    /// </summary>
    public static void CancelRemap()
    {
        Debug.Log(Time.frameCount + ": cancelRemap");
        remappingController = false;
        switch (remapType) {
            case ControllerName.None:
                break;
            case ControllerName.Xbone:
                LoadXBoneMapping(true);
                break;
            case ControllerName.PS4:
                LoadPS4Mapping(true);
                SetDefaultPS4();
                DefaultAllControllerInputs();
                break;
            case ControllerName.SwitchPro:
                LoadSwitchMapping(true);
                break;
            default:
                LoadOtherMapping(true);
                break;
        }
        remapType = ControllerName.None;
        MenuManager.EndRemap();
        MenuManager.UpdateAllInputText();
    }

    /// <summary>
    /// Handles a short press of the cancel key during a remap: the current slot is left empty and
    /// capture moves to the next slot, finishing after the last. It only acts while the same layout
    /// is still connected. FinishRemap saves an empty slot as kind 0, which LoadMapping does not
    /// apply, so a later load keeps the built-in input for that slot.
    /// </summary>
    private static void SkipRemapInput()
    {
        Debug.Log(Time.frameCount + ": skipRemap called");
        if (controllerConnected)
        {
            if (controller == remapType)
            {
                remapMapping[remapInt] = null;
                remapInt++;
                if (remapInt >= remapMapping.Length)
                {
                    FinishRemap();
                }
                else
                {
                    SetRemapPrompt();
                }
            }
        }
    }

    /// <summary>
    /// Commits a completed remap: the layout's default tables are rebuilt from the new mapping,
    /// every action's key2 is reset to them, each slot is saved under its layout prefix, and all
    /// bindings are saved. Individual controller rebinds made earlier are therefore replaced by
    /// defaults derived from the new layout.
    /// </summary>
    private static void FinishRemap()
    {
        switch (remapType) {
            case ControllerName.None:
                break;
            case ControllerName.Xbone:
                SetDefaultXBone();
                DefaultAllControllerInputs();
                for (int i = 0; i < remapMapping.Length; i++)
                {
                    SaveMapping(remapMapping[i], "XBone" + (XBoneInputNames)i);
                }
                break;
            case ControllerName.PS3:
                break;
            case ControllerName.PS4:
                SetDefaultPS4();
                DefaultAllControllerInputs();
                for (int i = 0; i < remapMapping.Length; i++)
                {
                    SaveMapping(remapMapping[i], "PS4" + (PS4InputNames)i);
                }
                break;
            case ControllerName.SwitchPro:
                SetDefaultSwitchPro();
                DefaultAllControllerInputs();
                for (int i = 0; i < remapMapping.Length; i++)
                {
                    SaveMapping(remapMapping[i], "SwitP" + (SwitchProInputNames)i);
                }
                break;
            default:
                SetDefaultOther();
                DefaultAllControllerInputs();
                for (int i = 0; i < remapMapping.Length; i++)
                {
                    SaveMapping(remapMapping[i], "Other" + (OtherInputNames)i);
                }
                break;
        }
        SaveAllInputs();
        remappingController = false;
        remapType = ControllerName.None;
        MenuManager.EndRemap();
        MenuManager.UpdateAllInputText();
    }

    #endregion

    #region Get Inputs

    /// <summary>
    /// Starts capturing a new binding for one action unless a capture is already running. Either
    /// side is accepted, the action is identified by its group and index, and
    /// MenuManager.SetEnabledAllCustomInputButtons is called with false here and with true when the
    /// capture ends.
    /// </summary>
    public static void CustomButtonPressed(CustomizeButton button, InputType type, int buttonID)
    {
        if(!getCustomInput)
        {
            button.SetText("<Input new key>");
            customKeyControllerRequired = false;
            customKeyType = type;
            customKeyID = buttonID;
            getCustomInput = true;
            MenuManager.SetEnabledAllCustomInputButtons(false);
        }
    }

    /// <summary>
    /// Per-frame driver for capture, with three exclusive states checked in priority order: a
    /// controller remap, an open conflict dialog waiting for Return, and a single-action capture.
    /// </summary>
    private static void CheckInputs(float deltaTime)
    {
        if (remappingController)
        {
            if (controllerConnected)
            {
                if (controller == remapType)
                {
                    // Cancel key handling: while it is held, time accumulates and at 2 seconds the
                    // remap is cancelled; a release before that skips the current slot. Example:
                    // releasing after 0.5 s reaches the GetKeyUp branch with a timer of 0.5 and
                    // skips, while holding for 2 s cancels during the hold.
                    if(Application.isEditor ? Input.GetKey(KeyCode.Backspace) : Input.GetKey(KeyCode.Escape))
                    {
                        cancelRemapTimer += deltaTime;
                        if(cancelRemapTimer >= 2f)
                        {
                            CancelRemap();
                        }
                    }
                    else if(cancelRemapTimer < 2f && (Application.isEditor ? Input.GetKeyUp(KeyCode.Backspace) : Input.GetKeyUp(KeyCode.Escape)))
                    {
                        cancelRemapTimer = 0f;
                        SkipRemapInput();
                    }
                    else
                    {
                        // Any frame without the cancel key resets the timer, so separate short
                        // presses never add up to a cancel.
                        cancelRemapTimer = 0f;
                        // After a capture, nextRemap waits until the captured input's Check
                        // magnitude drops below 0.1, so a stick or button still held does not fill
                        // the next slot too. The throwaway capture into temp only refreshes the
                        // axis samples shown by UpdateRemapText.
                        if (nextRemap)
                        {
                            if (Mathf.Abs(remapMapping[remapInt - 1].Check()) < 0.1f)
                            {
                                Debug.Log(Time.frameCount + ": ending nextRemap, check = " + remapMapping[remapInt - 1].Check() + ", defVal = " + remapMapping[remapInt - 1].defaultValue);
                                nextRemap = false;
                            }
                            InputKey temp = new InputButton(KeyCode.None);
                            GetRemapKey(ref temp);
                        }
                        else
                        {
                            // GetRemapKey writes straight into the live slot through ref; when
                            // nothing qualifies it returns false and the slot keeps its previous
                            // content.
                            if (GetRemapKey(ref remapMapping[remapInt]))
                            {
                                remapInt++;
                                if (remapInt >= remapMapping.Length)
                                {
                                    FinishRemap();
                                }
                                else
                                {
                                    // More slots remain: prompt for the next one and block capture
                                    // until the current input is released.
                                    SetRemapPrompt();
                                    nextRemap = true;
                                }
                            }
                        }
                    }
                    UpdateRemapText();
                }
                else
                {
                    // Capture pauses while a different layout is connected and resumes when the
                    // original returns, since all remap state is kept meanwhile.
                    UpdateRemapText("Different controller detected.\nReconnect the original controller,\nunplug the new controller,\nor cancel remapping.");
                }
            }
            else
            {
                UpdateRemapText("No controller detected.\nReconnect the original controller,\nor cancel remapping.");
            }
        }
        else if (customInputMatch)
        {
            // The conflict dialog is confirmed by Return; declining goes through
            // CustomInputMatchClose or CloseCustomizeMenu.
            if(Input.GetKeyDown(KeyCode.Return))
            {
                CustomInputMatchConfirm();
            }
        }
        else if (getCustomInput)
        {
            // GetCustomInput returns true only once a binding has been stored, so getCustomInput
            // stays set until then. A reported conflict opens the dialog with getCustomInput still
            // true; a stored binding is saved for that entry alone, its text refreshed and the
            // customize buttons re-enabled. The five cases differ only in the group used.
            switch (customKeyType)
            {
                case InputType.Global:
                    // Example: with default keyboard bindings, pressing F while rebinding a global
                    // action other than PossessUnit finds PossessUnit's F, so this returns false
                    // with a match and the dialog opens.
                    getCustomInput = !GetCustomInput(AllGlobalInputs[customKeyID], out customInputMatch);
                    if (customInputMatch)
                    {
                        CustomInputMatchOpen();
                    }
                    else if (!getCustomInput)
                    {
                        SaveInput(AllGlobalInputs[customKeyID], InputType.Global);
                        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                        MenuManager.SetEnabledAllCustomInputButtons(true);
                    }
                    break;
                case InputType.Character:
                    getCustomInput = !GetCustomInput(AllCharacterInputs[customKeyID], out customInputMatch);
                    if(customInputMatch)
                    {
                        CustomInputMatchOpen();
                    }
                    else if (!getCustomInput)
                    {
                        SaveInput(AllCharacterInputs[customKeyID], InputType.Character);
                        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                        MenuManager.SetEnabledAllCustomInputButtons(true);
                    }
                    break;
                case InputType.Menu:
                    getCustomInput = !GetCustomInput(AllMenuInputs[customKeyID], out customInputMatch);
                    if (customInputMatch)
                    {
                        CustomInputMatchOpen();
                    }
                    else if (!getCustomInput)
                    {
                        SaveInput(AllMenuInputs[customKeyID], InputType.Menu);
                        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                        MenuManager.SetEnabledAllCustomInputButtons(true);
                    }
                    break;
                case InputType.FreeCam:
                    getCustomInput = !GetCustomInput(AllFreeCamInputs[customKeyID], out customInputMatch);
                    if (customInputMatch)
                    {
                        CustomInputMatchOpen();
                    }
                    else if (!getCustomInput)
                    {
                        SaveInput(AllFreeCamInputs[customKeyID], InputType.FreeCam);
                        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                        MenuManager.SetEnabledAllCustomInputButtons(true);
                    }
                    break;
                case InputType.RTSCam:
                    getCustomInput = !GetCustomInput(AllRTSCamInputs[customKeyID], out customInputMatch);
                    if (customInputMatch)
                    {
                        CustomInputMatchOpen();
                    }
                    else if (!getCustomInput)
                    {
                        SaveInput(AllRTSCamInputs[customKeyID], InputType.RTSCam);
                        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                        MenuManager.SetEnabledAllCustomInputButtons(true);
                    }
                    break;
                default:
                    Debug.Log("Error happened, custom key type is null?");
                    break;
            }
        }
    }

    /// <summary>
    /// Prompts for slot remapInt by naming that member of remapType's enum with underscores
    /// replaced by spaces; any layout without its own case uses the Other names.
    /// </summary>
    private static void SetRemapPrompt()
    {
        switch (remapType) {
            case ControllerName.Xbone:
                MenuManager.SetRemapPrompt("Press " + ((XBoneInputNames)remapInt).ToString().Replace("_", " "));
                break;
            case ControllerName.PS4:
                MenuManager.SetRemapPrompt("Press " + ((PS4InputNames)remapInt).ToString().Replace("_", " "));
                break;
            case ControllerName.SwitchPro:
                MenuManager.SetRemapPrompt("Press " + ((SwitchProInputNames)remapInt).ToString().Replace("_", " "));
                break;
            default:
                MenuManager.SetRemapPrompt("Press " + ((OtherInputNames)remapInt).ToString().Replace("_", " "));
                break;
        }
    }

    /// <summary>
    /// Captures one physical input for remap. A newly pressed any-joystick button wins at once,
    /// lowest KeyCode first. Otherwise all 28 axes are sampled and every axis at least 0.8 from its
    /// rest baseline is a candidate; among several, one with rest 0 is preferred, then one with
    /// rest under 0.2 in magnitude, else the first by index. The stored axis keeps the baseline as
    /// defaultValue and is marked negative when the reading fell below it.
    /// </summary>
    private static bool GetRemapKey(ref InputKey key)
    {
        for (int i = (int)KeyCode.JoystickButton0; i < (int)KeyCode.Joystick1Button0; i++)
        {
            if (Input.GetKeyDown((KeyCode)i))
            {
                key = new InputButton((KeyCode)i);
                return true;
            }
        }

        // These samples also feed UpdateRemapText, so they are refreshed on every call that gets
        // past the button scan, including the throwaway calls made while nextRemap is set.
        for (int i = 0; i < currentControllerInputValues.Length; i++)
        {
            currentControllerInputValues[i] = Input.GetAxis(controllerAxisNames[i]);
        }
        // Candidates are added in ascending axis index, so "first" below means the lowest axis
        // number.
        List<int> results = new List<int>();
        for (int i = 0; i < currentControllerInputValues.Length; i++)
        {
            // Example: a trigger resting at -1 that reads 1 when pressed differs by 2 and
            // qualifies, while a stick resting at 0 must move at least 0.8 either way.
            if (Mathf.Abs(currentControllerInputValues[i] - defaultControllerInputValues[i]) >= 0.8f)
            {
                results.Add(i);
            }
        }
        if(results.Count > 1)
        {
            for(int i = 0; i < results.Count; i++)
            {
                // Example: if axes with baselines -1 and 0 both qualify, the one with baseline 0
                // is chosen regardless of index.
                if(defaultControllerInputValues[results[i]] == 0f)
                {
                    Debug.Log("Preferred axis found, # = " + (results[i] + 1) + ", cur = " + currentControllerInputValues[results[i]] +
                    ", def = " + defaultControllerInputValues[results[i]] + ", negative = " + ((currentControllerInputValues[results[i]] - defaultControllerInputValues[results[i]]) < 0).ToString());
                    // Example: rest 0 and a reading of -0.9 give negativeAxis true, so
                    // InputNameAxis.Check later returns 0.9 for the same push; a trigger with rest
                    // -1 read at 1 is stored positive with defaultValue -1 and checks as 1 when
                    // pressed and 0 at rest.
                    key = new InputNameAxis(controllerAxisNames[results[i]], (currentControllerInputValues[results[i]] - defaultControllerInputValues[results[i]]) < 0, defaultControllerInputValues[results[i]]);
                    return true;
                }
            }
            for(int i = 0; i < results.Count; i++)
            {
                if(Mathf.Abs(defaultControllerInputValues[results[i]]) < 0.2f)
                {
                    Debug.Log("#2 Preferred axis found, # = " + (results[i] + 1) + ", cur = " + currentControllerInputValues[results[i]] +
                    ", def = " + defaultControllerInputValues[results[i]] + ", negative = " + ((currentControllerInputValues[results[i]] - defaultControllerInputValues[results[i]]) < 0).ToString());

                    key = new InputNameAxis(controllerAxisNames[results[i]], (currentControllerInputValues[results[i]] - defaultControllerInputValues[results[i]]) < 0, defaultControllerInputValues[results[i]]);
                    return true;
                }
            }
            Debug.Log("BAD ENDING: more than one input found, going with the first one, axis # = " + (results[0] + 1) + ", cur = " + currentControllerInputValues[results[0]] + 
                ", def = " + defaultControllerInputValues[results[0]] + ", negative = " + ((currentControllerInputValues[results[0]] - defaultControllerInputValues[results[0]]) < 0).ToString());
            key = new InputNameAxis(controllerAxisNames[results[0]], (currentControllerInputValues[results[0]] - defaultControllerInputValues[results[0]]) < 0, defaultControllerInputValues[results[0]]);
            return true;
        }
        else if(results.Count > 0)
        {
            Debug.Log("Only one found, axis # = " + (results[0] + 1) + ", cur = " + currentControllerInputValues[results[0]] + 
                ", def = " + defaultControllerInputValues[results[0]] + ", negative = " + ((currentControllerInputValues[results[0]] - defaultControllerInputValues[results[0]]) < 0).ToString());
            key = new InputNameAxis(controllerAxisNames[results[0]], (currentControllerInputValues[results[0]] - defaultControllerInputValues[results[0]]) < 0, defaultControllerInputValues[results[0]]);
            return true;
        }
        // No button went down and no axis moved far enough this frame.
        return false;
    }

    /// <summary>
    /// Captures the next key, mouse button, any-joystick button or scroll movement for the action
    /// being rebound. It returns true once a binding is stored and false while still waiting;
    /// matchFound reports that another action in the same group already uses the input, in which
    /// case nothing is stored. The first pressed KeyCode in enumeration order decides.
    /// </summary>
    private static bool GetCustomInput(InputClass inputKey, out bool matchFound)
    {
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            // KeyCode values are visited in declaration order and the loop stops after the "any
            // joystick" button codes, so keyboard, mouse and those button codes are examined here.
            if (key >= KeyCode.Joystick1Button0)
            {
                break;
            }
            if (Input.GetKeyDown(key))
            {
                Debug.Log("KeyCode down: " + key);
                // Pressing the cancel key, alone or with the captured key, stores nothing and
                // leaves the capture waiting; it is ended through CloseCustomizeMenu or
                // CustomInputMatchClose.
                if (Application.isEditor ? Input.GetKeyDown(KeyCode.Backspace) : Input.GetKeyDown(KeyCode.Escape))
                {
                    matchFound = false;
                    return false;
                }
                Debug.Log("cusKeyConReq = " + customKeyControllerRequired + ", cusKeyCon = " + customKeyController);
                // After a conflict swap the displaced action must be rebound on the same side as
                // the binding it lost; an input from the other side turns the prompt red and keeps
                // waiting.
                if (customKeyControllerRequired)
                {
                    if (customKeyController)
                    {
                        if(key >= KeyCode.JoystickButton0 && key < KeyCode.Joystick1Button0)
                        {
                            // The conflict check runs before storing, so through this path a key
                            // already used elsewhere in the group is not stored on a second
                            // action.
                            if (CompareKeyDown(key, inputKey))
                            {
                                matchFound = true;
                                return false;
                            }
                            // A new object is stored rather than changing the existing one,
                            // because default tables and other entries can hold the same InputKey
                            // reference.
                            inputKey.key2 = new InputButton(key);
                            UpdateMovementInputs(false);
                            matchFound = false;
                            return true;
                        }
                        else
                        {
                            MenuManager.SetInputText(customKeyID, customKeyType, "<Input a controller key>", true, false, Color.red);
                            matchFound = false;
                            return false;
                        }
                    }
                    else
                    {
                        if (key < KeyCode.JoystickButton0)
                        {
                            if (CompareKeyDown(key, inputKey))
                            {
                                matchFound = true;
                                return false;
                            }
                            inputKey.key1 = new InputButton(key);
                            UpdateMovementInputs(true);
                            matchFound = false;
                            return true;
                        }
                        else
                        {
                            MenuManager.SetInputText(customKeyID, customKeyType, "<Input a mouse/keyboard key>", true, false, Color.red);
                            matchFound = false;
                            return false;
                        }
                    }
                }
                else
                {
                    if(CompareKeyDown(key, inputKey))
                    {
                        matchFound = true;
                        return false;
                    }
                    // Codes from JoystickButton0 up to Joystick1Button0 are the any-joystick
                    // buttons and become the controller binding; keyboard keys and mouse buttons,
                    // which sit below JoystickButton0, become key1.
                    if (key >= KeyCode.JoystickButton0 && key < KeyCode.Joystick1Button0)
                    {
                        inputKey.key2 = new InputButton(key);
                        UpdateMovementInputs(false);
                    }
                    else
                    {
                        inputKey.key1 = new InputButton(key);
                        UpdateMovementInputs(true);
                    }
                    matchFound = false;
                    return true;
                }
            }
        }
        // Scroll input is only considered when keyboard-side bindings are allowed, and only when
        // no key went down this frame, since every branch of the key scan returns. A negative raw
        // value is stored with the negative flag so the binding checks positive for that wheel
        // direction.
        if (!customKeyControllerRequired || !customKeyController)
        {
            if (Input.GetAxisRaw("Mouse ScrollWheel") != 0f)
            {
                if(CompareAxis("Mouse ScrollWheel", Input.GetAxisRaw("Mouse ScrollWheel") < 0f, inputKey))
                {
                    matchFound = true;
                    return false;
                }
                matchFound = false;
                inputKey.key1 = new InputNameAxis("Mouse ScrollWheel", Input.GetAxisRaw("Mouse ScrollWheel") < 0f);
                UpdateMovementInputs(false);
                return true;
            }
        }
        matchFound = false;
        return false;
    }

    /// <summary>
    /// Looks for another action in the group being rebound that already uses key on either side.
    /// The action being rebound is skipped, so pressing its current key again simply rebinds it.
    /// The first match by index is recorded, with CompareKey telling which side matched. Other
    /// groups are not searched, so one key may serve a menu action and a character action.
    /// </summary>
    private static bool CompareKeyDown(KeyCode key, InputClass refInput)
    {
        switch (customKeyType)
        {
            case InputType.Global:
                for(int i = 0; i < AllGlobalInputs.Length; i++)
                {
                    if(AllGlobalInputs[i] != refInput && AllGlobalInputs[i].CompareKey(key, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Global;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.Character:
                for (int i = 0; i < AllCharacterInputs.Length; i++)
                {
                    if (AllCharacterInputs[i] != refInput && AllCharacterInputs[i].CompareKey(key, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Character;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.Menu:
                for (int i = 0; i < AllMenuInputs.Length; i++)
                {
                    if (AllMenuInputs[i] != refInput && AllMenuInputs[i].CompareKey(key, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Menu;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.FreeCam:
                for (int i = 0; i < AllFreeCamInputs.Length; i++)
                {
                    if (AllFreeCamInputs[i] != refInput && AllFreeCamInputs[i].CompareKey(key, out matchingKeyController))
                    {
                        matchingKeyType = InputType.FreeCam;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.RTSCam:
                for (int i = 0; i < AllRTSCamInputs.Length; i++)
                {
                    if (AllRTSCamInputs[i] != refInput && AllRTSCamInputs[i].CompareKey(key, out matchingKeyController))
                    {
                        matchingKeyType = InputType.RTSCam;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Axis counterpart of CompareKeyDown: a match needs the same axis name and direction flag on
    /// another action of the group, and its location is recorded the same way.
    /// </summary>
    private static bool CompareAxis(string axisName, bool negativeAxis, InputClass refInput)
    {
        switch (customKeyType)
        {
            case InputType.Global:
                for (int i = 0; i < AllGlobalInputs.Length; i++)
                {
                    if (AllGlobalInputs[i] != refInput && AllGlobalInputs[i].CompareAxis(axisName, negativeAxis, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Global;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.Character:
                for (int i = 0; i < AllCharacterInputs.Length; i++)
                {
                    if (AllCharacterInputs[i] != refInput && AllCharacterInputs[i].CompareAxis(axisName, negativeAxis, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Character;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.Menu:
                for (int i = 0; i < AllMenuInputs.Length; i++)
                {
                    if (AllMenuInputs[i] != refInput && AllMenuInputs[i].CompareAxis(axisName, negativeAxis, out matchingKeyController))
                    {
                        matchingKeyType = InputType.Menu;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.FreeCam:
                for (int i = 0; i < AllFreeCamInputs.Length; i++)
                {
                    if (AllFreeCamInputs[i] != refInput && AllFreeCamInputs[i].CompareAxis(axisName, negativeAxis, out matchingKeyController))
                    {
                        matchingKeyType = InputType.FreeCam;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
            case InputType.RTSCam:
                for (int i = 0; i < AllRTSCamInputs.Length; i++)
                {
                    if (AllRTSCamInputs[i] != refInput && AllRTSCamInputs[i].CompareAxis(axisName, negativeAxis, out matchingKeyController))
                    {
                        matchingKeyType = InputType.RTSCam;
                        matchingKeyIndex = i;
                        return true;
                    }
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Recombines the eight movement axes from one side's directional actions. The keyboard side
    /// pairs the key1 buttons into dual-key axes, positive first: forwards, right and up give +1,
    /// their opposites -1. The controller side uses CreateDualInputAxis, which accepts nulls,
    /// buttons and named axes. Example: with W and S, moveVertical.key1 reads 1 while W alone is
    /// held and 0 when both are.
    /// </summary>
    private static void UpdateMovementInputs(bool key1)
    {
        if (key1)
        {
            // Requires all eight directional key1 bindings to be InputButton instances;
            // InputButton.Parse gives null for anything else, and reading .key from null throws a
            // NullReferenceException.
            moveVertical.key1 = new InputDualKeyAxis(InputButton.Parse(AllCharacterInputs[(int)CharacterInputNames.MoveForwards].key1).key, InputButton.Parse(AllCharacterInputs[(int)CharacterInputNames.MoveBackwards].key1).key);
            moveHorizontal.key1 = new InputDualKeyAxis(InputButton.Parse(AllCharacterInputs[(int)CharacterInputNames.MoveRight].key1).key, InputButton.Parse(AllCharacterInputs[(int)CharacterInputNames.MoveLeft].key1).key);
            freeMoveVertical.key1 = new InputDualKeyAxis(InputButton.Parse(AllFreeCamInputs[(int)FreeCameraInputNames.MoveForwards].key1).key, InputButton.Parse(AllFreeCamInputs[(int)FreeCameraInputNames.MoveBackwards].key1).key);
            freeMoveHorizontal.key1 = new InputDualKeyAxis(InputButton.Parse(AllFreeCamInputs[(int)FreeCameraInputNames.MoveRight].key1).key, InputButton.Parse(AllFreeCamInputs[(int)FreeCameraInputNames.MoveLeft].key1).key);
            rtsMoveVertical.key1 = new InputDualKeyAxis(InputButton.Parse(AllRTSCamInputs[(int)RTSCameraInputNames.MoveForwards].key1).key, InputButton.Parse(AllRTSCamInputs[(int)RTSCameraInputNames.MoveBackwards].key1).key);
            rtsMoveHorizontal.key1 = new InputDualKeyAxis(InputButton.Parse(AllRTSCamInputs[(int)RTSCameraInputNames.MoveRight].key1).key, InputButton.Parse(AllRTSCamInputs[(int)RTSCameraInputNames.MoveLeft].key1).key);
            menuVertical.key1 = new InputDualKeyAxis(InputButton.Parse(AllMenuInputs[(int)MenuInputNames.MenuUp].key1).key, InputButton.Parse(AllMenuInputs[(int)MenuInputNames.MenuDown].key1).key);
            menuHorizontal.key1 = new InputDualKeyAxis(InputButton.Parse(AllMenuInputs[(int)MenuInputNames.MenuRight].key1).key, InputButton.Parse(AllMenuInputs[(int)MenuInputNames.MenuLeft].key1).key);
        }
        else
        {
            moveVertical.key2 = CreateDualInputAxis(AllCharacterInputs[(int)CharacterInputNames.MoveForwards].key2, AllCharacterInputs[(int)CharacterInputNames.MoveBackwards].key2);
            moveHorizontal.key2 = CreateDualInputAxis(AllCharacterInputs[(int)CharacterInputNames.MoveRight].key2, AllCharacterInputs[(int)CharacterInputNames.MoveLeft].key2);
            freeMoveVertical.key2 = CreateDualInputAxis(AllFreeCamInputs[(int)FreeCameraInputNames.MoveForwards].key2, AllFreeCamInputs[(int)FreeCameraInputNames.MoveBackwards].key2);
            freeMoveHorizontal.key2 = CreateDualInputAxis(AllFreeCamInputs[(int)FreeCameraInputNames.MoveRight].key2, AllFreeCamInputs[(int)FreeCameraInputNames.MoveLeft].key2);
            rtsMoveVertical.key2 = CreateDualInputAxis(AllRTSCamInputs[(int)RTSCameraInputNames.MoveForwards].key2, AllRTSCamInputs[(int)RTSCameraInputNames.MoveBackwards].key2);
            rtsMoveHorizontal.key2 = CreateDualInputAxis(AllRTSCamInputs[(int)RTSCameraInputNames.MoveRight].key2, AllRTSCamInputs[(int)RTSCameraInputNames.MoveLeft].key2);
            menuVertical.key2 = CreateDualInputAxis(AllMenuInputs[(int)MenuInputNames.MenuUp].key2, AllMenuInputs[(int)MenuInputNames.MenuDown].key2);
            menuHorizontal.key2 = CreateDualInputAxis(AllMenuInputs[(int)MenuInputNames.MenuRight].key2, AllMenuInputs[(int)MenuInputNames.MenuLeft].key2);
        }
    }

    //name here is to identify what it's changing
    private static void SaveMapping(InputKey map, string name)
    {
        // Record layout: the int under name gives the kind (0 none, 1 button, 2 positive axis, 3
        // negative axis, 4 dual key) and name + "string" gives the key name, the axis name, or
        // "positive,negative". Other kinds write nothing. A named axis also stores its rest value
        // under name + "rest".
        if(map == null)
        {
            PlayerPrefs.SetInt(name, 0);
        }
        else if(InputButton.Parse(map) != null)
        {
            PlayerPrefs.SetInt(name, 1);
            PlayerPrefs.SetString(name + "string", InputButton.Parse(map).key.ToString());
        }
        else if(InputNameAxis.Parse(map) != null)
        {
            if(InputNameAxis.Parse(map).negativeAxis)
            {
                PlayerPrefs.SetInt(name, 3);
            }
            else
            {
                PlayerPrefs.SetInt(name, 2);
            }
            PlayerPrefs.SetString(name + "string", InputNameAxis.Parse(map).axisName);
            PlayerPrefs.SetFloat(name + "rest", InputNameAxis.Parse(map).defaultValue);
        }
        else if(InputDualKeyAxis.Parse(map) != null)
        {
            PlayerPrefs.SetInt(name, 4);
            // KeyCode names are C# identifiers and hold no comma, so LoadMapping's Split(',') gets
            // exactly two parts back.
            PlayerPrefs.SetString(name + "string", InputDualKeyAxis.Parse(map).positiveKey.ToString() + "," +
                                                        InputDualKeyAxis.Parse(map).negativeKey.ToString());
        }
    }

    /// <summary>
    /// Replaces map only from a complete record, with both the kind int and the string present;
    /// kind 0, unknown kinds and a kind 4 string that does not split into two parts leave the slot
    /// as it was. A named axis takes its rest value from name + "rest", 0 when absent. Enum.Parse
    /// throws ArgumentException for a stored key name that KeyCode does not contain.
    /// </summary>
    private static void LoadMapping(ref InputKey map, string name)
    {
        if(PlayerPrefs.HasKey(name) && PlayerPrefs.HasKey(name + "string"))
        {
            int type = PlayerPrefs.GetInt(name);
            if (type == 1)
            {
                map = new InputButton((KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(name + "string")));
            }
            else if (type == 2)
            {
                // Example: "XBoneLeft_Joystick_Down" saved as kind 3 with string "Y Axis" loads
                // back as the negative side of Y Axis with its saved rest.
                map = new InputNameAxis(PlayerPrefs.GetString(name + "string"), false, PlayerPrefs.GetFloat(name + "rest", 0f));
            }
            else if (type == 3)
            {
                map = new InputNameAxis(PlayerPrefs.GetString(name + "string"), true, PlayerPrefs.GetFloat(name + "rest", 0f));
            }
            else if(type == 4)
            {
                string[] keys = PlayerPrefs.GetString(name + "string").Split(',');
                if(keys.Length == 2)
                {
                    map = new InputDualKeyAxis((KeyCode)Enum.Parse(typeof(KeyCode), keys[0]), (KeyCode)Enum.Parse(typeof(KeyCode), keys[1]));
                }
            }
        }
    }

    /// <summary>
    /// Writes every action of the five groups; the movement axes are not saved because
    /// UpdateMovementInputs rebuilds them from the directional actions.
    /// </summary>
    public static void SaveAllInputs()
    {
        for(int i = 0; i < AllGlobalInputs.Length; i++)
        {
            SaveInput(AllGlobalInputs[i], InputType.Global);
        }
        for(int i = 0; i < AllCharacterInputs.Length; i++)
        {
            SaveInput(AllCharacterInputs[i], InputType.Character);
        }
        for(int i = 0; i < AllFreeCamInputs.Length; i++)
        {
            SaveInput(AllFreeCamInputs[i], InputType.FreeCam);
        }
        for(int i = 0; i < AllRTSCamInputs.Length; i++)
        {
            SaveInput(AllRTSCamInputs[i], InputType.RTSCam);
        }
        for(int i = 0; i < AllMenuInputs.Length; i++)
        {
            SaveInput(AllMenuInputs[i], InputType.Menu);
        }
    }

    /// <summary>
    /// Writes one action's bindings. key1 lives under group plus action name, e.g.
    /// "CharacterMoveForwardskey1" = 1 and "CharacterMoveForwardskey1string" = "W". key2 is written
    /// only while a controller is connected, with the layout prefix before the group, e.g.
    /// "XBoneCharacterAttackkey2". A key1 named axis is stored without rest; a key2 one stores it
    /// under "...key2rest". A null binding writes kind 0 and leaves any earlier string record in
    /// place.
    /// </summary>
    private static void SaveInput(InputClass input, InputType type)
    {
        string str = type.ToString();
        if(input.key1 == null)
        {
            PlayerPrefs.SetInt(str + input.name + "key1" , 0);
        }
        else if(InputButton.Parse(input.key1) != null)
        {
            PlayerPrefs.SetInt(str + input.name + "key1", 1);
            PlayerPrefs.SetString(str + input.name + "key1string", InputButton.Parse(input.key1).key.ToString());
        }
        else if(InputNameAxis.Parse(input.key1) != null)
        {
            if(InputNameAxis.Parse(input.key1).negativeAxis)
            {
                PlayerPrefs.SetInt(str + input.name + "key1", 3);
            }
            else
            {
                PlayerPrefs.SetInt(str + input.name + "key1", 2);
            }
            PlayerPrefs.SetString(str + input.name + "key1string", InputNameAxis.Parse(input.key1).axisName);
        }
        else if(InputDualKeyAxis.Parse(input.key1) != null)
        {
            PlayerPrefs.SetInt(str + input.name + "key1", 4);
            PlayerPrefs.SetString(str + input.name + "key1string", InputDualKeyAxis.Parse(input.key1).positiveKey.ToString() + "," + 
                                                                   InputDualKeyAxis.Parse(input.key1).negativeKey.ToString());
        }
        
        if(controllerConnected)
        {
            str = "";
            switch (controller) {
                case ControllerName.Xbone:
                    str = "XBone";
                    break;
                case ControllerName.PS4:
                    str = "PS4";
                    break;
                case ControllerName.SwitchPro:
                    str = "SwitP";
                    break;
                case ControllerName.None:
                    break;
                default:
                    str = "Other";
                    break;
            }
            str += type.ToString();
            if(input.key2 == null)
            {
                PlayerPrefs.SetInt(str + input.name + "key2", 0);
            }
            else if(InputButton.Parse(input.key2) != null)
            {
                PlayerPrefs.SetInt(str + input.name + "key2", 1);
                PlayerPrefs.SetString(str + input.name + "key2string", InputButton.Parse(input.key2).key.ToString());
            }
            else if(InputNameAxis.Parse(input.key2) != null)
            {
                if(InputNameAxis.Parse(input.key2).negativeAxis)
                {
                    PlayerPrefs.SetInt(str + input.name + "key2", 3);
                }
                else
                {
                    PlayerPrefs.SetInt(str + input.name + "key2", 2);
                }
                PlayerPrefs.SetString(str + input.name + "key2string", InputNameAxis.Parse(input.key2).axisName);
                PlayerPrefs.SetFloat(str + input.name + "key2rest", InputNameAxis.Parse(input.key2).defaultValue);
            }
            else if (InputDualKeyAxis.Parse(input.key2) != null)
            {
                PlayerPrefs.SetInt(str + input.name + "key2", 4);
                PlayerPrefs.SetString(str + input.name + "key2string", InputDualKeyAxis.Parse(input.key2).positiveKey.ToString() + "," +
                                                                       InputDualKeyAxis.Parse(input.key2).negativeKey.ToString());
            }
        }
    }

    /// <summary>
    /// Loads key1 for one action from the records SaveInput writes. A missing record, or a kind 4
    /// string that does not split in two, falls back to the keyboard default; kind 0 or an unknown
    /// kind leaves key1 as it was, which is null for an entry just created, so a saved empty
    /// binding stays empty.
    /// </summary>
    private static void LoadKeyboardInput(InputClass input, InputType type)
    {
        string str = type.ToString();
        if (PlayerPrefs.HasKey(str + input.name + "key1") && PlayerPrefs.HasKey(str + input.name + "key1string"))
        {
            int keyType = PlayerPrefs.GetInt(str + input.name + "key1");
            if (keyType == 1)
            {
                input.key1 = new InputButton((KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(str + input.name + "key1string")));
            }
            else if (keyType == 2)
            {
                // Keyboard-side axes are rebuilt with rest 0, matching SaveInput, which stores no
                // rest for key1.
                input.key1 = new InputNameAxis(PlayerPrefs.GetString(str + input.name + "key1string"), false);
            }
            else if (keyType == 3)
            {
                input.key1 = new InputNameAxis(PlayerPrefs.GetString(str + input.name + "key1string"), true);
            }
            else if(keyType == 4)
            {
                string[] keys = PlayerPrefs.GetString(str + input.name + "key1string").Split(',');
                if (keys.Length == 2)
                {
                    input.key1 = new InputDualKeyAxis((KeyCode)Enum.Parse(typeof(KeyCode), keys[0]), (KeyCode)Enum.Parse(typeof(KeyCode), keys[1]));
                }
                else
                {
                    SetDefaultInput(input, true);
                }
            }
        }
        else
        {
            SetDefaultInput(input, true);
        }
    }

    /// <summary>
    /// Loads key2 for one action from the current layout's records, falling back to the layout's
    /// default table when no complete record exists or a kind 4 string is malformed; kind 0 leaves
    /// key2 as it was. Without a controller key2 is cleared.
    /// </summary>
    private static void LoadControllerInput(InputClass input, InputType type)
    {
        if(controllerConnected)
        {
            // Prefix per layout, matching SaveInput; with a controller connected the None case is
            // not reached, because SetControllerType sets controllerConnected only together with a
            // named layout.
            string str = "";
            switch (controller) {
                case ControllerName.Xbone:
                    str = "XBone";
                    break;
                case ControllerName.PS4:
                    str = "PS4";
                    break;
                case ControllerName.SwitchPro:
                    str = "SwitP";
                    break;
                case ControllerName.None:
                    break;
                default:
                    str = "Other";
                    break;
            }
            str += type.ToString();
            if(PlayerPrefs.HasKey(str + input.name + "key2") && PlayerPrefs.HasKey(str + input.name + "key2string"))
            {
                int keyType = PlayerPrefs.GetInt(str + input.name + "key2");
                if(keyType == 1)
                {
                    input.key2 = new InputButton((KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(str + input.name + "key2string")));
                }
                else if(keyType == 2)
                {
                    input.key2 = new InputNameAxis(PlayerPrefs.GetString(str + input.name + "key2string"), false, PlayerPrefs.GetFloat(str + input.name + "key2rest", 0f));
                }
                else if(keyType == 3)
                {
                    input.key2 = new InputNameAxis(PlayerPrefs.GetString(str + input.name + "key2string"), true, PlayerPrefs.GetFloat(str + input.name + "key2rest", 0f));
                }
                else if(keyType == 4)
                {
                    string[] keys = PlayerPrefs.GetString(str + input.name + "key2string").Split(',');
                    if (keys.Length == 2)
                    {
                        input.key2 = new InputDualKeyAxis((KeyCode)Enum.Parse(typeof(KeyCode), keys[0]), (KeyCode)Enum.Parse(typeof(KeyCode), keys[1]));
                    }
                    else
                    {
                        SetDefaultInput(input, false);
                    }
                }
            }
            else
            {
                SetDefaultInput(input, false);
            }
        }
        else
        {
            input.key2 = null;
        }
    }

    /// <summary>
    /// Resets one side of an action to its default by parsing the entry's name back to its enum
    /// index in the group, so it needs the name InitializeAll gave it. keyboard true sets key1 from
    /// the keyboard table; false sets key2 from the current layout's table, null with no controller
    /// and the Other table for any layout without its own case. Movement entries match no case and
    /// are left unchanged.
    /// </summary>
    private static void SetDefaultInput(InputClass input, bool keyboard)
    {
        switch (input.myType) {
            case InputType.Global:
                if (keyboard)
                {
                    // Example: an entry named "CinematicMode" parses to its GlobalInputNames index
                    // and receives the C button from KeyboardGlobalDefaults.
                    input.key1 = KeyboardGlobalDefaults[(int)Enum.Parse(typeof(GlobalInputNames), input.name)];
                }
                else
                {
                    switch (controller) {
                        case ControllerName.None:
                            input.key2 = null;
                            break;
                        case ControllerName.Xbone:
                            input.key2 = XBoneGlobalDefaults[(int)Enum.Parse(typeof(GlobalInputNames), input.name)];
                            break;
                        case ControllerName.PS4:
                            input.key2 = PS4GlobalDefaults[(int)Enum.Parse(typeof(GlobalInputNames), input.name)];
                            break;
                        case ControllerName.SwitchPro:
                            input.key2 = SwitchProGlobalDefaults[(int)Enum.Parse(typeof(GlobalInputNames), input.name)];
                            break;
                        default:
                            input.key2 = OtherGlobalDefaults[(int)Enum.Parse(typeof(GlobalInputNames), input.name)];
                            break;
                    }
                }
                break;
            case InputType.Character:
                if (keyboard)
                {
                    input.key1 = KeyboardCharacterDefaults[(int)Enum.Parse(typeof(CharacterInputNames), input.name)];
                }
                else
                {
                    switch (controller) {
                        case ControllerName.None:
                            input.key2 = null;
                            break;
                        case ControllerName.Xbone:
                            input.key2 = XBoneCharacterDefaults[(int)Enum.Parse(typeof(CharacterInputNames), input.name)];
                            break;
                        case ControllerName.PS4:
                            input.key2 = PS4CharacterDefaults[(int)Enum.Parse(typeof(CharacterInputNames), input.name)];
                            break;
                        case ControllerName.SwitchPro:
                            input.key2 = SwitchProCharacterDefaults[(int)Enum.Parse(typeof(CharacterInputNames), input.name)];
                            break;
                        default:
                            input.key2 = OtherCharacterDefaults[(int)Enum.Parse(typeof(CharacterInputNames), input.name)];
                            break;
                    }
                }
                break;
            case InputType.Menu:
                if (keyboard)
                {
                    input.key1 = KeyboardMenuDefaults[(int)Enum.Parse(typeof(MenuInputNames), input.name)];
                }
                else
                {
                    switch (controller) {
                        case ControllerName.None:
                            input.key2 = null;
                            break;
                        case ControllerName.Xbone:
                            input.key2 = XBoneMenuDefaults[(int)Enum.Parse(typeof(MenuInputNames), input.name)];
                            break;
                        case ControllerName.PS4:
                            input.key2 = PS4MenuDefaults[(int)Enum.Parse(typeof(MenuInputNames), input.name)];
                            break;
                        case ControllerName.SwitchPro:
                            input.key2 = SwitchProMenuDefaults[(int)Enum.Parse(typeof(MenuInputNames), input.name)];
                            break;
                        default:
                            input.key2 = OtherMenuDefaults[(int)Enum.Parse(typeof(MenuInputNames), input.name)];
                            break;
                    }
                }
                break;
            case InputType.FreeCam:
                if (keyboard)
                {
                    input.key1 = KeyboardFreeCamDefaults[(int)Enum.Parse(typeof(FreeCameraInputNames), input.name)];
                }
                else
                {
                    switch (controller) {
                        case ControllerName.None:
                            input.key2 = null;
                            break;
                        case ControllerName.Xbone:
                            input.key2 = XBoneFreeCamDefaults[(int)Enum.Parse(typeof(FreeCameraInputNames), input.name)];
                            break;
                        case ControllerName.PS4:
                            input.key2 = PS4FreeCamDefaults[(int)Enum.Parse(typeof(FreeCameraInputNames), input.name)];
                            break;
                        case ControllerName.SwitchPro:
                            input.key2 = SwitchProFreeCamDefaults[(int)Enum.Parse(typeof(FreeCameraInputNames), input.name)];
                            break;
                        default:
                            input.key2 = OtherFreeCamDefaults[(int)Enum.Parse(typeof(FreeCameraInputNames), input.name)];
                            break;
                    }
                }
                break;
            case InputType.RTSCam:
                if (keyboard)
                {
                    input.key1 = KeyboardRtsCamDefaults[(int)Enum.Parse(typeof(RTSCameraInputNames), input.name)];
                }
                else
                {
                    switch (controller) {
                        case ControllerName.None:
                            input.key2 = null;
                            break;
                        case ControllerName.Xbone:
                            input.key2 = XBoneRtsCamDefaults[(int)Enum.Parse(typeof(RTSCameraInputNames), input.name)];
                            break;
                        case ControllerName.PS4:
                            input.key2 = PS4RtsCamDefaults[(int)Enum.Parse(typeof(RTSCameraInputNames), input.name)];
                            break;
                        case ControllerName.SwitchPro:
                            input.key2 = SwitchProRtsCamDefaults[(int)Enum.Parse(typeof(RTSCameraInputNames), input.name)];
                            break;
                        default:
                            input.key2 = OtherRtsCamDefaults[(int)Enum.Parse(typeof(RTSCameraInputNames), input.name)];
                            break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Joins a positive and a negative directional binding into one signed InputKey. A null side
    /// becomes KeyCode.None, two buttons give an InputDualKeyAxis, and any named axis gives an
    /// InputDualRandomAxis carrying its name, direction flag and rest. When both sides name the
    /// same axis, the positive binding itself is returned, since one named axis reads signed values
    /// both ways. Any non-null side that is not an InputNameAxis is read through InputButton.Parse,
    /// so it must be an InputButton.
    /// </summary>
    private static InputKey CreateDualInputAxis(InputKey positiveKey, InputKey negativeKey)
    {
        if(positiveKey == null)
        {
            if(negativeKey == null)
            {
                return new InputDualKeyAxis(KeyCode.None, KeyCode.None);
            }
            else if(InputNameAxis.Parse(negativeKey) != null)
            {
                return new InputDualRandomAxis(KeyCode.None, InputNameAxis.Parse(negativeKey).axisName, InputNameAxis.Parse(negativeKey).negativeAxis, InputNameAxis.Parse(negativeKey).defaultValue);
            }
            else
            {
                return new InputDualKeyAxis(KeyCode.None, InputButton.Parse(negativeKey).key);
            }
        }
        else if(negativeKey == null)
        {
            if (InputNameAxis.Parse(positiveKey) != null)
            {
                return new InputDualRandomAxis(InputNameAxis.Parse(positiveKey).axisName, InputNameAxis.Parse(positiveKey).negativeAxis, InputNameAxis.Parse(positiveKey).defaultValue, KeyCode.None);
            }
            else
            {
                return new InputDualKeyAxis(InputButton.Parse(positiveKey).key, KeyCode.None);
            }
        }
        else if(InputNameAxis.Parse(positiveKey) != null)
        {
            if(InputNameAxis.Parse(negativeKey) != null)
            {
                if(InputNameAxis.Parse(positiveKey).axisName == InputNameAxis.Parse(negativeKey).axisName)
                {
                    return positiveKey;
                }
                return new InputDualRandomAxis(InputNameAxis.Parse(positiveKey).axisName, InputNameAxis.Parse(positiveKey).negativeAxis, InputNameAxis.Parse(positiveKey).defaultValue,
                                                InputNameAxis.Parse(negativeKey).axisName, InputNameAxis.Parse(negativeKey).negativeAxis, InputNameAxis.Parse(negativeKey).defaultValue);
            }
            return new InputDualRandomAxis(InputNameAxis.Parse(positiveKey).axisName, InputNameAxis.Parse(positiveKey).negativeAxis, InputNameAxis.Parse(positiveKey).defaultValue, InputButton.Parse(negativeKey).key);
        }
        else if(InputNameAxis.Parse(negativeKey) != null)
        {
            return new InputDualRandomAxis(InputButton.Parse(positiveKey).key, InputNameAxis.Parse(negativeKey).axisName, InputNameAxis.Parse(negativeKey).negativeAxis, InputNameAxis.Parse(negativeKey).defaultValue);
        }
        else
        {
            return new InputDualKeyAxis(InputButton.Parse(positiveKey).key, InputButton.Parse(negativeKey).key);
        }
    }

    /// <summary>
    /// Same rules applied to two slots of a table, used to build default axes straight from mapping
    /// or default arrays. Example: slots holding "Axis 4" positive and "Axis 4" negative return the
    /// positive slot's object itself, while "Axis 4" and a JoystickButton2 button give an
    /// InputDualRandomAxis whose negative half is that button.
    /// </summary>
    private static InputKey CreateDualInputAxis(InputKey[] keyArray, int positiveID, int negativeID)
    {
        if (keyArray[positiveID] == null)
        {
            if (keyArray[negativeID] == null)
            {
                return new InputDualKeyAxis(KeyCode.None, KeyCode.None);
            }
            else if (InputNameAxis.Parse(keyArray[negativeID]) != null)
            {
                return new InputDualRandomAxis(KeyCode.None, InputNameAxis.Parse(keyArray[negativeID]).axisName, InputNameAxis.Parse(keyArray[negativeID]).negativeAxis, InputNameAxis.Parse(keyArray[negativeID]).defaultValue);
            }
            else
            {
                return new InputDualKeyAxis(KeyCode.None, InputButton.Parse(keyArray[negativeID]).key);
            }
        }
        else if (keyArray[negativeID] == null)
        {
            if (InputNameAxis.Parse(keyArray[positiveID]) != null)
            {
                return new InputDualRandomAxis(InputNameAxis.Parse(keyArray[positiveID]).axisName, InputNameAxis.Parse(keyArray[positiveID]).negativeAxis, InputNameAxis.Parse(keyArray[positiveID]).defaultValue, KeyCode.None);
            }
            else
            {
                return new InputDualKeyAxis(InputButton.Parse(keyArray[positiveID]).key, KeyCode.None);
            }
        }
        else if (InputNameAxis.Parse(keyArray[positiveID]) != null)
        {
            if (InputNameAxis.Parse(keyArray[negativeID]) != null)
            {
                if (InputNameAxis.Parse(keyArray[positiveID]).axisName == InputNameAxis.Parse(keyArray[negativeID]).axisName)
                {
                    return keyArray[positiveID];
                }
                return new InputDualRandomAxis(InputNameAxis.Parse(keyArray[positiveID]).axisName, InputNameAxis.Parse(keyArray[positiveID]).negativeAxis, InputNameAxis.Parse(keyArray[positiveID]).defaultValue,
                                                InputNameAxis.Parse(keyArray[negativeID]).axisName, InputNameAxis.Parse(keyArray[negativeID]).negativeAxis, InputNameAxis.Parse(keyArray[negativeID]).defaultValue);
            }
            return new InputDualRandomAxis(InputNameAxis.Parse(keyArray[positiveID]).axisName, InputNameAxis.Parse(keyArray[positiveID]).negativeAxis, InputNameAxis.Parse(keyArray[positiveID]).defaultValue, InputButton.Parse(keyArray[negativeID]).key);
        }
        else if (InputNameAxis.Parse(keyArray[negativeID]) != null)
        {
            return new InputDualRandomAxis(InputButton.Parse(keyArray[positiveID]).key, InputNameAxis.Parse(keyArray[negativeID]).axisName, InputNameAxis.Parse(keyArray[negativeID]).negativeAxis, InputNameAxis.Parse(keyArray[negativeID]).defaultValue);
        }
        else
        {
            return new InputDualKeyAxis(InputButton.Parse(keyArray[positiveID]).key, InputButton.Parse(keyArray[negativeID]).key);
        }
    }

    public static void CustomizeInputs(bool state)
    {
        customInputScreen = state;
    }

    /// <summary>
    /// Display text for a KeyCode. Joystick button codes are named after the first slot of the
    /// current layout's mapping that holds that button, with underscores turned into spaces,
    /// "Null?" when no slot does, and an empty string with no controller. Digit keys Alpha0 to
    /// Alpha9 show only their last character. Example: Alpha7 shows "7", and on the XBone layout
    /// JoystickButton7 shows "Start".
    /// </summary>
    public static string GetInputName(KeyCode key)
    {
        if (key >= KeyCode.JoystickButton0)
        {
            switch (controller) {
                case ControllerName.None:
                    return "";
                case ControllerName.Xbone:
                    for (int i = 0; i < XBoneMapping.Length; i++)
                    {
                        if (InputButton.Parse(XBoneMapping[i]) != null)
                        {
                            if (InputButton.Parse(XBoneMapping[i]).key == key)
                            {
                                return ((XBoneInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return "Null?";
                case ControllerName.PS4:
                    for (int i = 0; i < PS4Mapping.Length; i++)
                    {
                        if (InputButton.Parse(PS4Mapping[i]) != null)
                        {
                            if (InputButton.Parse(PS4Mapping[i]).key == key)
                            {
                                return ((PS4InputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return "Null?";
                case ControllerName.SwitchPro:
                    for (int i = 0; i < SwitchProMapping.Length; i++)
                    {
                        if (InputButton.Parse(SwitchProMapping[i]) != null)
                        {
                            if (InputButton.Parse(SwitchProMapping[i]).key == key)
                            {
                                return ((SwitchProInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return "Null?";
                case ControllerName.Other:
                    for (int i = 0; i < OtherMapping.Length; i++)
                    {
                        if (InputButton.Parse(OtherMapping[i]) != null)
                        {
                            if (InputButton.Parse(OtherMapping[i]).key == key)
                            {
                                return ((OtherInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return "Null?";
                default:
                    return key.ToString();
            }
        }
        else if(key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
        {
            string stringKey = key.ToString();
            return stringKey[stringKey.Length - 1].ToString();
        }
        return key.ToString();
    }

    /// <summary>
    /// Display text for a named axis and direction: with a controller connected, the first mapping
    /// slot of the current layout holding the same axis name and direction supplies the name,
    /// otherwise the raw axis name is returned; an empty or null name gives "Null?". Example: "Y
    /// Axis" with negativeAxis true shows "Left Joystick Down" on the XBone layout, while "Mouse
    /// ScrollWheel", absent from the built-in layouts, shows its raw name.
    /// </summary>
    public static string GetInputName(string axisName, bool negativeAxis)
    {
        if(axisName == "" || axisName == null)
        {
            return "Null?";
        }
        if (controllerConnected)
        {
            switch (controller) {
                case ControllerName.None:
                    return axisName;
                case ControllerName.Xbone:
                    for (int i = 0; i < XBoneMapping.Length; i++)
                    {
                        if (InputNameAxis.Parse(XBoneMapping[i]) != null)
                        {
                            if (InputNameAxis.Parse(XBoneMapping[i]).negativeAxis == negativeAxis && InputNameAxis.Parse(XBoneMapping[i]).axisName == axisName)
                            {
                                return ((XBoneInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return axisName;
                case ControllerName.PS4:
                    for (int i = 0; i < PS4Mapping.Length; i++)
                    {
                        if (InputNameAxis.Parse(PS4Mapping[i]) != null)
                        {
                            if (InputNameAxis.Parse(PS4Mapping[i]).negativeAxis == negativeAxis && InputNameAxis.Parse(PS4Mapping[i]).axisName == axisName)
                            {
                                return ((PS4InputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return axisName;
                case ControllerName.SwitchPro:
                    for (int i = 0; i < SwitchProMapping.Length; i++)
                    {
                        if (InputNameAxis.Parse(SwitchProMapping[i]) != null)
                        {
                            if (InputNameAxis.Parse(SwitchProMapping[i]).negativeAxis == negativeAxis && InputNameAxis.Parse(SwitchProMapping[i]).axisName == axisName)
                            {
                                return ((SwitchProInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return axisName;
                case ControllerName.Other:
                    for (int i = 0; i < OtherMapping.Length; i++)
                    {
                        if (InputNameAxis.Parse(OtherMapping[i]) != null)
                        {
                            if (InputNameAxis.Parse(OtherMapping[i]).negativeAxis == negativeAxis && InputNameAxis.Parse(OtherMapping[i]).axisName == axisName)
                            {
                                return ((OtherInputNames)i).ToString().Replace("_", " ");
                            }
                        }
                    }
                    return axisName;
                default:
                    return axisName;
            }
        }
        return axisName;
    }

    /// <summary>
    /// Menu label for an action given its group and index; returns null for Movement and for an
    /// index no case covers.
    /// </summary>
    private static string GetInputName(int index, InputType type)
    {
        switch (type) {
            case InputType.Global:
                switch ((GlobalInputNames)index) {
                    case GlobalInputNames.OpenMainMenu:
                        return "Open Main Menu";
                    case GlobalInputNames.PossessUnit:
                        return "Possess/Unpossess Unit";
                    case GlobalInputNames.RTSMode:
                        return "Enter/Exit RTS Mode";
                    case GlobalInputNames.UseGodPower:
                        return "Use God Power";
                    case GlobalInputNames.NextGodPower:
                        return "Next God Power";
                    case GlobalInputNames.PreviousGodPower:
                        return "Previous God Power";
                    case GlobalInputNames.SlowMotion:
                        return "Toggle Slow Motion";
                    case GlobalInputNames.CinematicMode:
                        return "Toggle Cinematic Mode";
                }
                break;
            case InputType.Character:
                switch ((CharacterInputNames)index) {
                    case CharacterInputNames.MoveForwards:
                        return "Move Forwards";
                    case CharacterInputNames.MoveBackwards:
                        return "Move Backwards";
                    case CharacterInputNames.MoveLeft:
                        return "Strafe Left";
                    case CharacterInputNames.MoveRight:
                        return "Strafe Right";
                    case CharacterInputNames.LookVertical:
                        return "Look Vertical";
                    case CharacterInputNames.LookHorizontal:
                        return "Look Horizontal";
                    case CharacterInputNames.Attack:
                        return "Attack";
                    case CharacterInputNames.BlockScope:
                        return "Aim";
                    case CharacterInputNames.Sprint:
                        return "Sprint";
                    case CharacterInputNames.Walk:
                        return "Walk";
                    case CharacterInputNames.ZoomIn:
                        return "Zoom";
                    case CharacterInputNames.Cheer:
                        return "Cheer";
                    case CharacterInputNames.Reload:
                        return "Reload";
                    case CharacterInputNames.NextWeapon:
                        return "Next Weapon";
                    case CharacterInputNames.SwitchToWeapon1:
                        return "Ready Weapon 1";
                    case CharacterInputNames.SwitchToWeapon2:
                        return "Ready Weapon 2";
                    case CharacterInputNames.SwitchToWeapon3:
                        return "Ready Weapon 3";
                    case CharacterInputNames.SwitchToWeapon4:
                        return "Ready Weapon 4";
                    case CharacterInputNames.SwitchToWeapon5:
                        return "Ready Weapon 5";
                    case CharacterInputNames.SwitchToWeapon6:
                        return "Ready Weapon 6";
                    case CharacterInputNames.SwitchToWeapon7:
                        return "Ready Weapon 7";
                    case CharacterInputNames.SwitchToWeapon8:
                        return "Ready Weapon 8";
                    case CharacterInputNames.SwitchToWeapon9:
                        return "Ready Weapon 9";
                    case CharacterInputNames.SwitchToWeapon10:
                        return "Ready Weapon 10";
                }
                break;
            case InputType.Menu:
                switch ((MenuInputNames)index) {
                    case MenuInputNames.MenuUp:
                        return "Menu Up";
                    case MenuInputNames.MenuDown:
                        return "Menu Down";
                    case MenuInputNames.MenuLeft:
                        return "Menu Left";
                    case MenuInputNames.MenuRight:
                        return "Menu Right";
                    case MenuInputNames.Select:
                        return "Menu Select";
                    case MenuInputNames.Cancel:
                        return "Menu Cancel";
                    case MenuInputNames.Move:
                        return "Move Item";
                    case MenuInputNames.Drop:
                        return "Drop Item";
                    case MenuInputNames.PreviousTab:
                        return "Previous Tab";
                    case MenuInputNames.NextTab:
                        return "Next Tab";
                    case MenuInputNames.PreviousSort:
                        return "Previous Sort";
                    case MenuInputNames.NextSort:
                        return "Next Sort";
                }
                break;
            case InputType.FreeCam:
                switch ((FreeCameraInputNames)index) {
                    case FreeCameraInputNames.MoveForwards:
                        return "Move Forwards";
                    case FreeCameraInputNames.MoveBackwards:
                        return "Move Backwards";
                    case FreeCameraInputNames.MoveLeft:
                        return "Move Left";
                    case FreeCameraInputNames.MoveRight:
                        return "Move Right";
                    case FreeCameraInputNames.MoveUp:
                        return "Move Up";
                    case FreeCameraInputNames.MoveDown:
                        return "Move Down";
                    case FreeCameraInputNames.LookVertical:
                        return "Look Vertical";
                    case FreeCameraInputNames.LookHorizontal:
                        return "Look Horizontal";
                    case FreeCameraInputNames.FastFly:
                        return "Fast Fly";
                    case FreeCameraInputNames.SlowFly:
                        return "Slow Fly";
                    case FreeCameraInputNames.SuperFastFly:
                        return "Super Fast Fly (Double-tap)";
                }
                break;
            case InputType.RTSCam:
                switch ((RTSCameraInputNames)index) {
                    case RTSCameraInputNames.MoveForwards:
                        return "Move Forwards";
                    case RTSCameraInputNames.MoveBackwards:
                        return "Move Backwards";
                    case RTSCameraInputNames.MoveLeft:
                        return "Move Left";
                    case RTSCameraInputNames.MoveRight:
                        return "Move Right";
                    case RTSCameraInputNames.Select:
                        return "Select";
                    case RTSCameraInputNames.Order:
                        return "Order";
                    case RTSCameraInputNames.CursorVertical:
                        return "Move Cursor Vertical";
                    case RTSCameraInputNames.CursorHorizontal:
                        return "Move Cursor Horizontal";
                    case RTSCameraInputNames.ZoomIn:
                        return "Zoom In";
                    case RTSCameraInputNames.ZoomOut:
                        return "Zoom Out";
                    case RTSCameraInputNames.FreeLook:
                        return "Free Look";
                    case RTSCameraInputNames.FastFly:
                        return "Fast Fly";
                    case RTSCameraInputNames.SlowFly:
                        return "Slow Fly";
                }
                break;
            case InputType.Movement:
                break;
        }
        return null;
    }

    /// <summary>
    /// Tells the caller whether the customize menu may close. During a remap it refuses; during a
    /// capture it refuses once while ending the capture, closing the conflict dialog instead if it
    /// is open, and a later call returns true.
    /// </summary>
    public static bool CloseCustomizeMenu()
    {
        if (remappingController)
        {
            Debug.Log(Time.frameCount + ": closeCurrentMenuHeader just tried to skipRemap");
            return false;
        }
        else if (getCustomInput)
        {
            if (customInputMatch)
            {
                CustomInputMatchClose();
            }
            else
            {
                CancelGetCustomInput();
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shows the conflict dialog through UIManager.UI, naming the action recorded by CompareKeyDown
    /// or CompareAxis by its displayName.
    /// </summary>
    public static void CustomInputMatchOpen()
    {
        UIManager.UI.customInputMatchWindow.SetActive(true);
        switch (matchingKeyType) {
            case InputType.Global:
                UIManager.UI.customInputMatchText.text = "Input matches '" + AllGlobalInputs[matchingKeyIndex].displayName + "'.";
                break;
            case InputType.Character:
                UIManager.UI.customInputMatchText.text = "Input matches '" + AllCharacterInputs[matchingKeyIndex].displayName + "'.";
                break;
            case InputType.Menu:
                UIManager.UI.customInputMatchText.text = "Input matches '" + AllMenuInputs[matchingKeyIndex].displayName + "'.";
                break;
            case InputType.FreeCam:
                UIManager.UI.customInputMatchText.text = "Input matches '" + AllFreeCamInputs[matchingKeyIndex].displayName + "'.";
                break;
            case InputType.RTSCam:
                UIManager.UI.customInputMatchText.text = "Input matches '" + AllRTSCamInputs[matchingKeyIndex].displayName + "'.";
                break;
            default:
                UIManager.UI.customInputMatchText.text = "An error has occurred, cancel rebind?";
                break;
        }
    }

    /// <summary>
    /// Declines the swap: the dialog closes and the capture ends with the original binding
    /// unchanged, since nothing was stored when the conflict was found.
    /// </summary>
    public static void CustomInputMatchClose()
    {
        customInputMatch = false;
        CancelGetCustomInput();
        UIManager.UI.customInputMatchWindow.SetActive(false);
    }

    /// <summary>
    /// Ends a capture without storing anything, then refreshes that action's text and re-enables
    /// the customize buttons through MenuManager.
    /// </summary>
    private static void CancelGetCustomInput()
    {
        getCustomInput = false;
        MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
        MenuManager.SetEnabledAllCustomInputButtons(true);
    }

    /// <summary>
    /// Accepts the swap. The rebinding action receives the conflicting action's binding object on
    /// the matched side and is saved, then capture moves to the displaced action: that side becomes
    /// required and its binding there is cleared. getCustomInput stays true, so following frames
    /// capture for it. Example: rebinding Reload to C while Cheer holds C gives Reload.key1 Cheer's
    /// C binding, empties Cheer.key1 and waits for a keyboard or mouse key for Cheer.
    /// </summary>
    public static void CustomInputMatchConfirm()
    {
        customInputMatch = false;
        UIManager.UI.customInputMatchWindow.SetActive(false);
        switch (customKeyType)
        {
            case InputType.Global:
                if (matchingKeyController)
                {
                    AllGlobalInputs[customKeyID].key2 = GetMatchingInputKey();
                    UpdateMovementInputs(false);
                }
                else
                {
                    AllGlobalInputs[customKeyID].key1 = GetMatchingInputKey();
                    UpdateMovementInputs(true);
                }
                SaveInput(AllGlobalInputs[customKeyID], InputType.Global);
                MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                break;
            case InputType.Character:
                if (matchingKeyController)
                {
                    AllCharacterInputs[customKeyID].key2 = GetMatchingInputKey();
                    UpdateMovementInputs(false);
                }
                else
                {
                    AllCharacterInputs[customKeyID].key1 = GetMatchingInputKey();
                    UpdateMovementInputs(true);
                }
                SaveInput(AllCharacterInputs[customKeyID], InputType.Character);
                MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                break;
            case InputType.Menu:
                if (matchingKeyController)
                {
                    AllMenuInputs[customKeyID].key2 = GetMatchingInputKey();
                    UpdateMovementInputs(false);
                }
                else
                {
                    AllMenuInputs[customKeyID].key1 = GetMatchingInputKey();
                    UpdateMovementInputs(true);
                }
                SaveInput(AllMenuInputs[customKeyID], InputType.Menu);
                MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                break;
            case InputType.FreeCam:
                if (matchingKeyController)
                {
                    AllFreeCamInputs[customKeyID].key2 = GetMatchingInputKey();
                    UpdateMovementInputs(false);
                }
                else
                {
                    AllFreeCamInputs[customKeyID].key1 = GetMatchingInputKey();
                    UpdateMovementInputs(true);
                }
                SaveInput(AllFreeCamInputs[customKeyID], InputType.FreeCam);
                MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                break;
            case InputType.RTSCam:
                if (matchingKeyController)
                {
                    AllRTSCamInputs[customKeyID].key2 = GetMatchingInputKey();
                    UpdateMovementInputs(false);
                }
                else
                {
                    AllRTSCamInputs[customKeyID].key1 = GetMatchingInputKey();
                    UpdateMovementInputs(true);
                }
                SaveInput(AllRTSCamInputs[customKeyID], InputType.RTSCam);
                MenuManager.UpdateInputText(customKeyID, customKeyType, true, true, Color.clear);
                break;
            default:
                Debug.Log("Error happened, custom key type is null?");
                break;
        }
        // The capture target is switched only after saving, because SaveInput and UpdateInputText
        // above still need the original customKeyType and customKeyID; NullMatchingInputKey runs
        // after GetMatchingInputKey has already handed that binding over.
        customKeyControllerRequired = true;
        customKeyController = matchingKeyController;
        customKeyType = matchingKeyType;
        customKeyID = matchingKeyIndex;
        NullMatchingInputKey();
        // MenuManager.FocusCustomScrollViewOnButton and SetInputText are pointed at the displaced
        // action so the next capture is shown on its button.
        MenuManager.FocusCustomScrollViewOnButton(customKeyType, customKeyID);
        MenuManager.SetInputText(customKeyID, customKeyType, "<Input new key>", true, false, Color.red);
    }

    /// <summary>
    /// Returns the conflicting action's binding on the side recorded in matchingKeyController; null
    /// for a group without a case.
    /// </summary>
    private static InputKey GetMatchingInputKey()
    {
        switch (matchingKeyType)
        {
            case InputType.Global:
                if (matchingKeyController)
                {
                    return AllGlobalInputs[matchingKeyIndex].key2;
                }
                return AllGlobalInputs[matchingKeyIndex].key1;
            case InputType.Character:
                if (matchingKeyController)
                {
                    return AllCharacterInputs[matchingKeyIndex].key2;
                }
                return AllCharacterInputs[matchingKeyIndex].key1;
            case InputType.Menu:
                if (matchingKeyController)
                {
                    return AllMenuInputs[matchingKeyIndex].key2;
                }
                return AllMenuInputs[matchingKeyIndex].key1;
            case InputType.FreeCam:
                if (matchingKeyController)
                {
                    return AllFreeCamInputs[matchingKeyIndex].key2;
                }
                return AllFreeCamInputs[matchingKeyIndex].key1;
            case InputType.RTSCam:
                if (matchingKeyController)
                {
                    return AllRTSCamInputs[matchingKeyIndex].key2;
                }
                return AllRTSCamInputs[matchingKeyIndex].key1;
            default:
                Debug.Log("matchingKeyType is null?");
                return null;
        }
    }

    /// <summary>
    /// Empties the conflicting action's binding on the recorded side, leaving its other side
    /// intact.
    /// </summary>
    private static void NullMatchingInputKey()
    {
        switch (matchingKeyType)
        {
            case InputType.Global:
                if (matchingKeyController)
                {
                    AllGlobalInputs[matchingKeyIndex].key2 = null;
                }
                else
                {
                    AllGlobalInputs[matchingKeyIndex].key1 = null;
                }
                break;
            case InputType.Character:
                if (matchingKeyController)
                {
                    AllCharacterInputs[matchingKeyIndex].key2 = null;
                }
                else
                {
                    AllCharacterInputs[matchingKeyIndex].key1 = null;
                }
                break;
            case InputType.Menu:
                if (matchingKeyController)
                {
                    AllMenuInputs[matchingKeyIndex].key2 = null;
                }
                else
                {
                    AllMenuInputs[matchingKeyIndex].key1 = null;
                }
                break;
            case InputType.FreeCam:
                if (matchingKeyController)
                {
                    AllFreeCamInputs[matchingKeyIndex].key2 = null;
                }
                else
                {
                    AllFreeCamInputs[matchingKeyIndex].key1 = null;
                }
                break;
            case InputType.RTSCam:
                if (matchingKeyController)
                {
                    AllRTSCamInputs[matchingKeyIndex].key2 = null;
                }
                else
                {
                    AllRTSCamInputs[matchingKeyIndex].key1 = null;
                }
                break;
            default:
                Debug.Log("matchingKeyType is null?");
                break;
        }
    }

    #endregion

    /// <summary>
    /// One action with two optional bindings, key1 for keyboard and mouse and key2 for a
    /// controller, plus the frame flags derived from them. checkDown is true on the first polled
    /// frame a press is seen, checkUp on the frame its reading returns to exactly 0, and checkHold
    /// once per press after inputHoldTime seconds; checkController tells whether the value came
    /// from key2.
    /// </summary>
    public class InputClass
    {
        public string name;
        public string displayName;
        public InputType myType;

        /// <summary>
        /// keyDown tracks whether a press is in progress across frames; holdStatus marks that
        /// checkHold has already fired for that press.
        /// </summary>
        bool keyDown;
        public bool checkUp, checkDown, checkHold, checkController;
        bool holdStatus;
        float checkValue, holdTimer;

        public InputKey key1, key2;

        /// <summary>
        /// Bindings start null here; InitializeAll assigns key1 and ControllerCheck assigns key2
        /// afterwards.
        /// </summary>
        public InputClass(string name, string displayName, InputType type)
        {
            this.name = name;
            this.displayName = displayName;
            this.myType = type;
        }

        public InputClass(string name, string displayName, InputType type, InputButton key1, InputButton key2)
        {
            this.name = name;
            this.displayName = displayName;
            this.myType = type;
            this.key1 = key1;
            this.key2 = key2;
        }

        public InputClass(string name, string displayName, InputType type, InputButton key1, InputAxis key2)
        {
            this.name = name;
            this.displayName = displayName;
            this.myType = type;
            this.key1 = key1;
            this.key2 = key2;
        }

        public InputClass(string name, string displayName, InputType type, InputAxis key1, InputAxis key2)
        {
            this.name = name;
            this.displayName = displayName;
            this.myType = type;
            this.key1 = key1;
            this.key2 = key2;
        }

        /// <summary>
        /// Advances the action by one frame. The edge flags are cleared first, so each is true for
        /// at most one call. A press starts only on a positive reading, but once started any
        /// nonzero reading, negative included, keeps it going. Example with inputHoldTime 1.0 and
        /// 0.25 s frames: frame 1 sets checkDown, frames 2 to 5 add 0.25 each, frame 5 reaches 1.0
        /// and sets checkHold, and the first frame reading 0 sets checkUp.
        /// </summary>
        public void UpdateCheck(float deltaTime)
        {
            checkUp = false;
            checkDown = false;
            checkHold = false;
            SetCheck();
            if(keyDown)
            {
                if(checkValue == 0f)
                {
                    keyDown = false;
                    checkUp = true;
                    holdStatus = false;
                }
                else if(!holdStatus)
                {
                    holdTimer += deltaTime;
                    if(holdTimer >= inputHoldTime)
                    {
                        holdStatus = true;
                        checkHold = true;
                    }
                }
            }
            else
            {
                if(checkValue > 0f)
                {
                    keyDown = true;
                }
                // checkDown copies keyDown only in this branch, where no press was in progress, so
                // it can be true just on the frame the press begins; the hold timer restarts from
                // 0 for that press.
                checkDown = keyDown;
                holdTimer = 0f;
                holdStatus = false;
            }
        }

        /// <summary>
        /// Picks the reading for this frame. With a controller connected a nonzero key2 reading
        /// overrides key1, and key1 is used otherwise; without a controller key2 is ignored. A
        /// missing binding reads 0.
        /// </summary>
        private void SetCheck()
        {
            checkController = false;
            if(controllerConnected)
            {
                if (key1 == null)
                {
                    if (key2 == null)
                    {
                        checkValue = 0f;
                    }
                    else
                    {
                        checkController = true;
                        checkValue = key2.Check();
                    }
                }
                else if(key2 == null)
                {
                    if (key1 == null)
                    {
                        checkValue = 0f;
                    }
                    else
                    {
                        checkValue = key1.Check();
                    }
                }
                else if (key2.Check() != 0f)
                {
                    checkController = true;
                    checkValue = key2.Check();
                }
                else
                {
                    checkValue = key1.Check();
                }
            }
            else
            {
                if(key1 == null)
                {
                    checkValue = 0f;
                }
                else
                {
                    checkValue = key1.Check();
                }
            }
        }

        /// <summary>
        /// Returns the value sampled by the last UpdateCheck rather than reading the device, so
        /// entries UpdateAll is not currently polling keep their last polled value.
        /// </summary>
        public float Check()
        {
            return checkValue;
        }

        /// <summary>
        /// Returns the action to its idle state; a key still held afterwards is reported by the
        /// next UpdateCheck as a new press with checkDown.
        /// </summary>
        public void ResetCheck()
        {
            keyDown = false;
            checkUp = false;
            checkDown = false;
            checkHold = false;
            holdStatus = false;
            holdTimer = 0f;
            checkValue = 0f;
        }

        /// <summary>
        /// key1 is checked first, so a key bound on both sides reports the keyboard side;
        /// controllerMatch tells the caller which side matched.
        /// </summary>
        public bool CompareKey(KeyCode key, out bool controllerMatch)
        {
            if(key1 != null)
            {
                if(key1.CompareKey(key))
                {
                    controllerMatch = false;
                    return true;
                }
            }
            if(key2 != null)
            {
                if(key2.CompareKey(key))
                {
                    controllerMatch = true;
                    return true;
                }
            }
            controllerMatch = false;
            return false;
        }

        /// <summary>
        /// Same order and out value as CompareKey, for a named axis and direction.
        /// </summary>
        public bool CompareAxis(string axisName, bool negativeAxis, out bool controllerMatch)
        {
            if (key1 != null)
            {
                if (key1.CompareAxis(axisName, negativeAxis))
                {
                    controllerMatch = false;
                    return true;
                }
            }
            if (key2 != null)
            {
                if (key2.CompareAxis(axisName, negativeAxis))
                {
                    controllerMatch = true;
                    return true;
                }
            }
            controllerMatch = false;
            return false;
        }


    }

    /// <summary>
    /// Base for every kind of binding. Check returns the current signed reading, CompareKey and
    /// CompareAxis tell the rebind code whether the binding uses a given key or axis direction, and
    /// defaultValue is the rest reading that the axis kinds subtract.
    /// </summary>
    public abstract class InputKey
    {
        public float defaultValue;
        public abstract float Check();
        public abstract bool CompareKey(KeyCode key);
        public abstract bool CompareAxis(string axisName, bool negativeAxis);
    }

    public class InputButton : InputKey
    {
        public KeyCode key;

        public InputButton(KeyCode key)
        {
            defaultValue = 0f;
            this.key = key;
        }

        public override float Check()
        {
            return Input.GetKey(key) ? 1f : 0f;
        }

        /// <summary>
        /// Works as a typed cast: returns the object when it is an InputButton and null for null or
        /// any other binding kind. Callers branch on the Parse methods of the binding classes to
        /// tell kinds apart.
        /// </summary>
        public static InputButton Parse(object o)
        {
            if (o == null)
            {
                return null;
            }
            try
            {
                if (o is InputButton)
                {
                    return (InputButton)o;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        public override bool CompareKey(KeyCode key)
        {
            if(this.key == key)
            {
                return true;
            }
            return false;
        }
        public override bool CompareAxis(string axisName, bool negativeAxis)
        {
            return false;
        }
    }

    /// <summary>
    /// Common base for the axis-like bindings; the InputClass constructors accept it for either
    /// binding.
    /// </summary>
    public abstract class InputAxis : InputKey
    {
    }

    /// <summary>
    /// One direction of a named axis; negativeAxis selects which side of the raw reading counts as
    /// positive output.
    /// </summary>
    public class InputNameAxis : InputAxis
    {
        public string axisName;
        public bool negativeAxis;

        /// <summary>
        /// Rest is 0, so Check returns the raw axis value, sign-flipped for the negative side.
        /// </summary>
        public InputNameAxis(string axisName, bool negativeAxis)
        {
            defaultValue = 0f;
            this.axisName = axisName;
            this.negativeAxis = negativeAxis;
        }

        public InputNameAxis(string axisName, bool negativeAxis, float defaultValue)
        {
            this.axisName = axisName;
            this.negativeAxis = negativeAxis;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// With rest 0 the raw reading is returned unclamped, sign-flipped when negativeAxis is
        /// set, so pushing the other way gives a negative value. With a nonzero rest the offset
        /// from rest is returned, clamped to magnitude 1. Example: rest -1 with a raw -0.5 gives
        /// 0.5, and a raw 1 gives 2, clamped to 1.
        /// </summary>
        public override float Check()
        {
            if(defaultValue == 0f)
            {
                return negativeAxis ? -Input.GetAxisRaw(axisName) : Input.GetAxisRaw(axisName);
            }
            else
            {
                float temp;
                if(negativeAxis)
                {
                    temp = -(Input.GetAxisRaw(axisName) - defaultValue);
                    temp = Mathf.Sign(temp) * Mathf.Min(Mathf.Abs(temp), 1f);
                    return temp;
                }
                else
                {
                    temp = Input.GetAxisRaw(axisName) - defaultValue;
                    temp = Mathf.Sign(temp) * Mathf.Min(Mathf.Abs(temp), 1f);
                    return temp;
                }
            }
        }

        public static InputNameAxis Parse(object o)
        {
            if (o == null)
            {
                return null;
            }
            try
            {
                if (o is InputNameAxis)
                {
                    return (InputNameAxis)o;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        public override bool CompareKey(KeyCode key)
        {
            return false;
        }
        /// <summary>
        /// Matches only the same axis name with the same direction flag.
        /// </summary>
        public override bool CompareAxis(string axisName, bool negativeAxis)
        {
            if(this.negativeAxis == negativeAxis && this.axisName == axisName)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Two keys read as one axis: +1 for the positive key, -1 for the negative key, 0 for both or
    /// neither.
    /// </summary>
    public class InputDualKeyAxis : InputAxis
    {
        public KeyCode positiveKey, negativeKey;

        public InputDualKeyAxis(KeyCode positiveKey, KeyCode negativeKey)
        {
            defaultValue = 0f;
            this.positiveKey = positiveKey;
            this.negativeKey = negativeKey;
        }

        public override float Check()
        {
            return (Input.GetKey(positiveKey) ? 1f : 0f) - (Input.GetKey(negativeKey) ? 1f : 0f);
        }

        public static InputDualKeyAxis Parse(object o)
        {
            if (o == null)
            {
                return null;
            }
            try
            {
                if (o is InputDualKeyAxis)
                {
                    return (InputDualKeyAxis)o;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Matches when the key is either of the two halves.
        /// </summary>
        public override bool CompareKey(KeyCode key)
        {
            if (positiveKey == key || negativeKey == key)
            {
                return true;
            }
            return false;
        }
        public override bool CompareAxis(string axisName, bool negativeAxis)
        {
            return false;
        }
    }

    /// <summary>
    /// Signed axis whose positive and negative halves are each either a key or a named axis, built
    /// by CreateDualInputAxis when directional bindings differ in kind or axis name. positiveButton
    /// and negativeButton say which halves are keys; for an axis half, the inverted flag is the
    /// source binding's negativeAxis and the default value its rest.
    /// </summary>
    public class InputDualRandomAxis : InputAxis
    {
        public bool positiveButton, negativeButton;

        public KeyCode positiveKey, negativeKey;

        public string positiveAxisName;
        public bool invertedPositiveAxis;
        public float defaultPositiveValue;

        public string negativeAxisName;
        public bool invertedNegativeAxis;
        public float defaultNegativeValue;

        /// <summary>
        /// Two-key form; the axis fields keep their zero and null defaults and are not read, since
        /// Check tests both button flags first.
        /// </summary>
        public InputDualRandomAxis(KeyCode positiveKey, KeyCode negativeKey)
        {
            positiveButton = true;
            negativeButton = true;
            this.positiveKey = positiveKey;
            this.negativeKey = negativeKey;
        }

        public InputDualRandomAxis(KeyCode positiveKey, string negativeAxisName, bool invertedNegativeAxis, float defaultNegativeValue)
        {
            positiveButton = true;
            negativeButton = false;
            this.positiveKey = positiveKey;
            this.defaultNegativeValue = defaultNegativeValue;
            this.negativeAxisName = negativeAxisName;
            this.invertedNegativeAxis = invertedNegativeAxis;
        }

        public InputDualRandomAxis(string positiveAxisName, bool invertedPositiveAxis, float defaultPositiveValue, KeyCode negativeKey)
        {
            positiveButton = false;
            negativeButton = true;
            this.defaultPositiveValue = defaultPositiveValue;
            this.positiveAxisName = positiveAxisName;
            this.invertedPositiveAxis = invertedPositiveAxis;
            this.negativeKey = negativeKey;
        }

        public InputDualRandomAxis(string positiveAxisName, bool invertedPositiveAxis, float defaultPositiveValue, string negativeAxisName, bool invertedNegativeAxis, float defaultNegativeValue)
        {
            positiveButton = false;
            negativeButton = false;
            this.defaultPositiveValue = defaultPositiveValue;
            this.defaultNegativeValue = defaultNegativeValue;
            this.positiveAxisName = positiveAxisName;
            this.invertedPositiveAxis = invertedPositiveAxis;
            this.negativeAxisName = negativeAxisName;
            this.invertedNegativeAxis = invertedNegativeAxis;
        }

        /// <summary>
        /// Each half contributes a signed share: the positive half adds and the negative half
        /// subtracts, an axis half being its offset from rest, negated when its inverted flag says
        /// the source direction reads negative. Results involving an axis are clamped to magnitude
        /// 1. Example: positive key held (1) and a negative half on an inverted axis at rest 0
        /// reading -0.6 give 1 + (-0.6) = 0.4.
        /// </summary>
        public override float Check()
        {
            float temp;
            if(positiveButton)
            {
                if(negativeButton)
                {
                    // Two keys: same result as InputDualKeyAxis, already within -1 to 1.
                    return (Input.GetKey(positiveKey) ? 1f : 0f) - (Input.GetKey(negativeKey) ? 1f : 0f);
                }
                else
                {
                    if(invertedNegativeAxis)
                    {
                        temp = (Input.GetKey(positiveKey) ? 1f : 0f) + (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                    }
                    else
                    {
                        temp = (Input.GetKey(positiveKey) ? 1f : 0f) - (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                    }
                    temp = Mathf.Sign(temp) * Mathf.Min(Mathf.Abs(temp), 1f);
                    return temp;
                }
            }
            else
            {
                if(negativeButton)
                {
                    temp = 0f;
                    if(invertedPositiveAxis)
                    {
                        temp = -(Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue) - (Input.GetKey(negativeKey) ? 1f : 0f);
                    }
                    else
                    {
                        temp = Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue - (Input.GetKey(negativeKey) ? 1f : 0f);
                    }
                    temp = Mathf.Sign(temp) * Mathf.Min(Mathf.Abs(temp), 1f);
                    return temp;
                }
                else
                {
                    temp = 0f;
                    if(invertedPositiveAxis)
                    {
                        if(invertedNegativeAxis)
                        {
                            temp = -(Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue) + (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                        }
                        else
                        {
                            temp = -(Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue) - (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                        }
                    }
                    else
                    {
                        if(invertedNegativeAxis)
                        {
                            temp = Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue + (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                        }
                        else
                        {
                            temp = Input.GetAxisRaw(positiveAxisName) - defaultPositiveValue - (Input.GetAxisRaw(negativeAxisName) - defaultNegativeValue);
                        }
                    }
                    temp = Mathf.Sign(temp) * Mathf.Min(Mathf.Abs(temp), 1f);
                    return temp;
                }
            }
        }

        public static InputDualRandomAxis Parse(object o)
        {
            if (o == null)
            {
                return null;
            }
            try
            {
                if (o is InputDualRandomAxis)
                {
                    return (InputDualRandomAxis)o;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Only halves stored as keys can match; the KeyCode field of an axis half is not
        /// considered.
        /// </summary>
        public override bool CompareKey(KeyCode key)
        {
            if(positiveButton && positiveKey == key || negativeButton && negativeKey == key)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The direction argument selects which half to test, and only an axis half with that name
        /// matches; its inverted flag is not compared.
        /// </summary>
        public override bool CompareAxis(string axisName, bool negativeAxis)
        {
            if(negativeAxis)
            {
                if(!negativeButton && negativeAxisName == axisName)
                {
                    return true;
                }
            }
            else
            {
                if(!positiveButton && positiveAxisName == axisName)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Binding that needs two bindings active at once; both parts must be non-null, since Check and
    /// the Compare methods call them without testing.
    /// </summary>
    public class CombinationInput : InputKey
    {
        InputKey key1, key2;

        public CombinationInput(InputKey key1, InputKey key2)
        {
            this.key1 = key1;
            this.key2 = key2;
        }

        /// <summary>
        /// Returns the smaller reading. Example: two buttons give 1 only while both are held, since
        /// min(1, 0) is 0; with axes the weaker reading wins.
        /// </summary>
        public override float Check()
        {
            return Mathf.Min(key1.Check(), key2.Check());
        }

        public static CombinationInput Parse(object o)
        {
            if (o == null)
            {
                return null;
            }
            try
            {
                if (o is CombinationInput)
                {
                    return (CombinationInput)o;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Matches when either part uses the axis direction; CompareKey below works the same way
        /// for keys.
        /// </summary>
        public override bool CompareAxis(string axisName, bool negativeAxis)
        {
            if(key1.CompareAxis(axisName, negativeAxis) ||  key2.CompareAxis(axisName, negativeAxis))
            {
                return true;
            }
            return false;
        }

        public override bool CompareKey(KeyCode key)
        {
            if (key1.CompareKey(key) || key2.CompareKey(key))
            {
                return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Formatting and logging helpers; TwoPlace formats the remap readout values.
    /// </summary>
    public static class IDCodeManager
    {
        /// <summary>
        /// Formats with at most two decimals and no trailing zeros, using the current culture's
        /// decimal separator. Example: 0.456 gives "0.46" and -1 gives "-1".
        /// </summary>
        public static string TwoPlace(float bleh)
        {
            return string.Format("{0:0.##}", bleh);
        }

        /// <summary>
        /// Logs the description followed by the array's length and each element as "[i] = value",
        /// comma separated with none after the last; an empty array logs only the header. Example:
        /// ("x", {"a", "b"}) logs "x, string array error, length = 2: [0] = a, [1] = b".
        /// </summary>
        public static void DebugStringArray(string sourceDescription, string[] array)
        {
            sourceDescription += ", string array error, length = " + array.Length + ": ";
            for (int i = 0; i < array.Length; i++)
            {
                if (i < array.Length - 1)
                {
                    sourceDescription += "[" + i + "] = " + array[i] + ", ";
                }
                else
                {
                    sourceDescription += "[" + i + "] = " + array[i];
                }
            }
            Debug.Log(sourceDescription);
        }
    }
}
