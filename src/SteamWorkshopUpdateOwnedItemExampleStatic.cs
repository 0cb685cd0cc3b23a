/*
 * Start turns on debug logging, checks that an upload UI is in the scene, shows a loading popup
 * and asks for the user's owned Workshop items. OnOwnedItemListLoaded puts the item names in a
 * dropdown. Choosing an item calls OnOwnedItemSelectedForUpdate, which appends a timestamp line to
 * ItemData.txt in the item's content folder and passes the item to the upload UI to be updated. If
 * the item is not installed, or that file is missing, a message popup is shown and Start runs
 * again, reloading the list so another item can be chosen.
 */
using System.IO;
using LapinerTools.Steam;
using LapinerTools.Steam.Data;
using LapinerTools.Steam.UI;
using LapinerTools.uMyGUI;
using UnityEngine;

public class SteamWorkshopUpdateOwnedItemExampleStatic : MonoBehaviour
{
    private void Start()
    {
        SteamMainBase<SteamWorkshopMain>.Instance.IsDebugLogEnabled = true;
        //check for correct setup
        if (SteamWorkshopUIUpload.Instance == null)
        {
            string error = "SteamWorkshopUpdateOwnedItemExampleStatic: you have no SteamWorkshopUIUpload in this scene! " +
                "Please drag an drop the 'SteamWorkshopItemUpload' prefab from 'LapinerTools/Steam/Workshop' into your Canvas object!";
            Debug.LogError(error);
            (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Error", error);
            return;
        }

        //show loading popup
        uMyGUI_PopupManager.Instance.ShowPopup("loading");

        //get owned items
        SteamMainBase<SteamWorkshopMain>.Instance.Sorting = new WorkshopSortMode(EWorkshopSource.OWNED);
        // Only page 1 of the owned list is requested, and the result is passed to
        // OnOwnedItemListLoaded, which hides the loading popup shown above.
        SteamMainBase<SteamWorkshopMain>.Instance.GetItemList(1, OnOwnedItemListLoaded);
    }

    void OnOwnedItemListLoaded(WorkshopItemListEventArgs p_itemListArgs)
    {
        //hide loading
        uMyGUI_PopupManager.Instance.HidePopup("loading");

        //check for error
        if (p_itemListArgs.IsError)
            return;

        //check for empty list or validate items
        if (p_itemListArgs.ItemList.Items.Count > 0)
        {
            // The name array matches the item list index for index, so the dropdown position can
            // be used to look the item up again.
            string[] itemNames = new string[p_itemListArgs.ItemList.Items.Count];

            for (int i = 0; i < itemNames.Length; i++)
                itemNames[i] = p_itemListArgs.ItemList.Items[i].Name;

            uMyGUI_PopupDropdown dropdown = uMyGUI_PopupManager.Instance.ShowPopup("dropdown") as uMyGUI_PopupDropdown;
            // The lambda looks up the item by the index the user chose, so choosing entry 2 picks
            // Items[2].
            dropdown.SetEntries(itemNames).SetOnSelected((int p_selectedIndex) => { OnOwnedItemSelectedForUpdate(p_itemListArgs.ItemList.Items[p_selectedIndex]); }).SetText("Select Item", "Select the item, which you want to update");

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

        //detect if installed
        if (!p_item.IsInstalled)
        {
            (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Not Installed", "This item is not installed. Please subscribe this item first!").ShowButton("ok");
            // Calling Start again shows the loading popup and fetches the owned list once more.
            Start();
            return;
        }

        //open update dialog for this item
        WorkshopItemUpdate itemData = new WorkshopItemUpdate(p_item);
        // ContentPath comes from the chosen item and the file name is fixed, so an item without
        // ItemData.txt goes to the else branch.
        string pathToDataFileInFolder = Path.Combine(itemData.ContentPath, "ItemData.txt");
        if (File.Exists(pathToDataFileInFolder)) //just a fake operation here to generate new file content
        {
            File.AppendAllText(pathToDataFileInFolder, "\nUpdate - " + System.DateTime.Now);
            SteamWorkshopUIUpload.Instance.SetItemData(itemData);
        }
        else
        {
            (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Not Installed", "This item is subscribed, but not installed. Please sync local files in Steam!").ShowButton("ok");
            Start();
        }
    }

}
