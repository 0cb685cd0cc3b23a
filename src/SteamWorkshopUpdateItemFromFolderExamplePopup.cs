using System.IO;
using LapinerTools.Steam;
using LapinerTools.Steam.Data;
using LapinerTools.Steam.UI;
using LapinerTools.uMyGUI;
using UnityEngine;

public class SteamWorkshopUpdateItemFromFolderExamplePopup : MonoBehaviour
{
    public string uploadRootFolderPath;

    /// <summary>
    /// Lists the player's own Workshop items; the one picked is uploaded again with the content of
    /// uploadRootFolderPath (and its icon.png) through the upload popup.
    /// </summary>
    public void UpdateExisting()
    {
        SteamMainBase<SteamWorkshopMain>.Instance.IsDebugLogEnabled = true;
        //check for the content folder
        if (!Directory.Exists(uploadRootFolderPath))
        {
            (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Folder Not Found", "Cannot find the folder to upload: " + uploadRootFolderPath).ShowButton("ok");
            return;
        }

        //show loading popup
        uMyGUI_PopupManager.Instance.ShowPopup("loading");

        //get owned items
        SteamMainBase<SteamWorkshopMain>.Instance.Sorting = new WorkshopSortMode(EWorkshopSource.OWNED);
        SteamMainBase<SteamWorkshopMain>.Instance.GetItemList(1, OnOwnedItemListLoaded);
    }

    void OnOwnedItemListLoaded(WorkshopItemListEventArgs p_itemListArgs)
    {
        //hide loading
        uMyGUI_PopupManager.Instance.HidePopup("loading");

        //check for error
        if (p_itemListArgs.IsError)
        {
            (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Error", p_itemListArgs.ErrorMessage).ShowButton("ok");
            return;
        }

        //check for empty list
        if (p_itemListArgs.ItemList.Items.Count > 0)
        {
            string[] itemNames = new string[p_itemListArgs.ItemList.Items.Count];

            for (int i = 0; i < itemNames.Length; i++)
                itemNames[i] = p_itemListArgs.ItemList.Items[i].Name;

            uMyGUI_PopupDropdown dropdown = uMyGUI_PopupManager.Instance.ShowPopup("dropdown") as uMyGUI_PopupDropdown;
            dropdown.SetEntries(itemNames).SetOnSelected((int p_selectedIndex) => { OnOwnedItemSelectedForUpdate(p_itemListArgs.ItemList.Items[p_selectedIndex]); }).SetText("Select Item", "Select the item, which you want to update from the folder");
        }
        else //empty list
        {
            uMyGUI_PopupText text = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
            text.SetText("No Items Found", "Cannot find any items to update, it seems that you haven't uploaded any items yet.").ShowButton("ok");
        }
    }

    void OnOwnedItemSelectedForUpdate(WorkshopItem p_item)
    {
        uMyGUI_PopupManager.Instance.HidePopup("dropdown");

        //the item keeps its Workshop entry, its files come from the folder
        WorkshopItemUpdate itemData = new WorkshopItemUpdate(p_item);
        itemData.ContentPath = uploadRootFolderPath;
        itemData.IconPath = uploadRootFolderPath + "/icon.png";
        SteamWorkshopPopupUpload popup = uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_upload") as SteamWorkshopPopupUpload;
        popup.UploadUI.SetItemData(itemData);
    }
}
