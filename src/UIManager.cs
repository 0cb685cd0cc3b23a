/*
 * Holds inspector-assigned references to the menus, tabs, inventory, stats and blessings windows,
 * along with shared UI colours and spacing values, and exposes them through the static UI field.
 * Awake enforces one instance: the first UIManager to wake claims the static field and survives
 * scene loads, and any later one destroys its whole GameObject. The nested serializable classes
 * only group related references so they appear as foldouts in the Inspector. They carry no
 * behaviour of their own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the first instance that wakes. It stays null until some UIManager's
    /// Awake has run, so reading it earlier yields null.
    /// </summary>
    public static UIManager UI;

    //References
    public RectTransform HUDCanvas;

    public GameObject mainMenu;
    public GameObject mainMenuButtons;
    public GameObject customInputMenu;
    public GameObject customScrollbar;
    public ScrollRect customScrollView;
    public GameObject customInputMatchWindow;
    public Text customInputMatchText;

    public RectTransform toggleSprintToggle;
    public RectTransform toggleWalkToggle;
    public RectTransform invertYToggle;
    public RectTransform matchSensitivitiesToggle;
    public RectTransform horzSens;
    public Slider horzSlider;
    public InputField horzInputField;
    public RectTransform vertSens;
    public Slider vertSlider;
    public InputField vertInputField;
    public RectTransform remapController;
    public RectTransform defaultKeyboard;
    public RectTransform defaultController;
    public RectTransform defaultMapping;

    public GameObject remapParent;
    public Text remapHeader;
    public Text remapPrompt;
    public Text remapFeedback;
    public Text controllerList;

    /// <summary>
    /// Header only labels groups of fields in the Inspector and has no effect at runtime.
    /// </summary>
    [Header("Menu Prefabs")]
    public GameObject customizeButton;
    public GameObject customizeText;
    public GameObject dropdownButton;
    public GameObject inventoryButton;
    public GameObject tooltipLeftText;
    public GameObject tooltipRightText;

    [Header("Headers")]
    public GameObject craftingHeader;
    public GameObject alchemyHeader;
    public GameObject inventoryHeader;
    public GameObject statsHeader;
    public GameObject blessingsHeader;
    public GameObject journalHeader;
    public GameObject mapHeader;

    [Header("Menu Tabs")]
    public GameObject menuWindow;

    public GameObject craftingParent;
    [System.Serializable]
    public class CraftingUIElements
    {

    }
    public CraftingUIElements craftingElements;

    public GameObject alchemyParent;

    public GameObject inventoryParent;
    /// <summary>
    /// Groups the inventory tab's references so they serialize as one block under
    /// inventoryElements. It holds data only.
    /// </summary>
    [System.Serializable]
    public class InventoryUIElements
    {
        public GameObject headerParent;
        public GameObject itemTransferHeader;

        public GameObject inventoryButtonParent;
        public Scrollbar inventoryScrollbar;
        public GameObject weaponButtonParent;
        public GameObject consumableButtonParent;
        public GameObject useItemButtonParent;

        public GameObject storageButtonParent;
        public Scrollbar storageScrollbar;
        public GameObject dragButtonParent;

        public GameObject dropdownWindow;
        public GameObject sortButton;
        public Text sortLeftText;
        public Text sortRightText;

        public GameObject dropItemWindow;
        public Text dropItemHeader;
        public Scrollbar dropQuantitySlider;
        public Text dropMaxQuantity;
        public InputField dropQuantity;
        public GameObject dropConfirmWindow;
        public Button dropConfirmYes;
        public Button dropConfirmNo;

        public RectTransform tooltipWindow;
        public Text tooltipItemName;
        public RectTransform tooltipElementParent;
    }
    public InventoryUIElements inventoryElements;

    public GameObject statsParent;
    /// <summary>
    /// Per-tab reference group for the stats window. The Text arrays are filled in the Inspector,
    /// and their lengths depend on what was assigned there.
    /// </summary>
    [System.Serializable]
    public class StatsUIElements
    {
        public GameObject characterStatsParent;
        public GameObject profileStatsParent;

        public RectTransform tooltipWindow;
        public Text tooltipStatName;
        public RectTransform tooltipElementParent;

        public Text levelLevel;
        public Text levelExp;
        public Text[] attributeLevel;
        public Text[] attributeExp;
        public Text[] skillLevel;
        public Text[] skillExp;

        //Kills
        public Text sessionKills;
        public Text totalKills;
        public Text killDetails;
        public Text killDetailCounts;

        //Profile Stats
        public Text timePlayed;
        public Text completionTime;
        public Text distanceTravelled;
        public Text distanceClimbed;
        public Text questsCompleted;
        public Text notesFound;
        public Text keysFound;
        public Text locksOpened;
        public Text mostUsedWeapon;

        public Text meleeDamageDealt;
        public Text rangedDamageDealt;
        public Text otherDamageDealt;
        public Text damageReceived;
        public Text damageBlocked;
        public Text deaths;

        public Text staminaUsed;
        public Text blessingUsed;
        public Text consumablesUsed;
        public Text itemsThrown;
        public Text ammoUsed;
        public Text potionsCrafted;
    }
    public StatsUIElements statsElements;

    public GameObject blessingsParent;
    /// <summary>
    /// Reference group for the blessings window, with one tree object and one level label for each
    /// tree.
    /// </summary>
    [System.Serializable]
    public class BlessingsUIElements
    {
        public GameObject agilityTree;
        public GameObject strengthTree;
        public GameObject enduranceTree;
        public GameObject survivalTree;
        public GameObject darkArtsTree;

        public Text agilityLevel;
        public Text strengthLevel;
        public Text enduranceLevel;
        public Text survivalLevel;

        public Text freeBlessingPoints;
        public Text freeBlackStuff;

        public RectTransform tooltipWindow;
        public Text tooltipBlessingName;
        public RectTransform tooltipElementParent;

        public GameObject closeConfirmWindow;
    }
    public BlessingsUIElements blessingsElements;

    public GameObject journalParent;

    [Header("Other")]
    public GameObject blessingResetPrompt;
    public GameObject saveWarningPrompt;

    /// <summary>
    /// Color32 channels are bytes from 0 to 255 and convert to Color floats from 0 to 1. For
    /// example, 50 becomes about 0.196, and an alpha of 200 becomes about 0.78.
    /// </summary>
    [System.Serializable]
    public class UIColors
    {
        //Tab Objects
        public Color hoverAddColor = new Color32(50, 50, 50, 255);
        public Color clickDownAddColor = new Color32(128, 128, 128, 255);

        //Blessings
        public Color defaultBlessingColor = new Color32(82, 82, 82, 255);
        public Color unlockedBlessingColor = new Color32(255, 255, 255, 255);
        public Color learnedBlessingColor = new Color32(214, 209, 0, 255);
        /// <summary>
        /// An alpha of 200 out of 255 makes this overlay partly transparent, while the other
        /// colours are fully opaque.
        /// </summary>
        public Color blessingOverlayColor = new Color32(111, 111, 111, 200);
    }
    public UIColors colorManager;

    
    //Prefab Items
    public Sprite pressedButtonSprite;
    public int itemSpacing;
    public int borderSpacing;

    /// <summary>
    /// Runs before any Start, so the singleton is settled before other scripts' Start methods run.
    /// When a later scene brings its own UIManager, that copy's Awake sees a different instance
    /// already stored and removes itself, so the first instance's references are the ones that stay
    /// in use.
    /// </summary>
    private void Awake()
    {
        if (UI == null)
        {
            // DontDestroyOnLoad only takes effect on a root GameObject, so this object has to sit
            // at the root of the scene hierarchy to persist.
            DontDestroyOnLoad(gameObject);
            UI = this;
        }
        else if (UI != this)
        {
            // Destroys the whole GameObject, not just this component, so a duplicate's child UI
            // goes with it.
            Destroy(gameObject);
        }
    }
}
