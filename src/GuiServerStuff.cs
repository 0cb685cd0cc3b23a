/*
 * Draws a small OnGUI menu while the UDP layer is offline, with buttons to start a server or
 * client or to launch more copies of an executable one folder above the data path; destroying it
 * deletes all PlayerPrefs.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
public class GuiServerStuff : MonoBehaviour
{
    public float AutoConnectTime = 10;
    public int ClientsToStart = 10;

    float at;
    // Use this for initialization
    void Start()
    {

    }

    private void OnDestroy()
    {
        PlayerPrefs.DeleteAll();
    }
    private void OnGUI()
    {
        if (TELVOTRONetworkUdp.Online == false)
        {
            at += Time.deltaTime;
            if (GUI.Button(new Rect(0, 30, 100, 30), "Start Server"))
            {
                TELVOTRONetworkUdp.StartServer();
            }
            // at grows on every OnGUI pass, which can be several per frame, and once past
            // AutoConnectTime StartClient is called on each pass while Online stays false.
            if (GUI.Button(new Rect(0, 60, 100, 30), "Join Server") || at > AutoConnectTime)
            {
                TELVOTRONetworkUdp.StartClient();
            }

            if (GUI.Button(new Rect(0, 100, 120, 30), "Start " + ClientsToStart + " More Clients"))
            {
                for (int i = 0; i < ClientsToStart; i++)
                {
                    System.Diagnostics.Process.Start(Application.dataPath + "/..//IMPORTSTUFF.exe");
                }
            }
        }
    }
}
