using System.Collections.Generic;
using UnityEngine;
//Campaigns are simply scene order. 
//Paste to a prefab, and we wil procedurally generate levels from a list of movements
//References to unit variants

//Levels = scenes, in order
//Heroes run between levels. Level upgrades
public class CampaignFull : MonoBehaviour
{
    /// <summary>
    /// Levels are played in list order, as described above the class.
    /// </summary>
    public string Genre = "RTS";
    //Insert all levels with SceneManagerSpawner/Argon. Multiple ones when using procedural levels.
    public List<CampaignLevel> Levels;
    public string CampaignDescription;
    public string CampaignName = "The Birdbarian Hordes";
}
