// Stand-in for LapinerTools' Steam Workshop main class: list and upload requests answer through a
// Steam client that is not signed in (they call back at once with an error).
using System;
using LapinerTools.Steam.Data;
using UnityEngine;

namespace LapinerTools.Steam
{
    public class SteamMainBase<T> where T : SteamMainBase<T>, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }

        public bool IsDebugLogEnabled { get; set; }

        protected string Fail(string request)
        {
            string error = "Steam is not running or the user is not signed in.";
            if (IsDebugLogEnabled)
            {
                Debug.LogError(GetType().Name + "." + request + ": " + error);
            }
            return error;
        }
    }

    public class SteamWorkshopMain : SteamMainBase<SteamWorkshopMain>
    {
        public WorkshopSortMode Sorting { get; set; } = new WorkshopSortMode(EWorkshopSource.PUBLIC);

        /// <summary>
        /// The callback runs before this returns and the result is false, whereas the package
        /// answers once Steam's query completes.
        /// </summary>
        public bool GetItemList(int page, Action<WorkshopItemListEventArgs> onItemListLoaded)
        {
            WorkshopItemListEventArgs args = new WorkshopItemListEventArgs { IsError = true, ErrorMessage = Fail("GetItemList") };
            onItemListLoaded?.Invoke(args);
            return false;
        }

        public bool Upload(WorkshopItemUpdate item, Action<WorkshopItemUpdateEventArgs> onUploaded)
        {
            WorkshopItemUpdateEventArgs args = new WorkshopItemUpdateEventArgs { IsError = true, ErrorMessage = Fail("Upload"), Item = item };
            onUploaded?.Invoke(args);
            return false;
        }
    }
}
