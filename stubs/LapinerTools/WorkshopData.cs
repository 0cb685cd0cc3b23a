// Stand-in for LapinerTools' Steam Workshop data classes (items, item updates, sort modes, event args).
using System;
using System.Collections.Generic;

namespace LapinerTools.Steam.Data
{
    public enum EWorkshopSource
    {
        PUBLIC,
        OWNED
    }

    public class WorkshopSortMode
    {
        public EWorkshopSource Source;

        public WorkshopSortMode(EWorkshopSource source)
        {
            Source = source;
        }
    }

    /// <summary>
    /// The package's WorkshopItem carries many more details of an item; this stub keeps only name
    /// and install state.
    /// </summary>
    public class WorkshopItem
    {
        public string Name = "";
        public bool IsInstalled;
        public string InstalledLocalFolder = "";
    }

    public class WorkshopItemList
    {
        public List<WorkshopItem> Items = new List<WorkshopItem>();
    }

    public class WorkshopItemUpdate
    {
        public string Name = "";
        public string ContentPath = "";
        public string IconPath = "";
        public WorkshopItem Item;

        public WorkshopItemUpdate()
        {
        }

        public WorkshopItemUpdate(WorkshopItem item)
        {
            Item = item;
            Name = item.Name;
            ContentPath = item.InstalledLocalFolder;
        }
    }

    public class WorkshopErrorEventArgs : EventArgs
    {
        public bool IsError;
        public string ErrorMessage;
    }

    public class WorkshopItemListEventArgs : WorkshopErrorEventArgs
    {
        public WorkshopItemList ItemList = new WorkshopItemList();
    }

    public class WorkshopItemUpdateEventArgs : WorkshopErrorEventArgs
    {
        public WorkshopItemUpdate Item;
    }
}
