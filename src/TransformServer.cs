/*
 * Batches the state of every TransformSync in the shared AllTransforms list into compact packets
 * and relays them. Update advances each registered TransformSync through TransUpdate; on the
 * server it then sends, on two unscaled timers, position packets and move/rotation packets to
 * everyone, and clients receive the same RPCs through the three receive methods, which write bytes
 * into AllTransforms by index. Because transforms are addressed by list index, both ends rely on
 * AllTransforms holding the same objects in the same order, which TransformSync keeps by sorting
 * on ObjectId. TransformUpdates is created in Start, and each TransformSync adds itself to it in
 * its own Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TransformServer : MonoBehaviour
{//Server Side

    /// <summary>
    /// SendPosRate and SendMoveRate are the seconds between the two kinds of send; the two Max
    /// fields cap how many transforms go into one packet.
    /// </summary>
    public float SendPosRate=1.0f;
    public float SendMoveRate = 0.1f;
    public int MaxPositionsPerSend = 400;
    public int MaxMovesSend = 600;
    public bool SimulatePlayerCount = false;//TEST VAR
    public bool NoServerPlayer = false;
    /// <summary>
    /// Static copy of NoServerPlayer, refreshed every Update, which TransformSync reads to skip
    /// smoothing remote transforms on the server.
    /// </summary>
    public static bool noServerPlayer = false;
    float sptimer = 0.0f;
    float smtimer = 0.0f;
    NetworkViewTELVOTRO nv;
    public int TotalSyncedTransforms = 0;
    public int TransformMoveBytes = 0;
    public int TransformPosBytes = 0;
    int simmlt = 0;
    private void Awake()
    {
        noServerPlayer = NoServerPlayer;
    }
    /// <summary>
    /// Static copy of SendMoveRate that clients read in TransformSync.SetLocalBytePos to scale
    /// correction speed.
    /// </summary>
    public static float sendMoveRate = 0.1f;
    public static List<TransformSync> TransformUpdates;
    private void Start()
    {
        id = new byte[2];
        gridup = new List<byte>();
        sval = new byte[2];
        TransformUpdates = new List<TransformSync>();
        nv = this.gameObject.GetComponent<NetworkViewTELVOTRO>();
        nv.RegisterRpc("SendAllPosLocal", this);
        nv.RegisterRpc("SendAllMoveLocal", this);
        nv.RegisterRpc("SendNewGrid", this);
    }
    /// <summary>
    /// Scratch buffers for the two-byte start index; they and gridup are allocated in Start, so the
    /// receive methods need Start to have run.
    /// </summary>
    byte[] sval;
    byte[] id;
    byte[] strt;
    /// <summary>
    /// Flips between 0 and 1 after each move send: 0 packs yaw bytes, 1 packs vertical look bytes,
    /// so each reaches clients on every other move send.
    /// </summary>
    int sendmode = 0;
    /// <summary>
    /// Position packet: a two-byte start index, then three grid bytes for each consecutive
    /// transform from that index.
    /// </summary>
    public void SendAllPosLocal(byte[] All)
    {

        if (TransformSync.AllTransforms != null && All != null && All.Length >= 2)
        {
            sval[0] = All[0];
            sval[1] = All[1];
            int mindex = BitConverter.ToUInt16(sval, 0);
            // For a 1202-byte packet sendlen is 400 and byteind runs 2 to 1199, so every
            // three-byte read stays inside the array; indices past this client's list are skipped.
            int sendlen = (All.Length-2) / 3;
            int byteind = 2;
            for (int i = mindex; i < sendlen + mindex; i++)
            {
                if (i < TransformSync.AllTransforms.Count && byteind < (All.Length-2))
                {
                    TransformSync.AllTransforms[i].SetLocalBytePos(All, byteind);
                    byteind += 3;
                }
            }
        }
    }
    List<byte> gridup;
    /// <summary>
    /// Grid packet: five-byte records of a two-byte AllTransforms index and three cell bytes; bytes
    /// short of a full record are dropped by the division.
    /// </summary>
    public void SendNewGrid(byte[] All)
    {
        if (All == null || TransformSync.AllTransforms == null)
        {
            return;
        }
        int ln = All.Length / 5;
        int ind = 0;
        int index= 0;
        for (int i = 0; i < ln;i++)
        {
            id[0] = All[index];
            id[1] = All[index+1];
            ind = BitConverter.ToUInt16(id, 0);
            // Records naming an index beyond this client's list are skipped.
            if (ind < TransformSync.AllTransforms.Count)
            {
                TransformSync.AllTransforms[ind].ApplyNewGrid(All, index + 2);
            }
            index += 5 ;
        }
    }
    /// <summary>
    /// Move packet: a two-byte start index, a mode byte, then two bytes per transform; the mode
    /// byte tells SetMoveRotByte whether the second byte is yaw or vertical look.
    /// </summary>
    public void SendAllMoveLocal(byte[] All)
    {
     
        if (TransformSync.AllTransforms != null && All != null && All.Length >= 3)
        {
            sval[0] = All[0];
            sval[1] = All[1];
            int mindex = BitConverter.ToUInt16(sval, 0);
         
            int sendlen = (All.Length-3) / 2;
            int byteind = 3;
            for (int i = mindex; i < mindex + sendlen; i++)
            {
                // byteind < Length - 1 ensures both bytes of the pair exist.
                if (i < TransformSync.AllTransforms.Count &&byteind< (All.Length - 1)) {

                    TransformSync.AllTransforms[i].SetMoveRotByte(All, byteind,All[2]);
                    byteind += 2;
                }
            }
        }
    }
    void Update()
    {
        noServerPlayer = NoServerPlayer;
        if (TransformSync.AllTransforms != null)
        {
            // TransformSync is advanced from this loop rather than its own Update, so nothing
            // replicates while AllTransforms is null.
            for (int i = 0; i < TransformUpdates.Count; i++)
            {
                TransformUpdates[i].TransUpdate();
            }
            TotalSyncedTransforms = TransformSync.AllTransforms.Count;
            sendMoveRate = SendMoveRate;
            if (TELVOTRONetworkUdp.IsServer)
            {
                if(SimulatePlayerCount && TransformSync.AllTransforms.Count > 0 && TELVOTRONetworkUdp.ConnectedClients.Count > 0)
                {
                    // With SimulatePlayerCount each packet is sent Count / clients times to mimic
                    // load, e.g. 100 transforms and 4 clients give 25 copies; with fewer
                    // transforms than clients the integer division gives 0 copies.
                    simmlt = TransformSync.AllTransforms.Count / TELVOTRONetworkUdp.ConnectedClients.Count;
                }else
                {
                    simmlt = 1;
                }
                sptimer += Time.unscaledDeltaTime;
                smtimer += Time.unscaledDeltaTime;
            
                if (sptimer >= SendPosRate)
                {
                    // Timers reset to zero rather than subtracting the period, so the overshoot is
                    // dropped and real intervals run slightly longer than the settings.
                    sptimer = 0.0f;
                   
                    SendPos();
                }
                if (smtimer >= SendMoveRate)
                {
                    smtimer = 0.0f;

                    SendMove();
                }
            }
          
        }
    }

    /// <summary>
    /// Splits the list into ceil(Count / MaxMovesSend) packets; 1000 transforms at 600 per packet
    /// give packets starting at 0 and 600 with 600 and 400 entries, 1203 and 803 bytes.
    /// </summary>
    void SendMove()
    {
        if (TransformSync.AllTransforms.Count > 0)
        {
            //Sends move and rot..
            int cnt = Mathf.Max(1, Mathf.CeilToInt(TransformSync.AllTransforms.Count / (float)MaxMovesSend));
            int index = 0;
            int bytesused = 0;
            for (int i = 0; i < cnt; i++)
            {
                strt = BitConverter.GetBytes((ushort)index);
                int sendlen = Mathf.Min(MaxMovesSend, Mathf.Max(0, TransformSync.AllTransforms.Count - index));
                byte[] all = new byte[sendlen * 2 + 3];
                all[0] = strt[0];
                all[1] = strt[1];
                all[2] = (byte)sendmode;
                int byteind = 3;
                for (int ai = index; ai < sendlen + index; ai++)
                {
                    // Zeroed on every move send, so on the server it counts owner updates received
                    // since the last broadcast.
                    TransformSync.AllTransforms[ai].RecievesSinceLast = 0;
                    all[byteind] = TransformSync.AllTransforms[ai].ByteMove;
                    byteind++;
                    if (sendmode == 0)
                    {
                        all[byteind] = TransformSync.AllTransforms[ai].ByteRot;
                    }
                    if (sendmode == 1)
                    {
                        all[byteind] = TransformSync.AllTransforms[ai].ByteVert;
                    }
                    byteind++;
                }
    
                bytesused += all.Length;
                for(int w = 0; w < simmlt; w++)
                {
                    nv.RPC("SendAllMoveLocal",all, NetworkViewTELVOTRO.SendType.Everyone);
                }
                index += MaxMovesSend;
            }
            if (sendmode == 0)
            {
                sendmode = 1;
            }else
            {
                sendmode = 0;
            }
            // The totals count each packet once, not its simulated duplicates.
            TransformMoveBytes = bytesused;
        }
    }
    /// <summary>
    /// First relays pending cell changes reliably, then sends every transform's three mygrid bytes
    /// unreliably in MaxPositionsPerSend chunks.
    /// </summary>
    void SendPos()
    {
        if (TransformSync.AllTransforms.Count > 0)
        {

            byte[] id= new byte[2];
            bool autoUp = false;
            // Up to six rounds; each scans the whole list, packs at most 270 flagged transforms
            // (1350 bytes of five-byte records) and clears their flags, so flags left by the cap
            // are taken in a later round; rounds stop once the last transform in the list has been
            // packed.
            for (int th = 0; th < 6; th++)
            {
                if (!autoUp)
                {
                    gridup.Clear();
                    for (int i = 0; i < TransformSync.AllTransforms.Count; i++)
                    {

                        if (TransformSync.AllTransforms[i].GridUpdate && gridup.Count < 1350)
                        {
                            TransformSync.AllTransforms[i].GridUpdate = false;
                            id = BitConverter.GetBytes((ushort)i);
                            gridup.Add(id[0]);
                            gridup.Add(id[1]);
                            gridup.Add(TransformSync.AllTransforms[i].sentgrid[0]);
                            gridup.Add(TransformSync.AllTransforms[i].sentgrid[1]);
                            gridup.Add(TransformSync.AllTransforms[i].sentgrid[2]);
                      
                            if (i >= TransformSync.AllTransforms.Count - 1)
                            {
                                autoUp = true;
                            }
                        }
                    }
                    if (gridup.Count > 0)
                    {
                        Debug.Log("Sent grids " + gridup.Count);
                        nv.RPC("SendNewGrid", gridup.ToArray(), NetworkViewTELVOTRO.SendType.EveryoneReliable);
                    }
                }
            }

            // 1000 transforms at 400 per packet give three packets starting at 0, 400 and 800, of
            // 1202, 1202 and 602 bytes.
            int cnt = Mathf.Max(1, Mathf.CeilToInt(TransformSync.AllTransforms.Count / (float)MaxPositionsPerSend));
            int index = 0;
            int bytesused = 0;
            for (int i = 0; i < cnt; i++)
            {
                strt = BitConverter.GetBytes((ushort)index);
                int sendlen = Mathf.Min(MaxPositionsPerSend, Mathf.Max(0, TransformSync.AllTransforms.Count - index));
                byte[] all = new byte[sendlen * 3 + 2];//x,y,z grid pos
                all[0] = strt[0];
                all[1] = strt[1];
                int byteind = 2;
                for (int ai = index; ai < sendlen + index; ai++)
                {
                    // Clients read these three bytes in SetLocalBytePos as the fine LocGridPos
                    // offsets.
                    all[byteind] = TransformSync.AllTransforms[ai].mygrid[0];
                    byteind++;
                    all[byteind] = TransformSync.AllTransforms[ai].mygrid[1];
                    byteind++;
                    all[byteind] = TransformSync.AllTransforms[ai].mygrid[2];
                    byteind++;
                }
       
                bytesused += all.Length;
                for (int w = 0; w < simmlt; w++)
                {
                    nv.RPC("SendAllPosLocal", all, NetworkViewTELVOTRO.SendType.Everyone);
                }
                index += MaxPositionsPerSend;
            }
            TransformPosBytes = bytesused;
        }
    }
}
