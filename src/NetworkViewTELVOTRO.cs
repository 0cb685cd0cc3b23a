/*
 * Gives a GameObject a network id and a list of methods that can be called remotely. RegisterRpc
 * finds a public method by reflection and appends it. RPC turns one argument into bytes with
 * GetData and queues it on TELVOTRONetworkUdp with ObjectId and the method's list index. InvokeRpc
 * decodes received bytes by the target's first parameter type and calls it. Only the index
 * travels, so peers must register the same methods in the same order. ShuffleIds lowers object and
 * owner ids after a removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class NetworkViewTELVOTRO : MonoBehaviour
{
    public bool DestroyIfOwnerDead = false;

    [Serializable]
    public class RpcInfo
    {
        public string FunctionName;
        public MethodInfo theMethod;
        public object TheObject;
        public object[] Input;
        public System.Type[] ParametersInfo;
    }

    [HideInInspector]
    public List<RpcInfo> Rpcs;

    public uint ObjectId;
    uint LastOwnerId;
    public uint OwnerId;
    public bool IsOwner;

    /// <summary>
    /// Used for one RPC only: when set, the next RPC is queued with that view as source, then
    /// cleared.
    /// </summary>
    [HideInInspector]
    public NetworkViewTELVOTRO OverrideView;

    public static List<uint> Disconnected;
    public enum VarType
    {
        ByteArray = 0,
        UInt16,
        Float32,
        String,
        Int32,
        Int32Array,
        Float32Array

    }
    public void UpdateObjectId(ushort newid)
    {
        Debug.Log("recieved new object id " + newid);
        ObjectId = newid;
    }

    public void UpdateOwnerId(ushort newid)
    {
        Debug.Log("recieved new owner id " + newid);
        OwnerId = newid;
    }

    int FindRpc(string name)
    {
        for (int i = 0; i < Rpcs.Count; i++)
        {
            if (name == Rpcs[i].FunctionName)
            {
                return i;
            }
        }
        return -1;
    }
    public enum SendType
    {
        ToServerOnly = 0,
        Everyone,
        EveryoneBuffered,
        ToServerReliable,
        EveryoneReliable,
        ToClient,
        ToClientReliable
    }

    /// <summary>
    /// On a client with a negative ClientIndex the call goes to the server instead: ToClient as
    /// unreliable ToServerOnly, any other type as ToServerReliable. Otherwise the index waits in
    /// clientsend for the RPC call below, which resets it.
    /// </summary>
    public void RPCClient(string function, object Message, SendType SendTo, int ClientIndex)
    {
        if (!TELVOTRONetworkUdp.IsServer && ClientIndex < 0)
        {
            // if its to client, send it the the server,instead of client
            if (SendTo == SendType.ToClient)
            {
                RPC(function, Message, SendType.ToServerOnly);
            }
            else
            {
                RPC(function, Message, SendType.ToServerReliable);
            }
            return;
        }
        clientsend = ClientIndex;
        RPC(function, Message, SendTo);
    }
    byte rpcf;

    /// <summary>
    /// An unknown name queues nothing, and clientsend returns to -1 either way so a client index
    /// never carries into a later call. The list index is cast to byte, so indices above 255 wrap.
    /// </summary>
    public void RPC(string function, object Message, SendType SendTo)
    {
        int index = FindRpc(function);
        if (index >= 0)
        {
            rpcf = (byte)index;
            bytesend = GetData(Message);
            // if overriden, send with the override object as source, 
            if (OverrideView != null)
            {
                TELVOTRONetworkUdp.QueRPCMessage((ushort)ObjectId, rpcf, bytesend, SendTo, OverrideView, clientsend);
                OverrideView = null;
            }
            else
            {   //send with this as source 
                TELVOTRONetworkUdp.QueRPCMessage((ushort)ObjectId, rpcf, bytesend, SendTo, this, clientsend);
            }
        }
        clientsend = -1;
    }

    byte[] bytesend;
    int clientsend;
    System.Type checktype;
    /// <summary>
    /// byte[] is returned as the same array, a single byte becomes a one-byte array, strings become
    /// UTF-8, and ushort, int and float values or arrays use BitConverter or BlockCopy in machine
    /// byte order, so a ushort is two bytes and an int[3] twelve. A null Message throws at GetType,
    /// and an unlisted type returns whatever bytesend last held.
    /// </summary>
    byte[] GetData(object Message)
    {
        checktype = Message.GetType();
        if (checktype == typeof(byte[]))
        {
            return (byte[])Message;
        }
        if (checktype.IsArray == false)
        {
            if (checktype == typeof(byte))
            {
                bytesend = new byte[1];
                bytesend[0] = (byte)Message;

                return bytesend;
            }
            if (checktype == typeof(string))
            {
                return Encoding.UTF8.GetBytes((string)Message);
            }
            if (checktype == typeof(ushort))
            {
                return BitConverter.GetBytes((ushort)Message);
            }
            if (checktype == typeof(int))
            {
                return BitConverter.GetBytes((int)Message);
            }
            if (checktype == typeof(float))
            {
                return BitConverter.GetBytes((float)Message);
            }

        }
        else
        {
            if (checktype == typeof(ushort[]))
            {
                ns = (ushort[])Message;
                bytesend = new byte[ns.Length * 2];

                Buffer.BlockCopy(ns, 0, bytesend, 0, bytesend.Length);

                return bytesend;
            }
            if (checktype == typeof(float[]))
            {
                nf = (float[])Message;
                bytesend = new byte[nf.Length * 4];

                Buffer.BlockCopy(nf, 0, bytesend, 0, bytesend.Length);

                return bytesend;
            }
            if (checktype == typeof(int[]))
            {
                ni = (int[])Message;
                bytesend = new byte[ni.Length * 4];

                Buffer.BlockCopy(ni, 0, bytesend, 0, bytesend.Length);

                return bytesend;
            }
        }
        return bytesend;
    }

    /// <summary>
    /// The id goes out as a ushort, two bytes that InvokeRpc turns back into the ushort parameter
    /// of UpdateOwnerId on each receiver.
    /// </summary>
    public void SyncOwnerId(ushort newid)
    {
        RPC("UpdateOwnerId", newid, SendType.EveryoneReliable);
    }

    public void SyncObjectId(ushort newid)
    {
        RPC("UpdateObjectId", newid, SendType.EveryoneReliable);
    }



    /// <summary>
    /// Sends 1 so receivers also shuffle ids, then removes, shuffles and destroys locally in the
    /// same order as DestroyTelvotroNow, so sender and receivers adjust ids alike.
    /// </summary>
    public void SyncDestroy()
    {
        // send all
        RPC("DestroyTelvotroNow", (ushort)1, SendType.EveryoneReliable);
        TELVOTRONetworkUdp.RemoveNetworkView(this);
        ShuffleIds();
        Destroy(gameObject);
    }
    bool destroynow;
    /// <summary>
    /// On the server only, a set destroynow flag destroys the object from the frame loop.
    /// </summary>
    void Update()
    {
        if (TELVOTRONetworkUdp.IsServer && destroynow)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only Input[0] is written before the call, so further parameters keep earlier values (null at
    /// first). ParametersInfo[0] is read unconditionally, so the target needs at least one
    /// parameter.
    /// </summary>
    public void InvokeRpc(int RpcIndex, byte[] message)
    {
        if (RpcIndex < Rpcs.Count)
        {
            if (Rpcs[RpcIndex].ParametersInfo[0].IsArray)
            {
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(byte[]))
                {
                    Rpcs[RpcIndex].Input[0] = message;
                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(ushort[]))
                {
                    // Element count is byte count over element size, dropping trailing bytes: 7
                    // bytes give 3 ushorts.
                    ns = new ushort[(int)message.Length / 2];
                    for (int i = 0; i < ns.Length; i++)
                    {
                        ns[i] = BitConverter.ToUInt16(message, i * 2);
                    }
                    Rpcs[RpcIndex].Input[0] = ns;
                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(float[]))
                {
                    nf = new float[(int)message.Length / 4];
                    for (int i = 0; i < nf.Length; i++)
                    {
                        nf[i] = BitConverter.ToSingle(message, i * 4);
                    }
                    Rpcs[RpcIndex].Input[0] = nf;

                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(int[]))
                {
                    ni = new int[(int)message.Length / 4];
                    for (int i = 0; i < ni.Length; i++)
                    {
                        ni[i] = BitConverter.ToInt32(message, i * 4);
                    }
                    Rpcs[RpcIndex].Input[0] = ni;
                }
            }
            else
            {
                // A parameter type none of these branches match leaves Input[0] at the previous
                // call's value.
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(string))
                {
                    Rpcs[RpcIndex].Input[0] = Encoding.UTF8.GetString(message);
                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(ushort))
                {
                    // Reads from offset 0; a message shorter than the type throws, and extra bytes
                    // are ignored.
                    Rpcs[RpcIndex].Input[0] = BitConverter.ToUInt16(message, 0);
                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(int))
                {
                    Rpcs[RpcIndex].Input[0] = BitConverter.ToInt32(message, 0);
                }
                if (Rpcs[RpcIndex].ParametersInfo[0] == typeof(float))
                {
                    Rpcs[RpcIndex].Input[0] = BitConverter.ToSingle(message, 0);
                }
            }
            Rpcs[RpcIndex].theMethod.Invoke(Rpcs[RpcIndex].TheObject, Rpcs[RpcIndex].Input);
        }
    }

    void Awake()
    {
        //take this opportunity to register ourselves with the co-ordinator class
        //precreated objects are created BEFORE sync objects
        if (TELVOTRONetworkUdp.ConnectedToServer == false && !TELVOTRONetworkUdp.IsServer)
        {
            // StartIndex counts these pre-placed views, and ObjectId is the entry just added, so
            // the third one gets id 2.
            scenepresent = true;
            TELVOTRONetworkUdp.NetworkViews.Add(this);
            ObjectId = (uint)(TELVOTRONetworkUdp.NetworkViews.Count - 1);
            StartIndex++;
        }
        // Registered first so these three take indices 0, 1 and 2 on every peer; components
        // registering in Start follow.
        Rpcs = new List<RpcInfo>();
        RegisterRpc("DestroyTelvotroNow", this);
        RegisterRpc("UpdateObjectId", this);
        RegisterRpc("UpdateOwnerId", this);
    }
    bool scenepresent;
    class Enemy
    {
        public virtual int HitByBullet(int damage)
        {
            return 100 - damage;
        }
    }

    class Badass : Enemy
    {
        public override int HitByBullet(int damage)
        {
            return 100 - damage;
        }
    }
    public static int StartIndex;
    /// <summary>
    /// Resolves a public method by name on TheObject's runtime type and records its parameter types
    /// for InvokeRpc. An unmatched name logs and then throws NullReferenceException at
    /// GetParameters; an overloaded name makes GetMethod throw AmbiguousMatchException.
    /// </summary>
    public void RegisterRpc(string function, object TheObject)
    {
        RpcInfo thisone = new RpcInfo();
        thisone.FunctionName = function;
        thisone.theMethod = TheObject.GetType().GetMethod(function);
        thisone.TheObject = TheObject;
        if (thisone.theMethod == null)
        {
            Debug.Log(function + " has no inputs?");
        }
        var temp = thisone.theMethod.GetParameters();
        thisone.Input = new object[temp.Length];
        thisone.ParametersInfo = new Type[temp.Length];
        for (int i = 0; i < temp.Length; i++)
        {
            thisone.ParametersInfo[i] = temp[i].ParameterType;
        }
        Rpcs.Add(thisone);
    }

    /// <summary>
    /// Zero skips the id shuffle; SyncDestroy sends 1 so receivers shuffle like the sender.
    /// </summary>
    public void DestroyTelvotroNow(ushort playerdissconected)
    {
        Debug.Log("Destroying player " + OwnerId + " Object " + ObjectId + " oib name: " + transform.name);
        TELVOTRONetworkUdp.RemoveNetworkView(this);
        // now we shuffle down, because new objects will be added after this scene positioned objects.
        if (playerdissconected > 0)
        {
            ShuffleIds();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Lowers ObjectId for list entries from position ObjectId on; if this view is no longer listed
    /// and ids match positions, removing id 2 moves ids 3 and 4 to positions 2 and 3, and they
    /// become 2 and 3.
    /// </summary>
    void ShuffleIds()
    {
        if (ObjectId < TELVOTRONetworkUdp.NetworkViews.Count)
        {
            for (int i = (int)ObjectId; i < TELVOTRONetworkUdp.NetworkViews.Count; i++)
            {
                TELVOTRONetworkUdp.NetworkViews[i].ObjectId--;
            }
        }
        // once the leaver's last view is gone, players after it move down one id
        if (!TELVOTRONetworkUdp.NetworkViews.Exists(v => v.OwnerId == OwnerId))
        {
            for (int i = 0; i < TELVOTRONetworkUdp.NetworkViews.Count; i++)
            {
                if (TELVOTRONetworkUdp.NetworkViews[i].OwnerId > OwnerId)
                {
                    TELVOTRONetworkUdp.NetworkViews[i].OwnerId--;
                }
            }
        }
    }

    byte[] tempbytes;
    void Start()
    {
        clientsend = -1;
        tempbytes = new byte[4];
    }
    float[] nf;
    int[] ni;
    ushort[] ns;
}
