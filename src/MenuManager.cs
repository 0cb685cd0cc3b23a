/*
 * Runs the game's menu state and the input customization screen as one static service. It tracks
 * which single menu header has control, shows or hides that header's UI objects and highlight,
 * slows game time for the main menu, and moves between the crafting, alchemy, inventory, stats,
 * journal and map tabs. InitializeMenuManager must run once before anything else, because it
 * builds the rebinding rows whose button arrays every later text, focus and enable call indexes
 * into. Global input rows skip entry 0 of InputManager.AllGlobalInputs, so a global button's array
 * slot is always its key ID minus one. It also lays out the controller remap panel and keeps the
 * stat tooltip inside the menu window.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All state lives in static fields, so the whole process shares one menu context, and every method
/// reads and writes the same currentMenuOpen value.
/// </summary>
public static class MenuManager {
    /// <summary>
    /// Names the menu that currently owns input; None means gameplay has control. Only Crafting
    /// through Map are stored in lastMenuOpen and take part in tab cycling. MainMenu, Dialogue,
    /// Chat and Other are entered and left through their own open and close methods.
    /// </summary>
    public enum MenuHeader { None, Crafting, Alchemy, Inventory, Stats, Journal, Map, MainMenu, Dialogue, Chat, Other };
    /// <summary>
    /// True while any menu holds input. Only SetMenuOpen writes it, so InputManager's input checks
    /// are reset only when it changes from false to true.
    /// </summary>
    public static bool MenuOpen { get; private set; }
    /// <summary>
    /// Records which menu an Open call asked for when CloseCurrentMenuHeader refused to close the
    /// current header.
    /// </summary>
    private enum NextAction { None, Crafting, Alchemy, Inventory, Stats, Journal, Map, OpenStatsTab, OpenJournalTab };
    /// <summary>
    /// Set by InitializeMenuManager. Each Activate method tests it with its implicit bool check
    /// before cancelling inputs, so opening a menu while it is unset skips the cancel and still
    /// opens.
    /// </summary>
    private static ExamplePlayer myPlayer = null;
    /// <summary>
    /// Set together with currentMenuOpen = MainMenu. The Open and Tab methods check it and refuse
    /// to switch headers while the main menu is up.
    /// </summary>
    private static bool mainMenuOpen = false;
    /// <summary>
    /// True while the customization screen stands in for the main menu. CloseCurrentMenuHeader
    /// reads it to back out to the main menu instead of closing everything.
    /// </summary>
    private static bool customizeMenu = false; //Same as main menu then
    /// <summary>
    /// Guards CloseStatDetails, so the tooltip's child elements are destroyed once for each
    /// OpenLevelDetails.
    /// </summary>
    private static bool statTooltipOpen = false;

    /// <summary>
    /// One CustomizeButton per rebindable input, filled by SetupCustomizeMenu and null until then.
    /// The global array is one shorter than InputManager.AllGlobalInputs because entry 0 gets no
    /// row, so global slot i shows input i + 1. The other three arrays match their input lists
    /// index for index.
    /// </summary>
    private static CustomizeButton[] allCustomGlobalButtons = null;
    private static CustomizeButton[] allCustomCharacterButtons = null;
    private static CustomizeButton[] allCustomFreeCamButtons = null;
    private static CustomizeButton[] allCustomRTSCamButtons = null;

    /// <summary>
    /// Captured during initialization so that header highlights and button tints can later be put
    /// back to their starting look.
    /// </summary>
    private static Color defaultHeaderColor;
    private static Color defaultCustomButtonColor;

    /// <summary>
    /// The last button passed to ButtonClick. It is deselected when the next click arrives, so at
    /// most one button stays selected through this path.
    /// </summary>
    private static ButtonUIHandler currentButton;
    /// <summary>
    /// currentMenuOpen is the header in control now. lastMenuOpen changes only when a tabbed menu
    /// is activated, and OpenLastMenu reopens that menu.
    /// </summary>
    private static MenuHeader currentMenuOpen = MenuHeader.None, lastMenuOpen = MenuHeader.None;
    private static NextAction nextActionAfterClose = NextAction.None;

    /// <summary>
    /// Resets menu state, hides the main menu, stores the player and builds the customization rows.
    /// The default colors are read after SetupCustomizeMenu has run, which works because setup
    /// calls UpdateInputButtonText with applyColor false and so never needs them. Call this before
    /// any method that touches the button arrays.
    /// </summary>
    public static void InitializeMenuManager(ExamplePlayer player) {
        currentMenuOpen = MenuHeader.None;
        lastMenuOpen = MenuHeader.None;
        // SetMenuOpen(false) clears MenuOpen only if it was true, so on a first start this line
        // changes nothing.
        SetMenuOpen(false);
        mainMenuOpen = false;
        UIManager.UI.mainMenu.SetActive(false);

        myPlayer = player;
        SetupCustomizeMenu();

        // Read from the template button and header. Clones made from the template with Instantiate
        // carry the same Image color, so this also serves as the default for every instantiated
        // row button.
        defaultCustomButtonColor = UIManager.UI.customizeButton.GetComponent<Image>().color;
        defaultHeaderColor = UIManager.UI.inventoryHeader.GetComponent<Image>().color;
    }


    /// <summary>
    /// Lays out the customization scroll content from top to bottom. It first works out the total
    /// content height. Positions are measured from the content's center, so they start near
    /// +height/2 and decrease. It places the fixed toggles, sliders and default/remap buttons, then
    /// instantiates a label and a CustomizeButton for each input in four sections: Global, Free
    /// Camera, RTS and Possession. currentPosHeight is the running center y of the next row. It
    /// must go down by the same amounts that containerHeight adds up, or rows fall outside the
    /// content.
    /// </summary>
    private static void SetupCustomizeMenu() {
        RectTransform buttonRect = UIManager.UI.customizeButton.GetComponent<RectTransform>();
        RectTransform scrollContainerRect = UIManager.UI.customScrollView.content;

        // Adds ten border gaps, the four toggle and slider heights, one button height per input
        // row plus 12 for headers, default buttons and blank gaps, and item spacing between rows,
        // then removes two button heights and one spacing. Example with 3 character, 4 global, 2
        // free camera and 2 RTS inputs: 12 + 3 + 3 + 2 + 2 = 22 button heights and 3 + 3 + 2 + 2 -
        // 1 + 5 = 14 spacings, which drop to 20 and 13 after the subtraction.
        float containerHeight = UIManager.UI.borderSpacing * 10 + UIManager.UI.toggleSprintToggle.sizeDelta.y + UIManager.UI.invertYToggle.sizeDelta.y + UIManager.UI.horzSens.sizeDelta.y + UIManager.UI.vertSens.sizeDelta.y
                                + buttonRect.sizeDelta.y * (12 + InputManager.AllCharacterInputs.Length + InputManager.AllGlobalInputs.Length - 1 + InputManager.AllFreeCamInputs.Length + InputManager.AllRTSCamInputs.Length) + UIManager.UI.itemSpacing * (InputManager.AllCharacterInputs.Length + InputManager.AllGlobalInputs.Length - 1 + InputManager.AllFreeCamInputs.Length + InputManager.AllRTSCamInputs.Length - 1 + 5)
                                - buttonRect.sizeDelta.y * 2 - UIManager.UI.itemSpacing;

        // The content's anchored y runs from +containerHeight/2 at its top. The first row's center
        // sits two border gaps and half a toggle height below that edge.
        float currentPosHeight = containerHeight * 0.5f - UIManager.UI.borderSpacing * 2 - UIManager.UI.invertYToggle.sizeDelta.y * 0.5f;
        // Places a button-sized element so its right edge is one border gap left of the content's
        // center. The first two terms move from the content pivot to its center, and the last term
        // converts from the element's edge to its pivot. Example: width 600, pivot 0.5, border 10,
        // button width 200 with pivot 0.5 gives -300 + 300 - 10 - 100 = -110.
        float leftSideX = scrollContainerRect.sizeDelta.x * (0 - scrollContainerRect.pivot.x) + scrollContainerRect.sizeDelta.x * (0.5f) - UIManager.UI.borderSpacing - buttonRect.sizeDelta.x * (1 - buttonRect.pivot.x);
        // Mirror of leftSideX: the element's left edge sits one border gap right of center. With
        // the same numbers the result is 0 + 10 + 100 = 110.
        float rightSideX = scrollContainerRect.sizeDelta.x * (0 - scrollContainerRect.pivot.x) + scrollContainerRect.sizeDelta.x * (0.5f) + UIManager.UI.borderSpacing + buttonRect.sizeDelta.x * (buttonRect.pivot.x);


        // Resizes the content before anything is placed, so the scroll range matches the layout
        // computed above.
        UIManager.UI.customScrollView.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, containerHeight);

        // The sprint and walk toggles share one row. Only y is changed, so each keeps the x set in
        // the scene.
        UIManager.UI.toggleSprintToggle.anchoredPosition = new Vector2(UIManager.UI.toggleSprintToggle.anchoredPosition.x, currentPosHeight);
        UIManager.UI.toggleWalkToggle.anchoredPosition = new Vector2(UIManager.UI.toggleWalkToggle.anchoredPosition.x, currentPosHeight);
        // Each step moves down by half the current row, one gap and half the next row, so the
        // edges of consecutive rows are exactly one gap apart.
        currentPosHeight -= UIManager.UI.toggleSprintToggle.sizeDelta.y * 0.5f + UIManager.UI.borderSpacing + UIManager.UI.invertYToggle.sizeDelta.y * 0.5f;
        UIManager.UI.invertYToggle.anchoredPosition = new Vector2(UIManager.UI.invertYToggle.anchoredPosition.x, currentPosHeight);
        UIManager.UI.matchSensitivitiesToggle.anchoredPosition = new Vector2(UIManager.UI.matchSensitivitiesToggle.anchoredPosition.x, currentPosHeight);
        currentPosHeight -= UIManager.UI.invertYToggle.sizeDelta.y * 0.5f + UIManager.UI.borderSpacing + UIManager.UI.horzSens.sizeDelta.y * 0.5f;
        UIManager.UI.horzSens.anchoredPosition = new Vector2(UIManager.UI.horzSens.anchoredPosition.x, currentPosHeight);
        currentPosHeight -= UIManager.UI.horzSens.sizeDelta.y * 0.5f + UIManager.UI.borderSpacing + UIManager.UI.vertSens.sizeDelta.y * 0.5f;
        UIManager.UI.vertSens.anchoredPosition = new Vector2(UIManager.UI.vertSens.anchoredPosition.x, currentPosHeight);

        // Two gaps instead of one set the button block apart from the sliders.
        currentPosHeight -= UIManager.UI.vertSens.sizeDelta.y * 0.5f + UIManager.UI.borderSpacing * 2 + buttonRect.sizeDelta.y * 0.5f;
        UIManager.UI.defaultKeyboard.GetComponent<RectTransform>().anchoredPosition = new Vector2(UIManager.UI.defaultKeyboard.GetComponent<RectTransform>().anchoredPosition.x, currentPosHeight);
        UIManager.UI.defaultController.GetComponent<RectTransform>().anchoredPosition = new Vector2(UIManager.UI.defaultController.GetComponent<RectTransform>().anchoredPosition.x, currentPosHeight);
        // The keyboard/controller default buttons and the mapping/remap buttons form two rows, one
        // gap apart.
        currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.borderSpacing;

        UIManager.UI.defaultMapping.GetComponent<RectTransform>().anchoredPosition = new Vector2(UIManager.UI.defaultMapping.GetComponent<RectTransform>().anchoredPosition.x, currentPosHeight);
        UIManager.UI.remapController.GetComponent<RectTransform>().anchoredPosition = new Vector2(UIManager.UI.remapController.GetComponent<RectTransform>().anchoredPosition.x, currentPosHeight);
        // Two button heights of blank space come before the first section header.
        currentPosHeight -= buttonRect.sizeDelta.y * 2;

        // Section headers are clones of the label template, made larger, widened to 200 and
        // centered at x 0, parented with worldPositionStays false so they take the content's local
        // space.
        Text sectionText = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
        sectionText.transform.SetParent(UIManager.UI.customScrollView.content, false);
        sectionText.fontSize = 26;
        sectionText.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        sectionText.alignment = TextAnchor.MiddleCenter;
        sectionText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentPosHeight);
        sectionText.text = "Global Inputs";
        // Every row, headers included, takes one button height plus item spacing.
        currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;

        // Sized from InputManager's lists at this moment. Global gets Length - 1 slots because
        // input 0 gets no row in the loop below.
        allCustomCharacterButtons = new CustomizeButton[InputManager.AllCharacterInputs.Length];
        allCustomGlobalButtons = new CustomizeButton[InputManager.AllGlobalInputs.Length - 1];
        allCustomFreeCamButtons = new CustomizeButton[InputManager.AllFreeCamInputs.Length];
        allCustomRTSCamButtons = new CustomizeButton[InputManager.AllRTSCamInputs.Length];

        // Walks global inputs 1 through Length - 1. Slot i is filled from input i + 1, and the
        // button is given i + 1 so that its callbacks report the real input ID.
        for (int i = 0; i < allCustomGlobalButtons.Length; i++) {
            Text inputText = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
            inputText.transform.SetParent(UIManager.UI.customScrollView.content, false);
            inputText.GetComponent<RectTransform>().anchoredPosition = new Vector2(leftSideX, currentPosHeight);
            inputText.text = InputManager.AllGlobalInputs[i + 1].displayName;

            CustomizeButton butt = GameObject.Instantiate(UIManager.UI.customizeButton).GetComponent<CustomizeButton>();
            allCustomGlobalButtons[i] = butt;
            butt.transform.SetParent(UIManager.UI.customScrollView.content, false);
            butt.GetComponent<RectTransform>().anchoredPosition = new Vector2(rightSideX, currentPosHeight);
            // The ID passed to Initialize is the InputManager index, not the array slot. For
            // Global the two differ by one.
            butt.Initialize(InputManager.InputType.Global, i + 1, true);
            // applyColor is false because InitializeMenuManager reads defaultCustomButtonColor
            // only after this setup returns.
            UpdateInputButtonText(butt, InputManager.AllGlobalInputs[i + 1], false, true, Color.clear);

            currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;
        }
        // One extra button height of blank space separates this section from the next header.
        currentPosHeight -= buttonRect.sizeDelta.y;

        Text section2Text = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
        section2Text.transform.SetParent(UIManager.UI.customScrollView.content, false);
        section2Text.fontSize = 26;
        section2Text.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        section2Text.alignment = TextAnchor.MiddleCenter;
        section2Text.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentPosHeight);
        section2Text.text = "Free Camera Inputs";
        currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;

        // Free camera inputs skip no entry, so the array slot and the key ID are the same i.
        for (int i = 0; i < allCustomFreeCamButtons.Length; i++) {
            Text inputText = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
            inputText.transform.SetParent(UIManager.UI.customScrollView.content, false);
            inputText.GetComponent<RectTransform>().anchoredPosition = new Vector2(leftSideX, currentPosHeight);
            inputText.text = InputManager.AllFreeCamInputs[i].displayName;

            CustomizeButton butt = GameObject.Instantiate(UIManager.UI.customizeButton).GetComponent<CustomizeButton>();
            allCustomFreeCamButtons[i] = butt;
            butt.transform.SetParent(UIManager.UI.customScrollView.content, false);
            butt.GetComponent<RectTransform>().anchoredPosition = new Vector2(rightSideX, currentPosHeight);
            butt.Initialize(InputManager.InputType.FreeCam, i, true);
            UpdateInputButtonText(butt, InputManager.AllFreeCamInputs[i], false, true, Color.clear);

            currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;
        }
        currentPosHeight -= buttonRect.sizeDelta.y;

        Text section3Text = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
        section3Text.transform.SetParent(UIManager.UI.customScrollView.content, false);
        section3Text.fontSize = 26;
        section3Text.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        section3Text.alignment = TextAnchor.MiddleCenter;
        section3Text.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentPosHeight);
        section3Text.text = "RTS Inputs";
        currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;

        // RTS rows follow the same pattern, with slot and key ID equal.
        for (int i = 0; i < allCustomRTSCamButtons.Length; i++) {
            Text inputText = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
            inputText.transform.SetParent(UIManager.UI.customScrollView.content, false);
            inputText.GetComponent<RectTransform>().anchoredPosition = new Vector2(leftSideX, currentPosHeight);
            inputText.text = InputManager.AllRTSCamInputs[i].displayName;

            CustomizeButton butt = GameObject.Instantiate(UIManager.UI.customizeButton).GetComponent<CustomizeButton>();
            allCustomRTSCamButtons[i] = butt;
            butt.transform.SetParent(UIManager.UI.customScrollView.content, false);
            butt.GetComponent<RectTransform>().anchoredPosition = new Vector2(rightSideX, currentPosHeight);
            butt.Initialize(InputManager.InputType.RTSCam, i, true);
            UpdateInputButtonText(butt, InputManager.AllRTSCamInputs[i], false, true, Color.clear);

            currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;
        }
        currentPosHeight -= buttonRect.sizeDelta.y;

        Text section4Text = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
        section4Text.transform.SetParent(UIManager.UI.customScrollView.content, false);
        section4Text.fontSize = 26;
        section4Text.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        section4Text.alignment = TextAnchor.MiddleCenter;
        section4Text.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentPosHeight);
        section4Text.text = "Possession Inputs";
        currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;

        // Possession rows come from the character input list and form the last section, so no
        // blank gap follows the loop.
        for (int i = 0; i < allCustomCharacterButtons.Length; i++) {
            Text inputText = GameObject.Instantiate(UIManager.UI.customizeText).GetComponent<Text>();
            inputText.transform.SetParent(UIManager.UI.customScrollView.content, false);
            inputText.GetComponent<RectTransform>().anchoredPosition = new Vector2(leftSideX, currentPosHeight);
            inputText.text = InputManager.AllCharacterInputs[i].displayName;

            CustomizeButton butt = GameObject.Instantiate(UIManager.UI.customizeButton).GetComponent<CustomizeButton>();
            allCustomCharacterButtons[i] = butt;
            butt.transform.SetParent(UIManager.UI.customScrollView.content, false);
            butt.GetComponent<RectTransform>().anchoredPosition = new Vector2(rightSideX, currentPosHeight);
            butt.Initialize(InputManager.InputType.Character, i, true);
            UpdateInputButtonText(butt, InputManager.AllCharacterInputs[i], false, true, Color.clear);
            currentPosHeight -= buttonRect.sizeDelta.y + UIManager.UI.itemSpacing;
        }
    }

    /// <summary>
    /// Scrolls the customization list so the given row is in view. fullScrollAmount is how far the
    /// content can travel inside the viewport. A row's anchored y runs from +height/2 at the top,
    /// so (full/2 - y)/full is its fraction down the range, and 1 minus that is the normalized
    /// position, where 1 is the top. Example: content 1000, viewport 400, full 600; a row at y 300
    /// gives 1, the top, and a row at y -300 gives 1 - 600/600 = 0, the bottom.
    /// </summary>
    public static void FocusCustomScrollViewOnButton(InputManager.InputType inputType, int index) {
        float newScrollPosition = 0;
        float fullScrollAmount = UIManager.UI.customScrollView.content.sizeDelta.y - UIManager.UI.customScrollView.GetComponent<RectTransform>().sizeDelta.y; //The distance between top and bottom

        switch (inputType) {
            case InputManager.InputType.Global:
                // Global buttons sit one slot below their key ID, hence index - 1. The callers
                // pass the input ID, not the slot.
                newScrollPosition = Mathf.Clamp(1f - (fullScrollAmount * 0.5f - allCustomGlobalButtons[index - 1].GetComponent<RectTransform>().anchoredPosition.y) / fullScrollAmount, 0, 1);
                break;
            case InputManager.InputType.Character:
                newScrollPosition = Mathf.Clamp(1f - (fullScrollAmount * 0.5f - allCustomCharacterButtons[index].GetComponent<RectTransform>().anchoredPosition.y) / fullScrollAmount, 0, 1);
                break;
            case InputManager.InputType.FreeCam:
                newScrollPosition = Mathf.Clamp(1f - (fullScrollAmount * 0.5f - allCustomFreeCamButtons[index].GetComponent<RectTransform>().anchoredPosition.y) / fullScrollAmount, 0, 1);
                break;
            case InputManager.InputType.RTSCam:
                newScrollPosition = Mathf.Clamp(1f - (fullScrollAmount * 0.5f - allCustomRTSCamButtons[index].GetComponent<RectTransform>().anchoredPosition.y) / fullScrollAmount, 0, 1);
                break;
            // Movement and unknown types leave newScrollPosition at 0, which the assignment below
            // turns into a scroll to the bottom.
            case InputManager.InputType.Movement:
                break;
            default:
                Debug.Log("Error: Custom button type is null?");
                break;
        }

        UIManager.UI.customScrollView.verticalNormalizedPosition = newScrollPosition;
    }

    /// <summary>
    /// Re-reads every row's bindings from InputManager and resets each button to the captured
    /// default color, since applyColor and defaultColor are both true. Global rows use the same i +
    /// 1 offset as SetupCustomizeMenu.
    /// </summary>
    public static void UpdateAllInputText() {
        for (int i = 0; i < allCustomCharacterButtons.Length; i++) {
            UpdateInputButtonText(allCustomCharacterButtons[i], InputManager.AllCharacterInputs[i], true, true, Color.clear);
        }
        for (int i = 0; i < allCustomGlobalButtons.Length; i++) {
            UpdateInputButtonText(allCustomGlobalButtons[i], InputManager.AllGlobalInputs[i + 1], true, true, Color.clear);
        }
        for (int i = 0; i < allCustomFreeCamButtons.Length; i++) {
            UpdateInputButtonText(allCustomFreeCamButtons[i], InputManager.AllFreeCamInputs[i], true, true, Color.clear);
        }
        for (int i = 0; i < allCustomRTSCamButtons.Length; i++) {
            UpdateInputButtonText(allCustomRTSCamButtons[i], InputManager.AllRTSCamInputs[i], true, true, Color.clear);
        }
    }

    /// <summary>
    /// Refreshes a single row by key ID. Global IDs start at 1 and map to slot keyID - 1. The color
    /// arguments pass straight to UpdateInputButtonText, where color matters only when applyColor
    /// is true and defaultColor is false.
    /// </summary>
    public static void UpdateInputText(int keyID, InputManager.InputType inputType, bool applyColor, bool defaultColor, Color color) {
        switch (inputType) {
            case InputManager.InputType.Global:
                UpdateInputButtonText(allCustomGlobalButtons[keyID - 1], InputManager.AllGlobalInputs[keyID], applyColor, defaultColor, color);
                break;
            case InputManager.InputType.Character:
                UpdateInputButtonText(allCustomCharacterButtons[keyID], InputManager.AllCharacterInputs[keyID], applyColor, defaultColor, color);
                break;
            case InputManager.InputType.FreeCam:
                UpdateInputButtonText(allCustomFreeCamButtons[keyID], InputManager.AllFreeCamInputs[keyID], applyColor, defaultColor, color);
                break;
            case InputManager.InputType.RTSCam:
                UpdateInputButtonText(allCustomRTSCamButtons[keyID], InputManager.AllRTSCamInputs[keyID], applyColor, defaultColor, color);
                break;
            // Movement falls through to default and only logs, since no Movement row exists.
            case InputManager.InputType.Movement:
            default:
                Debug.Log("UpdateInputText called on a null inputType?");
                break;
        }
    }

    /// <summary>
    /// Writes the given text into one row instead of deriving it from the bound keys. When
    /// applyColor is true, the tint is the captured default color if defaultColor is true and red
    /// otherwise. Global IDs again map to slot keyID - 1.
    /// </summary>
    public static void SetInputText(int keyID, InputManager.InputType inputType, string text, bool applyColor, bool defaultColor, Color color) {
        switch (inputType) {
            case InputManager.InputType.Global:
                allCustomGlobalButtons[keyID - 1].SetText(text);
                if (applyColor) {
                    if (defaultColor) {
                        allCustomGlobalButtons[keyID - 1].SetColor(defaultCustomButtonColor);
                    } else {
                        allCustomGlobalButtons[keyID - 1].SetColor(Color.red);
                    }
                }
                break;
            case InputManager.InputType.Character:
                allCustomCharacterButtons[keyID].SetText(text);
                if (applyColor) {
                    if (defaultColor) {
                        allCustomCharacterButtons[keyID].SetColor(defaultCustomButtonColor);
                    } else {
                        allCustomCharacterButtons[keyID].SetColor(Color.red);
                    }
                }
                break;
            case InputManager.InputType.FreeCam:
                allCustomFreeCamButtons[keyID].SetText(text);
                if (applyColor) {
                    if (defaultColor) {
                        allCustomFreeCamButtons[keyID].SetColor(defaultCustomButtonColor);
                    } else {
                        allCustomFreeCamButtons[keyID].SetColor(Color.red);
                    }
                }
                break;
            case InputManager.InputType.RTSCam:
                allCustomRTSCamButtons[keyID].SetText(text);
                if (applyColor) {
                    if (defaultColor) {
                        allCustomRTSCamButtons[keyID].SetColor(defaultCustomButtonColor);
                    } else {
                        allCustomRTSCamButtons[keyID].SetColor(Color.red);
                    }
                }
                break;
            case InputManager.InputType.Movement:
            default:
                Debug.Log("UpdateInputText2 called on a null inputType?");
                break;
        }
    }

    /// <summary>
    /// Builds a row's label from the two bindings of one input. Each key string is tried first as a
    /// button and then as an axis. key1 takes the first position, so the label is "key1, key2",
    /// key1 alone, key2 alone, or empty when neither parses. Example: key1 parses as a button and
    /// key2 as an axis, so the text is the button name, a comma and space, then the axis name
    /// resolved with its negative flag. Every branch applies the same color rule: nothing unless
    /// applyColor, then the captured default or the given color.
    /// </summary>
    public static void UpdateInputButtonText(CustomizeButton button, InputManager.InputClass userInput, bool applyColor, bool defaultColor, Color color) {
        // Button parsing is checked before axis parsing for both keys, so a string that parses as
        // both is always shown as a button name.
        if (InputManager.InputButton.Parse(userInput.key1) != null) { //key1 is assigned
            if (InputManager.InputButton.Parse(userInput.key2) != null) {
                button.SetText(InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key1).key) + ", "
                              + InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key2).key));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            } else if (InputManager.InputNameAxis.Parse(userInput.key2) != null) {
                button.SetText(InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key1).key) + ", "
                              + InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key2).axisName, InputManager.InputNameAxis.Parse(userInput.key2).negativeAxis));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            } else {
                // Reached when key1 is a button and key2 parses as neither kind, so only key1 is
                // shown.
                button.SetText(InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key1).key));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            }
        } else if (InputManager.InputNameAxis.Parse(userInput.key1) != null) {
            if (InputManager.InputButton.Parse(userInput.key2) != null) {
                button.SetText(InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key1).axisName, InputManager.InputNameAxis.Parse(userInput.key1).negativeAxis) + ", "
                              + InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key2).key));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            } else if (InputManager.InputNameAxis.Parse(userInput.key2) != null) {
                button.SetText(InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key1).axisName, InputManager.InputNameAxis.Parse(userInput.key1).negativeAxis) + ", "
                              + InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key2).axisName, InputManager.InputNameAxis.Parse(userInput.key2).negativeAxis));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            } else {
                // Reached when key1 is an axis and key2 parses as neither kind.
                button.SetText(InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key1).axisName, InputManager.InputNameAxis.Parse(userInput.key1).negativeAxis));
                if (applyColor) {
                    if (defaultColor) {
                        button.SetColor(defaultCustomButtonColor);
                    } else {
                        button.SetColor(color);
                    }
                }
            }
        } else if (InputManager.InputButton.Parse(userInput.key2) != null) { //Only key2 is assigned
            button.SetText(InputManager.GetInputName(InputManager.InputButton.Parse(userInput.key2).key));
            if (applyColor) {
                if (defaultColor) {
                    button.SetColor(defaultCustomButtonColor);
                } else {
                    button.SetColor(color);
                }
            }
        } else if (InputManager.InputNameAxis.Parse(userInput.key2) != null) {
            button.SetText(InputManager.GetInputName(InputManager.InputNameAxis.Parse(userInput.key2).axisName, InputManager.InputNameAxis.Parse(userInput.key2).negativeAxis));
            if (applyColor) {
                if (defaultColor) {
                    button.SetColor(defaultCustomButtonColor);
                } else {
                    button.SetColor(color);
                }
            }
        } else { //Neither key is assigned
            // An unbound input shows empty text, not a placeholder, and its button is still
            // recolored by the same rule.
            button.SetText("");
            if (applyColor) {
                if (defaultColor) {
                    button.SetColor(defaultCustomButtonColor);
                } else {
                    button.SetColor(color);
                }
            }
        }
    }

    /// <summary>
    /// Sets every button in all four arrays to the given state. Both branches do the same work with
    /// a literal flag, so the result is the same as calling SetEnabled(enable) on each button. It
    /// reads each array's Length, so it cannot run before SetupCustomizeMenu has filled them.
    /// </summary>
    public static void SetEnabledAllCustomInputButtons(bool enable) {
        if (enable) {
            for (int i = 0; i < allCustomGlobalButtons.Length; i++) {
                allCustomGlobalButtons[i].SetEnabled(true);
            }
            for (int i = 0; i < allCustomCharacterButtons.Length; i++) {
                allCustomCharacterButtons[i].SetEnabled(true);
            }
            for (int i = 0; i < allCustomFreeCamButtons.Length; i++) {
                allCustomFreeCamButtons[i].SetEnabled(true);
            }
            for (int i = 0; i < allCustomRTSCamButtons.Length; i++) {
                allCustomRTSCamButtons[i].SetEnabled(true);
            }
        } else {
            for (int i = 0; i < allCustomGlobalButtons.Length; i++) {
                allCustomGlobalButtons[i].SetEnabled(false);
            }
            for (int i = 0; i < allCustomCharacterButtons.Length; i++) {
                allCustomCharacterButtons[i].SetEnabled(false);
            }
            for (int i = 0; i < allCustomFreeCamButtons.Length; i++) {
                allCustomFreeCamButtons[i].SetEnabled(false);
            }
            for (int i = 0; i < allCustomRTSCamButtons.Length; i++) {
                allCustomRTSCamButtons[i].SetEnabled(false);
            }
        }
    }

    /// <summary>
    /// Asks InputManager to begin controller remapping unless it already is, then checks the flag
    /// again, because the start may not take effect. Only when remapping is active does it swap the
    /// scroll view for the remap panel and title the panel by controller type.
    /// </summary>
    public static void StartRemap() {
        if (!InputManager.remappingController) { //InputManager might have already called StartRemap itself
            InputManager.StartRemap();
        }
        // Checking the flag again means that if remapping did not start, the customization list
        // stays visible and the remap panel stays hidden.
        if (InputManager.remappingController) {
            UIManager.UI.customScrollView.gameObject.SetActive(false);
            UIManager.UI.remapParent.SetActive(true);
            // The title follows InputManager.remapType. Any value outside the three named cases
            // gets the generic "Other Controller" title.
            switch (InputManager.remapType) {
                case InputManager.ControllerName.Xbone:
                    UIManager.UI.remapHeader.text = "Remapping XBox One Controller";
                    break;
                case InputManager.ControllerName.PS4:
                    UIManager.UI.remapHeader.text = "Remapping DualShock 4 Controller";
                    break;
                case InputManager.ControllerName.SwitchPro:
                    UIManager.UI.remapHeader.text = "Remapping Switch Pro Controller";
                    break;
                default:
                    UIManager.UI.remapHeader.text = "Remapping Other Controller";
                    break;
            }
        }
    }

    /// <summary>
    /// Replaces the remap prompt with the instruction for the current step.
    /// </summary>
    public static void SetRemapPrompt(string prompt) {
        UIManager.UI.remapPrompt.text = prompt;
    }

    /// <summary>
    /// Lists the given controller names one per line under a fixed heading, or a "&lt;None&gt;"
    /// line for an empty array, then lays out the remap area below the header. The list's
    /// ContentSizeFitter is updated first so its sizeDelta reflects the new line count before that
    /// height is used for positions. Without it, the list and panel would be placed using the
    /// previous height.
    /// </summary>
    public static void UpdateRemapControllers(string[] conArray) {
        UIManager.UI.controllerList.text = "Detected Controllers:";
        if (conArray.Length != 0) {
            for (int i = 0; i < conArray.Length; i++) {
                UIManager.UI.controllerList.text += "\n" + conArray[i];
            }
        } else {
            UIManager.UI.controllerList.text += "\n<None>";
        }

        RectTransform controllerList = UIManager.UI.controllerList.GetComponent<RectTransform>();
        RectTransform parentHeader = UIManager.UI.remapParent.GetComponent<RectTransform>();
        RectTransform windowParent = UIManager.UI.customInputMenu.GetComponent<RectTransform>();
        RectTransform header = UIManager.UI.remapHeader.GetComponent<RectTransform>();
        UIManager.UI.controllerList.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        // Centers the list horizontally on the header's center, converting through both pivots,
        // and puts the list's top edge 25 units below the header's bottom edge. Example with every
        // pivot 0.5, header at y 200 and 40 tall, list 100 tall: 200 - 20 - 25 - 50 = 105 is the
        // list's center y.
        controllerList.anchoredPosition = new Vector2(header.anchoredPosition.x + header.sizeDelta.x * (0.5f - header.pivot.x) + controllerList.sizeDelta.x * (0.5f - controllerList.pivot.x),
                                                      header.anchoredPosition.y - header.pivot.y * header.sizeDelta.y - 25
                                                      - controllerList.sizeDelta.y * (1 - controllerList.pivot.y));

        // The feedback panel sits between the controller list and the prompt, so it is sized and
        // placed from both of them.
        RectTransform remapPanel = UIManager.UI.remapFeedback.GetComponent<RectTransform>();
        RectTransform remapTitle = UIManager.UI.remapPrompt.GetComponent<RectTransform>();
        // Height is the distance from the list's bottom edge to the prompt's top edge, minus 50
        // units for a 25-unit gap at each end. Example: list center 105 and 100 tall gives a
        // bottom edge of 55; prompt center -300 and 40 tall gives a top edge of -280; the height
        // is 55 + 280 - 50 = 285.
        remapPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (controllerList.anchoredPosition.y) - (remapTitle.anchoredPosition.y) - (50 + controllerList.sizeDelta.y * (controllerList.pivot.y) + remapTitle.sizeDelta.y * (1 - remapTitle.pivot.y)));
        // Places the panel 25 units below the list's bottom edge, horizontally centered on the
        // header like the list.
        remapPanel.anchoredPosition = new Vector2(header.anchoredPosition.x + header.sizeDelta.x * (0.5f - header.pivot.x) + remapPanel.sizeDelta.x * (0.5f - remapPanel.pivot.x),
                                                  controllerList.anchoredPosition.y - controllerList.sizeDelta.y * (controllerList.pivot.y) - 25
                                                  - remapPanel.sizeDelta.y * (1 - remapPanel.pivot.y));
    }

    /// <summary>
    /// Shows the heading with a "&lt;None&gt;" reading, as when no input is detected.
    /// </summary>
    public static void UpdateRemapText() {
        UIManager.UI.remapFeedback.text = "Current Input Readings:\n<None>";
    }

    /// <summary>
    /// Replaces the whole feedback text with the given message, heading included.
    /// </summary>
    public static void UpdateRemapText(string error) {
        UIManager.UI.remapFeedback.text = error;
    }

    /// <summary>
    /// Appends each entry right after the heading with no separator, so any line breaks between
    /// readings must come from the strings themselves.
    /// </summary>
    public static void UpdateRemapText(string[] axisNames) {
        UIManager.UI.remapFeedback.text = "Current Input Readings:";
        for (int i = 0; i < axisNames.Length; i++) {
            UIManager.UI.remapFeedback.text += axisNames[i];
        }
    }

    /// <summary>
    /// Reverses the panel swap made by StartRemap. It does not change InputManager's remapping
    /// state.
    /// </summary>
    public static void EndRemap() {
        UIManager.UI.remapParent.SetActive(false);
        UIManager.UI.customScrollView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the handle to the visible fraction, 1 / numberOfPages, but never smaller than the bar's
    /// thickness over its length, which keeps the handle at least square. The shorter side of the
    /// rect is taken as the thickness, so the same code works for vertical and horizontal bars.
    /// Example: a 20 by 400 bar with 50 pages gives max(0.02, 0.05) = 0.05.
    /// </summary>
    public static void SetScrollbarHandleSize(ref Scrollbar scrollbar, float numberOfPages) {
        RectTransform rect = scrollbar.GetComponent<RectTransform>();

        if (rect.sizeDelta.x < rect.sizeDelta.y) {
            scrollbar.size = Mathf.Max(1f / numberOfPages, rect.sizeDelta.x / rect.sizeDelta.y);
        } else {
            scrollbar.size = Mathf.Max(1f / numberOfPages, rect.sizeDelta.y / rect.sizeDelta.x);
        }
    }

    /// <summary>
    /// Same rule, with the page count derived as totalItems / itemsPerPage. Example: 30 items at 10
    /// per page gives 3 pages and a handle of at least one third.
    /// </summary>
    public static void SetScrollbarHandleSize(ref Scrollbar scrollbar, float itemsPerPage, float totalItems) {
        float numberOfPages = totalItems / itemsPerPage;
        RectTransform rect = scrollbar.GetComponent<RectTransform>();

        if (rect.sizeDelta.x < rect.sizeDelta.y) {
            scrollbar.size = Mathf.Max(1f / numberOfPages, rect.sizeDelta.x / rect.sizeDelta.y);
        } else {
            scrollbar.size = Mathf.Max(1f / numberOfPages, rect.sizeDelta.y / rect.sizeDelta.x);
        }
    }

    /// <summary>
    /// Turns a selected index into a scrollbar value so the selected item is the last one visible.
    /// The first visible index is startIndex + 1 - itemsPerPage, floored at 0, divided by the
    /// number of scroll positions. Example: 10 per page, 30 items, index 14 gives (14 + 1 - 10) /
    /// 20 = 0.25; any index up to 9 gives 0.
    /// </summary>
    public static float GetScrollbarValue(float startIndex, float itemsPerPage, float totalItems) {
        startIndex = Mathf.Max(startIndex + 1 - itemsPerPage, 0);
        return (startIndex / (totalItems - itemsPerPage));
    }


    /// <summary>
    /// Changes MenuOpen only on a real change. Opening also resets InputManager's character, free
    /// camera and RTS input checks. Calling it with the current state does nothing, so repeated
    /// opens do not reset those checks again.
    /// </summary>
    private static void SetMenuOpen(bool state) {
        if (state && !MenuOpen) {
            MenuOpen = true;
            InputManager.ResetCharacterInputChecks();
            InputManager.ResetFreeCamInputChecks();
            InputManager.ResetRTSCamInputChecks();
        } else if (MenuOpen && !state) {
            MenuOpen = false;
        }
    }

    /// <summary>
    /// Serves as the menu/back key. If any menu is open it asks the current header to close; for
    /// the main menu itself, that closes it or backs out of customization. Otherwise it opens the
    /// main menu. When the header refuses to close, the stored next action is cleared rather than
    /// queued.
    /// </summary>
    public static void OpenMainMenu() {
        if (MenuOpen) {
            if (!(CloseCurrentMenuHeader())) {
                nextActionAfterClose = NextAction.None; //No action to open
            }
        } else {
            ActivateMainMenu();
        }
    }

    /// <summary>
    /// Slows game time to 5% rather than stopping it, cancels the player's inputs, marks the menu
    /// open and shows the main menu object. currentMenuOpen is set before SetMenuOpen, like the
    /// Dialogue and Chat openers.
    /// </summary>
    private static void ActivateMainMenu() {
        Time.timeScale = 0.05f;
        currentMenuOpen = MenuHeader.MainMenu;
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        mainMenuOpen = true;
        UIManager.UI.mainMenu.SetActive(true);
    }

    /// <summary>
    /// Sets time scale back to 1 whatever it was before the main menu opened, then clears the
    /// header and hides the menu.
    /// </summary>
    public static void CloseMainMenu() {
        Time.timeScale = 1f;
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        mainMenuOpen = false;
        UIManager.UI.mainMenu.SetActive(false);
    }

    /// <summary>
    /// Swaps the main menu for the customization screen while currentMenuOpen stays MainMenu;
    /// customizeMenu is the only record that customization is showing. When a controller is
    /// connected, InputManager sets its default controller values as the screen opens.
    /// </summary>
    public static void OpenCustomizeMenu() {
        customizeMenu = true;
        UIManager.UI.mainMenu.SetActive(false);
        UIManager.UI.customInputMenu.SetActive(true);
        if (InputManager.controllerConnected) {
            InputManager.SetDefaultControllerInputValues();
        }
    }

    /// <summary>
    /// Cancels any remap in progress first, then clears the flag, lets InputManager close its side
    /// and shows the main menu again. When reached through CloseCurrentMenuHeader,
    /// InputManager.CloseCustomizeMenu has already been called once there to decide whether closing
    /// is allowed, and is called again here.
    /// </summary>
    public static void CloseCustomizeMenu() {
        if (InputManager.remappingController) {
            InputManager.CancelRemap(); //Aborting it isn't preferable because it might overwrite one of the inputs with all of the rest of the unassigned inputs.
        }
        customizeMenu = false;
        InputManager.CloseCustomizeMenu();
        UIManager.UI.customInputMenu.SetActive(false);
        UIManager.UI.mainMenu.SetActive(true);
    }

    //Returns whether a menu is closeable right now
    //All new header openings should call this. And add in what the new header is next
    public static bool CloseCurrentMenuHeader() {
        // Returns whether the current header was closed or may be replaced; every Open and Tab
        // method depends on this answer. Tabbed headers are closed and return true. Dialogue and
        // Chat return true but change no state. Other and None return false, so nothing can
        // replace them through this path.
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                CloseCrafting();
                return true;
            case MenuHeader.Alchemy:
                CloseAlchemy();
                return true;
            case MenuHeader.Inventory:
                //return if you can close inventory here
                if (CloseInventory()) {//Sorting
                    return true;
                } else {
                    return false;
                }
            case MenuHeader.Stats:
                CloseStats();
                return true;
            case MenuHeader.Journal:
                CloseJournal();
                return true;
            case MenuHeader.Map:
                CloseMap();
                return true;
            case MenuHeader.MainMenu:
                // With customization showing, it backs out to the main menu only if
                // InputManager.CloseCustomizeMenu agrees, yet reports true either way. Otherwise
                // it closes the main menu and restores time scale.
                if (customizeMenu) {
                    if (InputManager.CloseCustomizeMenu()) {
                        CloseCustomizeMenu();
                    }
                } else {
                    CloseMainMenu(); //We dont do next action since it's not like you want it to go right back up
                }
                return true;
            case MenuHeader.Dialogue:
                return true;
            case MenuHeader.Chat:
                return true;
            case MenuHeader.Other:
                return false; //Currently no open header that should be closed
            default:
            case MenuHeader.None:
                return false;
        }
    }

    public static void OpenLastMenu() {
        // Reopens the last tabbed header through its toggle-style Open method. Before any tabbed
        // menu has been opened it falls back to inventory. Because the Open methods toggle,
        // calling this while that same header is open closes it.
        switch (lastMenuOpen) {
            case MenuHeader.None:
                OpenInventory(); //Default to inventory header being first
                break;
            case MenuHeader.Crafting:
                OpenCrafting();
                break;
            case MenuHeader.Alchemy:
                OpenAlchemy();
                break;
            case MenuHeader.Inventory:
                OpenInventory();
                break;
            case MenuHeader.Stats:
                OpenStats();
                break;
            case MenuHeader.Journal:
                OpenJournal();
                break;
            case MenuHeader.Map:
                OpenMap();
                break;
            default:
                OpenInventory(); //Default to inventory header being first
                break;
        }
    }
    //The following Open methods are to be used when an input open method is used
    public static void OpenCrafting() {
        // Toggle for a direct key press. If crafting is open it closes. If another header is open
        // it is closed and crafting opens; if that close is refused, the request goes into
        // nextActionAfterClose. Nothing happens while the main menu or dialogue is up. With no
        // menu open, crafting activates directly.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Crafting) {//Close it. Toggle
                    CloseCrafting();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateCraftingMenu();
                } else {
                    nextActionAfterClose = NextAction.Crafting;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Crafting) {
            ActivateCraftingMenu();
        }
    }

    //The following Open methods are to be used when a tabbed open method is used
    public static void OpenCraftingTab() {
        // Version used by tab buttons and tab cycling. Choosing the tab that is already open does
        // nothing instead of closing it, and Dialogue is not excluded here.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Crafting) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateCraftingMenu();
                } else {
                    nextActionAfterClose = NextAction.Crafting;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Crafting) {
            ActivateCraftingMenu();
        }
    }

    /// <summary>
    /// Shared by both entry points. It cancels player input, marks the menu open, records Crafting
    /// as both the current and last header, shows the window and crafting panel, and paints the
    /// header with its Button's pressed color to mark the active tab.
    /// </summary>
    private static void ActivateCraftingMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Crafting;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.craftingParent.SetActive(true);
        UIManager.UI.craftingHeader.GetComponent<Image>().color = UIManager.UI.craftingHeader.GetComponent<Button>().colors.pressedColor;
    }

    /// <summary>
    /// Undoes ActivateCraftingMenu and also hides the shared window, so switching tabs hides the
    /// window and shows it again between headers.
    /// </summary>
    public static void CloseCrafting() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.craftingHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.craftingParent.SetActive(false);
        UIManager.UI.menuWindow.SetActive(false);
    }

    public static void OpenAlchemy() {
        // Same toggle rules as OpenCrafting, applied to alchemy.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Alchemy) {//Close it. Toggle
                    CloseAlchemy();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateAlchemyMenu();
                } else {
                    nextActionAfterClose = NextAction.Alchemy;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Alchemy) {
            ActivateAlchemyMenu();
        }
    }

    public static void OpenAlchemyTab() {
        // Same tab rules as OpenCraftingTab, applied to alchemy.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Alchemy) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateAlchemyMenu();
                } else {
                    nextActionAfterClose = NextAction.Alchemy;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Alchemy) {
            ActivateAlchemyMenu();
        }
    }

    /// <summary>
    /// Same steps as ActivateCraftingMenu for the alchemy panel and header.
    /// </summary>
    private static void ActivateAlchemyMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Alchemy;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.alchemyParent.SetActive(true);
        UIManager.UI.alchemyHeader.GetComponent<Image>().color = UIManager.UI.alchemyHeader.GetComponent<Button>().colors.pressedColor;
    }

    /// <summary>
    /// Resets the alchemy header color and hides both its panel and the shared window.
    /// </summary>
    public static void CloseAlchemy() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.alchemyHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.alchemyParent.SetActive(false);
        UIManager.UI.menuWindow.SetActive(false);
    }

    public static void OpenInventory() {
        // Same toggle rules as OpenCrafting, applied to the inventory.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Inventory) {//Close it. Toggle
                    CloseInventory();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateInventoryMenu();
                } else {
                    nextActionAfterClose = NextAction.Inventory;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Inventory) {
            ActivateInventoryMenu();
        }
    }

    public static void OpenInventoryTab() {
        // Same tab rules as OpenCraftingTab, applied to the inventory.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Inventory) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateInventoryMenu();
                } else {
                    nextActionAfterClose = NextAction.Inventory;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Inventory) {
            ActivateInventoryMenu();
        }
    }

    /// <summary>
    /// Same steps as ActivateCraftingMenu for the inventory panel and header.
    /// </summary>
    private static void ActivateInventoryMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Inventory;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.inventoryParent.SetActive(true);
        UIManager.UI.inventoryHeader.GetComponent<Image>().color = UIManager.UI.inventoryHeader.GetComponent<Button>().colors.pressedColor;
    }

    public static void OpenStorage() {
        // Follows the inventory's toggle rules and header value, so an open inventory or storage
        // view is closed by the same key, but it activates through ActivateStorage.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Inventory) {//Close it. Toggle
                    CloseInventory();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateStorage();
                } else {
                    nextActionAfterClose = NextAction.Inventory;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Inventory) {
            ActivateStorage();
        }
    }

    /// <summary>
    /// Same as ActivateInventoryMenu except that the inventory header keeps its current color.
    /// </summary>
    private static void ActivateStorage() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Inventory;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.inventoryParent.SetActive(true);
    }
    
    /// <summary>
    /// Returns a bool so callers can treat closing the inventory as something that could be
    /// refused. It returns true on every path.
    /// </summary>
    public static bool CloseInventory() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.inventoryHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.inventoryParent.SetActive(false);
        UIManager.UI.menuWindow.SetActive(false);
        return true;
    }

    public static void OpenStats() {
        // Same toggle rules as OpenCrafting, applied to stats.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Stats) {//Close it. Toggle
                    CloseStats();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateStatsMenu();
                } else {
                    nextActionAfterClose = NextAction.Stats;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Stats) {
            ActivateStatsMenu();
        }
    }

    public static void OpenStatsTab() {
        // Same tab rules as OpenCraftingTab, applied to stats.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Stats) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateStatsMenu();
                } else {
                    nextActionAfterClose = NextAction.Stats;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Stats) {
            ActivateStatsMenu();
        }
    }

    /// <summary>
    /// Same steps as ActivateCraftingMenu for the stats panel and header.
    /// </summary>
    private static void ActivateStatsMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Stats;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.statsParent.SetActive(true);
        UIManager.UI.statsHeader.GetComponent<Image>().color = UIManager.UI.statsHeader.GetComponent<Button>().colors.pressedColor;
    }

    /// <summary>
    /// Resets the stats header color and hides the stats panel and the shared window.
    /// </summary>
    public static void CloseStats() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.statsHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.statsParent.SetActive(false);
        UIManager.UI.menuWindow.SetActive(false);
    }

    public static void OpenJournal() {
        // Same toggle rules as OpenCrafting, applied to the journal.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Journal) {//Close it. Toggle
                    CloseJournal();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateJournalMenu();
                } else {
                    nextActionAfterClose = NextAction.Journal;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Journal) {
            ActivateJournalMenu();
        }
    }

    public static void OpenJournalTab() {
        // Same tab rules as OpenCraftingTab, applied to the journal.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Journal) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateJournalMenu();
                } else {
                    nextActionAfterClose = NextAction.Journal;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Journal) {
            ActivateJournalMenu();
        }
    }

    /// <summary>
    /// Same steps as ActivateCraftingMenu for the journal panel and header.
    /// </summary>
    private static void ActivateJournalMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Journal;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.journalParent.SetActive(true);
        UIManager.UI.journalHeader.GetComponent<Image>().color = UIManager.UI.journalHeader.GetComponent<Button>().colors.pressedColor;
    }

    /// <summary>
    /// Resets the journal header color and hides the journal panel and the shared window.
    /// </summary>
    public static void CloseJournal() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.journalHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.journalParent.SetActive(false);
        UIManager.UI.menuWindow.SetActive(false);
    }

    public static void OpenMap() {
        // Same toggle rules as OpenCrafting, applied to the map.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Dialogue) { //Can't move between the main menu and these menus with tabs
                if (currentMenuOpen == MenuHeader.Map) {//Close it. Toggle
                    CloseMap();
                } else if (CloseCurrentMenuHeader()) {
                    ActivateMapMenu();
                } else {
                    nextActionAfterClose = NextAction.Map;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Map) {
            ActivateMapMenu();
        }
    }

    public static void OpenMapTab() {
        // Same tab rules as OpenCraftingTab, applied to the map.
        if (MenuOpen) {
            if (!mainMenuOpen && currentMenuOpen != MenuHeader.Map) { //Can't move between the main menu and these menus with tabs
                if (CloseCurrentMenuHeader()) {
                    ActivateMapMenu();
                } else {
                    nextActionAfterClose = NextAction.Map;
                }
            }
        } else if (currentMenuOpen != MenuHeader.Map) {
            ActivateMapMenu();
        }
    }

    /// <summary>
    /// Marks Map as current and last, shows the shared window and highlights the map header. No
    /// separate map panel object is switched here.
    /// </summary>
    private static void ActivateMapMenu() {
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        currentMenuOpen = MenuHeader.Map;
        lastMenuOpen = currentMenuOpen;
        UIManager.UI.menuWindow.SetActive(true);
        UIManager.UI.mapHeader.GetComponent<Image>().color = UIManager.UI.mapHeader.GetComponent<Button>().colors.pressedColor;
    }

    /// <summary>
    /// Resets the map header color and hides the shared window.
    /// </summary>
    public static void CloseMap() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.mapHeader.GetComponent<Image>().color = defaultHeaderColor;
        UIManager.UI.menuWindow.SetActive(false);
    }

    public static void SetDirectionalInput(float verticalAxis, float horizontalAxis, bool vertDown, bool horizDown) {
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                break;
            case MenuHeader.Alchemy:
                break;
            case MenuHeader.Inventory:
                break;
            case MenuHeader.Stats:
                break;
            case MenuHeader.Journal:
                break;
            case MenuHeader.Map:
                break;
            case MenuHeader.MainMenu:
                break;
            case MenuHeader.Dialogue:
                break;
            case MenuHeader.Chat:
                break;
        }
    }

    public static void MenuSelect() {
        // Select input is ignored entirely while a controller remap is in progress.
        if (!InputManager.remappingController) {
            switch (currentMenuOpen) {
                case MenuHeader.Crafting:
                    break;
                case MenuHeader.Alchemy:
                    break;
                case MenuHeader.Inventory:
                    break;
                case MenuHeader.Stats:
                    break;
                case MenuHeader.Journal:
                    break;
                case MenuHeader.Map:
                    break;
                case MenuHeader.MainMenu:
                    break;
                case MenuHeader.Dialogue:
                    break;
                case MenuHeader.Chat:
                    break;
                case MenuHeader.Other:
                    break;
            }
        }
    }

    public static void MenuCancel() {
        // Cancel input is likewise ignored while a controller remap is in progress.
        if (!InputManager.remappingController) {
            switch (currentMenuOpen) {
                case MenuHeader.Crafting:
                    break;
                case MenuHeader.Alchemy:
                    break;
                case MenuHeader.Inventory:
                    break;
                case MenuHeader.Stats:
                    break;
                case MenuHeader.Journal:
                    break;
                case MenuHeader.Map:
                    break;
                case MenuHeader.MainMenu:
                    break;
                case MenuHeader.Dialogue:
                    break;
                case MenuHeader.Chat:
                    break;
                case MenuHeader.Other:
                    break;
            }
        }
    }

    public static void MenuMove() {
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                break;
            case MenuHeader.Alchemy:
                break;
            case MenuHeader.Inventory:
                break;
            case MenuHeader.Stats:
                break;
            case MenuHeader.Journal:
                break;
            case MenuHeader.Map:
                break;
            case MenuHeader.MainMenu:
                break;
            case MenuHeader.Dialogue:
                break;
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
                break;
        }
    }

    public static void MenuDrop() {
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                break;
            case MenuHeader.Alchemy:
                break;
            case MenuHeader.Inventory:
                break;
            case MenuHeader.Stats:
                break;
            case MenuHeader.Journal:
                break;
            case MenuHeader.Map:
                break;
            case MenuHeader.MainMenu:
                break;
            case MenuHeader.Dialogue:
                break;
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
                break;
        }
    }

    public static void PreviousSort() {
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                break;
            case MenuHeader.Alchemy:
                break;
            case MenuHeader.Inventory:
                break;
            case MenuHeader.Stats:
                break;
            case MenuHeader.Journal:
                break;
            case MenuHeader.Map:
                break;
            case MenuHeader.MainMenu:
                break;
            case MenuHeader.Dialogue:
                break;
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
                break;
        }
    }

    public static void NextSort() {
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                break;
            case MenuHeader.Alchemy:
                break;
            case MenuHeader.Inventory:
                break;
            case MenuHeader.Stats:
                break;
            case MenuHeader.Journal:
                break;
            case MenuHeader.Map:
                break;
            case MenuHeader.MainMenu:
                break;
            case MenuHeader.Dialogue:
                break;
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
                break;
        }
    }

    //Note: Don't call the Input open versions of these functions. Some of this already handles the behavior and is only called from menu managment functions
    public static void PreviousTab() {
        // Closes the current tab, then opens its left neighbour through the Tab method. Closing
        // first leaves MenuOpen false, so the Tab method activates directly without calling
        // CloseCurrentMenuHeader. Left neighbours are Map for Crafting and Inventory, Crafting for
        // Alchemy, Inventory for Stats and Journal for Map. Journal has none, so the menu just
        // closes.
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                CloseCrafting();
                OpenMapTab();
                break;
            case MenuHeader.Alchemy:
                CloseAlchemy();
                OpenCraftingTab();
                break;
            case MenuHeader.Inventory:
                // CloseInventory always returns true, so the map tab always opens.
                if (CloseInventory()) {//Sorting
                    OpenMapTab();
                }
                break;
            case MenuHeader.Stats:
                CloseStats();
                OpenInventoryTab();
                break;
            case MenuHeader.Journal:
                CloseJournal(); //Never wrap
                break;
            case MenuHeader.Map:
                CloseMap();
                OpenJournalTab();
                break;
            case MenuHeader.MainMenu:
            case MenuHeader.Dialogue:
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
            case MenuHeader.None:
                break;
        }
    }

    public static void NextTab() {
        // Right neighbours, opened the same way after a close, are Alchemy for Crafting, Inventory
        // for Alchemy and Map, Stats for Inventory and Map for Journal. Stats has none, so the
        // menu just closes.
        switch (currentMenuOpen) {
            case MenuHeader.Crafting:
                CloseCrafting();
                OpenAlchemyTab();
                break;
            case MenuHeader.Alchemy:
                CloseAlchemy();
                OpenInventoryTab();
                break;
            case MenuHeader.Inventory:
                if (CloseInventory()) {//Sorting
                    OpenStatsTab();
                }
                break;
            case MenuHeader.Stats:
                CloseStats(); //Never wrap
                break;
            case MenuHeader.Journal:
                CloseJournal();
                OpenMapTab();
                break;
            case MenuHeader.Map:
                CloseMap();
                OpenInventoryTab();
                break;
            case MenuHeader.MainMenu:
            case MenuHeader.Dialogue:
            case MenuHeader.Chat:
                break;
            case MenuHeader.Other:
            case MenuHeader.None:
                break;
        }
    }

    /// <summary>
    /// Sets the Dialogue header, which blocks the toggle-style Open methods, cancels player input
    /// and marks the menu open. No UI object is switched by this method.
    /// </summary>
    public static void OpenDialogue() {
        currentMenuOpen = MenuHeader.Dialogue;
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
    }

    /// <summary>
    /// Clears the header and releases MenuOpen without touching any UI object.
    /// </summary>
    public static void CloseDialogue() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
    }

    /// <summary>
    /// Uses the Other header. CloseCurrentMenuHeader returns false for it, so none of the Open or
    /// Tab methods here can replace the prompt; CloseSaveWarningPrompt clears it.
    /// </summary>
    public static void OpenSaveWarningPrompt() {
        currentMenuOpen = MenuHeader.Other;
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
        UIManager.UI.saveWarningPrompt.SetActive(true);
    }

    /// <summary>
    /// Clears the header, releases MenuOpen and hides the prompt object.
    /// </summary>
    public static void CloseSaveWarningPrompt() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
        UIManager.UI.saveWarningPrompt.SetActive(false);
    }

    /// <summary>
    /// CloseCurrentMenuHeader returns true for Chat without calling CloseChat, so a tabbed menu
    /// opened during chat takes over currentMenuOpen directly.
    /// </summary>
    public static void OpenChat() {
        currentMenuOpen = MenuHeader.Chat;
        if (myPlayer) {
            myPlayer.CancelInputs();
        }
        SetMenuOpen(true);
    }

    /// <summary>
    /// Clears the header and releases MenuOpen without touching any UI object.
    /// </summary>
    public static void CloseChat() {
        currentMenuOpen = MenuHeader.None;
        SetMenuOpen(false);
    }

    /// <summary>
    /// Fills the stats tooltip for the character level. It sets the title, stacks two text elements
    /// under the title bar starting one border gap below it, then moves the whole tooltip to fit
    /// inside the menu window. currentHeight is a y offset that becomes more negative with each
    /// element. The first element's ContentSizeFitter is updated so its wrapped height is known
    /// before the next element is placed beneath it.
    /// </summary>
    public static void OpenLevelDetails(RectTransform rect) {
        statTooltipOpen = true;
        UIManager.UI.statsElements.tooltipWindow.gameObject.SetActive(true);
        RectTransform tooltipRect = UIManager.UI.statsElements.tooltipWindow;
        UIManager.UI.statsElements.tooltipStatName.text = "Character Level";

        float currentHeight = -UIManager.UI.statsElements.tooltipStatName.transform.parent.GetComponent<RectTransform>().sizeDelta.y - UIManager.UI.borderSpacing;
        Text elementText;

        elementText = GameObject.Instantiate(UIManager.UI.tooltipLeftText).GetComponent<Text>();
        elementText.transform.SetParent(UIManager.UI.statsElements.tooltipElementParent.transform, false);
        elementText.text = "Gains experience from attributes.";
        elementText.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        elementText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentHeight);
        currentHeight -= elementText.GetComponent<RectTransform>().sizeDelta.y + UIManager.UI.borderSpacing;

        elementText = GameObject.Instantiate(UIManager.UI.tooltipLeftText).GetComponent<Text>();
        elementText.transform.SetParent(UIManager.UI.statsElements.tooltipElementParent.transform, false);
        elementText.text = "Effects of level up:";
        // The second element is a bold subheading two points larger, and its height is taken
        // without a forced layout update.
        elementText.fontSize += 2;
        elementText.fontStyle = FontStyle.Bold;
        elementText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentHeight);
        currentHeight -= elementText.GetComponent<RectTransform>().sizeDelta.y;

        // Runs after the content is placed, using the tooltip rect and the stat element that was
        // hovered.
        CheckTooltipPosition(ref tooltipRect, rect);
    }

    /// <summary>
    /// Measures how far the tooltip overshoots the menu window. topError is how far its top edge
    /// rises above the window top less a 50-unit margin. bottomError adds the parent and
    /// grandparent offsets to bring its bottom edge into window space, and a negative value means
    /// it hangs below. rightError is how far it passes the window's right edge. Vertical overshoot
    /// is removed by moving down by topError or up by -bottomError. Horizontal overshoot moves it
    /// left by its own width plus the stat's width.
    /// </summary>
    private static void CheckTooltipPosition(ref RectTransform rect, RectTransform statRect) {
        float topError = rect.anchoredPosition.y + rect.sizeDelta.y * (1 - rect.pivot.y) - (UIManager.UI.menuWindow.GetComponent<RectTransform>().sizeDelta.y * (1 - UIManager.UI.menuWindow.GetComponent<RectTransform>().pivot.y) - 50);
        float bottomError = rect.anchoredPosition.y - rect.sizeDelta.y * rect.pivot.y
                            + rect.transform.parent.GetComponent<RectTransform>().anchoredPosition.y + rect.transform.parent.parent.GetComponent<RectTransform>().anchoredPosition.y
                            + UIManager.UI.menuWindow.GetComponent<RectTransform>().sizeDelta.y * UIManager.UI.menuWindow.GetComponent<RectTransform>().pivot.y;
        float rightError = rect.anchoredPosition.x + rect.sizeDelta.x * (1 - rect.pivot.x) - UIManager.UI.menuWindow.GetComponent<RectTransform>().sizeDelta.x * (1 - UIManager.UI.menuWindow.GetComponent<RectTransform>().pivot.x);

        if (topError > 0) {
            if (bottomError < 0) {
                // When both edges overshoot, their sum decides. A positive sum means the top
                // overshoot is larger, so the tooltip moves down by topError and its top fits;
                // otherwise it moves up by -bottomError. Example: topError 30 and bottomError -10
                // sum to 20, so it moves down 30.
                if (topError + bottomError > 0) {
                    if (rightError > 0) {
                        // Subtracting the vector shifts left by tooltip width plus stat width and
                        // down by topError in one step.
                        rect.anchoredPosition -= new Vector2(rect.sizeDelta.x + statRect.sizeDelta.x, topError);
                    } else {
                        rect.anchoredPosition -= new Vector2(0, topError);
                    }
                } else {
                    if (rightError > 0) {
                        rect.anchoredPosition -= new Vector2(rect.sizeDelta.x + statRect.sizeDelta.x, bottomError);
                    } else {
                        rect.anchoredPosition -= new Vector2(0, bottomError);
                    }
                }
            } else {
                if (rightError > 0) {
                    rect.anchoredPosition -= new Vector2(rect.sizeDelta.x + statRect.sizeDelta.x, topError);
                } else {
                    rect.anchoredPosition -= new Vector2(0, topError);
                }
            }
        } else {
            if (bottomError < 0) {
                if (rightError > 0) {
                    rect.anchoredPosition -= new Vector2(rect.sizeDelta.x + statRect.sizeDelta.x, bottomError);
                } else {
                    rect.anchoredPosition -= new Vector2(0, bottomError);
                }
            } else {
                // Only the right edge overshoots, so only x changes.
                if (rightError > 0) {
                    rect.anchoredPosition -= new Vector2(rect.sizeDelta.x + statRect.sizeDelta.x, 0);
                } else {
                    //Normal placement is correct
                }
            }
        }
    }

    /// <summary>
    /// Destroys every tooltip element created by OpenLevelDetails and hides the window.
    /// GetComponentInChildren&lt;Transform&gt;() finds the parent's own Transform first, and
    /// enumerating a Transform yields its direct children, so exactly those children are destroyed.
    /// Destroy takes effect at the end of the frame, so the loop enumerates an unchanged child
    /// list.
    /// </summary>
    public static void CloseStatDetails() {
        if (statTooltipOpen) {
            statTooltipOpen = false;
            foreach (Transform child in UIManager.UI.statsElements.tooltipElementParent.GetComponentInChildren<Transform>()) {
                GameObject.Destroy(child.gameObject);
            }
            UIManager.UI.statsElements.tooltipWindow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps a single selected button by deselecting the previous one before storing the new one.
    /// Passing the same button again deselects it and then stores it again.
    /// </summary>
    public static void ButtonClick(ButtonUIHandler button) {
        if (currentButton != null) {
            currentButton.Deselect();
        }
        currentButton = button;
    }
}
