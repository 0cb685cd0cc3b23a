/*
 * Finds mod files at startup and turns them into extra maps and unit types for the BattleMenu on
 * the same object. Start builds the UrlSearch folder list, which it extends with a
 * streaming-assets map test folder and, when Steam is up, each subscribed workshop item's install
 * folder. It scans a character test folder first and then every listed folder for files ending in
 * "bgmod". MAPMODDATA-name files add a map based on BlankMap's entry at index 1. MODDATA-name
 * files clone a BaseModArmy template and apply key=value stats to it. Accepted armies are appended
 * to BattleMenu.Armies, and the static AddedObs list lets a later Start destroy the clones made
 * here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.IO;
using System;
using System.Reflection.Emit;
using Steamworks;

public class LoadMods : MonoBehaviour
{
    /// <summary>
    /// Templates cloned for character mods; the index is the file's animset value minus one, or
    /// DefaultAnimSet, and is floored at zero.
    /// </summary>
    public Army[] BaseModArmy;
    /// <summary>
    /// Its Maps[1] entry supplies every starting value for a map mod: image, terrain and grid
    /// corners, grid size, resolution and terrain size.
    /// </summary>
    public MapListing BlankMap;

    /// <summary>
    /// Folders scanned after the character test folder; Start appends the map test folder and each
    /// existing workshop install folder.
    /// </summary>
    public List<string> UrlSearch;
    /// <summary>
    /// Zero-based template index for the file being read; it is set again for every MODDATA file.
    /// </summary>
    int AnimSet;
    BattleMenu bm;
    public Transform ErrorWindow;
    public Text ErrorText;
    /// <summary>
    /// Maps a soundpres value from a mod file to a SoundLibrary index; a negative entry leaves the
    /// clone with its template's SoundLibrary.
    /// </summary>
    public int[] SoundLookUp;
    /// <summary>
    /// When true, Start skips the folder scan and the army merge, but it still destroys the clones
    /// already held in AddedObs.
    /// </summary>
    public static bool loaded;
    /// <summary>
    /// Used directly as a zero-based index, unlike the one-based animset key; the default 1 picks
    /// BaseModArmy[1].
    /// </summary>
    public int DefaultAnimSet = 1;
    public Text NotInitialized;

    public Text ModsactiveLabel;
    /// <summary>
    /// Counts accepted character mods for ModsactiveLabel; map mods and rejected name clashes are
    /// not counted.
    /// </summary>
    public int ModsLoaded;

    /// <summary>
    /// Static, so it outlives scene loads together with the DontDestroyOnLoad clones it holds; each
    /// Start destroys those clones before it rebuilds.
    /// </summary>
    public static List<GameObject> AddedObs;
    void Awake()
    {
        // STEAM INITIALIZE
        if (!SteamManager.Initialized && Application.isPlaying)
        {
            SteamAPI.Init();
        }
        gameObject.GetComponent<BattleMenu>();
    }
    private void OnDestroy()
    {
    }
    IEnumerator waiter()
    {
        yield return new WaitForSecondsRealtime(8);
    }
    /// <summary>
    /// Returns true when the name matches a mod army collected earlier in this scan or any army
    /// already in BattleMenu.Armies, so a mod can shadow neither a built-in unit nor another mod.
    /// The BattleMenu is fetched on first use.
    /// </summary>
    bool PrefabNameUsed(List<Army> check, string namecheck)
    {
        if (bm == null)
            bm = gameObject.GetComponent<BattleMenu>();
        for (int i = 0; i <check.Count; i++)
        {
            if(check[i].PrefabName == namecheck)
            {
                return true;
            }
        }
        for (int i = 0; i < bm.Armies.Length; i++)
        {
            if (bm.Armies[i].PrefabName==namecheck)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Scratch array shared by every FloatParse call and overwritten each time.
    /// </summary>
    static string[] sep;
    /// <summary>
    /// Accepts either '.' or ',' as the decimal mark. The part before the mark becomes the whole
    /// value, and the digits after it are divided by 10 to the power of their count: "1.05" gives 1
    /// + 5/100 = 1.05, and "3" gives 3. When there is more than one mark, only the last non-empty
    /// group of digits is added.
    /// </summary>
    public static float FloatParse(string text)
    {
        sep = text.Split('.', ',');
        sep[0].Trim();
        float ret = int.Parse(sep[0]);
        float lowest = 1;
        float additive = 0;
        if (sep.Length > 1)
        {
            for (int i = 1; i < sep.Length; i++)
            {
                sep[i].Trim();
                // Empty groups add nothing: "2." splits into "2" and "", so additive stays 0,
                // lowest stays 1, and the result is 2.
                if (sep[i] != "")
                {
                    additive = int.Parse(sep[i]);
                    lowest = Mathf.Pow(10, sep[i].Length);
                }
            }
            ret += (additive / lowest);
        }
        return ret;
    }
    /// <summary>
    /// Returns a texture decoded from an image file. On a missing file, a failed decode or a read
    /// exception, it logs the problem and returns null, so callers can keep their fallback.
    /// </summary>
    public static Texture2D LoadPNG(string filePath)
    {
        // Check if the file exists
        if (!File.Exists(filePath))
        {
            Debug.LogError("File does not exist: " + filePath);
            return null;
        }

        // LoadImage replaces the 2x2 placeholder size with the image's own size when decoding
        // succeeds.
        try
        {
            // Read the bytes from the file
            byte[] fileData = File.ReadAllBytes(filePath);

            // Create a Texture2D to load the image
            Texture2D texture = new Texture2D(2, 2);

            // Load the image from bytes into the texture
            if (texture.LoadImage(fileData))
            {
                return texture;
            }
            else
            {
                Debug.LogError("Failed to load texture from file.");
                return null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading texture: " + e.Message);
            return null;
        }
    }
    /// <summary>
    /// Runs the whole mod pass for this component. It builds the search list and clears old clones,
    /// then, unless loaded is set, reads every mod file and merges the new armies into BattleMenu.
    /// ErrorText is reset first, so messages from this pass accumulate after "Error! ".
    /// </summary>
    void Start()
    {
        ErrorText.text = "Error! ";
        if (!SteamManager.Initialized)
        {
            Debug.Log("Steam not initialized");
        }
        // Because this folder is in UrlSearch, it is scanned for both map and character files,
        // like any workshop folder.
        UrlSearch.Add(Application.streamingAssetsPath + "/ModMapTest");
        if (SteamManager.Initialized)
        {
            NotInitialized.text = "Steam status: initialized ";
            // STEAM DIRECTORY FINDER
            AppId_t testAppId;
            testAppId.m_AppId = 0;  // Replace with actual AppID
            string directory = "";
            uint directorySize = 999;

            // directorySize is the buffer length Steam may write into directory; the path it
            // returns is only logged.
            SteamApps.GetAppInstallDir(testAppId, out directory, directorySize);
            Debug.LogError("THIS IS THE APP ID: " + directory);
            // STEAM ITEMS FINDER
            PublishedFileId_t[] files = new PublishedFileId_t[SteamUGC.GetNumSubscribedItems()];
            // The array is sized from the subscribed-item count, and this call fills it with the
            // item ids.
            SteamUGC.GetSubscribedItems(files,(uint)files.Length);
            for (int i = 0; i < files.Length; i++)
            {
                ulong temp;
                string path;
                uint temp2;
                // Only the folder path is used; the size-on-disk and timestamp outputs are
                // discarded, and 999 is the path buffer length.
                SteamUGC.GetItemInstallInfo(files[i], out temp, out path, 999, out temp2);
                Debug.LogError("Steam mod file location " + path);
                // Items with a null or nonexistent folder are dropped without an error message.
                if (path != null && Directory.Exists(path))
                {
                    UrlSearch.Add(path);
                }
            }
        } else
        {
            // Without Steam the error window opens, but Start still goes on to clear clones and
            // scan the local folders.
            NotInitialized.text = "Steam status: Was not initialized at start";
            ErrorText.text += "Steam was not initialized at start, no mod check done.";
            ErrorWindow.gameObject.SetActive(true);
        }

        // Clones from an earlier Start are destroyed before the list is replaced, even when loaded
        // skips the rebuild below.
        if (AddedObs != null)
        {
            for (int i = 0; i < AddedObs.Count; i++)
            {
                Destroy(AddedObs[i]);
            }
        }
        AddedObs = new List<GameObject>();
        if(!loaded)
        {
        // Check each mod folder to see if a character refrences the same base army
        List<Army> ma = new List<Army>();
        // ma collects accepted armies from every folder, and PrefabNameUsed checks against it, so
        // name clashes are caught across folders as well as within one.
        BattleMenu bmen = gameObject.GetComponent<BattleMenu>();
        string SearchPath = Application.streamingAssetsPath;
        DirectoryInfo moddirmain = new DirectoryInfo(SearchPath);
        string[] lines;
        string[] pair;
        // npp runs one past UrlSearch.Count: step 0 scans the character test folder, and step n
        // scans UrlSearch[n - 1]. With UrlSearch holding the map test folder and two workshop
        // folders, four folders are scanned in that order.
        for (int npp = 0; npp < UrlSearch.Count + 1; npp++)
            {
                int k = npp - 1;
                if (k < 0)
                {
                    SearchPath = Application.streamingAssetsPath + "/ModCharacterTest";
                }
                else
                {
                    SearchPath = UrlSearch[k];
                }

                if (SearchPath != null && Directory.Exists(SearchPath))
                {

                    DirectoryInfo moddir = new DirectoryInfo(SearchPath);
                    // Only the folder's top level is read; subfolders are not searched.
                    FileInfo[] testfiles = moddir.GetFiles();
                    foreach (FileInfo finfo in testfiles)
                    {
                        string testread = "";
                        // A file not ending in bgmod is ignored, and so is one that ends in bgmod
                        // but starts with neither MAPMODDATA nor MODDATA.
                        if (IsBgMod(finfo.FullName.ToLower()))
                        {
                            // The file name, not the path, is split on '-': "MODDATA-Knight.bgmod"
                            // gives "MODDATA" and "Knight.bgmod", and the text before the first
                            // '.' of the second part becomes the mod name.
                            lines = finfo.Name.Split('-');
                            /////////MAPS FIRST//////////////////
                            if (lines[0] == "MAPMODDATA")
                            {
                                lines = lines[1].Split('.');
                                Debug.Log(".............///////////////////////MAP FOUND " + lines[0]);
                                testread = "";
                                // Every field starts from the template map entry; the file can
                                // then override grid size and terrain size and shift the grid
                                // corner.
                                TerrainSettings.MapCreate ma2 = new TerrainSettings.MapCreate();
                                ma2.SceneName = "BlankMap";
                                ma2.MapName = lines[0];
                                ma2.MapImage = BlankMap.Maps[1].MapImage;
                                ma2.TerrainCorner = BlankMap.Maps[1].TerrainCorner;
                                ma2.GridCorner = BlankMap.Maps[1].GridCorner;
                                ma2.GridSize = BlankMap.Maps[1].GridSize;
                                ma2.MapResolution = BlankMap.Maps[1].MapResolution;
                                ma2.MapList = bmen.Maps;
                                ma2.TerrainSize = BlankMap.Maps[1].TerrainSize;
                                // The image is looked for beside the mod file, with spaces around
                                // the dash: MAPMODDATA-Desert.bgmod looks for "mapimage -
                                // Desert.png" in the same folder.
                                string MapIm = SearchPath + "/mapimage - " + lines[0] + ".png";
                                Debug.LogError("map image is " + MapIm);
                                Texture2D loadim = LoadPNG(MapIm);
                                // A missing or undecodable image keeps the template's image.
                                ma2.MapImage = loadim != null ? loadim : ma2.MapImage;
                                ma2.SubFolderDirectory = SearchPath;
                                StreamReader sr2 = new StreamReader(finfo.FullName);
                                if (sr2 == null)
                                {
                                    Debug.Log("STREAM IS NULL!");
                                }
                                // Only the first ten lines are read, and keys must match exactly.
                                // MapCornerX and MapCornerZ are offsets added to the template
                                // corner, not absolute values: a template corner x of 100 with
                                // MapCornerX=-20 gives 80.
                                for (int i = 0; i < 10; i++)
                                {
                                    testread = sr2.ReadLine();
                                    if (testread != null)
                                    {
                                        pair = testread.Split('=');
                                        if (pair[0] == "size")
                                        {
                                            ma2.GridSize = int.Parse(pair[1]);
                                        }
                                        if (pair[0] == "tersize")
                                        {
                                            ma2.TerrainSize = int.Parse(pair[1]);
                                        }
                                        if (pair[0] == "MapCornerX")
                                        {
                                            ma2.GridCorner.x += float.Parse(pair[1]);
                                        }
                                        if (pair[0] == "MapCornerZ")
                                        {
                                            ma2.GridCorner.z += float.Parse(pair[1]);
                                        }
                                    }
                                }
                                // Appended to the same map list object that ma2.MapList refers to.
                                bmen.Maps.Maps.Add(ma2);
                            }
                            ///////armies are here now///
                            if (lines[0] == "MODDATA")
                            {
                                lines = lines[1].Split('.');
                                Debug.Log("MOD FOUND " + lines[0]);
                                bool foundanimset = false;
                                // The first line is read before the stat loop to look for
                                // animset=N, which is one-based: animset=1 selects BaseModArmy[0],
                                // and animset=0 gives -1, which is clamped to 0 when cloning.
                                StreamReader sr = new StreamReader(finfo.FullName);
                                testread = sr.ReadLine();
                                pair = testread.Split('=');
                                if (pair[0] == "animset")
                                {
                                    AnimSet = int.Parse(pair[1]) - 1;
                                    foundanimset = true;
                                }
                                else
                                {
                                    AnimSet = DefaultAnimSet;
                                }
                                // Check all other characters names when adding them so no two characters have the same name
                                    
                                    if (PrefabNameUsed(ma,lines[0]))
                                    {
                                        // On a clash the whole file is skipped and the message is
                                        // appended, so several clashes are listed one after
                                        // another in ErrorText.
                                        ErrorText.text += "Could not import character mod " + lines[0] + " another character has the same name!";
                                        ErrorWindow.gameObject.SetActive(true);
                                    }
                                    else
                                    {
                                        // Clones the chosen template; the clone is kept across
                                        // scene loads and tracked in AddedObs, so the next Start
                                        // can destroy it.
                                        GameObject newestex = Instantiate(BaseModArmy[Mathf.Max(0, AnimSet)].gameObject);
                                        AddedObs.Add(newestex);
                                        newestex.name = lines[0];
                                        Army Armnewtest = newestex.GetComponent<Army>();
                                        Armnewtest.PrefabName = lines[0];
                                        DontDestroyOnLoad(newestex);
                                        // The display name and the "Modded Units" category come
                                        // from the file name, not from the file's contents.
                                        Armnewtest.BattleUnitSetting.UnitName = lines[0];
                                        Armnewtest.BattleUnitSetting.UnitCategory = "Modded Units";
                                        Armnewtest.SubFolder = SearchPath;
                                        bool NotHuman = false;
                                        ModsLoaded++;
                                        bool sizefound = false;
                                        float SizeMaker = 1;
                                        // Handles up to 50 lines. When the first line was animset,
                                        // pass 0 reads the next line; otherwise pass 0 reuses the
                                        // first line, so it is parsed as a stat. foundanimset is
                                        // cleared after pass 0, so every later pass reads a new
                                        // line.
                                        for (int i = 0; i < 50; i++)
                                        {
                                            if (foundanimset || i > 0)
                                            {
                                                testread = sr.ReadLine();
                                            }
                                            foundanimset = false;
                                            // Once the file ends, ReadLine returns null and the
                                            // remaining passes do nothing; blank lines are skipped
                                            // the same way.
                                            if (testread != null && testread != "")
                                            {


                                                // Keys are compared exactly, so "hp = 5" or "HP=5"
                                                // is ignored. Whole-number keys use int.Parse, and
                                                // fractional keys use FloatParse.
                                                pair = testread.Split('=');
                                                if (pair[0] == "hp")
                                                {
                                                    Armnewtest.MaxHealth = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "attrange")
                                                {
                                                    Armnewtest.AttackRange = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "dmg")
                                                {
                                                    Armnewtest.Damage = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "weight")
                                                {
                                                    Armnewtest.Weight = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "attacktime")
                                                {
                                                    Armnewtest.AttackSpeed = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "attackbreak")
                                                {
                                                    Armnewtest.AttackBreakTime = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "splashdmg")
                                                {
                                                    Armnewtest.SplashDamage = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "splashdmgrng")
                                                {
                                                    Armnewtest.SplashDamageArea = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "impactforce")
                                                {
                                                    Armnewtest.HitForce = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "meleeblock")
                                                {
                                                    Armnewtest.BlockChance = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "rangeblock")
                                                {
                                                    Armnewtest.BlockProjectileChance = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "rangeblockforce")
                                                {
                                                    Armnewtest.BlockProjectileForce = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "meleearmor")
                                                {
                                                    Armnewtest.ArmorMelee = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "rangearmor")
                                                {
                                                    Armnewtest.ArmorRanged = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "rangearmorforce")
                                                {
                                                    Armnewtest.ArmorProjectileForce = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "projectile")
                                                {
                                                    // A non-negative value indexes
                                                    // BattleMenu.AllProjectiles; any negative value
                                                    // clears the template's projectile.
                                                    int pid = int.Parse(pair[1]);
                                                    if (pid >= 0)
                                                    {
                                                        Armnewtest.Projectile = bmen.AllProjectiles[pid];
                                                    }
                                                    else
                                                    {
                                                        Armnewtest.Projectile = null;
                                                    }
                                                }
                                                if (pair[0] == "projectilespeed")
                                                {
                                                    Armnewtest.ProjectileVelocity = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "burstamount")
                                                {
                                                    Armnewtest.BurstCount = int.Parse(pair[1]);
                                                }
                                                if (pair[0] == "burstrate")
                                                {
                                                    Armnewtest.BurstDelay = FloatParse(pair[1]);
                                                }
                                                if (pair[0] == "unitwidth")
                                                {
                                                    sizefound = true;
                                                    // The width is doubled and then rounded for grid
                                                    // spacing: unitwidth=1.2 gives SizeMaker 2.4 and a
                                                    // GridSpace and Spacing of 2. SizeMaker stays
                                                    // unrounded for the speed scaling after the loop.
                                                    SizeMaker = FloatParse(pair[1]) * 2f;
                                                    Armnewtest.GridSpace = Mathf.RoundToInt(SizeMaker);
                                                    Armnewtest.Spacing = Armnewtest.GridSpace;
                                                    Debug.Log("army width set to " + Armnewtest.Spacing + "unit width for " + Armnewtest.BattleUnitSetting.UnitName + " is " + pair[1]);
                                                }
                                                if (pair[0] == "accuracy")
                                                {

                                                    Armnewtest.Accuracy = int.Parse(pair[1]);
                                                Debug.Log("ACCURACY FOUND " + Armnewtest.Accuracy);
                                            }
                                                if (pair[0] == "soundpres")
                                                {
                                                    // With soundpres=3, the value stored in
                                                    // SoundLookUp[3] becomes SoundLibrary, not the 3
                                                    // itself.
                                                    int pid = SoundLookUp[int.Parse(pair[1])];
                                                    if (pid >= 0)
                                                    {
                                                        Armnewtest.SoundLibrary = pid;
                                                    }
                                                }
                                                // human=0 only logs a message, and the character is
                                                // still imported.
                                                if (pair[0] == "human")
                                                {
                                                    if (int.Parse(pair[1]) == 0)
                                                    {
                                                        Debug.Log("ERROR! NON HUMNANOID NOT SUPPORTED!");
                                                    }
                                                    else
                                                    {
                                                        NotHuman = false;
                                                    }
                                                }
                                            }
                                        }
                                        // A missing unitwidth only logs a message; GridSpace and
                                        // Spacing keep the template's values.
                                        if (!sizefound)
                                        {
                                            Debug.Log(Armnewtest.BattleUnitSetting.UnitName + "width not set?");
                                        }
                                        if (!NotHuman)
                                        {
                                            // Adding the army to ma is what puts it into the merge
                                            // and into later name checks.
                                            ma.Add(Armnewtest);
                                            // Movement speed is scaled down by twice the width; if
                                            // unitwidth is missing SizeMaker stays 1 and the speeds
                                            // are kept.
                                            Armnewtest.Animations.RunSpeedMult /= SizeMaker;
                                            Armnewtest.Animations.WalkSpeedMult /= SizeMaker;
                                            Armnewtest.Animations.JogSpeedMult /= SizeMaker;
                                            Armnewtest.Animations.StrafeSpeedMult /= SizeMaker;
                                        }
                                        else
                                        {
                                            ErrorWindow.gameObject.SetActive(ErrorWindow.gameObject);
                                            ErrorText.text += "Non-humanoid character not supported!";
                                        }
                                    }

                            }
                        }
                    }
                }
            }
            // Mod armies are appended after the existing ones, so existing indices into Armies
            // stay the same: with 12 built-in armies and 3 mods, the mods take indices 12 to 14.
            Army[] MergedArmies = new Army[bmen.Armies.Length + ma.Count];

            System.Array.Copy(bmen.Armies, MergedArmies, bmen.Armies.Length);
            System.Array.Copy(ma.ToArray(), 0, MergedArmies, bmen.Armies.Length, ma.Count);
            bmen.Armies = MergedArmies;
        }

        // The label is updated even when loaded skipped the scan.
        ModsactiveLabel.text = "Mods Active: " + ModsLoaded;
    }
    /// <summary>
    /// Tests the last five characters against "bgmod"; Start passes the lowercased full path, so
    /// the match ignores case.
    /// </summary>
    bool IsBgMod(string file)
    {
        int k = file.Length - 1;
        if (file[k] == 'd' && file[k-1] == 'o' && file[k - 2] == 'm' && file[k - 3] == 'g' && file[k - 4] == 'b')
        {
            return true;
        }
        return false;
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
