// Stand-in for the Steamworks.NET SteamManager script: the store client is never signed in here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return false; }
    }
}
