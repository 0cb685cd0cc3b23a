/*
 * UploadNew makes sure the content folder exists, builds a new item whose content and icon point
 * into that folder, and opens the upload popup with that item already filled in.
 */
using System.IO;
using LapinerTools.Steam;
using LapinerTools.Steam.Data;
using LapinerTools.Steam.UI;
using LapinerTools.uMyGUI;
using UnityEngine;
using UnityEngine.UI;

public class SteamWorkshopUploadNewItemExamplePopup : MonoBehaviour
{
    public string dummyItemContentFolder;
    public Text inpt;

    public void UploadNew()
    {
        SteamMainBase<SteamWorkshopMain>.Instance.IsDebugLogEnabled = true;
        if (!Directory.Exists(dummyItemContentFolder))
            Directory.CreateDirectory(dummyItemContentFolder);
        WorkshopItemUpdate itemData = new WorkshopItemUpdate();
        itemData.ContentPath = dummyItemContentFolder;
        // The icon path is joined with a forward slash instead of Path.Combine, and nothing here
        // creates or checks the icon file.
        itemData.IconPath = dummyItemContentFolder + "/icon.png";
        SteamWorkshopPopupUpload popup = uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_upload") as SteamWorkshopPopupUpload;
        popup.UploadUI.SetItemData(itemData);
    }
}
