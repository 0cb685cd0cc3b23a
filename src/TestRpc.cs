/*
 * Test component that registers two methods on its network view and drives them from the keyboard
 * while this peer owns the object. Yoyo shows a received string for six seconds. CountReliable
 * carries a running count in element 0, sent reliably to the server, so receivers can track lost
 * messages. Return sends one count on press and toggles a timed send loop on release.
 */
using System;
using System.Text;
using UnityEngine;

public class TestRpc : MonoBehaviour
{
    NetworkViewTELVOTRO nv;
    bool gotmessage;
    string uimessage;
    float timer;
    public int IntCount;
    public int[] ints;
    float tcnter;
    int lastcount;
    public int messagesmissed;
    public int rpccompare;
    public int mycount;
    public int totalcount;
    bool starttest;
    public int SendLoopCount = 1;
    public float TestSendRate = 0.05f;
    public bool HelloTest;

    public void Yoyo(string message)
    {
        Debug.Log("Gameobject: " + transform.name + ". " + message);
        gotmessage = true;
        uimessage = message;
        timer = 6;
    }
    public void CountReliable(int[] counter)
    {
        // The sender raises mycount before sending, so with no loss the first message carries 1
        // against totalcount 0 and messagesmissed stays 1; each lost message adds one.
        messagesmissed = counter[0] - totalcount;
        rpccompare = counter[0] - TELVOTRONetworkUdp.rpccount;
        totalcount++;
    }
    // Use this for initialization
    void Start()
    {
        // Element 0 holds the count; the other IntCount zeros pad the payload, so IntCount 10
        // gives 11 ints, 44 bytes.
        ints = new int[1+IntCount];
        nv = gameObject.GetComponent<NetworkViewTELVOTRO>();
        // Start runs after the view's Awake, so these take indices 3 and 4.
        nv.RegisterRpc("Yoyo", this);
        nv.RegisterRpc("CountReliable", this);
    }
    byte[] bts;

    // Update is called once per frame
    void Update()
    {
        if (nv.IsOwner)
        {
            if (HelloTest && Input.GetKeyUp(KeyCode.Space))
            {
                // Sent as UTF-8 bytes, which the receiving view turns back into Yoyo's string
                // parameter.
                nv.RPC("Yoyo", Encoding.UTF8.GetBytes("HELLO!!!"), NetworkViewTELVOTRO.SendType.Everyone);
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                mycount++;
                ints[0] = mycount;

                bts = new byte[ints.Length * 4];

                Buffer.BlockCopy(ints, 0, bts, 0, bts.Length);
                nv.RPC("CountReliable", bts, NetworkViewTELVOTRO.SendType.ToServerReliable);
            }
            if (Input.GetKeyUp(KeyCode.Return))
            {
                starttest = !starttest;

                Debug.Log("test started " + starttest);
            }
            if (starttest)
            {
                tcnter += Time.deltaTime;

                // Every TestSendRate seconds a burst of SendLoopCount messages goes out, each with
                // the next count.
                if (tcnter >= TestSendRate)
                {
                    for (int i = 0; i < SendLoopCount; i++)
                    {
                        mycount++;
                        tcnter = 0;
                        ints[0] = mycount;

                        bts = new byte[ints.Length * 4];

                        Buffer.BlockCopy(ints, 0, bts, 0, bts.Length);
                        nv.RPC("CountReliable", bts, NetworkViewTELVOTRO.SendType.ToServerReliable);
                    }

                }
            }
        }
    }

    private void OnGUI()
    {
        if (gotmessage)
        {
            GUI.Label(new Rect(Screen.width / 2, (Screen.height / 2 - 200), 400, 30), "Get message: " + uimessage + " " + transform.name + " ID: " + nv.ObjectId);
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                gotmessage = false;
            }
        }
        if (nv.IsOwner)
        {
            GUI.Label(new Rect(Screen.width / 2, (Screen.height / 2 - 220), 400, 30), "Sent: " + mycount);
        }
    }
}
