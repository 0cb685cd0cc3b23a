/*
 * Spawns networked objects. Once connected or hosting, Update waits briefly, then asks the server
 * to spawn prefab 0 plus the extra copies listed in ExtraObjectsToSpawn. The server instantiates
 * each prefab and appends its view to the shared NetworkViews list, so the view's list index
 * becomes its object id. The server then records the spawn and broadcasts it as a triple of prefab
 * index, owner and object id. Clients rebuild objects from packed triples, and each newly
 * connecting client is sent every surviving spawn in batches.
 */
using System.Collections.Generic;
using UnityEngine;

#region
public class SpawnObject : MonoBehaviour
{
    public GameObject[] ObjectsToLoad;
    /// <summary>
    /// x is a prefab index into ObjectsToLoad and y is a copy count, so (2, 3) requests prefab 2
    /// three times.
    /// </summary>
    public Vector2[] ExtraObjectsToSpawn;
    NetworkViewTELVOTRO nv;

    float wait;
    int fwait;
    bool spawn;
    GameObject instance;
    int cnter;
    public int ClientSpawnCalls = 0;
    int curspawn;
    /// <summary>
    /// Server-side record of spawns, kept so later clients can be sent them.
    /// </summary>
    List<spawnedobject> AllSpawns;
    class spawnedobject
    {
        public NetworkViewTELVOTRO nv;
        /// <summary>
        /// Holds prefab index, owner id and object id, in that order.
        /// </summary>
        public ushort[] info;
    }
    void Start()
    {
        SendSpawns = new List<ushort>();
        AllSpawns = new List<spawnedobject>();
        nv = gameObject.GetComponent<NetworkViewTELVOTRO>();
        nv.RegisterRpc("SpawnObjectServer", this);
        nv.RegisterRpc("SpawnObjectClient", this);
        nv.RegisterRpc("DestroyPlayer", this);

        TELVOTRONetworkUdp.RegisterCallBack("OnClientConnect", this);
        spawn = true;
    }

    public void DestroyPlayer(byte[] bt)
    {
        Destroy(instance);
    }
    ushort[] info2;
    NetworkViewTELVOTRO nvn;
    public void SpawnObjectServer(ushort[] info)
    {
        // Rejects short arrays, unknown prefab indices and owner ids above the connected-client
        // count; owner 0 is the server itself.
        if (info == null || info.Length < 2 || info[0] >= ObjectsToLoad.Length || info[1] > TELVOTRONetworkUdp.ConnectedClients.Count)
        {
            return;
        }

        instance = Instantiate(ObjectsToLoad[info[0]]);
        instance.name = "PLAYER " + cnter + " ob " + info[0];
        instance.transform.position = transform.position;
        nvn = instance.GetComponent<NetworkViewTELVOTRO>();
        nvn.OwnerId = info[1];
        TELVOTRONetworkUdp.NetworkViews.Add(nvn);
        // The id is the view's position in the list, so with 5 views already present the new one
        // gets id 5.
        nvn.ObjectId = (uint)TELVOTRONetworkUdp.NetworkViews.Count - 1;
        // Owner 0 gives -1 and is skipped; client n is stored at ConnectedClients[n - 1].
        if ((int)(nvn.OwnerId - 1) >= 0)
        {
            TELVOTRONetworkUdp.ConnectedClients[(int)nvn.OwnerId - 1].Objects.Add(nvn);
        }
        if (TELVOTRONetworkUdp.MyPlayerId == info[1])
        {
            nvn.IsOwner = true;
        }
        nv.OverrideView = nvn;
        cnter++;
        //send this client spawn command to everyone
        info2 = new ushort[3];
        info2[0] = info[0];
        info2[1] = info[1];
        info2[2] = (ushort)nvn.ObjectId;

        //store all of these for sending to later clients
        spawnedobject temp = new spawnedobject();
        temp.nv = nvn;
        // The record keeps its own copy of the triple, separate from info2.
        temp.info = new ushort[info2.Length];
        System.Array.Copy(info2, temp.info, info2.Length);
        AllSpawns.Add(temp);
        nv.RPC("SpawnObjectClient", info2, NetworkViewTELVOTRO.SendType.EveryoneReliable);

    }
    public void SpawnObjectClient(ushort[] info)
    {
        // Values are read in triples and any remainder is ignored, so a length of 7 yields 2
        // spawns.
        int total = (int)info.Length / 3;
        int cur = 0;

        for (int i = 0; i < total; i++)
        {
            // An unknown prefab index skips its triple but still advances by 3 to keep the stride.
            if (info[cur + 0] >= ObjectsToLoad.Length)
            {
                cur += 3;
                continue;
            }
            ClientSpawnCalls++;
            instance = Instantiate(ObjectsToLoad[info[cur + 0]]);
            instance.name = "PLAYER " + info[cur + 1] + " OB " + info[cur + 2];
            instance.transform.position = transform.position;
            nvn = instance.GetComponent<NetworkViewTELVOTRO>();
            nvn.OwnerId = info[cur + 1];
            nvn.ObjectId = info[cur + 2];
            // now on clients add back into nvs, at correct index
            if (TELVOTRONetworkUdp.NetworkViews.Count > nvn.ObjectId)
            {
                TELVOTRONetworkUdp.NetworkViews.Insert((int)nvn.ObjectId, nvn);
            }
            else
            {
                TELVOTRONetworkUdp.NetworkViews.Add(nvn);
            }
            if (TELVOTRONetworkUdp.MyPlayerId == info[cur + 1])
            {
                nvn.IsOwner = true;
            }
            cnter++;
            cnter++;
            cur += 3;
        }
    }

    public void OnClientConnect(TELVOTRONetworkUdp.ClientConnection connect)
    {
        //now we need to send a new array of data that shows everything in allspawns
        //that still stands, with its current ids
        AllSpawns.RemoveAll(s => s.nv == null);

        // Each message carries at most 200 records, or 600 values, so 450 spawns go out as 3
        // messages.
        int sendtotal = Mathf.CeilToInt(AllSpawns.Count / 200f);
        int multi = 0;
        for (int i = 0; i < sendtotal; i++)
        {
            SendSpawns.Clear();
            for (int j = multi; j < Mathf.Min(AllSpawns.Count, multi + 200); j++)
            {
                // Owner and object id are refreshed from the live view before sending.
                AllSpawns[j].info[1] = (ushort)AllSpawns[j].nv.OwnerId;
                AllSpawns[j].info[2] = (ushort)AllSpawns[j].nv.ObjectId;
                for (int k = 0; k < AllSpawns[j].info.Length; k++)
                {
                    SendSpawns.Add(AllSpawns[j].info[k]);
                }
            }
            nv.RPCClient("SpawnObjectClient", SendSpawns.ToArray(), NetworkViewTELVOTRO.SendType.ToClientReliable, connect.PlayerId);
            multi += 200;
        }
    }
    List<ushort> SendSpawns;

    void Update()
    {
        if (spawn)
        {
            // With no server player, the host never spawns, and spawn stays true, so this check
            // repeats every frame.
            if (TransformServer.noServerPlayer && TELVOTRONetworkUdp.IsServer)
            {
                return;
            }
            if (TELVOTRONetworkUdp.ConnectedToServer || TELVOTRONetworkUdp.IsServer)
            {
                wait += Time.deltaTime;
                fwait++;
                // Needs both more than 15 frames and more than 0.4 seconds of accumulated time;
                // clearing spawn makes the block run once.
                if (fwait > 15 && wait > 0.4f)
                {
                    spawn = false;
                    StartSpawnObject(0);
                    for (int i = 0; i < ExtraObjectsToSpawn.Length; i++)
                    {
                        for (int j = 0; j < (int)ExtraObjectsToSpawn[i].y; j++)
                        {
                            StartSpawnObject((int)ExtraObjectsToSpawn[i].x);
                        }
                    }
                }
            }
        }
    }
    void StartSpawnObject(int ObjectToSpawn)
    {
        // Index 1 is the owner: the client's own player id, or 0 on the server.
        ushort[] Test = new ushort[2];
        if (!TELVOTRONetworkUdp.IsServer)
        {
            Test[1] = (ushort)TELVOTRONetworkUdp.MyPlayerId;

        }
        else
        {
            Test[1] = 0;
        }
        Test[0] = (ushort)ObjectToSpawn;
        nv.RPC("SpawnObjectServer", Test, NetworkViewTELVOTRO.SendType.ToServerReliable);
        // On the server the spawn is also performed by a direct call.
        if (TELVOTRONetworkUdp.IsServer)
        {
            SpawnObjectServer(Test);
        }
    }

    void OnGUI()
    {
        // On the server cnter rises once per spawn, on clients twice per spawned object.
        GUI.Label(new Rect(Screen.width - 200, (Screen.height / 2) - 220, 400, 30), "Spawn Calls: " + cnter + " my obid "+nv.ObjectId);
    }
}
#endregion
