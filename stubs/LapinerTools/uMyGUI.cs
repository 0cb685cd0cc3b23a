// Stand-in for LapinerTools' uMyGUI popups: a popup manager and popups that hold the text, buttons,
// entries and data set on them and call back the chosen entry or button.
using System;
using System.Collections.Generic;
using LapinerTools.Steam.UI;
using UnityEngine;

namespace LapinerTools.uMyGUI
{
    public class uMyGUI_Popup : MonoBehaviour
    {
        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    public class uMyGUI_PopupText : uMyGUI_Popup
    {
        public string Header = "";
        public string Body = "";
        public Dictionary<string, Action> Buttons = new Dictionary<string, Action>();

        public uMyGUI_PopupText SetText(string header, string body)
        {
            Header = header;
            Body = body;
            Buttons.Clear();
            return this;
        }

        public uMyGUI_PopupText ShowButton(string buttonName, Action onClick = null)
        {
            Buttons[buttonName] = onClick;
            return this;
        }

        public void ClickButton(string buttonName)
        {
            Action onClick;
            if (Buttons.TryGetValue(buttonName, out onClick))
            {
                Hide();
                onClick?.Invoke();
            }
        }
    }

    public class uMyGUI_PopupDropdown : uMyGUI_PopupText
    {
        public string[] Entries = new string[0];
        public Action<int> OnSelected;

        public uMyGUI_PopupDropdown SetEntries(string[] entries)
        {
            Entries = entries;
            return this;
        }

        public uMyGUI_PopupDropdown SetOnSelected(Action<int> onSelected)
        {
            OnSelected = onSelected;
            return this;
        }

        public new uMyGUI_PopupDropdown SetText(string header, string body)
        {
            base.SetText(header, body);
            return this;
        }

        public void Select(int index)
        {
            if (index >= 0 && index < Entries.Length)
            {
                OnSelected?.Invoke(index);
            }
        }
    }

    public class uMyGUI_PopupManager : MonoBehaviour
    {
        private static uMyGUI_PopupManager instance;
        private readonly Dictionary<string, uMyGUI_Popup> popups = new Dictionary<string, uMyGUI_Popup>();

        public static uMyGUI_PopupManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("uMyGUI_PopupManager").AddComponent<uMyGUI_PopupManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The package instantiates popups from prefabs registered on the manager; this stub builds
        /// an empty GameObject under the manager with the component for one of four fixed names,
        /// reuses it on later calls, and gives null for any other name.
        /// </summary>
        public uMyGUI_Popup ShowPopup(string popupName)
        {
            uMyGUI_Popup popup;
            if (!popups.TryGetValue(popupName, out popup) || popup == null)
            {
                GameObject go = new GameObject(popupName);
                go.transform.SetParent(transform);
                switch (popupName)
                {
                    case "text":
                    case "loading":
                        popup = go.AddComponent<uMyGUI_PopupText>();
                        break;
                    case "dropdown":
                        popup = go.AddComponent<uMyGUI_PopupDropdown>();
                        break;
                    case "steam_ugc_upload":
                        popup = go.AddComponent<SteamWorkshopPopupUpload>();
                        break;
                    default:
                        Debug.LogError("uMyGUI_PopupManager: unknown popup '" + popupName + "'");
                        Destroy(go);
                        return null;
                }
                popups[popupName] = popup;
            }
            popup.Show();
            return popup;
        }

        public bool HidePopup(string popupName)
        {
            uMyGUI_Popup popup;
            if (popups.TryGetValue(popupName, out popup) && popup != null && popup.gameObject.activeSelf)
            {
                popup.Hide();
                return true;
            }
            return false;
        }
    }
}
