// Stand-in for Steamworks.NET (the Steam store client API): answers as a client that is not signed in.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
    }

    public static class SteamAPI
    {
        public static bool Init()
        {
            return false;
        }
    }

    public static class SteamApps
    {
        /// <summary>
        /// Gives a null folder and 0 here, whereas Steamworks.NET fills the folder and returns its
        /// length.
        /// </summary>
        public static uint GetAppInstallDir(AppId_t appID, out string pchFolder, uint cchFolderBufferSize)
        {
            pchFolder = null;
            return 0;
        }
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems()
        {
            return 0;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            return 0;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = null;
            punTimeStamp = 0;
            return false;
        }
    }
}
