/*
 * Drives the battle-setup main menu: each ParentUnitMenu row in UnitUiList picks a category, unit,
 * team and amount, and owns a marker (ArmyUi) on the map image whose anchored position and
 * rotation become the army's place and facing. Update reads those rows every frame to enable the
 * start button, zoom the map, estimate the battle area and raise performance warnings. StartBattle
 * turns the rows into the static ArmiesToSpawn list, passes settings to NavGrid, FlyCam and
 * LoadMapMod, and loads the map scene asynchronously. Battles and custom units are kept in
 * PlayerPrefs under keys prefixed by a slot or list index, with names stored next to indices so
 * entries can be matched again when lists change. Start must keep its order: merge BgCustomArmies
 * into Armies, load customs, build AllUnits, then restore the previous battle, because row
 * dropdown values index into AllUnits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using System;

/// <summary>
/// MonoBehaviour holding the menu's UI references, the graphics and audio settings handlers, and a
/// custom-unit editor that previews one unit model at CharacterSpawnPos.
/// </summary>
public class BattleMenu : MonoBehaviour
{

  /// <summary>
  /// When set, Start finishes by restoring battle slot 0, the slot PrepareSpawnArmies writes before
  /// every battle.
  /// </summary>
  public bool LoadPrevious = true;

  public InputField BattleNameSave;

  public Dropdown BattlesList;

  public Dropdown Weather;
  public Dropdown TimeMap;
  public Toggle Freeze;
 
  public RuntimeAnimatorController DefaultController;
  public Dropdown AllUnitBrowse;
  public Dropdown CustomUnitBrowse;

  public InputField HealthInput;
  public InputField DamageInput;
  public InputField AttackSpeedInput;
  public InputField AttackRange;
  public InputField Impact;
  public InputField SplashAmount;
  public InputField SplashRadius;

  /// <summary>
  /// Fields that CheckInputValues keeps non-negative, treating each as integer or decimal by its
  /// content type and filling an empty one with 0.
  /// </summary>
  public InputField[] InputsAboveZero;

  public Toggle IsRanged;

  public Dropdown ProjectileDrop;
  public InputField Accuracy;
  public InputField ProjectileSpeed;

  public InputField MeleeBlock;
  public InputField RangeBlock;
  public InputField RangeblockForce;
  public InputField MeleeArmor;
  public InputField RangeArmor;
  public InputField RangeArmorForce;
  public InputField MoveSpeed;
  /// <summary>
  /// RefreshProjectiles fills ProjectileDrop in this list's order, so a dropdown value is an index
  /// here; saved custom units refer to entries by asset name.
  /// </summary>
  public List<ProjectileSettings> AllProjectiles;
  public InputField CustomUnitSaveName;
  public Transform CharacterSpawnPos;
  /// <summary>
  /// Awake replaces this with the component on an instantiated copy, so every later read of
  /// Maps.Maps goes to the copy.
  /// </summary>
  public MapListing Maps;
  public Transform MainStart;
  public Button StartBattleButton;
  public Dropdown MapSelect;
  public Image MapSprite;

  public Toggle EnableRts;
  public Toggle BloodVolumes;

  public Toggle MapBoundary;
  public Toggle NoGore;
  public RectTransform Zoom;
  public RectTransform Center;
  public Text PerformanceWarning;


  //ALlArmies in array of subarmies
  public Army[] Armies;
  /// <summary>
  /// Appended to Armies in Start, so these come after the official armies in the unit browser and
  /// in the category lists.
  /// </summary>
  public Army[] BgCustomArmies;
  /// <summary>
  /// Index into Maps.Maps and MapSprites; StartBattle loads the scene by the map's SceneName, not
  /// by this number.
  /// </summary>
  public int SelectedScene; //Scene to load
  public AsyncOperation asyncLoad;
  public Text LoadPercent;
  public Image LoadBar;
  /// <summary>
  /// Set by StartBattle and StartCampaign; while true, Update shows asyncLoad's progress.
  /// </summary>
  private bool loading;
  public GameObject LoadMusic;
  public Text DistanceMeasure;

  public List<Sprite> MapSprites;
  [System.Serializable]
  public class Unit
  {
    public string Category;
    public List<MapArmy> Armies;
    public List<UnitCustom.CustomStats> CustomArmies;
  }
  /// <summary>
  /// Rebuilt by UpdateUnitList; a row's Category.value indexes this list and its Unit.value indexes
  /// that category's Armies, because RefreshUiList and RefreshUnitTypes build the options in the
  /// same order.
  /// </summary>
  public List<Unit> AllUnits;

  /// <summary>
  /// One entry per army row; AddArmy clones the last row and RemoveArmy never removes the only one
  /// left, so index 0 is there for Update and PrepareSpawnArmies.
  /// </summary>
  public List<ParentUnitMenu> UnitUiList;
  public Text ArmyCount;

  /// <summary>
  /// Static request flag: any code may set it, and the next Update recomputes every marker's size
  /// through CalculateArmySize and clears it.
  /// </summary>
  public static bool UpdateArmySizes = false;

  /// <summary>
  /// Sum of the rows' Amount values, recounted from zero each Update and used by UpdateBattleSize.
  /// </summary>
  public static int TotalBattleSize = 0;

  /// <summary>
  /// Graphics memory from SystemInfo.graphicsMemorySize, in megabytes, read in Start for the
  /// performance estimate.
  /// </summary>
  public static int GpuMemory;

  public Transform MainCanv;
  public Transform IntroCredit;

  public Transform BattleMap;
  /// <summary>
  /// Set by PrepareSpawnArmies; being static it survives the scene change, so when the menu loads
  /// again Start skips the intro and opens the battle map.
  /// </summary>
  public static bool DidBattle = false;

  /// <summary>
  /// Map zoom factor, applied as Center's scale whenever it differs from lastzoom.
  /// </summary>
  private float curzoom;

  private float lastzoom;

  public ProjectileSettings BloodVolumeSet;


  /// <summary>
  /// Entry in a category list: army is the base Army, and for a custom unit CustomArmy carries its
  /// stats while army is that unit's ArmyOfficial.
  /// </summary>
  public class MapArmy
  {
    public Army army;
    public bool IsCustom;
    public UnitCustom.CustomStats CustomArmy;
  }

  public Slider MasterVol;
  public Slider MusicVol;

  public Dropdown OverAllGraphics;
  public Dropdown CharacterMeshDetail;
  public Dropdown MaxBoneAnimators;
  public Dropdown PostProcessing;
  public Dropdown EnvironmentDetail;
  public Dropdown ShadowsAndLighting;
  public Toggle ShowFps;

  /// <summary>
  /// Set when Start finds no first-launch flag in PlayerPrefs and applies the level 3 graphics
  /// preset.
  /// </summary>
  public static bool FirstLaunch = false;
  private float farthest = 0;

  /// <summary>
  /// CheckAllGraphics does nothing until Start sets this, so dropdown values assigned during Start
  /// are not saved through it.
  /// </summary>
  private bool Ready = false;

  public bool TestFloatParse = false;

  public float FloatOutput = 0;

  public RectTransform BoundsLeft;
  public RectTransform BoundsRight;
  public RectTransform BoundsTop;
  public RectTransform BoundsBottom;

  public string ftest = "0.1";

  public static Texture2D mapimage;

  /// <summary>
  /// Per-army spawn request; PrepareSpawnArmies fills position, orders, spacing, rank shape,
  /// rotation, army, team, amount and custom stats, and the other fields keep their initializers
  /// here.
  /// </summary>
  [System.Serializable]
  public class ArmySpawnSettings
  {
    public Army ArmyTospawn;
    public int Team;
    public int Amount;

    public int Orders = 0;
    public bool Walk = false;
    public Vector3 WorldPosition;
    public Army ArmyEdit;
    public float Rotation;
    public float RankShape;
    public float Spacing;
    public bool IsCustom;
    public UnitCustom.CustomStats CustomUnit;
    public bool PoolAll;

    public bool noRTS;
    public int health;
    public int damage;
    public float range;
    public float attackSpeed;
    public float attackWait;
    public float WalkSpeed;
    public float JogSpeed;
    public float RunSpeed;

    public bool boatMonopoly = false;
    public bool modifyBoatSpawn = false;
    public int boatSpawnAmount = 100;
    public float boatSpawnRate = 0.2f;
  }

  public List<UnitCustom.CustomStats> AllCustom;

  /// <summary>
  /// Static so it outlives this menu's scene; PrepareSpawnArmies replaces it with a new list each
  /// battle, in UnitUiList order.
  /// </summary>
  public static List<ArmySpawnSettings> ArmiesToSpawn;

  /// <summary>
  /// Wraps an army for a category list; customArmy is null for official units.
  /// </summary>
  private MapArmy NewArmy(Army army, bool IsCustom, UnitCustom.CustomStats customArmy)
  {
    MapArmy NA = new MapArmy();
    NA.army = army;
    NA.IsCustom = IsCustom;
    NA.CustomArmy = customArmy;
    return NA;
  }
  /// <summary>
  /// Stores the music volume and applies it to every source in Musics; Start reads the same key
  /// with a default of 0.8.
  /// </summary>
  public void ChangeMusicVolume(float value)
  {
    PlayerPrefs.SetFloat("musicvolume", value);
    for (var i = 0; i < Musics.Length; ++i)
    {
      Musics[i].volume = value;
    }
  }

  public AudioSource[] Musics;

  public Color[] Cols;

  /// <summary>
  /// Weather and time are static, so the values set here are what SaveBattle stores and what
  /// outlasts the scene change.
  /// </summary>
  public void ChangeWeather()
  {
    weather = Weather.value;
  }
  public void ChangeTime()
  {
    time = TimeMap.value;
  }

  /// <summary>
  /// Switches the map: picks the matching sprite, publishes its texture through the static mapimage
  /// and asks Update to resize all markers, since marker size depends on the map's terrain size.
  /// </summary>
  public void ChangeMapSelect()
  {
    SelectedScene = MapSelect.value;
    MapSprite.sprite = MapSprites[SelectedScene];
    mapimage = MapSprites[SelectedScene].texture;
    UpdateArmySizes = true;
  }

  public GameObject CurrentUnitEdit;

  public static bool InMainMenu = false;

  private string[] sep;

  /// <summary>
  /// Splits on ',' or '.' so "1,5" and "1.5" both give 1.5 whatever the system culture. An empty
  /// whole part (a field cleared to type) reads as 0; a non-numeric one throws in int.Parse.
  /// </summary>
  public float FloatParse(string text)
  {
    string[] sep = text.Split(new char[2] { ',', '.' });
    sep[0].Trim();
    float value = sep[0] == "" ? 0 : int.Parse(sep[0]);
    float last = 1;
    float value2 = 0;
    if (sep.Length > 1)
    {
      for (var i = 1; i < sep.Length; ++i)
      {
        sep[i].Trim();
        if (sep[i] != "")
        {
          value2 = int.Parse(sep[i]);
          // The fraction is the part's integer value over ten to the power of its digit count:
          // "2.05" splits to "2" and "05", value2 is 5 and last is 100, giving 2 + 5 / 100 = 2.05.
          last = Mathf.Pow(10, sep[i].Length);
        }
      }
      value += value2 / last;
    }
    return value;
  }

  /// <summary>
  /// Option i is Armies[i], so AllUnitBrowse.value doubles as an Armies index in SaveCustomUnit and
  /// LoadSelectUnit.
  /// </summary>
  private void InitAllUnitsDrop()
  {
    AllUnitBrowse.options.Clear();
    for (var i = 0; i < Armies.Length; ++i)
    {
      Dropdown.OptionData Option = new Dropdown.OptionData();
      Option.text = Armies[i].BattleUnitSetting.UnitName;
      AllUnitBrowse.options.Add(Option);
    }
    AllUnitBrowse.RefreshShownValue();
  }
  /// <summary>
  /// "None" takes option 0, so option i + 1 is AllCustom[i]; LoadCustomUnit subtracts one and
  /// ignores 0.
  /// </summary>
  private void InitCustomUnitsDrop()
  {
    CustomUnitBrowse.options.Clear();
    Dropdown.OptionData Option = new Dropdown.OptionData();
    Option.text = "None";
    CustomUnitBrowse.options.Add(Option);
    for (var i = 0; i < AllCustom.Count; ++i)
    {
      Option = new Dropdown.OptionData();
      Option.text = AllCustom[i].CustomUnitName;
      CustomUnitBrowse.options.Add(Option);
    }
    CustomUnitBrowse.RefreshShownValue();
  }
  /// <summary>
  /// Pairwise spread estimate over the spawn settings, raising the farthest field; it reads
  /// ArmiesToSpawn at every UnitUiList index, so that list needs at least as many entries.
  /// </summary>
  private void CalculateFarthest()
  {
    float len = 0;
    float farthestOther = 0;
    Vector3 OtherMidpoint = Vector3.zero;
    Vector3 MidPoint = Vector3.zero;
    for (var i = 0; i < UnitUiList.Count; ++i)
    {
      farthestOther = (1 * Mathf.Sqrt(ArmiesToSpawn[i].Amount) * 0.5f * ArmiesToSpawn[i].Spacing) * (Mathf.Max(ArmiesToSpawn[i].RankShape, 1 / ArmiesToSpawn[i].RankShape) * 0.8f);
      for (var e = 0; e < ArmiesToSpawn.Count; ++e)
      {
        if (e != i)
        {
          // Example: 10000 soldiers at spacing 1 and rank shape 1 give a half-width of 100 * 0.5 =
          // 50; with the other army's 50 * 0.8 = 40 and 1000 apart, len = (50 + 1000 + 40) * 2 +
          // 500 = 2680, and never less than 800.
          len = (1 * Mathf.Sqrt(ArmiesToSpawn[e].Amount) * 0.5f * ArmiesToSpawn[e].Spacing) * Mathf.Max(ArmiesToSpawn[e].RankShape, 1 / ArmiesToSpawn[e].RankShape);
          len += Vector3.Distance(ArmiesToSpawn[e].WorldPosition, ArmiesToSpawn[i].WorldPosition) + farthestOther;
          len *= 2;
          len += 500;
          len = Mathf.Max(len, 800);
          if (len > farthest)
          {
            farthest = len;
            Vector3 Diff = ArmiesToSpawn[e].WorldPosition - ArmiesToSpawn[i].WorldPosition;
            MidPoint = ArmiesToSpawn[i].WorldPosition + (Diff * 0.5f);
            MidPoint.x -= farthest * 0.5f;
            MidPoint.z -= farthest * 0.5f;
          }
        }
      }
    }
  }


  public float CurrentMapBoundary = 0;

  public Vector3 MapCorner;

  /// <summary>
  /// Builds ArmiesToSpawn from the rows, applies the RTS, gore and blood toggles to their static
  /// consumers, saves the setup as slot 0, and passes the battle area and first army position to
  /// NavGrid and FlyCam.
  /// </summary>
  public void PrepareSpawnArmies()
  {
    ArmiesToSpawn = new List<ArmySpawnSettings>();
    // NavGrid receives the RTS state as two opposite flags.
    NavGrid.DisableRts = !EnableRts.isOn;
    NavGrid.EnableRts = EnableRts.isOn;
    ThreadManager.NoGore = NoGore.isOn;
    if (BloodVolumes.isOn)
    {
      // The blood toggle works through the per-hit add amount on the shared ProjectileSettings
      // asset: 0.01 when on, 0 when off.
      BloodVolumeSet.BloodVolumeAdd = 0.01f;
    }
    else
    {
      BloodVolumeSet.BloodVolumeAdd = 0;
    }

    if (BloodVolumes.isOn)
    {
      BloodVolumeSet.BloodVolumeAdd = 0.01f;
    }
    else
    {
      BloodVolumeSet.BloodVolumeAdd = 0;
    }
    for (var i = 0; i < UnitUiList.Count; ++i)
    {
      // An empty spacing field becomes 1 before FloatParse reads it below.
      if (UnitUiList[i].Space.text == "")
      {
        UnitUiList[i].Space.text = 1 + "";
      }

      //Add to UEBS Array

      ArmySpawnSettings NewArmy = new ArmySpawnSettings();
      RectTransform UiArm = UnitUiList[i].ArmyUi;

      // Marker to world: the anchored position divided by the map sprite width gives a fraction of
      // the map, scaled by TerrainSize and offset by TerrainCorner, with UI y becoming world z.
      // Example: sprite 1000 wide, marker at (250, 500), terrain 4000 with corner (-2000, 0,
      // -2000) gives x -1000, z 0.
      Vector3 NewUiPos = new Vector3(UiArm.anchoredPosition.x, 0, UiArm.anchoredPosition.y);
      Debug.Log(UiArm.anchoredPosition);
      float Div = MapSprite.rectTransform.sizeDelta.x;
      NewUiPos.x /= Div;
      NewUiPos.z /= Div;
      NewUiPos *= Maps.Maps[SelectedScene].TerrainSize;
      NewUiPos += Maps.Maps[SelectedScene].TerrainCorner;
      // Height is not taken from the terrain; every army starts at y 999.
      NewUiPos.y = 999;

      NewArmy.WorldPosition = NewUiPos;
      NewArmy.Orders = UnitUiList[i].Orders.value;
      NewArmy.Spacing = FloatParse(UnitUiList[i].Space.text);
      NewArmy.RankShape = FloatParse(UnitUiList[i].Rank.text);
      // Facing comes from the marker's z rotation on the map.
      NewArmy.Rotation = UiArm.transform.eulerAngles.z;
      // Row dropdown values index AllUnits and its category's Armies, as built by RefreshUiList
      // and RefreshUnitTypes.
      NewArmy.ArmyTospawn = AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army;
      NewArmy.Team = UnitUiList[i].Team.value;
      // Amount must hold an integer; int.Parse throws on empty or non-numeric text.
      NewArmy.Amount = int.Parse(UnitUiList[i].Amount.text);
      if (AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].IsCustom)
      {
        NewArmy.IsCustom = true;
        NewArmy.CustomUnit = AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].CustomArmy;
      }
      ArmiesToSpawn.Add(NewArmy);
    }

    // Slot 0 is saved with an empty name before every battle; Start lists slot 0 as "Previous
    // Battle" and LoadPrevious restores it.
    DidBattle = true;
    battlename = "";
    SaveBattle(0);

    float len = 0;
    float farthestOther = 0;
    Vector3 OtherMidpoint = Vector3.zero;
    Vector3 MidPoint = Vector3.zero;
    for (var i = 0; i < ArmiesToSpawn.Count; ++i)
    {
      farthestOther = (1 * Mathf.Sqrt(ArmiesToSpawn[i].Amount) * 0.5f * ArmiesToSpawn[i].Spacing) * (Mathf.Max(ArmiesToSpawn[i].RankShape, 1 / ArmiesToSpawn[i].RankShape) * 0.8f);
      for (var e = 0; e < ArmiesToSpawn.Count; ++e)
      {
        if (e != i)
        {
          len = (1 * Mathf.Sqrt(ArmiesToSpawn[e].Amount) * 0.5f * ArmiesToSpawn[e].Spacing) * Mathf.Max(ArmiesToSpawn[e].RankShape, 1 / ArmiesToSpawn[e].RankShape);
          len += Vector3.Distance(ArmiesToSpawn[e].WorldPosition, ArmiesToSpawn[i].WorldPosition) + farthestOther;
          len *= 2;
          len += 500;
          len = Mathf.Max(len, 800);
          if (len > farthest)
          {
            farthest = len;
            Vector3 Diff = ArmiesToSpawn[e].WorldPosition - ArmiesToSpawn[i].WorldPosition;
            MidPoint = ArmiesToSpawn[i].WorldPosition + (Diff * 0.5f);
            MidPoint.x -= farthest * 0.5f;
            MidPoint.z -= farthest * 0.5f;
          }
        }
      }
    }
    // The area passed to NavGrid is CurrentMapBoundary, which CalculateArmyDistance recomputes
    // from the markers each Update.
    farthest = CurrentMapBoundary;
    Debug.Log("Farthest is " + farthest);
    NavGrid.FitGridToArmies = MapBoundary.isOn;
    NavGrid.GridCornerFit = MapCorner;
    NavGrid.ArmyDistance = farthest;
    FlyCam.PositionToArmy = true;
    // The camera is aimed at the first row's army.
    FlyCam.ArmyPosition = ArmiesToSpawn[0].WorldPosition;
  }
  public static bool ChangeWeatherTime = false;

  public static int weather = 0;

  public static float time;
  public static bool freezetime = false;


  /// <summary>
  /// UI hook that defers marker resizing to the next Update.
  /// </summary>
  public void UpdateArmies()
  {

    UpdateArmySizes = true;
  }

  /// <summary>
  /// Position of the first option whose text equals name, or -1 when none does.
  /// </summary>
  private int FindIdex(string name, Dropdown droplist)
  {
    for (var i = 0; i < droplist.options.Count; ++i)
    {
      if (name == droplist.options[i].text)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// The gore setting is global, not per battle slot: one key shared by SaveBattle and LoadBattle.
  /// </summary>
  public void SaveGore()
  {
    if (NoGore.isOn)
    {
      PlayerPrefs.SetInt("NoGore", 1);
    }
    else
    {
      PlayerPrefs.SetInt("NoGore", 0);
    }

  }

  /// <summary>
  /// Restores battle slot b: rebuilds the rows to the saved count, then sets each row's amount,
  /// team, category, unit, marker position and rotation, spacing, rank and orders from keys
  /// prefixed by b.
  /// </summary>
  private void LoadBattle(int b)
  {
    // RemoveArmy keeps the last remaining row, so this leaves only the first row, which AddArmy
    // below clones amt - 1 times.
    int count = UnitUiList.Count;
    for (var i = 0; i < count; ++i)
    {
      RemoveLastArmy();
    }
    // A missing name key keeps the current battlename.
    battlename = PlayerPrefs.GetString(b + "battlename", battlename);
    int amt = PlayerPrefs.GetInt(b + "ArmyCount", 0);
    int map = PlayerPrefs.GetInt(b + "Map", 0);
    string CurMap = PlayerPrefs.GetString(b + "MapName", "");
    // A saved map name wins over the saved index, so a battle still finds its map after the list
    // order changes; an index past the list end falls back to map 0.
    if (CurMap != "")
    {
      for (var i = 0; i < Maps.Maps.Count; ++i)
      {
        if (Maps.Maps[i].MapName == CurMap)
        {
          Debug.Log("!!!!!!!! MAP SEARCH found map by name: " + CurMap + " index changed from " + map + " to " + i);
          map = i;
        }
      }
    }
    if (map >= Maps.Maps.Count)
    {
      map = 0;
    }
    MapSelect.value = map;
    if (PlayerPrefs.GetInt("NoGore", 0) > 0)
    {
      NoGore.isOn = true;
    }
    else
    {
      NoGore.isOn = false;
    }
    // time defaults to 7; the dropdown takes only its integer part, so 7.5 shows as 7.
    weather = PlayerPrefs.GetInt(b + "weather", 0);
    time = PlayerPrefs.GetFloat(b + "time", 7);
    if (PlayerPrefs.GetInt(b + "frz", 0) == 1)
    {
      freezetime = true;
      Freeze.isOn = true;
    }
    else
    {
      freezetime = false;
      Freeze.isOn = false;
    } Weather.value = weather;
    TimeMap.value = (int)time;
    // With no saved armies, as in an unused or deleted slot, the remaining row keeps its values.
    if (amt > 0)
    {
      for (var i = 1; i < amt; ++i)
      {
        AddArmy();
      }
      for (var i = 0; i < amt; ++i)
      {
        Vector2 Pos = Vector2.zero;
        Vector3 Rot = UnitUiList[i].ArmyUi.transform.eulerAngles;
        // Missing amount, team, category and unit keys read as 0.
        UnitUiList[i].Amount.text = PlayerPrefs.GetInt(b + "ArmyAmount" + i) + "";
        UnitUiList[i].Team.value = PlayerPrefs.GetInt(b + "Team" + i);

        string tempLoad = PlayerPrefs.GetString(b + "CategoryName" + i, "");// Since Names may be different when mods and stuff change, we need to prioritize names
        if (tempLoad != "")
        {
          Debug.Log("loaded string cat");
          // A name not found among the row's options, where FindIdex returns -1, leaves the
          // dropdown where it was.
          int result = FindIdex(tempLoad, UnitUiList[i].Category); if (result >= 0)
          {
            UnitUiList[i].Category.value = result;
          }
        }
        else
        {
          UnitUiList[i].Category.value = PlayerPrefs.GetInt(b + "Category" + i);
        }



        tempLoad = PlayerPrefs.GetString(b + "UnitName" + i, "");
        if (tempLoad != "")
        {
          Debug.Log("loaded string unit");
          // Unit names are matched within the options the row's Unit dropdown holds at this point.
          int result = FindIdex(tempLoad, UnitUiList[i].Unit); if (result >= 0)
          {
            UnitUiList[i].Unit.value = result;
          }
        }
        else
        {
          UnitUiList[i].Unit.value = PlayerPrefs.GetInt(b + "Unit" + i);
        }

        Pos.x = PlayerPrefs.GetFloat(b + "PosX" + i, 0);
        Pos.y = PlayerPrefs.GetFloat(b + "PosY" + i, 0);

        UnitUiList[i].ArmyUi.anchoredPosition = Pos;
        Rot.z = PlayerPrefs.GetFloat(b + "Rotation" + i, UnitUiList[i].ArmyUi.transform.eulerAngles.z);
        UnitUiList[i].ArmyUi.transform.eulerAngles = Rot;
        // Spacing and rank are written back as text so FloatParse can read them later; missing
        // keys give 1.
        UnitUiList[i].Space.text = PlayerPrefs.GetFloat(b + "Space" + i, 1) + "";
        UnitUiList[i].Rank.text = PlayerPrefs.GetFloat(b + "Rank" + i, 1) + "";
        UnitUiList[i].Orders.value = PlayerPrefs.GetInt(b + "Orders" + i, 0);
        // RTS, blood and map-boundary settings are saved per army but drive single toggles, so the
        // last row's stored value decides them; RTS and boundary default to on.
        if (PlayerPrefs.GetInt(b + "RTSON" + i, 1) > 0)
        {
          EnableRts.isOn = true;
        }
        else
        {
          EnableRts.isOn = false;
        }

        if (PlayerPrefs.GetInt(b + "BLOODON" + i, 0) > 0)
        {
          BloodVolumes.isOn = true;
        }
        else
        {
          BloodVolumes.isOn = false;
        }
        if (PlayerPrefs.GetInt(b + "MapBounds" + i, 1) > 0)
        {
          MapBoundary.isOn = true;
        }
        else
        {
          MapBoundary.isOn = false;
        }
      }
    }
  }
  /// <summary>
  /// Next unused slot number; persisted as battlecnt with a default of 1, so new custom battles
  /// start at slot 1 and slot 0 stays the previous battle.
  /// </summary>
  private int CustomBattleCount;

  private string battlename;

  public List<string> BattleNames;
  public List<int> BattleIndexs;
  /// <summary>
  /// Saves the current setup under the name typed in BattleNameSave: an existing name reuses its
  /// slot, a new one takes the next slot and gains a dropdown entry.
  /// </summary>
  public void SaveCustomBattle()
  {
    bool Found = false;
    int Index = 0;
    battlename = BattleNameSave.text;
    if (BattleNames.Contains(battlename))
    {
      Index = BattleIndexs[BattleNames.IndexOf(battlename)];
      Debug.Log("saving over current..");
      Found = true;
    }
    else
    {
      Index = CustomBattleCount;
      CustomBattleCount++;
    }
    SaveBattle(Index);
    if (!Found)
    {
      BattleNames.Add(battlename);
      BattleIndexs.Add(Index);
      Dropdown.OptionData option = new Dropdown.OptionData();
      option.text = battlename;
      BattlesList.options.Add(option);
    }
    // BattleNames, BattleIndexs and the dropdown options grow together, so a slot's position in
    // BattleIndexs is its dropdown position.
    BattlesList.value = BattleIndexs.IndexOf(Index);
    BattlesList.RefreshShownValue();
  }

  /// <summary>
  /// Maps the dropdown position to its slot number through BattleIndexs.
  /// </summary>
  public void LoadCustomBattle()
  {
    Debug.Log("loading battle " + BattleIndexs[BattlesList.value]);
    LoadBattle(BattleIndexs[BattlesList.value]);
  }

  /// <summary>
  /// Zeroing ArmyCount makes Start skip the slot on the next launch; its other keys stay, and
  /// CustomBattleCount is not lowered, so the slot number is not handed out again. The three lists
  /// drop the same position so they stay aligned.
  /// </summary>
  public void DeleteCustomBattle()
  {
    PlayerPrefs.SetInt(BattleIndexs[BattlesList.value] + "ArmyCount", 0);
    BattleIndexs.RemoveAt(BattlesList.value);
    BattleNames.RemoveAt(BattlesList.value);
    BattlesList.options.RemoveAt(BattlesList.value);
    BattlesList.value = 0;
    BattlesList.RefreshShownValue();
  }

  /// <summary>
  /// Writes the menu's whole setup under keys made of slot b, a field name and, for per-army
  /// fields, the row index, e.g. "3PosX1" for row 1 of slot 3. It also stores CustomBattleCount and
  /// the global gore flag.
  /// </summary>
  private void SaveBattle(int b)
  {
    Debug.Log("saving battle " + battlename + " index " + b);
    PlayerPrefs.SetInt("battlecnt", CustomBattleCount);
    PlayerPrefs.SetInt(b + "battleindex", b);
    PlayerPrefs.SetString(b + "battlename", battlename);
    // freezetime follows the toggle at save time.
    freezetime = Freeze.isOn;
    if (NoGore.isOn)
    {
      PlayerPrefs.SetInt("NoGore", 1);
    }
    else
    {
      PlayerPrefs.SetInt("NoGore", 0);
    }
    PlayerPrefs.SetInt(b + "ArmyCount", UnitUiList.Count);
    PlayerPrefs.SetInt(b + "Map", MapSelect.value);
    PlayerPrefs.SetString(b + "MapName", Maps.Maps[MapSelect.value].MapName);
    PlayerPrefs.SetInt(b + "weather", weather);
    PlayerPrefs.SetFloat(b + "time", time);
    if (Freeze.isOn)
    {
      PlayerPrefs.SetInt(b + "frz", 1);
    }
    else
    {
      PlayerPrefs.SetInt(b + "frz", 0);
    }

    for (int i = 0; i < UnitUiList.Count; ++i)
    {
      // Throws if a row's amount is not an integer.
      PlayerPrefs.SetInt(b + "ArmyAmount" + i, int.Parse(UnitUiList[i].Amount.text));


      PlayerPrefs.SetInt(b + "Team" + i, UnitUiList[i].Team.value);


      PlayerPrefs.SetInt(b + "Category" + i, UnitUiList[i].Category.value);
      // Option texts are stored next to the indices so LoadBattle can match categories and units
      // by name.
      PlayerPrefs.SetString(b + "CategoryName" + i, UnitUiList[i].Category.options[UnitUiList[i].Category.value].text);


      PlayerPrefs.SetInt(b + "Unit" + i, UnitUiList[i].Unit.value);
      PlayerPrefs.SetString(b + "UnitName" + i, UnitUiList[i].Unit.options[UnitUiList[i].Unit.value].text);


      PlayerPrefs.SetFloat(b + "PosX" + i, UnitUiList[i].ArmyUi.anchoredPosition.x);
      PlayerPrefs.SetFloat(b + "PosY" + i, UnitUiList[i].ArmyUi.anchoredPosition.y);
      PlayerPrefs.SetFloat(b + "Rotation" + i, UnitUiList[i].ArmyUi.transform.eulerAngles.z);
      PlayerPrefs.SetFloat(b + "Space" + i, FloatParse(UnitUiList[i].Space.text));
      PlayerPrefs.SetFloat(b + "Rank" + i, FloatParse(UnitUiList[i].Rank.text));
      PlayerPrefs.SetInt(b + "Orders" + i, UnitUiList[i].Orders.value);
      if (EnableRts.isOn)
      {
        PlayerPrefs.SetInt(b + "RTSON" + i, 1);
      }
      else
      {
        PlayerPrefs.SetInt(b + "RTSON" + i, 0);
      }

      if (BloodVolumes.isOn)
      {
        PlayerPrefs.SetInt(b + "BLOODON" + i, 1);
      }
      else
      {
        PlayerPrefs.SetInt(b + "BLOODON" + i, 0);
      }

      if (MapBoundary.isOn)
      {
        PlayerPrefs.SetInt(b + "MapBounds" + i, 1);
      }
      else
      {
        PlayerPrefs.SetInt(b + "MapBounds" + i, 0);
      }
    }
  }

  /// <summary>
  /// Applies the overall preset: values below 6 are copied into all five detail dropdowns, while 6,
  /// which CheckAllGraphics sets for a custom mix, leaves them alone. Also stores and applies the
  /// FPS display toggle.
  /// </summary>
  public void ChangeGraphics(int Value)
  {

    PlayerPrefs.SetInt("overallgraphics", OverAllGraphics.value);
    if (OverAllGraphics.value < 6)
    {
      Debug.Log("Overall has been set");
      CharacterMeshDetail.value = OverAllGraphics.value;
      CharacterMeshDetail.RefreshShownValue();
      MaxBoneAnimators.value = OverAllGraphics.value;
      MaxBoneAnimators.RefreshShownValue();
      PostProcessing.value = OverAllGraphics.value;
      PostProcessing.RefreshShownValue();
      EnvironmentDetail.value = OverAllGraphics.value;
      EnvironmentDetail.RefreshShownValue();
      ShadowsAndLighting.value = OverAllGraphics.value;
      ShadowsAndLighting.RefreshShownValue();
      // The quality level comes from the stored environment setting, not from the dropdown values
      // just assigned.
      QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("environmentgraphics"));
    }
    UEBSTwoLighting.DisplayFps = ShowFps.isOn;
    if (ShowFps.isOn)
    {
      PlayerPrefs.SetInt("showfps", 1);
    }
    else
    {
      PlayerPrefs.SetInt("showfps", 0);
    }
  }
  private bool StopOverall = false;

  /// <summary>
  /// Saves each detail dropdown and applies the environment level as the Unity quality level; when
  /// lvl differs from the overall preset, the overall dropdown switches to 6 to mark a custom mix.
  /// Ignored until Start sets Ready.
  /// </summary>
  public void CheckAllGraphics(int lvl)
  {
    if (Ready)
    {

      Debug.Log("Check all called");
      if (lvl != OverAllGraphics.value)
      {
        OverAllGraphics.value = 6;
      }
      PlayerPrefs.SetInt("charactergraphics", CharacterMeshDetail.value);
      PlayerPrefs.SetInt("bonegraphics", MaxBoneAnimators.value);
      Debug.Log("bones set to " + MaxBoneAnimators.value);
      PlayerPrefs.SetInt("postgraphics", PostProcessing.value);
      PlayerPrefs.SetInt("environmentgraphics", EnvironmentDetail.value);
      PlayerPrefs.SetInt("shadowsgraphics", ShadowsAndLighting.value);
      QualitySettings.SetQualityLevel(EnvironmentDetail.value);
      UEBSTwoLighting.DisplayFps = ShowFps.isOn;

      if (ShowFps.isOn)
      {
        PlayerPrefs.SetInt("showfps", 1);
      }
      else
      {
        PlayerPrefs.SetInt("showfps", 0);
      }
    }
  }


  private int cstart;
  /// <summary>
  /// Undoes menu-only state set in Start: vSync goes back off and InMainMenu is cleared.
  /// </summary>
  void OnDestroy()
  {
    Debug.Log("custom battle count change = " + (CustomBattleCount - cstart));
    InMainMenu = false;
    QualitySettings.vSyncCount = 0;
  }


  /// <summary>
  /// Shows the preview unit, loading the one picked in AllUnitBrowse if none exists yet.
  /// </summary>
  public void OpenCustomMenu()
  {
    if (CurrentUnitEdit == null)
    {

      LoadSelectUnit(AllUnitBrowse.value);
    }
    else
    {

      CurrentUnitEdit.SetActive(true);
    }
  }
  public void CloseCustomMenu()
  {
    if (CurrentUnitEdit != null)
    {
      CurrentUnitEdit.SetActive(false);
    }
  }

  /// <summary>
  /// Removes the custom unit picked in CustomUnitBrowse, skipping option 0 ("None") and matching
  /// AllCustom by name, then reloads the base unit 0 preview, persists the list and rebuilds the
  /// row menus.
  /// </summary>
  public void DeleteCustomUnit()
  {
    if (CustomUnitBrowse.value > 0)
    {
      int Custom = CustomUnitBrowse.value;
      if (Custom > 0)
      {
        for (var i = 0; i < AllCustom.Count; ++i)
        {
          if (CustomUnitBrowse.options[Custom].text == AllCustom[i].CustomUnitName)
          {
            AllCustom.RemoveAt(i);
            CustomUnitBrowse.value = 0;
            CustomUnitBrowse.RefreshShownValue();
            InitCustomUnitsDrop();
            AllUnitBrowse.value = 0;
            AllUnitBrowse.RefreshShownValue();
            LoadSelectUnit(AllUnitBrowse.value);
          }
        }
      }
    }
    InitCustomUnitsDrop();
    SaveCustomsToDrive();
    UpdateUnitList();
  }

  /// <summary>
  /// Fills the editor fields from base army Armies[unit]; attack speed is a multiplier, so it
  /// starts at 1. A ranged unit's projectile is selected in ProjectileDrop by name.
  /// </summary>
  public void InitUnitStats(int unit)
  {
    Debug.Log("Filling in stats for " + Armies[unit].name);
    HealthInput.text = Armies[unit].MaxHealth + "";
    DamageInput.text = Armies[unit].Damage + "";
    MeleeBlock.text = Armies[unit].BlockChance + "";
    RangeBlock.text = Armies[unit].BlockProjectileChance + "";
    RangeblockForce.text = Armies[unit].BlockProjectileForce + "";
    MeleeArmor.text = Armies[unit].ArmorMelee + "";
    RangeArmor.text = Armies[unit].ArmorRanged + "";
    RangeArmorForce.text = Armies[unit].ArmorProjectileForce + "";
    MoveSpeed.text = Armies[unit].RunSpeed + "";

    AttackSpeedInput.text = 1 + "";
    AttackRange.text = Armies[unit].AttackRange + "";
    SplashAmount.text = Armies[unit].SplashDamage + "";
    SplashRadius.text = Armies[unit].SplashDamageArea + "";
    Impact.text = Armies[unit].HitForce + "";
    ProjectileDrop.RefreshShownValue();
    if (Armies[unit].Projectile != null)
    {
      IsRanged.isOn = true;
      Accuracy.text = Armies[unit].Accuracy + "";
      ProjectileSpeed.text = Armies[unit].ProjectileVelocity + "";
      string name = Armies[unit].Projectile.name;
      for (var i = 0; i < AllProjectiles.Count; ++i)
      {
        if (name == AllProjectiles[i].name)
        {
          ProjectileDrop.value = i;
          ProjectileDrop.RefreshShownValue();
        }
      }
    }
    else
    {
      IsRanged.isOn = false;
    }
  }


  /// <summary>
  /// Fills the editor fields from AllCustom[unit]; here attack speed, accuracy and projectile speed
  /// come from the saved custom stats.
  /// </summary>
  public void InitCustomUnitStats(int unit)
  {
    Debug.Log("Filling in stats for " + AllCustom[unit].CustomUnitName);
    HealthInput.text = AllCustom[unit].Health + "";
    DamageInput.text = AllCustom[unit].Damage + "";
    AttackSpeedInput.text = AllCustom[unit].AttackSpeedMult + "";
    AttackRange.text = AllCustom[unit].AttackRange + "";
    SplashAmount.text = AllCustom[unit].SplashDamage + "";
    SplashRadius.text = AllCustom[unit].SplashRadius + "";
    Impact.text = AllCustom[unit].ImpaceForce + "";
    Accuracy.text = AllCustom[unit].Accuracy + "";
    ProjectileSpeed.text = AllCustom[unit].ProjectileSpeed + "";
    ProjectileDrop.RefreshShownValue();
    MeleeBlock.text = AllCustom[unit].MeleeBlock + "";
    RangeBlock.text = AllCustom[unit].RangeBlock + "";
    RangeblockForce.text = AllCustom[unit].RangeBlockForce + "";
    MeleeArmor.text = AllCustom[unit].MeleeArmor + "";
    RangeArmor.text = AllCustom[unit].RangeArmor + "";
    RangeArmorForce.text = AllCustom[unit].RangeArmorForce + "";
    MoveSpeed.text = AllCustom[unit].MoveSpeed + "";
    if (AllCustom[unit].Projectile != null)
    {
      IsRanged.isOn = true;
      string name = AllCustom[unit].Projectile.name;
      for (var i = 0; i < AllProjectiles.Count; ++i)
      {
        if (name == AllProjectiles[i].name)
        {
          ProjectileDrop.value = i;
          ProjectileDrop.RefreshShownValue();
        }
      }
    }
    else
    {
      IsRanged.isOn = false;
    }



  }
  /// <summary>
  /// Replaces the preview model with base army Armies[unit], loading it from an asset bundle or
  /// from Resources, then fills the stat fields.
  /// </summary>
  public void LoadSelectUnit(int unit)
  {


    if (CurrentUnitEdit != null)
    {
      Destroy(CurrentUnitEdit);
    }
    Debug.Log("Loading unit " + Armies[unit].PrefabName);
    // Streamed units load from a bundle named after PrefabName, in StreamingAssets or in SubFolder
    // when one is set.
    if (Armies[unit].StreamingAsset == true)
    {
      AssetBundle LoadedBundle;
      if (Armies[unit].SubFolder == "")
      {
        Debug.Log("loading streamed asset");
        LoadedBundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + Armies[unit].PrefabName); // Loads bundle
      }
      else
      {

        LoadedBundle = AssetBundle.LoadFromFile(Armies[unit].SubFolder + "/" + Armies[unit].PrefabName); // Loads bundle
      }
      if (LoadedBundle == null)
      {
        Debug.Log("FAILED TO LOAD ASSET");
      }

      GameObject TempGameobject = LoadedBundle.LoadAsset<GameObject>(Armies[unit].PrefabName);

      CurrentUnitEdit = Instantiate(TempGameobject).gameObject;
      // Unload(false) frees the bundle but keeps the instance just created; UnloadUnusedAssets
      // then drops assets nothing refers to.
      LoadedBundle.Unload(false);
      Resources.UnloadUnusedAssets();
    }
    else
    {
      CurrentUnitEdit = Instantiate(Resources.Load(Armies[unit].PrefabName) as GameObject);
    }
    // Models without an animator controller get DefaultController; the model needs an Animator
    // component.
    if (CurrentUnitEdit.GetComponent<Animator>().runtimeAnimatorController == null)
    {
      CurrentUnitEdit.GetComponent<Animator>().runtimeAnimatorController = DefaultController;
      Debug.Log("missing controller");
    }
    CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
    CurrentUnitEdit.transform.position -= (Vector3.down * 100);
    GameObject Old = CurrentUnitEdit;
    // When the model has a CharacterRenderer3, its EmptyPlayerAvatar becomes the preview with that
    // renderer disabled, and the loaded root is destroyed.
    if (CurrentUnitEdit.GetComponent<CharacterRenderer3>() != null)
    {
      CurrentUnitEdit = CurrentUnitEdit.GetComponent<CharacterRenderer3>().EmptyPlayerAvatar.gameObject;

      CurrentUnitEdit.GetComponent<CharacterRenderer3>().enabled = false;
      Destroy(Old);
    }
    CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
    CurrentUnitEdit.transform.rotation = CharacterSpawnPos.rotation;
    CurrentUnitEdit.SetActive(true);
    // Units with GridSpace above 1 are shrunk to fit the stand: GridSpace 3 divides the scale by
    // 2.1.
    if (Armies[unit].GridSpace > 1)
    {
      CurrentUnitEdit.transform.localScale /= Armies[unit].GridSpace * 0.7f;
      CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
    }
    InitUnitStats(unit);

  }

  /// <summary>
  /// unit is a CustomUnitBrowse position; 0 is "None" and does nothing. Otherwise AllCustom[unit -
  /// 1] is loaded from its ArmyOfficial in the same way as LoadSelectUnit, and AllUnitBrowse moves
  /// to that base army.
  /// </summary>
  public void LoadCustomUnit(int unit)
  {
    if (unit > 0)
    {
      unit -= 1;
      if (CurrentUnitEdit != null)
      {
        Destroy(CurrentUnitEdit);
      }


      if (AllCustom[unit].ArmyOfficial.StreamingAsset == true)
      {
        Debug.Log("Loading unit " + AllCustom[unit].ArmyOfficial + "/" + AllCustom[unit].ArmyOfficial.PrefabName + " army value is " + unit);
        AssetBundle LoadedBundle;
        if (AllCustom[unit].ArmyOfficial.SubFolder == "")
        {
          LoadedBundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + AllCustom[unit].ArmyOfficial.PrefabName); // Loads bundle
        }
        else
        {

          LoadedBundle = AssetBundle.LoadFromFile(AllCustom[unit].ArmyOfficial.SubFolder + "/" + AllCustom[unit].ArmyOfficial.PrefabName); // Loads bundle
        }
        GameObject TempGameobject = LoadedBundle.LoadAsset<GameObject>(AllCustom[unit].ArmyOfficial.PrefabName);

        CurrentUnitEdit = Instantiate(TempGameobject).gameObject;
        LoadedBundle.Unload(false);
        Resources.UnloadUnusedAssets();
      }
      else
      {
        CurrentUnitEdit = Instantiate(Resources.Load(AllCustom[unit].ArmyOfficial.PrefabName) as GameObject);
      }


      CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
      CurrentUnitEdit.transform.position -= (Vector3.down * 100);
      // Non-mod units switch to their EmptyPlayerAvatar, so they need a CharacterRenderer3.
      if (AllCustom[unit].ArmyOfficial.IsMod == false)
      {
        GameObject Old = CurrentUnitEdit;
        CurrentUnitEdit = CurrentUnitEdit.GetComponent<CharacterRenderer3>().EmptyPlayerAvatar.gameObject;
        CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
        CurrentUnitEdit.transform.rotation = CharacterSpawnPos.rotation;

        CurrentUnitEdit.SetActive(true);
        CurrentUnitEdit.GetComponent<CharacterRenderer3>().enabled = false;
        Destroy(Old);
      }

      if (AllCustom[unit].ArmyOfficial.GridSpace > 1)
      {
        CurrentUnitEdit.transform.localScale /= AllCustom[unit].ArmyOfficial.GridSpace * 0.7f;
        CurrentUnitEdit.transform.position = CharacterSpawnPos.position;
      }

      // The base-unit browser is matched by reference, so a later SaveCustomUnit keeps the same
      // ArmyIndex.
      for (var i = 0; i < Armies.Length; ++i)
      {
        if (AllCustom[unit].ArmyOfficial == Armies[i])
        {
          AllUnitBrowse.value = i;
        }
      }
      CustomUnitSaveName.text = AllCustom[unit].CustomUnitName;
      InitCustomUnitStats(unit);
    }
  }

  /// <summary>
  /// Normalizes InputsAboveZero: empty becomes "0" and negative values become 0; integer fields go
  /// through int.Parse, decimal fields through FloatParse.
  /// </summary>
  public void CheckInputValues()
  {
    for (var i = 0; i < InputsAboveZero.Length; ++i)
    {
      if (InputsAboveZero[i].text == "")
      {
        InputsAboveZero[i].text = "0";
      }
      else
      {
        if (InputsAboveZero[i].contentType == InputField.ContentType.IntegerNumber)
        {
          int val = int.Parse(InputsAboveZero[i].text);
          if (val < 0)
          {
            val = 0;
          }
          InputsAboveZero[i].text = val + "";
        }
        if (InputsAboveZero[i].contentType == InputField.ContentType.DecimalNumber)
        {
          float val = FloatParse(InputsAboveZero[i].text);
          if (val < 0)
          {
            val = 0;
          }
          InputsAboveZero[i].text = val + "";
        }

      }
    }

  }

  /// <summary>
  /// Builds a CustomStats from the editor fields on top of the base army picked in AllUnitBrowse,
  /// stores it in AllCustom, persists the list and rebuilds every menu that shows custom units.
  /// Integer fields throw on non-numeric text.
  /// </summary>
  public void SaveCustomUnit()
  {
    Debug.Log("saving custom..");
    UnitCustom.CustomStats Save = new UnitCustom.CustomStats();
    Save.ArmyIndex = AllUnitBrowse.value;
    Save.ArmyOfficial = Armies[Save.ArmyIndex];
    Save.Health = int.Parse(HealthInput.text);
    Save.Damage = int.Parse(DamageInput.text);

    Save.MeleeBlock = int.Parse(MeleeBlock.text);
    Save.RangeBlock = int.Parse(RangeBlock.text);
    Save.RangeBlockForce = int.Parse(RangeblockForce.text); Debug.Log("RANGE BLOCK FORCE IS " + Save.RangeBlockForce + RangeblockForce.text);
    Save.MeleeArmor = int.Parse(MeleeArmor.text);
    Save.RangeArmor = int.Parse(RangeArmor.text);
    Save.MeleeArmor = int.Parse(MeleeArmor.text);
    Save.RangeArmorForce = int.Parse(RangeArmorForce.text);



    Save.MoveSpeed = float.Parse(MoveSpeed.text);

    Save.AttackSpeedMult = FloatParse(AttackSpeedInput.text);
    Save.CustomUnitName = CustomUnitSaveName.text;
    // Every saved custom unit goes in the "Custom" category; UpdateUnitList lists it only if some
    // army already created that category.
    Save.CustomCategory = "Custom";
    Save.AttackRange = FloatParse(AttackRange.text);
    Save.ImpaceForce = FloatParse(Impact.text);
    Save.SplashDamage = int.Parse(SplashAmount.text);
    Save.SplashRadius = int.Parse(SplashRadius.text);

    Save.ArmyUnitName = Armies[Save.ArmyIndex].BattleUnitSetting.UnitName;
    Save.ArmyUnitCat = Armies[Save.ArmyIndex].BattleUnitSetting.UnitCategory;
    Save.IsRanged = IsRanged.isOn;
    Save.Accuracy = FloatParse(Accuracy.text);
    Save.ProjectileSpeed = FloatParse(ProjectileSpeed.text);
    if (Save.IsRanged)
    {
      // Projectile is set only for ranged units; SaveCustomsToDrive reads its name only in that
      // case.
      Save.Projectile = AllProjectiles[ProjectileDrop.value];
    }

    // A unit whose name matches an existing custom name replaces that entry (the last one with the
    // name); otherwise it is appended.
    int OverWrite = -1;
    if (AllCustom.Count > 0)
    {
      for (var i = 0; i < AllCustom.Count; ++i)
      {
        if (AllCustom[i].CustomUnitName == Save.CustomUnitName)
        {
          OverWrite = i;
        }
      }
    }
    //If over save is positive, it will overwrite the index in UnitCustom.
    if (OverWrite >= 0)
    {
      AllCustom[OverWrite] = Save;
    }
    else
    {
      AllCustom.Add(Save);
    }
    Debug.Log("save done..");
    Debug.Log("Update list done");
    InitCustomUnitsDrop();
    SaveCustomsToDrive();

    UpdateUnitList();
  }

  /// <summary>
  /// Writes AllCustom under keys prefixed by list position, plus CustomCounts; entries past the new
  /// count stay stored, but LoadCustomsFromDrive reads only the first CustomCounts.
  /// </summary>
  private void SaveCustomsToDrive()
  {
    PlayerPrefs.SetInt("CustomCounts", AllCustom.Count);

    for (var i = 0; i < AllCustom.Count; ++i)
    {
      PlayerPrefs.SetString(i + "CustomName", AllCustom[i].CustomUnitName);
      PlayerPrefs.SetString(i + "CustomArmyCat", AllCustom[i].ArmyUnitCat);
      PlayerPrefs.SetString(i + "CustomArmyUnit", AllCustom[i].ArmyUnitName);
      Debug.Log("CUSTOM NAME IS " + AllCustom[i].ArmyUnitName);
      PlayerPrefs.SetString(i + "CustomCat", AllCustom[i].CustomCategory);
      PlayerPrefs.SetInt(i + "CustomHealth", AllCustom[i].Health);
      PlayerPrefs.SetInt(i + "CustomDamage", AllCustom[i].Damage);
      PlayerPrefs.SetFloat(i + "CustomAtRange", AllCustom[i].AttackRange);
      PlayerPrefs.SetFloat(i + "CustomAtSpeed", AllCustom[i].AttackSpeedMult);
      PlayerPrefs.SetFloat(i + "CustomAccuracy", AllCustom[i].Accuracy);
      PlayerPrefs.SetFloat(i + "CustomProjectileSpeed", AllCustom[i].ProjectileSpeed);
      if (AllCustom[i].IsRanged)
      {
        PlayerPrefs.SetInt(i + "CustomIsRanged", 1);
      }
      else
      {
        PlayerPrefs.SetInt(i + "CustomIsRanged", 0);

      }
      PlayerPrefs.SetFloat(i + "CustomImpact", AllCustom[i].ImpaceForce);
      if (AllCustom[i].IsRanged)
      {
        PlayerPrefs.SetString(i + "CustomProjectile", AllCustom[i].Projectile.name);
      }
      else
      {
        PlayerPrefs.SetString(i + "CustomProjectile", "");

      }
      PlayerPrefs.SetInt(i + "CustomSplashDmg", AllCustom[i].SplashDamage);
      PlayerPrefs.SetInt(i + "CustomSplashRad", AllCustom[i].SplashRadius);

      PlayerPrefs.SetInt(i + "MeleeBlock", AllCustom[i].MeleeBlock);
      PlayerPrefs.SetInt(i + "RangedBlock", AllCustom[i].RangeBlock);
      PlayerPrefs.SetFloat(i + "RangeBlockForce", AllCustom[i].RangeBlockForce);
      PlayerPrefs.SetInt(i + "MeleeArmor", AllCustom[i].MeleeArmor);
      PlayerPrefs.SetInt(i + "RangeArmor", AllCustom[i].RangeArmor);
      PlayerPrefs.SetFloat(i + "RangeArmorForce", AllCustom[i].RangeArmorForce); Debug.Log("range arm force is " + AllCustom[i].RangeArmorForce);
      PlayerPrefs.SetFloat(i + "MoveSpeed", AllCustom[i].MoveSpeed);
    }
  }
  private int GetArmyIndexByName(string name)
  {
    for (var i = 0; i < Armies.Length; ++i)
    {
      if (Armies[i].BattleUnitSetting.UnitName == name)
      {
        return i;
      }
    }
    return -1;
  }

  private int GetProjIndexByName(string name)
  {
    for (var i = 0; i < AllProjectiles.Count; ++i)
    {
      if (AllProjectiles[i].name == name)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Rebuilds AllCustom from PlayerPrefs. Each entry is tied back to its base army by unit name, so
  /// Armies must already include BgCustomArmies; entries whose base army is not found are skipped.
  /// </summary>
  private void LoadCustomsFromDrive()
  {
    int Amount = PlayerPrefs.GetInt("CustomCounts", 0);
    AllCustom = new List<UnitCustom.CustomStats>();
    for (var i = 0; i < Amount; ++i)
    {
      UnitCustom.CustomStats NewSave = new UnitCustom.CustomStats();

      string tempArmyName = PlayerPrefs.GetString(i + "CustomArmyUnit", "");
      if (tempArmyName != "")
      {
        int armyIndex = GetArmyIndexByName(tempArmyName);
        if (armyIndex >= 0 && armyIndex < Armies.Length)
        {
          NewSave.CustomUnitName = PlayerPrefs.GetString(i + "CustomName", "Not found");
          Debug.Log("loading army " + Armies[armyIndex].name);
          NewSave.ArmyOfficial = Armies[armyIndex];
          NewSave.ArmyUnitCat = NewSave.ArmyOfficial.BattleUnitSetting.UnitCategory;
          NewSave.ArmyUnitName = NewSave.ArmyOfficial.BattleUnitSetting.UnitName;
          NewSave.Health = PlayerPrefs.GetInt(i + "CustomHealth", 0);
          NewSave.Damage = PlayerPrefs.GetInt(i + "CustomDamage", 10);
          NewSave.AttackRange = PlayerPrefs.GetFloat(i + "CustomAtRange", 2);
          NewSave.AttackSpeedMult = PlayerPrefs.GetFloat(i + "CustomAtSpeed", 1);
          // Non-ranged entries keep the CustomStats defaults for accuracy, projectile speed and
          // projectile; a projectile name with no match leaves Projectile unset.
          if (PlayerPrefs.GetInt(i + "CustomIsRanged") > 0)
          {
            NewSave.IsRanged = true;
            NewSave.Accuracy = PlayerPrefs.GetFloat(i + "CustomAccuracy", 80);
            NewSave.ProjectileSpeed = PlayerPrefs.GetFloat(i + "CustomProjectileSpeed", Armies[armyIndex].ProjectileVelocity);
            int projIndex = GetProjIndexByName(PlayerPrefs.GetString(i + "CustomProjectile", ""));
            if (projIndex >= 0 && projIndex < AllProjectiles.Count)
            {
              NewSave.Projectile = AllProjectiles[projIndex];
            }
          }
          NewSave.ImpaceForce = PlayerPrefs.GetFloat(i + "CustomImpact", 0);
          NewSave.SplashDamage = PlayerPrefs.GetInt(i + "CustomSplashDmg", 0);
          NewSave.SplashRadius = PlayerPrefs.GetInt(i + "CustomSplashRad", 0);
          NewSave.CustomCategory = PlayerPrefs.GetString(i + "CustomCat", "Custom");

          // Missing block, armor and speed keys fall back to the base army's values, truncated to
          // integers.
          NewSave.MeleeBlock = PlayerPrefs.GetInt(i + "MeleeBlock", (int)Armies[armyIndex].BlockChance);
          NewSave.RangeBlock = PlayerPrefs.GetInt(i + "RangedBlock", (int)Armies[armyIndex].BlockProjectileChance);
          NewSave.RangeBlockForce = PlayerPrefs.GetFloat(i + "RangeBlockForce", (int)Armies[armyIndex].BlockProjectileForce);
          NewSave.MeleeArmor = PlayerPrefs.GetInt(i + "MeleeArmor", (int)Armies[armyIndex].ArmorMelee);
          NewSave.RangeArmor = PlayerPrefs.GetInt(i + "RangeArmor", (int)Armies[armyIndex].ArmorRanged);
          NewSave.RangeArmorForce = PlayerPrefs.GetFloat(i + "RangeArmorForce", (int)Armies[armyIndex].ArmorProjectileForce); Debug.Log("range arm force is " + NewSave.RangeArmorForce);
          NewSave.MoveSpeed = PlayerPrefs.GetFloat(i + "MoveSpeed", (int)Armies[armyIndex].RunSpeed);



          AllCustom.Add(NewSave);
        }

      }
    }
  }
  /// <summary>
  /// Rebuilds ProjectileDrop from the asset names in AllProjectiles, in list order.
  /// </summary>
  private void RefreshProjectiles()
  {
    ProjectileDrop.options = new List<Dropdown.OptionData>();
    for (var i = 0; i < AllProjectiles.Count; ++i)
    {
      Dropdown.OptionData Data = new Dropdown.OptionData();
      Data.text = AllProjectiles[i].name;
      ProjectileDrop.options.Add(Data);
    }
    ProjectileDrop.RefreshShownValue();
  }
  /// <summary>
  /// Works on an instantiated copy of the map listing from the first frame, so Start and later code
  /// read maps from the copy.
  /// </summary>
  private void Awake()
  {
    if (Application.isPlaying)
    {
      GameObject ma = Instantiate(Maps.gameObject);
      Maps = ma.GetComponent<MapListing>();
    }
  }
  /// <summary>
  /// Runs the menu setup in a fixed order: battle slot list, merged Armies, projectiles, custom
  /// units, category menus, audio and graphics settings, map list and sprites, then the previous
  /// battle and which screen to show.
  /// </summary>
  private void Start()
  {

    BattleNames = new List<string>();
    BattleIndexs = new List<int>();

    CustomBattleCount = PlayerPrefs.GetInt("battlecnt", 1);
    cstart = CustomBattleCount;
    // Slots 0 to CustomBattleCount - 1 are listed when their ArmyCount is above 0; a slot with no
    // ArmyCount key counts as present when rows exist.
    for (var i = 0; i < CustomBattleCount; ++i)
    {
      if (PlayerPrefs.GetInt(i + "ArmyCount", UnitUiList.Count) > 0)
      {
        if (i > 0)
        {
          BattleNames.Add(PlayerPrefs.GetString(i + "battlename", ""));
        }
        else
        {
          BattleNames.Add("Previous Battle");
        }
        Debug.Log("loading battle " + i + " name: " + PlayerPrefs.GetString(i + "battlename", ""));

        // The stored slot number defaults to i.
        BattleIndexs.Add(PlayerPrefs.GetInt(i + "battleindex", i));
        Dropdown.OptionData option = new Dropdown.OptionData();
        option.text = BattleNames[BattleNames.Count - 1];
        BattlesList.options.Add(option);
      }
    }


    BattlesList.RefreshShownValue();


    ChangeWeatherTime = true;
    // Merging must come before LoadCustomsFromDrive and UpdateUnitList, which look units up in
    // Armies.
    List<Army> CombinedArmy = new List<Army>(Armies);
    for (var i = 0; i < BgCustomArmies.Length; ++i)
    {
      CombinedArmy.Add(BgCustomArmies[i]);
    }
    Armies = CombinedArmy.ToArray();
    // vSync is on while the menu runs; OnDestroy turns it off.
    QualitySettings.vSyncCount = 1;
    RefreshProjectiles();
    LoadCustomsFromDrive();

    InitCustomUnitsDrop();
    UpdateUnitList();
    InMainMenu = true;
    InitAllUnitsDrop();
    float music = PlayerPrefs.GetFloat("musicvolume", 0.8f);
    MusicVol.value = music;
    // The master slider shows the stored volume (slider value * 0.8) divided by 0.8.
    MasterVol.value = PlayerPrefs.GetFloat("vol", 1) * 1.25f;
    if (PlayerPrefs.GetInt("showfps", 0) > 0)
    {
      ShowFps.isOn = true;
    }
    else
    {
      ShowFps.isOn = false;
    }
    UEBSTwoLighting.DisplayFps = ShowFps.isOn;
    // On first launch every graphics setting is set to level 3 and stored; later launches restore
    // the stored values.
    if (PlayerPrefs.GetInt("UEBSFIRSTLAUNCH") == 0)
    {
      PlayerPrefs.SetInt("UEBSFIRSTLAUNCH", 1);
      Debug.Log("First time launch");
      FirstLaunch = true;
      int lv = 3;
      OverAllGraphics.value = lv;
      OverAllGraphics.RefreshShownValue();
      CharacterMeshDetail.value = lv;
      CharacterMeshDetail.RefreshShownValue();
      MaxBoneAnimators.value = lv;
      MaxBoneAnimators.RefreshShownValue();
      PostProcessing.value = lv;
      PostProcessing.RefreshShownValue();
      EnvironmentDetail.value = lv;
      EnvironmentDetail.RefreshShownValue();
      ShadowsAndLighting.value = lv;
      ShadowsAndLighting.RefreshShownValue();
      PlayerPrefs.SetInt("overallgraphics", lv);
      PlayerPrefs.SetInt("charactergraphics", lv);
      PlayerPrefs.SetInt("bonegraphics", lv);
      Debug.Log("bones set to " + lv);


      PlayerPrefs.SetInt("postgraphics", lv);
      PlayerPrefs.SetInt("environmentgraphics", lv);
      PlayerPrefs.SetInt("shadowsgraphics", lv);

      QualitySettings.SetQualityLevel(lv);
    }
    else
    {
      QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("environmentgraphics"));

      StopOverall = true;
      OverAllGraphics.value = PlayerPrefs.GetInt("overallgraphics");
      CharacterMeshDetail.value = PlayerPrefs.GetInt("charactergraphics");
      MaxBoneAnimators.value = PlayerPrefs.GetInt("bonegraphics");
      PostProcessing.value = PlayerPrefs.GetInt("postgraphics");
      EnvironmentDetail.value = PlayerPrefs.GetInt("environmentgraphics");
      ShadowsAndLighting.value = PlayerPrefs.GetInt("shadowsgraphics");
    }
    // From here on, CheckAllGraphics saves changes.
    Ready = true;
    for (var i = 0; i < Musics.Length; ++i)
    {
      Musics[i].volume = music;
    }
    // Map zoom starts at 2; Update caps it by the map's terrain size.
    curzoom = 2;

    BattleMap.gameObject.SetActive(true);

    System.GC.Collect();
    Cursor.lockState = CursorLockMode.None;
    Cursor.visible = true;

    // MapSelect options follow Maps.Maps order, so its value indexes the maps.
    MapSelect.options.Clear();
    for (var i = 0; i < Maps.Maps.Count; ++i)
    {
      Dropdown.OptionData op = new Dropdown.OptionData();
      op.text = Maps.Maps[i].MapName;
      MapSelect.options.Add(op);
    }
    MapSelect.RefreshShownValue();

    GpuMemory = SystemInfo.graphicsMemorySize;

    Debug.Log("gpu memory is " + GpuMemory);
    UpdateArmySizes = true;
    UpdateUnitList();

    //Setup Maps
    for (var i = 0; i < Maps.Maps.Count; ++i)
    {
      // One sprite per map from its MapImage, with the pivot at the center; a MapSprites index
      // matches the map index when the list starts empty.
      Sprite newone = Sprite.Create(Maps.Maps[i].MapImage, new Rect(0.0f, 0.0f, Maps.Maps[i].MapImage.width, Maps.Maps[i].MapImage.height), new Vector2(0.5f, 0.5f), 100.0f);
      MapSprites.Add(newone);
    }
    MapSprite.sprite = MapSprites[0];
    mapimage = MapSprites[0].texture;
    ArmyCount.text = UnitUiList.Count + "";
    // Slot 0 holds the setup saved by the last PrepareSpawnArmies.
    if (LoadPrevious)
    {
      LoadBattle(0);
    }
    // Coming back from a battle shows the setup screen directly; otherwise the intro credits show
    // first.
    if (DidBattle)
    {
      MainStart.gameObject.SetActive(false);
      MainCanv.gameObject.SetActive(true);
      IntroCredit.gameObject.SetActive(false);
      BattleMap.gameObject.SetActive(true);
    }
    else
    {
      MainCanv.gameObject.SetActive(false);
      IntroCredit.gameObject.SetActive(true);
      BattleMap.gameObject.SetActive(false);
    }
  }



  /// <summary>
  /// Returns the category index, creating the category if it is new. Returns -1 for an empty
  /// category, and UpdateUnitList then leaves that unit out of the list.
  /// </summary>
  private int CheckCategory(Army army)
  {
    if (army.BattleUnitSetting.UnitCategory != "")
    {
      bool Found = false;
      for (var i = 0; i < AllUnits.Count; ++i)
      {
        if (AllUnits[i].Category == army.BattleUnitSetting.UnitCategory)
        {
          return i;
        }
      }
      if (!Found)
      {
        Unit NW = new Unit();
        NW.Category = army.BattleUnitSetting.UnitCategory;
        NW.Armies = new List<MapArmy>();
        // Categories are created in the order their first army appears in Armies.
        AllUnits.Add(NW);
        return AllUnits.Count - 1;
      }
    }
    else
    {
      Debug.Log("Unit does not have a category");
    }
    return -1;
  }

  /// <summary>
  /// Custom units only join an existing category and never create one; -1 leaves them out.
  /// </summary>
  private int CheckCustomCategory(UnitCustom.CustomStats army)
  {
    if (army.CustomCategory != "")
    {
      for (var i = 0; i < AllUnits.Count; ++i)
      {
        if (AllUnits[i].Category == army.CustomCategory)
        {
          return i;
        }
      }
    }
    return -1;
  }


  /// <summary>
  /// Regroups all official armies and custom units by category into a fresh AllUnits and rebuilds
  /// every row's dropdowns; call it after Armies or AllCustom change.
  /// </summary>
  public void UpdateUnitList()
  {
    AllUnits = new List<Unit>();
    for (var i = 0; i < Armies.Length; ++i)
    {
      int C = CheckCategory(Armies[i]);
      if (C >= 0)
      {
        AllUnits[C].Armies.Add(NewArmy(Armies[i], false, null));
      }
    }
    for (var i = 0; i < AllCustom.Count; ++i)
    {
      int C = CheckCustomCategory(AllCustom[i]);
      if (C >= 0)
      {
        AllUnits[C].Armies.Add(NewArmy(AllCustom[i].ArmyOfficial, true, AllCustom[i]));
      }
    }
    RefreshUiList();
  }

  /// <summary>
  /// Rebuilds each row's category options from AllUnits, then its unit options for the selected
  /// category.
  /// </summary>
  private void RefreshUiList()
  {
    for (var i1 = 0; i1 < UnitUiList.Count; ++i1)
    {
      if (UnitUiList[i1].Category.options != null)
      {

        UnitUiList[i1].Category.ClearOptions();
      }
      for (var i = 0; i < AllUnits.Count; ++i)
      {

        Dropdown.OptionData Option = new Dropdown.OptionData();
        Option.text = AllUnits[i].Category;
        UnitUiList[i1].Category.options.Add(Option);
        UnitUiList[i1].Category.RefreshShownValue();
      }
      RefreshUnitTypes(UnitUiList[i1]);
    }
  }

  /// <summary>
  /// Lists the units of the row's selected category, using custom names for custom entries;
  /// Category.value must be below AllUnits.Count.
  /// </summary>
  public void RefreshUnitTypes(ParentUnitMenu Ui)
  {
    int CatId = Ui.Category.value;
    Ui.Unit.ClearOptions();
    for (var i = 0; i < AllUnits[CatId].Armies.Count; ++i)
    {

      Dropdown.OptionData Option = new Dropdown.OptionData();
      if (AllUnits[CatId].Armies[i].IsCustom)
      {
        Option.text = AllUnits[CatId].Armies[i].CustomArmy.CustomUnitName;
      }
      else
      {

        Option.text = AllUnits[CatId].Armies[i].army.BattleUnitSetting.UnitName;
      }
      Ui.Unit.options.Add(Option);
      Ui.Unit.RefreshShownValue();
    }
  }
  /// <summary>
  /// Per-frame menu upkeep: list scrolling, the start-button gate, map zoom and scale readout,
  /// battle area and performance checks, pending marker resizes and load progress.
  /// </summary>
  void Update()
  {

    // The up arrow moves every row down 30 units and the down arrow moves them up 30, scrolling
    // the army list.
    if (Input.GetKeyDown(KeyCode.UpArrow))
    {
      float d = -30;
      foreach (ParentUnitMenu units in UnitUiList)
      {
        units.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, d);
      }
    }
    if (Input.GetKeyDown(KeyCode.DownArrow))
    {
      float d = -30;
      foreach (ParentUnitMenu units in UnitUiList)
      {
        units.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, d);
      }
    }
    if (TestFloatParse)
    {
      FloatOutput = FloatParse(ftest);
    }
    //Permit battle?
    int CurTeam = UnitUiList[0].Team.value;
    // A battle is allowed only when at least one row's team differs from the first row's team.
    bool PermitBattle = false;
    TotalBattleSize = 0;

    for (var i = 0; i < UnitUiList.Count; ++i)
    {
      // Empty spacing or rank fields become 1 only once they lose focus, so they can be cleared
      // while typing.
      if (!UnitUiList[i].Space.isFocused)
      {
        if (UnitUiList[i].Space.text == "")
        {
          UnitUiList[i].Space.text = 1 + "";
        }
      }
      if (!UnitUiList[i].Rank.isFocused)
      {
        if (UnitUiList[i].Rank.text == "")
        {
          UnitUiList[i].Rank.text = 1 + "";
        }
      }
      // Amount goes through FloatParse and is truncated, so an empty field counts as 0 here.
      TotalBattleSize += (int)FloatParse(UnitUiList[i].Amount.text);
      if (UnitUiList[i].Team.value != CurTeam)
      {
        PermitBattle = true;
      }
    }
    StartBattleButton.interactable = (PermitBattle);
    // Each wheel step scales zoom by 1.1 or 0.9, with a floor of 1.01.
    if (Input.GetAxis("Mouse ScrollWheel") > 0f)
    {
      curzoom = Mathf.Max(1.01f, curzoom + (curzoom * 0.1f));
    }
    if (Input.GetAxis("Mouse ScrollWheel") < 0f)
    {
      curzoom = Mathf.Max(1.01f, curzoom - (curzoom * 0.1f));
    }

    // Cap example: a 4000 terrain allows zoom up to 40.
    curzoom = Mathf.Min(Maps.Maps[SelectedScene].TerrainSize * 0.01f, curzoom);
    if (curzoom != lastzoom)
    {
      lastzoom = curzoom;

      // Zoom is parented to Center while Center is rescaled, so the map scales about Center;
      // setting parent keeps the world transform, so Zoom keeps its new size and place when moved
      // back. Center's scale is absolute, so each change scales the map by new zoom / old zoom.
      Transform Parent = Zoom.parent;
      Zoom.parent = Center;
      Center.localScale = new Vector3(curzoom, curzoom, curzoom);

      Zoom.parent = Parent;
    }

    // Scale readout in km, rounded to two decimals: terrain 4000 at zoom 2 gives 4000 / 1.99 /
    // 1000 = 2.01 km.
    DistanceMeasure.text = "<-  " + (Mathf.Round(Maps.Maps[SelectedScene].TerrainSize / (curzoom - 0.01f) / 1000 * 100) * 0.01f) + " km  ->";
    CalculateArmyDistance();
    UpdateBattleSize();
    if (UpdateArmySizes)
    {
      UpdateArmySizes = false;
      for (var i = 0; i < UnitUiList.Count; ++i)
      {
        if (UnitUiList[i].Space.text != "" && UnitUiList[i].Rank.text != "")
        {
          float parsedValue = FloatParse(UnitUiList[i].Space.text);
          // Spacing under 1 is raised to 1 and a rank shape under 0.001 becomes 0.1, both written
          // back to the field.
          if (parsedValue < 1)
          {
            parsedValue = 1;
            UnitUiList[i].Space.text = parsedValue + "";
          }
          parsedValue = FloatParse(UnitUiList[i].Rank.text);
          if (parsedValue < 0.001)
          {
            Debug.Log("VALUE TOO LOW FOR RANK" + parsedValue);
            parsedValue = 0.1f;
            UnitUiList[i].Rank.text = parsedValue + "";
          }
          CalculateArmySize(UnitUiList[i].ArmyUi, AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army, int.Parse(UnitUiList[i].Amount.text), FloatParse(UnitUiList[i].Space.text), FloatParse(UnitUiList[i].Rank.text));

        }
      }
    }
    // Shows the async progress plus 9 points, with the bar capped at full.
    if (loading)
    {
      if (asyncLoad != null)
      {
        LoadPercent.text = Mathf.Round(asyncLoad.progress * 100) + 9 + "%";
        LoadBar.fillAmount = Mathf.Min(1, asyncLoad.progress + 0.09f);
      }
    }

  }

  /// <summary>
  /// Estimates the square area the battle needs from the markers: for each pair of armies it adds
  /// their distance, both formation radii and 400, never below 500, and keeps the largest.
  /// MapCorner becomes the corner of that square around a point between the two armies, and the
  /// result goes to CurrentMapBoundary.
  /// </summary>
  public void CalculateArmyDistance()
  {
    Vector2 MidPoint;
    float RadOne;

    float RadTwo;
    float farthest = 0;
    float extSpaceOne = 1;
    float extSpaceTwo = 1; Vector2 Pos;
    Vector3 CameraMid;
    Vector2 CM;
    Vector3 One; Vector3 Two;
    Vector2 Up;
    float frontOffset = 0;
    for (var i = 0; i < UnitUiList.Count; ++i)
    {
      MidPoint = GetArmyPos(UnitUiList[i].ArmyUi);
      extSpaceOne = FloatParse(UnitUiList[i].Rank.text);
      // frontOffset is the formation depth along the marker's up direction; a larger rank shape
      // gives a shallower depth.
      frontOffset = (1 / extSpaceOne *
               FloatParse(UnitUiList[i].Space.text) *
               AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army.Spacing *
               Mathf.Round(Mathf.Sqrt((int)FloatParse(UnitUiList[i].Amount.text))) *
               1.1f);
      // The radius uses the longer side, max(rank, 1/rank). Example: 10000 soldiers (sqrt 100),
      // rank 1, spacing field 1 and unit spacing 2 give 1 * 1 * 2 * 100 * 1.1 = 220.
      extSpaceOne = Mathf.Max(extSpaceOne, (1 / extSpaceOne));
      RadOne = (extSpaceOne *
               FloatParse(UnitUiList[i].Space.text) *
               AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army.Spacing *
               Mathf.Round(Mathf.Sqrt((int)FloatParse(UnitUiList[i].Amount.text))) *
               1.1f);
      CM = new Vector2(UnitUiList[i].ArmyUi.up.x, UnitUiList[i].ArmyUi.up.y);
      // One is the marker's center pulled back 40% of the depth against its up direction.
      One = MidPoint - (CM * frontOffset * 0.4f);

      for (var e = 0; e < UnitUiList.Count; ++e)
      {
        if (e != i)
        {
          Pos = GetArmyPos(UnitUiList[e].ArmyUi);
          extSpaceTwo = FloatParse(UnitUiList[e].Rank.text);
          frontOffset = (1 / extSpaceOne *
                    FloatParse(UnitUiList[i].Space.text) *
                    AllUnits[UnitUiList[i].Category.value].Armies[UnitUiList[i].Unit.value].army.Spacing *
                    Mathf.Round(Mathf.Sqrt((int)FloatParse(UnitUiList[i].Amount.text))) *
                    1.1f);
          extSpaceTwo = Mathf.Max(extSpaceTwo, (1 / extSpaceTwo));
          RadTwo = (extSpaceTwo * FloatParse(UnitUiList[e].Space.text) *
                    AllUnits[UnitUiList[e].Category.value].Armies[UnitUiList[e].Unit.value].army.Spacing *
                    Mathf.Round(Mathf.Sqrt((int)FloatParse(UnitUiList[e].Amount.text))) *
                    1.1f);
          float Last = farthest;
          // Example: two armies of radius 220 that are 1000 apart give 1000 + 440 + 400 = 1840.
          farthest = Mathf.Max(500, Mathf.Max(farthest, GetFarthest(MidPoint, Pos, RadOne + RadTwo) + 400));
          CM = new Vector2(UnitUiList[e].ArmyUi.up.x, UnitUiList[e].ArmyUi.up.y);
          Two = Pos - (CM * frontOffset * 0.4f);
          if (Last < farthest)
          {
            // The camera center lies between both pulled-back points at a lerp factor of half the
            // radius ratio, capped at 0.99; equal radii give 0.5, the midpoint.
            Up = Vector3.Lerp(One, Two, Mathf.Min(0.99f, RadTwo / RadOne * 0.5f));
            CameraMid = new Vector3(Up.x, 1500, Up.y);
            // MapCorner is that center minus half the area on x and z, at height 1500;
            // PrepareSpawnArmies passes it to NavGrid as GridCornerFit.
            MapCorner = CameraMid;
            MapCorner.x -= farthest * 0.5f;
            MapCorner.z -= farthest * 0.5f;
          }
        }
      }
    }
    CurrentMapBoundary = farthest;
  }


  /// <summary>
  /// Distance between the two map points plus the given radius sum.
  /// </summary>
  float GetFarthest(Vector2 army1, Vector2 army2, float AddedScaleRatio)
  {
    float meterspace = Vector2.Distance(army1, army2);

    return meterspace + AddedScaleRatio;
  }
  /// <summary>
  /// Same marker-to-world mapping as PrepareSpawnArmies, returned as (world x, world z).
  /// </summary>
  public Vector2 GetArmyPos(RectTransform army)
  {
    float Div = MapSprite.rectTransform.sizeDelta.x;
    Vector2 NewUiPos = new Vector2(army.anchoredPosition.x, army.anchoredPosition.y);
    NewUiPos.x /= Div;
    NewUiPos.y /= Div;
    NewUiPos *= Maps.Maps[SelectedScene].TerrainSize;
    NewUiPos.x += Maps.Maps[SelectedScene].TerrainCorner.x;
    NewUiPos.y += Maps.Maps[SelectedScene].TerrainCorner.z;
    return NewUiPos;
  }
  /// <summary>
  /// Fills ArmiesToSpawn and the other static battle settings first, then keeps LoadMusic alive
  /// across the scene change and starts loading the map's scene; LoadMapMod gets the map name and
  /// subfolder.
  /// </summary>
  public void StartBattle()
  {
    PrepareSpawnArmies();
    DontDestroyOnLoad(LoadMusic);
    loading = true;
    LoadMapMod.prefabName = Maps.Maps[SelectedScene].MapName;
    LoadMapMod.subFolder = Maps.Maps[SelectedScene].SubFolderDirectory;
    asyncLoad = SceneManager.LoadSceneAsync(Maps.Maps[SelectedScene].SceneName);
  }
  /// <summary>
  /// Only keeps LoadMusic across a scene change and turns on the progress display for asyncLoad.
  /// </summary>
  public void StartCampaign()
  {
    DontDestroyOnLoad(LoadMusic);
    loading = true;
  }

  /// <summary>
  /// Places the four map-bound markers and sizes one army marker. Each bound is the grid's offset
  /// from a terrain edge, divided by TerrainSize and multiplied by the sprite size. The marker's
  /// sizeDelta (500 * Rank, 500 / Rank) keeps its area fixed while Rank sets its shape, and
  /// localScale makes the 500-unit side match sqrt(Amount) soldiers.
  /// </summary>
  private void CalculateArmySize(RectTransform UiAmry, Army RealArmy, int Amount, float Space, float Rank)
  {
    float xsDif = Maps.Maps[SelectedScene].GridCorner.x - Maps.Maps[SelectedScene].TerrainCorner.x;
    xsDif /= Maps.Maps[SelectedScene].TerrainSize;
    xsDif *= MapSprite.rectTransform.sizeDelta.x;
    Vector3 PosRight = BoundsRight.anchoredPosition;
    PosRight.x = xsDif;
    BoundsRight.anchoredPosition = PosRight;

    xsDif = (Maps.Maps[SelectedScene].GridCorner.x + Maps.Maps[SelectedScene].GridSize) - (Maps.Maps[SelectedScene].TerrainCorner.x + Maps.Maps[SelectedScene].TerrainSize);
    xsDif /= Maps.Maps[SelectedScene].TerrainSize;
    xsDif *= MapSprite.rectTransform.sizeDelta.x;
    PosRight = BoundsLeft.anchoredPosition;
    PosRight.x = xsDif;
    BoundsLeft.anchoredPosition = PosRight;

    xsDif = Maps.Maps[SelectedScene].GridCorner.z - Maps.Maps[SelectedScene].TerrainCorner.z;
    xsDif /= Maps.Maps[SelectedScene].TerrainSize;
    xsDif *= MapSprite.rectTransform.sizeDelta.y;
    PosRight = BoundsBottom.anchoredPosition;
    PosRight.y = xsDif;
    BoundsBottom.anchoredPosition = PosRight;

    xsDif = (Maps.Maps[SelectedScene].GridCorner.z + Maps.Maps[SelectedScene].GridSize) - (Maps.Maps[SelectedScene].TerrainCorner.z + Maps.Maps[SelectedScene].TerrainSize);
    xsDif /= Maps.Maps[SelectedScene].TerrainSize;
    xsDif *= MapSprite.rectTransform.sizeDelta.y;
    PosRight = BoundsTop.anchoredPosition;
    PosRight.y = xsDif;
    BoundsTop.anchoredPosition = PosRight;

    // Example: a sprite 1000 wide on terrain 4000 gives 0.25 per meter / 500 = 0.0005; 10000
    // soldiers at unit spacing 2 and Space 1 give scale 100 * 2 * 0.0005 = 0.1, so a square marker
    // is 50 units wide, which is 200 m on the map.
    float MapSprScale = (MapSprite.rectTransform.sizeDelta.x / Maps.Maps[SelectedScene].TerrainSize);
    MapSprScale /= 500;
    Debug.Log("Scale mult: " + MapSprScale);
    float minSpace = Mathf.Sqrt(Amount) * RealArmy.Spacing * MapSprScale * Space;
    UiAmry.sizeDelta = new Vector2(500 * Rank, 500 * ((1 / Rank)));
    UiAmry.transform.localScale = new Vector3(minSpace, minSpace, minSpace);

    UpdateBattleSize();
  }

  /// <summary>
  /// Adds a row by cloning the last one and a marker, places the row 49% of its height lower, gives
  /// it a team color, puts a second row on team 1 and sizes the new marker. Rows are added while
  /// there are at most 120, so the list tops out at 121.
  /// </summary>
  public void AddArmy()
  {
    if (UnitUiList.Count <= 120)
    {
      GameObject UnitGroup = Instantiate(UnitUiList[UnitUiList.Count - 1].gameObject,
                                        UnitUiList[UnitUiList.Count - 1].transform.position,
                                       UnitUiList[UnitUiList.Count - 1].transform.rotation);
      UnitGroup.transform.parent = UnitUiList[UnitUiList.Count - 1].transform.parent;
      RectTransform group = UnitGroup.GetComponent<RectTransform>();
      group.position = UnitUiList[UnitUiList.Count - 1].GetComponent<RectTransform>().position;
      group.localScale = UnitUiList[UnitUiList.Count - 1].transform.localScale;
      group.localPosition = new Vector3(group.localPosition.x, group.localPosition.y - group.sizeDelta.y * 0.49f, group.position.z);

      UnitUiList.Add(UnitGroup.GetComponent<ParentUnitMenu>());


      RectTransform oGroup = UnitUiList[UnitUiList.Count - 1].ArmyUi;
      GameObject NarmyObj = Instantiate(oGroup.gameObject,
                                        oGroup.transform.position,
                                        oGroup.transform.rotation);
      NarmyObj.transform.parent = oGroup.transform.parent;
      RectTransform index = NarmyObj.GetComponent<RectTransform>();
      index.localScale = oGroup.transform.localScale;
      // The new marker starts 50 units below oGroup, and the new row's ArmyUi is pointed at it.
      index.position = new Vector3(oGroup.position.x, oGroup.position.y - 50, oGroup.position.z);
      UnitGroup.GetComponent<ParentUnitMenu>().ArmyUi = index;



      UpdateUnitList();


      ArmyCount.text = UnitUiList.Count + "";

      Image Im = UnitUiList[UnitUiList.Count - 1].Team.GetComponent<Image>();
      Color rand;
      rand = new Color();
      // The first rows take colors from Cols with alpha forced to 1. Later rows get random colors
      // with each channel at least 0.1, redrawn, up to once per row, when closer than 0.1 in RGBA
      // distance to an existing row's team color.
      if (UnitUiList.Count - 1 < Cols.Length - 1)
      {
        Cols[UnitUiList.Count - 1].a = 1;
        rand = Cols[UnitUiList.Count - 1];
      }
      else
      {
        rand = new Color(Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               1);
        if (UnitUiList.Count > 1)
        {
          for (var i = 0; i < UnitUiList.Count; ++i)
          {
            bool tooClose = false;
            for (var i2 = 0; i2 < UnitUiList.Count - 1; ++i2)
            {
              if (Vector4.Distance(rand, UnitUiList[i2].Team.GetComponent<Image>().color) < 0.1f)
              {
                tooClose = true;
                Debug.Log("Too close");
              }
            }
            if (tooClose)
            {
              rand = new Color(Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               Mathf.Min(1, UnityEngine.Random.value + 0.1f),
                               1);
            }
          }
        }
      }
      // Spacing below 1 is raised to 1.
      float wsd = FloatParse(UnitUiList[UnitUiList.Count - 1].Space.text);
      if (wsd < 1) { wsd = 1; }
      UnitUiList[UnitUiList.Count - 1].Space.text = wsd + "";
      Im.color = rand;
      // With two rows, the second is put on team 1 so the pair can start a battle.
      if (UnitUiList.Count == 2)
      {
        UnitUiList[UnitUiList.Count - 1].Team.value = 1;
      }
      // The marker takes the team color but keeps its own alpha.
      UnitUiList[UnitUiList.Count - 1].ArmyUi.GetComponent<Image>().color = new Color(Im.color.r,
                                                                                      Im.color.g,
                                                                                      Im.color.b,
                                                                                      UnitUiList[UnitUiList.Count - 1].ArmyUi.GetComponent<Image>().color.a);
      CalculateArmySize(index,
                           AllUnits[UnitUiList[UnitUiList.Count - 1].Category.value].Armies[UnitUiList[UnitUiList.Count - 1].Unit.value].army,
                           int.Parse(UnitUiList[UnitUiList.Count - 1].Amount.text),
                           FloatParse(UnitUiList[UnitUiList.Count - 1].Space.text),
                           FloatParse(UnitUiList[UnitUiList.Count - 1].Rank.text)
                           );

      UpdateBattleSize();
    }


  }
  /// <summary>
  /// Clears back to one row set to category 0, unit 0 and 100000 soldiers, with its marker at its
  /// parent's origin.
  /// </summary>
  public void ResetBattle()
  {
    for (var i = 0; i < Mathf.Max(0, UnitUiList.Count); ++i)
    {
      RemoveLastArmy();
    }
    UnitUiList[0].Category.value = 0;
    UnitUiList[0].Unit.value = 0;
    UnitUiList[0].Amount.text = 100000 + "";

    UnitUiList[0].ArmyUi.transform.localPosition = Vector3.zero;
  }

  /// <summary>
  /// Raises a performance warning from graphics memory per unit of load. Load is the soldier total
  /// plus world area * 0.004, plus world area * 0.015 with RTS on; the area is CurrentMapBoundary
  /// squared with the map boundary on, otherwise the map grid size squared.
  /// </summary>
  public void UpdateBattleSize()
  {

    float FpsCapEstimate = Mathf.Max(1, GpuMemory - 500);
    ThreadManager.NoGore = NoGore.isOn;
    int FrameDivier = 0;
    float worldSizeCalc = 0;
    if (MapBoundary.isOn)
    {
      worldSizeCalc = CurrentMapBoundary * CurrentMapBoundary;
    }
    else
    {

      worldSizeCalc = Maps.Maps[SelectedScene].GridSize;
      worldSizeCalc *= worldSizeCalc;
    }
    if (EnableRts.isOn)
    {
      FrameDivier += (int)(worldSizeCalc * 0.015f);
    }
    FrameDivier += (int)(worldSizeCalc * 0.004f);
    // Example: 4096 MB gives 3596; a 2000 boundary with RTS on adds 4000000 * 0.019 = 76000;
    // 1000000 soldiers make 3596 / 1076000 = 0.0033, below 0.0035 but not below 0.0024, so
    // "Moderately Slow".
    float CalcGpuMem = FpsCapEstimate / ((float)TotalBattleSize + (float)FrameDivier);
    PerformanceWarning.gameObject.SetActive(false);
    // Thresholds are checked from mildest to worst, so the lowest one passed sets the text.
    if (CalcGpuMem < 0.0035f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: Moderately Slow.";
    }
    if (CalcGpuMem < 0.0024f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: Poor.";
    }
    if (CalcGpuMem < 0.0014f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: Extremely Slow!";
    }
    if (CalcGpuMem < 0.00096f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: Unplayable!";
    }
    if (CalcGpuMem < 0.00058f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: No... Just No!";
    }
    if (CalcGpuMem < 0.0004f)
    {


      PerformanceWarning.gameObject.SetActive(true);
      PerformanceWarning.text = "Performance Warning: After one hour, you might see one frame..";
    }
  }

  /// <summary>
  /// Removes the last row; with one row left nothing is removed.
  /// </summary>
  public void RemoveLastArmy()
  {
    Debug.Log("removing army " + (UnitUiList.Count - 1));
    RemoveArmy(UnitUiList[UnitUiList.Count - 1]);
  }
  /// <summary>
  /// Destroys the row and its marker unless it is the only row left, then moves the following rows
  /// up by 49% of their height to close the gap.
  /// </summary>
  public void RemoveArmy(ParentUnitMenu Group)
  {
    if (UnitUiList.Count > 1)
    {
      int ID = GetIdArmy(Group);

      Destroy(UnitUiList[ID].ArmyUi.gameObject);
      Destroy(UnitUiList[ID].gameObject);
      UnitUiList.RemoveAt(ID);
      ArmyCount.text = UnitUiList.Count + "";
      for (var i = ID; i < UnitUiList.Count; ++i)
      {
        RectTransform group = UnitUiList[i].GetComponent<RectTransform>();
        group.localPosition = new Vector3(group.localPosition.x, group.localPosition.y + group.sizeDelta.y * 0.49f, group.position.z);
      }
    }
    UpdateBattleSize();
  }

  public void ExitGame()
  {
    Application.Quit();
  }

  /// <summary>
  /// Position of the row in UnitUiList, or -1.
  /// </summary>
  private int GetIdArmy(ParentUnitMenu UiGroup)
  {
    for (var i = 0; i < UnitUiList.Count; ++i)
    {
      if (UnitUiList[i] == UiGroup)
      {
        return i;
      }
    }
    return -1;
  }

}
