/*
 * Drives a campaign-selection menu: it builds one button per campaign, works out which levels are
 * unlocked from saved PlayerPrefs integers, and fills the mission panel for the chosen campaign
 * and level. OnEnable clones extra campaign buttons and then refreshes each level's unlock state.
 * ChangeCampaign and ChangeLevel update the selection indexes and redraw through UpdateSelected.
 * StartCampaign stores the chosen level object in static fields, raises a flag and starts loading
 * the level's scene asynchronously. The static LoadCampaign later instantiates that stored object
 * once, since static fields outlive the menu's scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CampaignMenu : MonoBehaviour
{
	public List<CampaignFull> AllMainCampaigns;
    public List<Button> CampaignSelect;
    public Button[] LevelSelect;
    /// <summary>
    /// Index into AllMainCampaigns and into that campaign's Levels; UpdateSelected reads both
    /// without bounds checks.
    /// </summary>
    public int SelectedCampaign;
    public int SelectedLevel;
    public BattleMenu BattmeMen;

    public void ChangeLevel(int level)
    {
        SelectedLevel = level;
        UpdateSelected();
    }
    /// <summary>
    /// Selecting the campaign that is already selected does nothing; switching campaigns resets the
    /// level to the first one before redrawing.
    /// </summary>
    public void ChangeCampaign(Button but)
    {
        int sel = CampaignSelect.IndexOf(but);
        if(SelectedCampaign != sel)
        {
            SelectedCampaign = CampaignSelect.IndexOf(but);
            SelectedLevel = 0;
            Debug.Log("changed campaign to " + SelectedCampaign);
            UpdateSelected();
        }
    }

    /// <summary>
    /// Adds buttons only when there are more campaigns than buttons, so CampaignSelect must already
    /// hold at least one button to clone from.
    /// </summary>
    private void OnEnable()
    {
        for(int i = 0; i < AllMainCampaigns.Count; i++)
        {
            if (i >= CampaignSelect.Count)
            {
                // Each clone copies the first button and is placed under the same parent as the
                // button before it.
                var g = Instantiate(CampaignSelect[0].gameObject);
                g.transform.position = CampaignSelect[i - 1].transform.position;
                g.transform.parent = CampaignSelect[i-1].transform.parent;
                var re = g.GetComponent<RectTransform>();
                // Stacks each new button 27 units below the previous one, e.g. the third
                // campaign's button sits 54 units below the first.
                re.position = re.position - Vector3.up * 27;
                var b = g.GetComponent<Button>();
                // Only cloned buttons get their campaign name here; the existing buttons keep
                // whatever text they already have.
                b.GetComponent<Text>().text = AllMainCampaigns[i].CampaignName;
                CampaignSelect.Add(b);
            }
        }
        UpdateCampaigns();
        Debug.Log("OnEnable called");
    }
    private void UpdateCampaigns()
    {
        // Also gives every level a back-reference to its campaign and its index in that campaign,
        // which later code can use to build its own PlayerPrefs key.
        for(int i = 0; i < AllMainCampaigns.Count; i++)
        {
            for(int i2 = 0; i2 < AllMainCampaigns[i].Levels.Count; i2++)
            {
                AllMainCampaigns[i].Levels[i2].ParentCampaign = AllMainCampaigns[i];
                AllMainCampaigns[i].Levels[i2].MyLevel = i2;
                if (AllMainCampaigns[i].Levels[i2].UnlockedByDefault)
                {
                    AllMainCampaigns[i].Levels[i2].Unlocked = true;
                }
                else
                {
                    // A level not unlocked by default opens when the key for the level before it
                    // is positive; for campaign "X", level 2 reads "Xlevelunlocked 1", and level 0
                    // reads a key ending in -1.
                    if(PlayerPrefs.GetInt(AllMainCampaigns[i].CampaignName + "levelunlocked " + (i2 - 1)) > 0)
                    {
                        AllMainCampaigns[i].Levels[i2].Unlocked = true;
                    }
                    else
                    {
                        AllMainCampaigns[i].Levels[i2].Unlocked = false;
                    }
                }
            }
        }
    }

    public Text MissionTitle;
    public Text Progress;
    public Text Map;
    public Text FullDescription;
    public Text Genre;
    public List<Text> Objectives;
    public Text MissionDescription;

    /// <summary>
    /// Hides every level button first, then shows one per level, so LevelSelect must have at least
    /// as many entries as the selected campaign has levels.
    /// </summary>
    void UpdateSelected()
    {
        MissionTitle.text = "Mission: " + AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].MissionName;
        for(int l = 0; l < LevelSelect.Length; l++)
        {
            LevelSelect[l].gameObject.SetActive(false);
        }
        int cnter = 0;
        for(int i = 0; i < AllMainCampaigns[SelectedCampaign].Levels.Count; i++)
        {
            // Counts the levels whose own key is positive; this count is shown as "Levels
            // Completed".
            if(PlayerPrefs.GetInt(AllMainCampaigns[SelectedCampaign].CampaignName + "levelunlocked " + i) > 0)
            {
                Debug.Log("level complete " + i);
                cnter++;
            }
            LevelSelect[i].gameObject.SetActive(true);
            LevelSelect[i].GetComponent<Text>().text = "Level " + (i+1) + " - " + AllMainCampaigns[SelectedCampaign].Levels[i].MissionName;
            // Locked levels stay visible but cannot be clicked.
            if (AllMainCampaigns[SelectedCampaign].Levels[i].Unlocked)
            {
                LevelSelect[i].interactable = true;
            }
            else
            {
                LevelSelect[i].interactable = false;
            }
        }
        Progress.text = "Levels Completed: " + cnter + "/" + AllMainCampaigns[SelectedCampaign].Levels.Count;
        FullDescription.text = AllMainCampaigns[SelectedCampaign].CampaignDescription;
        Genre.text = "Genre: " + AllMainCampaigns[SelectedCampaign].Genre;
        MissionDescription.text = AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].MissionDescription;
        Map.text = "Map: " + AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].MapName;
        // Fills objective slots in order and blanks the rest, e.g. 5 slots with 3 objectives
        // leaves the last 2 empty.
        for(int o = 0; o < Objectives.Count; o++)
        {
            if (o < AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].Objectives.Count)
            {
                Objectives[o].text = "-" + AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].Objectives[o].ObjectiveName;
            }
            else
            {
                Objectives[o].text = "";
            }
        }
    }

    /// <summary>
    /// Static so that they survive the scene change started by StartCampaign.
    /// </summary>
    static bool LoadCamp;
    static GameObject CampaignObject;
    static GameObject CampaignMenuObject;

    /// <summary>
    /// Clears the flag before instantiating, so repeated calls create the level object only once
    /// per StartCampaign.
    /// </summary>
    public static void LoadCampaign()
    {
        if (LoadCamp)
        {
            LoadCamp = false;
            Debug.Log("campaign loaded " + CampaignObject.name + " hehehehehheheheheheheheheheheeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeee");
            Instantiate(CampaignObject);
        }
    }
    void Start()
    {
        // Resets the flag whenever a menu starts, so a stale request from an earlier run does not
        // instantiate anything.
        LoadCamp = false;
        UpdateSelected();
    }

    void Update()
    {
        
    }
    public void StartCampaign()
    {
        // Must run before the scene load begins so that LoadCampaign finds the level object and
        // the raised flag.
        CampaignObject = AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].gameObject;
        CampaignMenuObject = this.gameObject;
        LoadCamp = true;
        BattmeMen.asyncLoad = SceneManager.LoadSceneAsync(AllMainCampaigns[SelectedCampaign].Levels[SelectedLevel].SceneName);
    }
}
