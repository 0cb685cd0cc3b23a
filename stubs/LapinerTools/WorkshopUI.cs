// Stand-in for LapinerTools' Steam Workshop upload UI and its popup: holds the item data set on it;
// an upload answers through the not-signed-in Steam client and shows the error in a text popup.
using LapinerTools.Steam.Data;
using LapinerTools.uMyGUI;
using UnityEngine;

namespace LapinerTools.Steam.UI
{
    public class SteamWorkshopUIUpload : MonoBehaviour
    {
        public static SteamWorkshopUIUpload Instance { get; private set; }

        public WorkshopItemUpdate ItemData { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void SetItemData(WorkshopItemUpdate itemData)
        {
            ItemData = itemData;
        }

        public void Upload()
        {
            SteamWorkshopMain.Instance.Upload(ItemData, args =>
            {
                if (args.IsError)
                {
                    (uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText).SetText("Error", args.ErrorMessage).ShowButton("ok");
                }
            });
        }
    }

    public class SteamWorkshopPopupUpload : uMyGUI_Popup
    {
        private SteamWorkshopUIUpload uploadUI;

        public SteamWorkshopUIUpload UploadUI
        {
            get
            {
                if (uploadUI == null)
                {
                    uploadUI = gameObject.AddComponent<SteamWorkshopUIUpload>();
                }
                return uploadUI;
            }
        }
    }
}
