/*
 * Runs a UDP transport for Unity in one of two roles: a server that binds a fixed port and relays
 * remote procedure calls between clients, or a client that joins the server at JoinIp. Background
 * threads receive datagrams and, holding fillLock, parse them in CheckForRpc into a fill list that
 * the main thread swaps and drains in ExecuteRpcs, invoking RPCs on NetworkViews by index.
 * Outgoing messages are queued by QueRPCMessage into double-buffered lists; on the server, Update
 * swaps those buffers every SendRate seconds and spreads clients over short-lived send threads,
 * while the client sends every frame. Reliable messages get a per-connection 8-bit id, stay cached
 * until a [100, id, 199] confirmation arrives, and are resent on a timer up to MaxResends times.
 * StartServer or StartClient must run after Awake, since both go through Main.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Text;

/// <summary>
/// Awake stores the instance in Main and most state is static, so a second instance would replace
/// the shared callback and view lists.
/// </summary>
public class TELVOTRONetworkUdp : MonoBehaviour
{
    /// <summary>
    /// Number of send threads the server may start per send tick; clients are split into contiguous
    /// ranges of ceil(clientcount / SendThreadCount).
    /// </summary>
    public int SendThreadCount = 1;
    /// <summary>
    /// Port the server binds and that clients send to; clients bind a randomly picked local port
    /// instead.
    /// </summary>
    public int Port = 8002;
    /// <summary>
    /// Resend attempts are counted in ReliableTimeSince.y; once y exceeds this value Update marks
    /// the message confirmed and stops resending, so 4 allows five resends.
    /// </summary>
    public int MaxResends = 4;
    /// <summary>
    /// Seconds without a keepalive after which the server drops a client; TimeSinceLastResponse
    /// grows by DeltaTime each frame and a 2-byte keepalive resets it.
    /// </summary>
    public float DisconnectClientTime = 2;

    /// <summary>
    /// Minimum seconds between server send ticks; a tick also waits until every send thread has
    /// finished.
    /// </summary>
    public float SendRate = 0.1f;
    /// <summary>
    /// Set on the client to the server-assigned index plus one, so the first client to join gets 1;
    /// buffered-message owner ids use the same one-based scheme.
    /// </summary>
    public static int MyPlayerId = 0;
    /// <summary>
    /// Seconds between client checkins: a one-byte join request before the server answers, the
    /// 2-byte id keepalive after.
    /// </summary>
    public float ClientCheckinTime = 0.5f;
    public float PingCheckRate = 2;
    /// <summary>
    /// Handlers invoked on the server when a client becomes ready, each with that ClientConnection
    /// as its single argument.
    /// </summary>
    [NonSerialized] public static List<ServCallBack> OnConnectCallBacks;

    /// <summary>
    /// Percent of received datagrams the receive loops discard for testing; 0 turns the simulation
    /// off.
    /// </summary>
    public int PacketLossSimulationChance;
    public bool BuildIsClient;
    /// <summary>
    /// Set by StartServer or StartClient and read by the static paths to choose server or client
    /// behaviour.
    /// </summary>
    public static bool IsServer;

    /// <summary>
    /// Server address the client targets, parsed in InitiateOnline.
    /// </summary>
    public string JoinIp = "127.0.0.1";
    [NonSerialized] public string LocalIp;
    private float pingtimer;
    private float ftimer;
    /// <summary>
    /// Client-side socket; listen is the server socket, and InitiateOnline creates only the one
    /// that matches the role.
    /// </summary>
    public UdpClient client;
    public static UdpClient listen;
    private string message;

    private string test = "HELLO!";
    [NonSerialized] public int TestSendBytes;
    private byte[] tst;
    /// <summary>
    /// Per-second statistics copied by Update from the running counters below, which are then
    /// reset.
    /// </summary>
    [NonSerialized] public int BytesPerSecond;
    [NonSerialized] public int SentBytesPerSecond;
    [NonSerialized] public int MessagesPerSecond;
    [NonSerialized] public int MessagesSentPerSecond;
    [NonSerialized] public int ReliableMessageQue;
    [NonSerialized] public int ReliableResends;
[NonSerialized] public int SendAmount = 1;
    private int byteadd;
    private int messageadd;
    private int messsagesresent;
    private int missedmessages;
    private int messagesendadd;
    private int totalmessagessent;
    private int messagesfromserver;
    private int relycount;
    private int sendcount;
    /// <summary>
    /// Accumulates frame time; each time it reaches one second the counters are copied into the
    /// per-second fields.
    /// </summary>
    private float btimer;
    private byte[] SendBytes;
    /// <summary>
    /// Receive thread; Update starts the role's loop on a new thread whenever this one is not
    /// alive, which is also how receiving first begins.
    /// </summary>
    private Thread recievethread;
    private Thread ReliableSends;
    /// <summary>
    /// Server send threads, recreated on each send tick with a client range.
    /// </summary>
    private Thread[] SendThread;
    /// <summary>
    /// Time spent while any send thread runs; once all are idle it is stored in sendfps as the
    /// length of the last send cycle.
    /// </summary>
    private float sendtime;
    private float sendfps;
    private byte[] req = new byte[4];
    private byte[] gid = new byte[2];

    /// <summary>
    /// A queued or received datagram plus bookkeeping. Being a struct, an item read from a List is
    /// a copy and must be written back after a change, which is why SetRecieved returns a modified
    /// copy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ByteMessage
    {
        public bool Reliable;
        /// <summary>
        /// On buffered messages, the one-based player id of the view owner, used by
        /// DisconnectClient to drop or renumber them.
        /// </summary>
        public int OwnerId;
        /// <summary>
        /// For reliable messages, the 8-bit id stamped into byte 4, which is also the message's
        /// index in the connection's ReliableCache.
        /// </summary>
        public int MessageId;
        /// <summary>
        /// Offset in Bytes where the RPC payload begins: 4 for plain codes, 6 for code 4, 5 for
        /// reliable codes and 7 for code 15.
        /// </summary>
        public int MessageStart;
        public bool RecieveConfirmed;
        public byte[] Bytes;
        /// <summary>
        /// Source view; DisconnectClient reads its OwnerId and ObjectId for buffered messages.
        /// </summary>
        public NetworkViewTELVOTRO View;

        /// <summary>
        /// Returns a copy with RecieveConfirmed changed; callers assign it back into the list slot.
        /// </summary>
        public ByteMessage SetRecieved(bool SetRecievedState)
        {
            ByteMessage rel = this;
            rel.RecieveConfirmed = SetRecievedState;
            return rel;
        }
    }

    /// <summary>
    /// Server endpoint built from JoinIp and Port; the client skips datagrams from any other
    /// sender.
    /// </summary>
    private IPEndPoint serv;

    /// <summary>
    /// Sender of the datagram the server is handling; Recieve overwrites it on each receive and
    /// CheckForRpc reads it to find the sender's client index.
    /// </summary>
    private IPEndPoint RemoteIpEndPoint;
    /// <summary>
    /// Per-peer state. On the server there is one per client, at the same index as its address in
    /// ConnectedIps; on the client a single entry at index 0 stands for the server.
    /// </summary>
    public class ClientConnection
    {
        /// <summary>
        /// Zero-based index in ConnectedClients, rewritten by DisconnectClient when an earlier
        /// client leaves; the client's entry for the server uses -1.
        /// </summary>
        public int PlayerId;
        public int LastMessageRecieved;
        public List<NetworkViewTELVOTRO> Objects;
        /// <summary>
        /// Seconds since the last keepalive, compared with DisconnectClientTime.
        /// </summary>
        public float TimeSinceLastResponse;
        /// <summary>
        /// Update sets it to the time elapsed since TimeSentSave in the frame that sees
        /// PingRecieve.
        /// </summary>
        public float Ping;
        public bool PingRecieve;
        /// <summary>
        /// False until every buffered message queued at join time has been drained; until then
        /// SendAll sends this client no broadcasts, resends or personal messages.
        /// </summary>
        public bool IsReady;
        /// <summary>
        /// Reliable messages sent to this peer, indexed by their 8-bit id and holding at most 256
        /// entries; slots are overwritten when ids wrap.
        /// </summary>
        public List<ByteMessage> ReliableCache;
        /// <summary>
        /// Messages addressed to this client alone; the receive thread fills one of the two lists
        /// while SendAll drains the other, chosen by currentclinetmessage.
        /// </summary>
        public List<ByteMessage> ClientMessage;
        public List<ByteMessage> ClientMessage2;
        /// <summary>
        /// Recent reliable ids received from this peer, at most 127, used to skip duplicate
        /// deliveries.
        /// </summary>
        public List<byte> LatestRecieved;
        /// <summary>
        /// One slot per reliable id: x is seconds since the last send, y the number of resends so
        /// far.
        /// </summary>
        public Vector2[] ReliableTimeSince;
        /// <summary>
        /// Set by the receive thread on a single 255 byte; Update then removes the client on the
        /// main thread.
        /// </summary>
        public bool DisconnectNow;
        /// <summary>
        /// Double buffer for confirmations and index changes sent to this peer, filled at
        /// currentpmfill and drained at currentpmsend.
        /// </summary>
        public BuffSend[] PersonalMessage;
        /// <summary>
        /// Double buffer of buffered messages this peer still has to receive, filled at
        /// currentfillbuff and drained at currentsendbuff.
        /// </summary>
        public BuffSend[] BuffSends;
        //none reliable messages, load time stuff
        public IPEndPoint Address;
        public Transform PlayerPrefab;
        /// <summary>
        /// Next reliable id, 0 to 255, advanced by NewReliable.
        /// </summary>
        public int MessageIdCounter;
        public float TimeSentSave;
        public List<int> MissingMessages;
    }

    public class BuffSend
    {
        public List<ByteMessage> BufferedSend;
    }

    private float jtimer = 0;
    private byte[] onebyte;
    private byte[] byteid;
    private byte[] pingsignal;
    /// <summary>
    /// Endpoints in the same order as ConnectedClients; the index is the player's zero-based id, so
    /// both lists must grow and shrink together.
    /// </summary>
    public static List<IPEndPoint> ConnectedIps;
    public static List<ClientConnection> ConnectedClients;
    public static List<ClientConnection> NewClients;
    /// <summary>
    /// Client count used to split work across send threads; it is refreshed after the threads
    /// start, so each tick splits by the previous tick's count.
    /// </summary>
    private int clientcount = 0;
    /// <summary>
    /// These two lists alternate as CurrentFill, which the receive thread appends to, and
    /// CurrentInvoke, which ExecuteRpcs drains on the main thread.
    /// </summary>
    public List<ByteMessage> MessagesToProcess;
    public List<ByteMessage> MessagesToProcess2;
    public List<ByteMessage> CurrentFill;
    public List<ByteMessage> CurrentInvoke;

    /// <summary>
    /// MessagesToSend is drained by the senders while MessagesToSendNext collects new server
    /// broadcasts; both alias MessagesSend1 and MessagesSend2 and trade places on each send tick.
    /// </summary>
    public static List<ByteMessage> MessagesToSend;
    public static List<ByteMessage> MessagesToSendNext;
    public static List<ByteMessage> MessagesSend1;
    public static List<ByteMessage> MessagesSend2;
    /// <summary>
    /// Incoming RPCs address views by position in this list, so the order set by SortNetViews from
    /// ObjectId decides which view an index reaches.
    /// </summary>
    public static List<NetworkViewTELVOTRO> NetworkViews;
    public List<NetworkViewTELVOTRO> networkViewsDebug;
    private int lastnv;

    /// <summary>
    /// Set by the client receive thread on its first id assignment.
    /// </summary>
    public static bool ConnectedToServer = false;
    /// <summary>
    /// Size of CurrentFill after the server's last handled datagram, read outside fillLock.
    /// </summary>
    public static int AddedMessages = 0;
    static bool AddingMessage = false;
    // Held by a receive thread while it handles a datagram, and by the main thread while it swaps
    // the buffers those datagrams fill or removes a client.
    static readonly object fillLock = new object();
    public static int rpccount;
    /// <summary>
    /// Instance set in Awake and used by the static start methods.
    /// </summary>
    public static TELVOTRONetworkUdp Main;
    /// <summary>
    /// Creates the static lists that other components can register into before the network starts,
    /// and publishes this instance as Main.
    /// </summary>
    void Awake()
    {
        OnConnectCallBacks =new List<ServCallBack>();
        Main = this;
        NetworkViewTELVOTRO.Disconnected = new List<uint>();
        NetworkViews = new List<NetworkViewTELVOTRO>();

    }

    /// <summary>
    /// Looks up a public method by name through reflection and stores it with its target. Update
    /// invokes it with a one-element argument array holding the ClientConnection, so the method
    /// must take a single compatible parameter.
    /// </summary>
    public static void RegisterCallBack(string function,object TheObject)
    {
        MethodInfo mi = TheObject.GetType().GetMethod(function);
        ServCallBack scb = new ServCallBack();
        scb.TheObject = TheObject;
        scb.method = mi;
        OnConnectCallBacks.Add(scb);
    }



    public class ServCallBack
    {
        public MethodInfo method;
        public object TheObject;
    }


    byte[] getind;
    // Start is called before the first frame update
    void Start()
    {
        // The server starts filling buffered messages into slot 1 and the client into slot 0;
        // personal messages start filling slot 1 while slot 0 is sent.
        getind = new byte[2];
        // Update's send tick waits while this thread is alive.
        ReliableSends = new Thread(SendAllReliable);
        
        if(IsServer)
        {
            currentfillbuff = 1;
        }
        else
        {

            currentfillbuff = 0;
        }
        currentsendbuff = 0;
        currentpmsend = 0;
        currentpmfill = 1;
        Online = false;
    }

    /// <summary>
    /// Sorts views by ObjectId; call it after views are added so RPC indices reach the intended
    /// view.
    /// </summary>
    public static void SortNetViews()
    {
        NetworkViews.Sort( (NetworkViewTELVOTRO p1, NetworkViewTELVOTRO p2) => p1.ObjectId.CompareTo(p2.ObjectId));
    }

    /// <summary>
    /// True once InitiateOnline has run; Update and OnGUI do nothing before that.
    /// </summary>
    public static bool Online = false;

    /// <summary>
    /// Allocates every queue, sets the list aliases, then creates the socket for the role. It must
    /// run before Update does any work; the receive thread created at the end is started later by
    /// Update.
    /// </summary>
    private void InitiateOnline()
    {
        
        Online = true;
        srnd = new System.Random();
        MessageIdCounter = 0;
        // Template whose first byte is the confirmation code 100 that CheckForRpc recognises.
        sendconfirm = new byte[5];

        //confirm message code
        sendconfirm[0] = 100;

        MessagesToProcess = new List<ByteMessage>();
        MessagesToProcess2 = new List<ByteMessage>();
        ReliableRecieved = new List<uint>();

        AllBuffered = new List<ByteMessage>();

        // CurrentFill starts on MessagesToProcess and CurrentInvoke on MessagesToProcess2;
        // ExecuteRpcs swaps them.
        CurrentFill = MessagesToProcess;
        CurrentInvoke = MessagesToProcess2;
        MessagesSend1 = new List<ByteMessage>();
        MessagesSend2 = new List<ByteMessage>();
        MessagesToSend = MessagesSend1;
        MessagesToSendNext = MessagesSend2;
        pingsignal = new byte[3];
        pingsignal[0] = 231;
        pingsignal[1] = 109;
        pingsignal[1] = 255;
        byteid = new byte[2];

        SendThread = new Thread[SendThreadCount];
        for (int i = 0; i < SendThread.Length; i++)
        {
            SendThread[i] = new Thread(SendAll);
        }
        onebyte = new byte[1];
        // IPAddress.Parse throws a FormatException if JoinIp is not a valid address.
        serv = new IPEndPoint(IPAddress.Parse(JoinIp), Port);

        ConnectedIps = new List<IPEndPoint>();
        ConnectedClients = new List<ClientConnection>();
        NewClients = new List<ClientConnection>();
        test = test + " " + ((int)(UnityEngine.Random.value * 1000));

        RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

        tst = new byte[TestSendBytes];
        // The server socket is bound to every interface on Port with address reuse; Receive blocks
        // for up to 100 seconds before throwing, and the receive loop logs that and keeps going.
        if (IsServer)
        {
            listen = new UdpClient();
            listen.EnableBroadcast = true;
            listen.DontFragment = true;
            listen.MulticastLoopback = true;
            listen.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            var ip = new IPEndPoint(IPAddress.Any, Port);
            listen.Client.Bind(ip);
            listen.Client.ReceiveTimeout = 100000;
            listen.Client.SendTimeout = 100000;

        }
        else
        {
            client = new UdpClient();
            client.EnableBroadcast = true;
            client.DontFragment = true;
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // The client binds a randomly picked local port rather than Port; the server replies
            // to whatever endpoint the join request came from.
            var ip = new IPEndPoint(IPAddress.Any, (int)(UnityEngine.Random.value * 60000));
            client.Client.Bind(ip);
            client.Client.ReceiveTimeout = 100000;
            client.Client.SendTimeout = 100000;
        }
       
        recievethread = new Thread(Recieve);
    }

    /// <summary>
    /// Resets the view start index and, when connected, sends the server three one-byte 255
    /// datagrams; over UDP any one of them reaching the server flags the disconnect. Then it aborts
    /// the receive thread.
    /// </summary>
    void OnDisable()
    {
        NetworkViewTELVOTRO.StartIndex = 0;
        if(ConnectedToServer)
        {
            onebyte[0] = 255;
            client.Send(onebyte, onebyte.Length, serv);
            client.Send(onebyte, onebyte.Length, serv);
            client.Send(onebyte, onebyte.Length, serv);
        }
        ConnectedToServer = false;
        recievethread.Abort();
    }

    public static float DeltaTime;
    /// <summary>
    /// Main-thread loop: ages reliable messages, rolls the statistics, runs the role's send and RPC
    /// work, keepalives and client removal, and finally restarts the receive thread if it has
    /// stopped.
    /// </summary>
    void Update()
    {
        if(Online)
        {
       
            networkViewsDebug = NetworkViews;
        missedmessages = 0;
        // Counts unconfirmed reliable messages for the display and ages their resend timers;
        // DeltaTime still holds the previous frame's value here because it is refreshed further
        // down.
        for (int i = 0; i < ConnectedClients.Count; i++)
        {
            if (ConnectedClients[i].ReliableCache != null)
            {
                for (int j = 0; j < ConnectedClients[i].ReliableCache.Count; j++)
                {
                    if (!ConnectedClients[i].ReliableCache[j].RecieveConfirmed)
                    {
                        missedmessages++;
                        ConnectedClients[i].ReliableTimeSince[j].x += DeltaTime;
                        // With MaxResends 4: the fifth resend sets y to 5, the next frame sees 5 >
                        // 4 and marks the message confirmed, so it is no longer resent.
                        if (ConnectedClients[i].ReliableTimeSince[j].y > MaxResends)
                        {
                            ConnectedClients[i].ReliableTimeSince[j] = Vector2.zero;
                            ConnectedClients[i].ReliableCache[j] =
                                ConnectedClients[i].ReliableCache[j].SetRecieved(true);
                        }
                    }
                }
            }
        }

        // The server runs without vsync and with an effectively uncapped frame rate, so Update and
        // its send ticks run as often as possible.
        if (IsServer)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 999999;
        }


            DeltaTime = Time.deltaTime;
        btimer += Time.deltaTime;


        if (btimer >= 1)
        {
            btimer = 0;
            BytesPerSecond = byteadd;
            MessagesPerSecond = messageadd;
            MessagesSentPerSecond = messagesendadd;
            SentBytesPerSecond = sendcount;
            byteadd = 0;
            messageadd = 0;
            messagesendadd = 0;
            sendcount = 0;
        }
        ftimer += Time.deltaTime;
        // The client sends and executes RPCs every frame; checkins go out every ClientCheckinTime
        // seconds.
        if (!IsServer)
        {
            jtimer += Time.deltaTime;
            SendAllClient();
            ExecuteRpcs();

            if (ftimer >= ClientCheckinTime)
            {
                ftimer = 0;
                // Before connecting, onebyte holds 0, which the server treats as a join request;
                // afterwards the 2-byte id serves as a keepalive.
                if(!ConnectedToServer)
                {
                    sendcount += onebyte.Length;
                    client.Send(onebyte, onebyte.Length, serv);
                }
                else
                {
                    //connection confirm
                    sendcount += byteid.Length;
                    client.Send(byteid, byteid.Length, serv);
                    totalmessagessent++;
                }
            }
           
        }
        else
        {
            jtimer += Time.deltaTime;
            //only send at intervals to prevent weird stuff
            int inactive = 0;
            // Counts idle send threads; a send tick only starts when all are idle, so two ticks do
            // not drain the same lists at once.
            for (int i = 0; i < SendThreadCount; i++)
            {
                if (!SendThread[i].IsAlive)
                {
                    inactive++;
                }
            }
            if (inactive < SendThreadCount)
            {
                sendtime += Time.deltaTime;
            }
            // Once all threads have finished, the accumulated time becomes sendfps, the cycle
            // length that SendFps turns into a rate.
            if (inactive >= SendThreadCount)
            {
                if (sendtime > 0)
                {
                    sendfps = sendtime;
                    sendtime = 0;
                }
            }
            else
            {
                sendtime += Time.deltaTime;
            }
            // A send tick needs SendRate to have elapsed, all send threads idle and the reliable
            // thread not running.
            if (ftimer >= SendRate && inactive >= SendThreadCount && !ReliableSends.IsAlive)
            {
                sendtime += Time.deltaTime;
                ftimer = 0;

                // Holding fillLock keeps the receive thread from adding while the buffers flip:
                // the broadcast list just filled becomes MessagesToSend and the one already sent
                // is cleared for refilling, and the buffered, personal and per-client indices flip
                // the same way.
                lock (fillLock)
                {
                    if (MessagesToSend == MessagesSend1)
                    {
                        MessagesSend1.Clear();
                        MessagesToSendNext = MessagesSend1;
                        MessagesToSend = MessagesSend2;
                    }
                    else
                    {
                        MessagesSend2.Clear();
                        MessagesToSendNext = MessagesSend2;
                        MessagesToSend = MessagesSend1;
                    }

                    if (currentfillbuff == 0)
                    {
                        currentsendbuff = 0;
                        currentfillbuff = 1;
                    }
                    else
                    {
                        currentsendbuff = 1;
                        currentfillbuff = 0;
                    }


                    if (currentpmfill == 0)
                    {
                        currentpmsend = 0;
                        currentpmfill = 1;
                    }
                    else
                    {
                        currentpmsend = 1;
                        currentpmfill = 0;
                    }

                    if (currentclinetmessage == 0)
                    {
                        currentclinetmessage = 1;
                    }
                    else
                    {
                        currentclinetmessage = 0;
                    }
                }
                

                // With clientcount 5 and 2 threads, perthread is 3: thread 0 gets [0,3), thread 1
                // gets [3,6), and the loop stops since 6 >= 5.
                int perthread = Mathf.CeilToInt((float)clientcount / SendThreadCount);
                int i = 0;
                    // Runs on the main thread before the send threads start, sending up to 20
                    // buffered messages per client and the reliable broadcasts, so SendAll only
                    // sends unreliable broadcasts.
                    SendAllReliable();
                    relycount = 0;
                    // A client becomes ready once its send-side buffered list is empty, and every
                    // connect callback then runs with that client.
                    for(int j = 0;j < ConnectedClients.Count;j++)
                        {
                            if(!ConnectedClients[j].IsReady)
                            {
                            if(ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend.Count <= 0)
                            {
                                ConnectedClients[j].IsReady = true;
                            for (int k = 0; k < OnConnectCallBacks.Count; k++)
                            {
                                ob[0] = ConnectedClients[j];
                                OnConnectCallBacks[k].method.Invoke(OnConnectCallBacks[k].TheObject, ob);
                            }
                            }
                        }
                        }
                        for (int t = 0; t < SendThreadCount; t++)
                {
                    // pass holds the thread index, the exclusive end and the start of the client
                    // range read by SendAll.
                    int[] pass = new int[3];
                    
                    pass[0] = t;
                    pass[1] = perthread + i;
                    pass[2] = i;
                    SendThread[t] = new Thread(SendAll);
                    SendThread[t].Start(pass);

                    i += perthread;
                    
                    
                    // Stops once the range passes the last client; with clientcount 0, perthread
                    // is 0 and a single thread starts with an empty range.
                    if(i >= clientcount || perthread == clientcount)
                    {
                        //we have passed last client so stop creating threads
                        break;
                    }
                }
                // Refreshed after the threads start, so the next tick splits by this count.
                clientcount = ConnectedClients.Count;
            }
            
            pingtimer += DeltaTime;
            if (pingtimer >= PingCheckRate)
            {
                pingtimer = 0;
            }

            bool hadpingrecorded = false;
            for (int i = 0; i < ConnectedClients.Count; i++)
            {
                hadpingrecorded = false;

                // Ping is the time from TimeSentSave to the frame that sees PingRecieve.
                if (ConnectedClients[i].PingRecieve)
                {
                    ConnectedClients[i].Ping = Time.realtimeSinceStartup - ConnectedClients[i].TimeSentSave;
                    ConnectedClients[i].PingRecieve = false;
                }

                           

                // Removal waits until no send thread runs, since those threads index
                // ConnectedClients and ConnectedIps, and holds fillLock so the receive thread does
                // not see the lists mid-change.
                if (ConnectedClients[i].DisconnectNow && !SendThreadsBusy())
                {
                    hadpingrecorded = true;
                    //force dc
                    lock (fillLock)
                    {
                        DisconnectClient(i, " Client disconnected at request");
                    }
                }
                else
                {
                    if (ConnectedClients[i].TimeSinceLastResponse >= DisconnectClientTime && !SendThreadsBusy())
                    {
                        hadpingrecorded = true;
                        Debug.Log("Due to lack of response");
                        lock (fillLock)
                        {
                            DisconnectClient(i, "Due to lack of response " + ConnectedClients[i].TimeSinceLastResponse);
                        }
                    }
                }


                // The keepalive clock only grows for clients not removed in this pass.
                if (!hadpingrecorded)
                {
                    ConnectedClients[i].TimeSinceLastResponse += DeltaTime;
                }
            }

            ExecuteRpcs();
        }

            // The receive thread is started here the first time and again whenever its loop has
            // ended.
            if (!recievethread.IsAlive && IsServer)
        {
            recievethread = new Thread(Recieve);
            recievethread.Start();
        }
        if (!recievethread.IsAlive && !IsServer)
        {
            recievethread = new Thread(ClientRecieve);
            recievethread.Start();

        }
            
        }

        
    }

    /// <summary>
    /// Send cycles per second from the last cycle length; before any cycle is measured sendfps is 0
    /// and 1 / 0f gives infinity.
    /// </summary>
    public float SendFps()
    {
        return 1 / sendfps;
    }

    /// <summary>
    /// True while any server send thread is alive.
    /// </summary>
    private bool SendThreadsBusy()
    {
        for (int t = 0; t < SendThread.Length; t++)
        {
            if (SendThread[t] != null && SendThread[t].IsAlive)
                return true;
        }
        return false;
    }


    //every message sent out, for new players
    public static List<ByteMessage> AllBuffered;


    /// <summary>
    /// Indices 0 or 1 into the two-slot buffers; on the server Update flips each pair together on
    /// every send tick, so producers write one slot while senders read the other.
    /// </summary>
    private static int currentfillbuff;
    private static int currentsendbuff;
    private static int currentpmsend;
    private static int currentpmfill;
    private int currentclinetmessage;
    static uint MessageIdCounter;

    static System.Random srnd;
    List<uint> ReliableRecieved;

    /// <summary>
    /// Header length in front of the payload, set for each message by QueRPCMessage.
    /// </summary>
    private static int badd = 4;
    private static byte addid = 0;
    private ByteMessage[] temps;
    private byte[] nm;
    private byte[] idn;
    private static byte[] idb;
    private int rl;
    private byte[] mid;
    private byte[] sendconfirm;
    private bool nogo;

    /// <summary>
    /// Builds an RPC datagram and queues it. Byte 0 is the code, bytes 1-2 the view index, byte 3
    /// the RPC index, byte 4 the reliable id, and the payload starts at badd. Codes: 2 to server, 3
    /// to everyone, 4 client to one client, 12 and 13 reliable to server and everyone, 14 buffered,
    /// 15 client to one client reliably.
    /// </summary>
    public static void QueRPCMessage(ushort ObjectIndex,byte RpcIndex, byte[] message, NetworkViewTELVOTRO.SendType sendType,NetworkViewTELVOTRO nv,
            int ToClient)
    {
        ByteMessage bm = new ByteMessage();
        //0 - message code
        //1-2- ushort view id
        //3 - rpc index
        //4 - message id
        badd = 4;
        // This local hides the static addid, so the code is worked out afresh for each call.
        byte addid = 0;


        //all rpc
        if (sendType == NetworkViewTELVOTRO.SendType.ToServerOnly)
        {
            addid = 2;
        }

        if (sendType == NetworkViewTELVOTRO.SendType.Everyone)
        {
            addid = 3;
        }

        // A client addresses another client with code 4 so the server can forward it; on the
        // server a targeted send uses code 3 because it goes straight into that connection's own
        // list.
        if (!IsServer && sendType == NetworkViewTELVOTRO.SendType.ToClient)
        {
            addid = 4;
        }
        else
        {
            if (sendType == NetworkViewTELVOTRO.SendType.ToClient)
            {
                addid = 3;
            }
        }
        //reliable add ids
        if(sendType == NetworkViewTELVOTRO.SendType.ToServerReliable)
        {
            addid = 12;
        }
        if(sendType == NetworkViewTELVOTRO.SendType.EveryoneReliable)
        {
            addid = 13;
        }
        if (sendType == NetworkViewTELVOTRO.SendType.EveryoneBuffered)
        {
            addid = 14;
        }
        if (!IsServer && sendType == NetworkViewTELVOTRO.SendType.ToClientReliable)
        {
            addid = 15;
        }
        else
        {
            if (sendType == NetworkViewTELVOTRO.SendType.ToClientReliable)
                addid = 13;
        }

        // Reliable codes reserve byte 4 for the id, and client codes 4 and 15 add two bytes for
        // the target index. Example: a 10-byte payload with code 15 gives 17 bytes, target at 5-6,
        // payload from 7.
        if (addid >= 10)
            badd = 5;
        if (!IsServer)
        {
            if (addid == 4)
                badd = 6;
            if (addid == 15)
                badd = 7;
        }
        bm.Bytes = new byte[message.Length + badd];
        //message code
        bm.Bytes[0] = addid;
        bm.OwnerId = (ushort)nv.OwnerId;
        bm.View = nv;
        Array.Copy(message, 0, bm.Bytes, badd, message.Length);

        // The payload copy starts at badd, at least 4, so writing byte 3 and bytes 1-2 afterwards
        // does not overwrite it.
        bm.Bytes[3] = RpcIndex;
        //view index
        Array.Copy(BitConverter.GetBytes((ushort)ObjectIndex), 0, bm.Bytes, 1, sizeof(ushort));
        if (addid >= 10)
        {
            bm.Reliable = true;
        }
        // The target index is written in BitConverter's byte order, which the server reads back
        // with ToUInt16.
        if(!IsServer)
        {
            //to send over net
            if(addid == 4 || addid == 15)
            {
                byte[] toserver = new byte[2];
                toserver = BitConverter.GetBytes((ushort)ToClient);


                if (addid == 4)
                {
                    bm.Bytes[4] = toserver[0];
                    bm.Bytes[5] = toserver[1];
                }

                if (addid == 15)
                {


                    bm.Bytes[5] = toserver[0];
                    bm.Bytes[6] = toserver[1];
                }

            }
        }
        // Buffered messages are kept for future joiners and added to every current client's
        // buffered list instead of the broadcast list.
        if(sendType == NetworkViewTELVOTRO.SendType.EveryoneBuffered)
        {
            AllBuffered.Add(bm);
            //message for clients
            for(int i =0;i < ConnectedClients.Count;i++)
            {
                ConnectedClients[i].BuffSends[currentfillbuff].BufferedSend.Add(bm);
            }
            return;
        }
        // On the server a nonnegative ToClient goes to that client's own list and is ignored when
        // out of range, while a negative one is broadcast on the next tick. A client puts
        // everything on MessagesToSend, which goes out the next frame.
        if(IsServer)
        {
            if(ToClient >= 0)
            {
                if (ToClient < ConnectedClients.Count)
                {
                    ConnectedClients[ToClient].ClientMessage.Add(bm);
                }
            }
            else
            {
                MessagesToSendNext.Add(bm);
            }
            
        }
        else
        {
            
            MessagesToSend.Add(bm);
        }
    }



    /// <summary>
    /// Invokes received RPCs from CurrentInvoke on the main thread, then, under fillLock, swaps the
    /// two receive lists if the receive thread has added anything, so those arrive on the next
    /// call.
    /// </summary>
    private void ExecuteRpcs()
    {
        //message invokes
        int counter = CurrentInvoke.Count;

        // The count is fixed before the loop; each item is read at index 0 and removed after its
        // fields are copied.
        for (int i = 0; i < counter; i++)
        {
            if (CurrentInvoke[0].Bytes != null)
            {
                if (CurrentInvoke[0].Bytes[0] >= 2 && CurrentInvoke[0].Bytes[0] <= 20)
                {
                    // The payload is everything from MessageStart; bytes 1-2 give the view index
                    // and byte 3 the RPC number.
                    nm = new byte[CurrentInvoke[0].Bytes.Length - CurrentInvoke[0].MessageStart];
                    Array.Copy(CurrentInvoke[0].Bytes, CurrentInvoke[0].MessageStart, nm, 0, nm.Length);

                    //checking object index
                    idn = new byte[2];
                    idn[0] = CurrentInvoke[0].Bytes[1];
                    idn[1] = CurrentInvoke[0].Bytes[2];

                    int com = CurrentInvoke[0].Bytes[3];
                    int invedObj = BitConverter.ToUInt16(idn, 0);
                    CurrentInvoke.RemoveAt(0);

                    // An index past the end of NetworkViews is dropped without invoking anything.
                    if (invedObj < NetworkViews.Count)
                    {
                        NetworkViews[invedObj].InvokeRpc(com, nm);
                    }
                }
            }
        }

        lock (fillLock)
        {
            // The swap happens only when something has arrived; otherwise both lists keep their
            // roles.
            if (CurrentFill.Count > 0)
            {
                if (CurrentInvoke == MessagesToProcess)
                {
                    CurrentInvoke = MessagesToProcess2;
                    CurrentFill = MessagesToProcess;
                }
                else
                {
                    CurrentInvoke = MessagesToProcess;
                    CurrentFill = MessagesToProcess2;
                }
            }
        }
    }

    /// <summary>
    /// Registers a peer endpoint and allocates its queues; the endpoint and the connection land at
    /// the same index of ConnectedIps and ConnectedClients. Every buffered message so far is copied
    /// into the fill slot of its BuffSends, so a new client receives the buffered history before it
    /// is marked ready.
    /// </summary>
    private void AddNewConnection(IPEndPoint remoteIpEndPoint, int id)
    {
        ConnectedIps.Add(remoteIpEndPoint);
        ClientConnection cm = new ClientConnection();
        cm.PlayerId = id;
        cm.ReliableCache = new List<ByteMessage>();
        cm.PersonalMessage = new BuffSend[2];
        cm.PersonalMessage[0] = new BuffSend();
        cm.ClientMessage = new List<ByteMessage>();
        cm.ClientMessage2 = new List<ByteMessage>();
        cm.PersonalMessage[0].BufferedSend = new List<ByteMessage>();
        cm.PersonalMessage[1] = new BuffSend();
        cm.PersonalMessage[1].BufferedSend = new List<ByteMessage>();
        cm.MissingMessages = new List<int>();
        cm.Address = remoteIpEndPoint;
        cm.BuffSends = new BuffSend[2];
        cm.BuffSends[0] = new BuffSend();
        cm.BuffSends[1] = new BuffSend();
        cm.BuffSends[0].BufferedSend = new List<ByteMessage>();
        cm.BuffSends[1].BufferedSend = new List<ByteMessage>();
        // 256 slots, one per possible 8-bit reliable id.
        cm.ReliableTimeSince = new Vector2[256];
        cm.LatestRecieved = new List<byte>();
        cm.Objects = new List<NetworkViewTELVOTRO>();
        if (AllBuffered.Count > 0)
        {
            for (int i = 0; i < AllBuffered.Count; i++)
            {
                cm.BuffSends[currentfillbuff].BufferedSend.Add(AllBuffered[i]);
            }
        }
        ConnectedClients.Add(cm);
    }

    /// <summary>
    /// Removes the client at index along with its endpoint. Buffered messages it owns are deleted
    /// and its objects get SyncDestroy. Each client behind it moves down one place, gets a new
    /// PlayerId and is sent its new index as a 2-byte personal message, which the client reads as a
    /// fresh id. Callers hold fillLock.
    /// </summary>
    public static void DisconnectClient(int index, string reason)
    {
        Debug.Log("Client " + index + " Disconnected " + reason);
        byte[] tomake;

        for (int i = 0; i < AllBuffered.Count; i++)
        {
            if (AllBuffered[i].View != null)
            {
                Debug.Log("Checking owner of buffers " + AllBuffered[i].View.OwnerId);
                // Owner ids are one-based, so the client at index 2 owns views with OwnerId 3; i--
                // revisits the slot the removal shifted into.
                if (AllBuffered[i].View.OwnerId == index + 1)
                {
                    AllBuffered.RemoveAt(i);
                    Debug.Log("Removed buffered " + i);
                    i--;
                }
            }
        }
        for (int i = 0; i < ConnectedClients[index].Objects.Count; i++)
        {
            ConnectedClients[index].Objects[i].SyncDestroy();
        }

        ConnectedClients.RemoveAt(index);
        ConnectedIps.RemoveAt(index);

        //decrement all caches
        int l = AllBuffered.Count;
        for (int i = 0; i < l; i++)
        {
            if (AllBuffered[i].OwnerId > index + 1)
            {
                if (AllBuffered[i].View != null)
                {
                    ByteMessage rel = AllBuffered[i];
                    rel.OwnerId = (ushort)AllBuffered[i].View.OwnerId;
                    idb = new byte[2];
                    idb = BitConverter.GetBytes((ushort)AllBuffered[i].View.ObjectId);
                    AllBuffered[i].Bytes[1] = idb[0];
                    AllBuffered[i].Bytes[2] = idb[1];
                    AllBuffered[i] = rel;
                }
            }
        }

        //set index of client 
        //tell client to move
        if (index < ConnectedClients.Count)
        {
            // Example: removing index 1 of four clients makes the old indices 2 and 3 into 1 and
            // 2, and each is sent two bytes holding its new index.
            for (int i = index; i < ConnectedClients.Count; i++)
            {

                ConnectedClients[i].PlayerId = i;
                tomake = BitConverter.GetBytes((ushort)i);
                ByteMessage bm = new ByteMessage();
                bm.Bytes = tomake;
                ConnectedClients[i].PersonalMessage[currentpmsend].BufferedSend.Add(bm);
            }
        }


    }

    public static void RemoveNetworkView(NetworkViewTELVOTRO nview)
    {
        NetworkViews.Remove(nview);
    }

    /// <summary>
    /// Returns the connection's current id and advances it, wrapping from 255 back to 0.
    /// </summary>
    private int GetReliableId(ClientConnection connection)
    {
        int id = connection.MessageIdCounter;
        connection.MessageIdCounter++;
        if (connection.MessageIdCounter > 255)
            connection.MessageIdCounter = 0;

        return id;
    }



    /// <summary>
    /// Client send path, run every frame once the server entry exists at ConnectedClients[0]. It
    /// sends queued messages, resends reliable ones unconfirmed for 0.05 s, flushes queued
    /// confirmations, sends one buffered message, then swaps the send list and the personal
    /// buffers.
    /// </summary>
    void SendAllClient()
    {
        if (ConnectedClients.Count == 0)
            return;
        for (int i = 0; i < MessagesToSend.Count; i++)
        {
            if (MessagesToSend[i].Reliable)
            {
                // Reliable messages go through NewReliable, so the copy sent carries this
                // connection's id in byte 4 and stays cached for resends.
                int id = NewReliable(MessagesToSend[i], ConnectedClients[0]);
                client.Send(ConnectedClients[0].ReliableCache[id].Bytes, ConnectedClients[0].ReliableCache[id].Bytes.Length, serv);
            }
            else
            {
                client.Send(MessagesToSend[i].Bytes, MessagesToSend[i].Bytes.Length, serv);
            }
            messagesendadd++;
            sendcount += MessagesToSend[i].Bytes.Length;
            totalmessagessent++;
        }
        for (int j = 0; j < ConnectedClients.Count; j++)
        {
            for (int k = 0; k < ConnectedClients[j].ReliableCache.Count; k++)
            {
                if (!ConnectedClients[j].ReliableCache[k].RecieveConfirmed)
                {
                    if (ConnectedClients[j].ReliableTimeSince[k].x >= 0.05f)
                    {
                        ConnectedClients[j].ReliableTimeSince[k].x = 0;
                        ConnectedClients[j].ReliableTimeSince[k].y++;
                        client.Send(ConnectedClients[j].ReliableCache[k].Bytes, ConnectedClients[j].ReliableCache[k].Bytes.Length, serv);
                        messsagesresent++;
                        messagesendadd++;
                        totalmessagessent++;
                        sendcount += ConnectedClients[j].ReliableCache[k].Bytes.Length;
                    }
                }
            }

            while (ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend.Count > 0)
            {
                client.Send(ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend[0].Bytes, ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend[0].Bytes.Length, serv);
                ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend.RemoveAt(0);
            }
            //load time stuff

            if (ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend.Count > 0)
            {
                int t = NewReliable(ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend[0], ConnectedClients[j]);

                ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend[0] = ConnectedClients[j].ReliableCache[t];
                messagesendadd++;
                client.Send(ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend[0].Bytes,
                    ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend[0].Bytes.Length, serv);
                sendcount += ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend[0].Bytes.Length;
                totalmessagessent++;
                ConnectedClients[j].BuffSends[currentsendbuff].BufferedSend.RemoveAt(0);
            }
        }

        // Clears the sent list and swaps; the personal buffers flip so confirmations queued by the
        // receive thread since the last frame go out on the next one.
        MessagesToSend.Clear();
        if (MessagesToSend == MessagesSend1)
        {
            MessagesToSend = MessagesSend2;
            MessagesToSendNext = MessagesSend1;
        }
        else
        {
            MessagesToSend = MessagesSend1;
            MessagesToSendNext = MessagesSend2;
        }
        //two pos, toggle between 0 and 1
        if (currentpmfill == 0)
        {
            currentpmsend = 0;
            currentpmfill = 1;
        }
        else
        {
            currentpmsend = 1;
            currentpmfill = 0;
        }
    }


    object[] ob;
    /// <summary>
    /// Server part of a send tick, run on the main thread. Per client it sends up to 20 buffered
    /// messages through NewReliable, then sends every reliable broadcast in MessagesToSend to ready
    /// clients with a per-client id.
    /// </summary>
    void SendAllReliable()
    {

        // One reusable argument array for the connect callbacks invoked in Update.
        if(ob == null)
        {
            ob = new object[1];
        }
           
        for (int i = 0; i < ConnectedClients.Count; i++)
        {
            for (int j = 0; j < 20 && ConnectedClients[i].BuffSends[currentsendbuff].BufferedSend.Count > 0; j++)
            {
                int t = NewReliable(ConnectedClients[i].BuffSends[currentsendbuff].BufferedSend[0], ConnectedClients[i]);
                listen.Send(ConnectedClients[i].ReliableCache[t].Bytes, ConnectedClients[i].ReliableCache[t].Bytes.Length, ConnectedIps[i]);
                messagesendadd++;
                sendcount += ConnectedClients[i].BuffSends[currentsendbuff].BufferedSend[0].Bytes.Length;
                totalmessagessent++;
                ConnectedClients[i].BuffSends[currentsendbuff].BufferedSend.RemoveAt(0);
                relycount++;
            }
        }

        for (int i = 0; i < ConnectedClients.Count; i++)
        {
            //dont start sending any messages until client responds it has initiated connetion
            if (ConnectedClients[i].IsReady)
            {
                for (int j = 0; j < MessagesToSend.Count; j++)
                {
                    if (MessagesToSend[j].Bytes != null)
                    {
                        if (MessagesToSend[j].Reliable)
                        {
                            int id = NewReliable(MessagesToSend[j], ConnectedClients[i]);
                            listen.Send(ConnectedClients[i].ReliableCache[id].Bytes, ConnectedClients[i].ReliableCache[id].Bytes.Length, ConnectedIps[i]);
                            relycount++;
                        }

                    }

                }
            }
        }
    }



    /// <summary>
    /// Send thread body for the client range [pass[2], pass[1]). For each client it drains the
    /// per-client list not being filled; for ready clients it then resends reliable messages
    /// unconfirmed for 0.06 s and flushes personal messages. Finally it sends each unreliable
    /// broadcast to the ready clients in its range.
    /// </summary>
    void SendAll(object dt)
    {
        int[] n = (int[])dt;
        int th = n[1];
        int s = n[2];

        //client individual messages
        List<ByteMessage> clientmessage;

        // The end is clamped to the current count because the ranges were computed from the
        // previous tick's count.
        for (int j = s; j < Mathf.Min(th, ConnectedClients.Count); j++)
        {

            // CheckForRpc fills ClientMessage when the index is 0 and ClientMessage2 when it is 1,
            // so this picks the list not being filled.
            if (currentclinetmessage == 1)
            {
                clientmessage = ConnectedClients[j].ClientMessage;
            }
            else
            {
                clientmessage = ConnectedClients[j].ClientMessage2;
            }

            while (clientmessage.Count > 0)
            {
                if (clientmessage[0].Reliable)
                {
                    int t = NewReliable(clientmessage[0], ConnectedClients[j]);
                    listen.Send(ConnectedClients[j].ReliableCache[t].Bytes, ConnectedClients[j].ReliableCache[t].Bytes.Length, ConnectedIps[j]);
                }
                else
                {
                    listen.Send(clientmessage[0].Bytes, clientmessage[0].Bytes.Length, ConnectedIps[j]);
                }
                clientmessage.RemoveAt(0);
            }
            if (ConnectedClients[j].IsReady)
            {
                for (int i = 0; i < ConnectedClients[j].ReliableCache.Count; i++)
                {
                    if (!ConnectedClients[j].ReliableCache[i].RecieveConfirmed)
                    {
                        if (ConnectedClients[j].ReliableTimeSince[i].x >= 0.06f)
                        {
                            ConnectedClients[j].ReliableTimeSince[i].x = 0;
                            ConnectedClients[j].ReliableTimeSince[i].y++;
                            listen.Send(ConnectedClients[j].ReliableCache[i].Bytes, ConnectedClients[j].ReliableCache[i].Bytes.Length, ConnectedIps[j]);
                            messagesendadd++;
                            messsagesresent++;
                            totalmessagessent++;
                            sendcount += ConnectedClients[j].ReliableCache[i].Bytes.Length;
                        }
                    }
                }

                //send personal messages
                while (ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend.Count > 0)
                {
                    listen.Send(ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend[0].Bytes, ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend[0].Bytes.Length, ConnectedIps[j]);
                    ConnectedClients[j].PersonalMessage[currentpmsend].BufferedSend.RemoveAt(0);
                }
            }
        }


        for (int i = 0; i < MessagesToSend.Count; i++)
        {
            for (int j = s; j < Mathf.Min(th, ConnectedClients.Count); j++)
            {
                if (ConnectedClients[j].IsReady)
                {
                    if (MessagesToSend[i].Bytes != null)
                    {
                        if (!MessagesToSend[i].Reliable)
                        {
                            listen.Send(MessagesToSend[i].Bytes, MessagesToSend[i].Bytes.Length, ConnectedIps[j]);
                        }
                        // The counters grow for reliable broadcasts too, though those were sent in
                        // SendAllReliable.
                        messagesendadd++;
                        sendcount +=  MessagesToSend[i].Bytes.Length;
                        totalmessagessent++;
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// Picks the role and brings the network up; Main must already be set by Awake.
    /// </summary>
    public static void StartServer()
    {
        IsServer = true;
        Main.InitiateOnline();
    }


    public static void StartClient()
    {
        IsServer = false;
        Main.InitiateOnline();
    }

    /// <summary>
    /// Draws the live statistics in the top-left corner while online.
    /// </summary>
    private void OnGUI()
    {
        if(Online)
        {
       
            GUI.Label(new Rect(0, 30, 200, 30), "FPS: " + (1.0f / Time.smoothDeltaTime));
        GUI.Label(new Rect(0, 50, 400, 30), "Bytes Per Second: " + BytesPerSecond);
        GUI.Label(new Rect(0, 70, 400, 30), "Bytes Sent Per Second: " + SentBytesPerSecond);
        GUI.Label(new Rect(0, 90, 400, 30), "Is Server? " + IsServer);
        GUI.Label(new Rect(0, 110, 400, 30), "Connected Clients: " + ConnectedClients.Count);
        GUI.Label(new Rect(0, 130, 400, 30), "Network Objects: " + NetworkViews.Count);
        GUI.Label(new Rect(0, 150, 400, 30), "Messages Sent Per Second: " + MessagesSentPerSecond);
        GUI.Label(new Rect(0, 170, 400, 30), "Messages Not Confirmed: " + missedmessages);
        GUI.Label(new Rect(0, 190, 400, 30), "Total Messages Resent: " + messsagesresent);
        if(IsServer)
            GUI.Label(new Rect(0, 210, 400, 30), "Send Fps: " + Mathf.RoundToInt(1/sendfps));

        }
    }

    public static int port = 8002;
    public static bool messageReceived = false;
    /// <summary>
    /// Socket and endpoint pair passed as the state object of an asynchronous receive.
    /// </summary>
    public struct UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    /// <summary>
    /// Client receive loop on its own thread. A 2-byte datagram carries the player's index: the
    /// first completes the join by adding the server as connection 0 and sending byte 243, later
    /// ones update the id after renumbering. Each accepted datagram is then parsed by CheckForRpc
    /// under fillLock. Exceptions, including receive timeouts, are logged and the loop continues.
    /// </summary>
    private void ClientRecieve()
    {
        System.Random rand = new System.Random();
        bool drop = false;
        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            try
            {
                drop = false;
                byte[] receiveBytes = client.Receive(ref sender);
                if (!sender.Equals(serv))
                {
                    continue;
                }
                if (PacketLossSimulationChance > 0)
                {
                    // rand.Next(0, 99) yields 0 to 98; with a chance of 10, values 90 to 98 drop,
                    // 9 of the 99.
                    if (rand.Next(0, 99) >= 100 - PacketLossSimulationChance)
                        drop = true;
                    else
                        drop = false;
                }

                if (!drop)
                {
                    int cd = receiveBytes.Length;
                    byteadd += cd;
                    messageadd++;
                    if (receiveBytes.Length <= 1)
                    {
                        messagesfromserver++;

                    }


                    if (receiveBytes.Length == 2)
                    {
                        //new player id
                        MyPlayerId = BitConverter.ToUInt16(receiveBytes, 0) + 1;
                        Array.Copy(receiveBytes, byteid, 2);
                        if (!ConnectedToServer)
                        {
                            onebyte[0] = 1;
                            ConnectedToServer = true;

                            byte[] nfo = new byte[1];
                            nfo[0] = 243;
                            client.Send(nfo, 1, serv);

                            AddNewConnection(serv, -1);
                            Debug.Log("Connected To Server");
                        }
                    }

                    lock (fillLock)
                    {
                        CheckForRpc(receiveBytes);
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Completes an asynchronous receive started with a UdpState and sets messageReceived; the
    /// datagram itself is discarded.
    /// </summary>
    public static void ReceiveCallback(IAsyncResult ar)
    {
        UdpClient u = ((UdpState)(ar.AsyncState)).u;
        IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

        byte[] receiveBytes = u.EndReceive(ar, ref e);
        Debug.Log("got it!");
        messageReceived = true;
    }

    /// <summary>
    /// Server receive loop. A single byte 0 is a join request: a new endpoint is added at the end
    /// and its index sent back in 2 bytes, while a known one is sent its existing index. A 2-byte
    /// datagram is a keepalive naming the sender's index, and a single 255 asks to disconnect.
    /// Every datagram then goes to CheckForRpc, all under fillLock.
    /// </summary>
    void Recieve()
    {
        //RECIEVED ON A SEPERATE THREAD
        System.Random rand = new System.Random();
        bool drop = false;
        while (true)
        {
            try
            {
                drop = false;
                byte[] receiveBytes = listen.Receive(ref RemoteIpEndPoint);
                if (PacketLossSimulationChance > 0)
                {
                    if (rand.Next(0, 99) >= 100 - PacketLossSimulationChance)
                        drop = true;
                    else
                        drop = false;
                }

                if (!drop)
                {
                    byteadd += receiveBytes.Length;
                    messageadd++;
                    lock (fillLock)
                    {
                        // A zero-length datagram throws at receiveBytes[0]; the catch logs it and
                        // the loop continues.
                        if (receiveBytes.Length <= 1 && receiveBytes[0] == 0)
                        {
                                //id is just index registered in client list
                                ushort id = (ushort)ConnectedIps.Count;
                                if (!ConnectedIps.Contains(RemoteIpEndPoint))
                                {
                                    AddNewConnection(RemoteIpEndPoint, id);
                                }
                                else
                                {
                                    id = (ushort)ConnectedIps.IndexOf(RemoteIpEndPoint);
                                }

                                Debug.Log("player connected, sending id.. "
                                    + id);
                                byte[] send = new byte[2];
                                send = BitConverter.GetBytes(id);
                                listen.Send(send, 2, RemoteIpEndPoint);
                                sendcount++;
                                totalmessagessent++;
                        }
                        else
                        {
                                if (receiveBytes.Length == 2)
                                {
                                    //confirm connection
                                    ushort index = BitConverter.ToUInt16(receiveBytes, 0);
                                    // Keepalives naming an index past the list are ignored.
                                    if (index < ConnectedClients.Count)
                                    {
                                        ConnectedClients[index].TimeSinceLastResponse = 0;
                                    }
                                }
                        }

                        if (receiveBytes.Length <= 1 && receiveBytes[0] == 255)
                        {
                                if (ConnectedIps.Contains(RemoteIpEndPoint))
                                {
                                    int dcIndex = ConnectedIps.IndexOf(RemoteIpEndPoint);
                                    ConnectedClients[dcIndex].DisconnectNow = true;
                                }


                        }
                        CheckForRpc(receiveBytes);
                    }
                    AddedMessages = CurrentFill.Count;
                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Makes a per-connection reliable copy of a message. Bytes are cloned because the same array
    /// can be queued for several clients, then byte 4 gets the connection's next id, so Bytes needs
    /// at least five bytes. The first 256 messages are appended, making list index equal id; after
    /// that the slot for the id is overwritten.
    /// </summary>
    private static int NewReliable(ByteMessage nm, ClientConnection connection)
    {

        //create copied byte array, dont want to modify the one in cache
        byte[] copybytes = new byte[nm.Bytes.Length];
        Array.Copy(nm.Bytes, copybytes, nm.Bytes.Length);
        nm.Bytes = copybytes;
        nm.MessageId = (int)connection.MessageIdCounter;
        nm.Reliable = true;
        nm.Bytes[4] = (byte)nm.MessageId;
        nm.Reliable = true;
        nm.RecieveConfirmed = false;
        if (connection.ReliableCache.Count < 256)
        {
            //if its less than que we can add it as new
            connection.ReliableCache.Add(nm);
        }
        else
        {
            connection.ReliableCache[nm.MessageId] = nm;
        }
        // Clears the slot's resend timer, then advances the counter; example: counter 255 gives id
        // 255, becomes 256 and is reset to 0.
        connection.ReliableTimeSince[connection.MessageIdCounter] = Vector2.zero;
        Interlocked.Add(ref connection.MessageIdCounter, 1);

        if (connection.MessageIdCounter > 255)
            Interlocked.Exchange(ref connection.MessageIdCounter, 0);
        return nm.MessageId;
    }

    int ClientId;
	
    int getcount;
    int cind;
    /// <summary>
    /// Parses one datagram on a receive thread under fillLock. A 4-byte [100, id, 199, x] confirms
    /// that reliable id on the sender's connection. Codes 2 to 20 longer than 4 bytes are RPCs:
    /// reliable ones are confirmed back and filtered for duplicates, then the message goes to
    /// CurrentFill, and on the server codes 3, 13, 14 are relayed to everyone and codes 4 and 15 to
    /// the target client.
    /// </summary>
    public void CheckForRpc(byte[] receiveBytes)
    {
        //byte 0 - message type
        if (ConnectedClients.Count > -1)
        {
            if (receiveBytes[0] == 100 && receiveBytes.Length == 4 && receiveBytes[2] == 199)
            {
                //reliable received
                cind = 0;
                // The server finds the sender by endpoint; on the client, index 0 is the server.
                if (IsServer)
                {
                    cind = ConnectedIps.IndexOf(RemoteIpEndPoint);
                }


                // Ids beyond the cache length are logged instead of applied.
                if (ConnectedClients[cind].ReliableCache.Count > receiveBytes[1])
                {
                    ConnectedClients[cind].ReliableCache[receiveBytes[1]] = ConnectedClients[cind].ReliableCache[receiveBytes[1]].SetRecieved(true);
                }
                else
                {
                    Debug.LogError("message confirm was out of range " + receiveBytes[1] + " length " + ConnectedClients[cind].ReliableCache.Count);
                }

            }
            else
            {
                if (receiveBytes[0] >= 2 && receiveBytes[0] <= 20 && receiveBytes.Length > 4)
                {

                    if (ConnectedClients.Count <= 0)
                    {
                        Debug.Log("no clinets?");
                    }

                    nogo = false;
                    AddingMessage = true;
                    ByteMessage bme = new ByteMessage();
                    bme.Bytes = receiveBytes;
                    if (receiveBytes[0] >= 10)
                    {
                        bme.Reliable = true;
                        bme.MessageId = (int)receiveBytes[4];
                        bme.MessageStart = 5;
                        if (receiveBytes[0] == 15)
                            bme.MessageStart = 7;

                        if (IsServer)
                        {
                            ClientId = ConnectedIps.IndexOf(RemoteIpEndPoint);
                        }
                        else
                        {
                            ClientId = 0;
                        }

                        // A confirmation is queued even for a duplicate, so a sender whose first
                        // confirmation was lost still stops resending, but the duplicate is not
                        // delivered again.
                        byte[] send = new byte[4];
                        send[0] = (byte)100; // confirm message byte code locatable
                        send[1] = receiveBytes[4];//message id
                        send[2] = 199;
                        //game confirm do not touch code

                        ByteMessage reliableconfirm = new ByteMessage();
                        reliableconfirm.Bytes = send;
                        ConnectedClients[ClientId].PersonalMessage[currentpmfill].BufferedSend.Add(reliableconfirm);

                        if (ConnectedClients[ClientId].LatestRecieved.Contains(receiveBytes[4]))
                        {

                            nogo = true;
                        }
                        else
                        {
                            ConnectedClients[ClientId].LatestRecieved.Add(receiveBytes[4]);
                            // Only the last 127 ids are remembered; since ids wrap at 256, an id
                            // last seen 128 or more reliable messages ago counts as new again.
                            if (ConnectedClients[ClientId].LatestRecieved.Count > 127)
                            {
                                ConnectedClients[ClientId].LatestRecieved.RemoveAt(0);
                            }
                        }
                        ConnectedClients[ClientId].LastMessageRecieved = receiveBytes[4];



                    }
                    else
                    {
                        if (receiveBytes[0] == 4)
                        {
                            bme.MessageStart = 6;
                        }
                        else
                        {
                            bme.MessageStart = 4;
                        }
                    }
                    // Drops a message shorter than its header, such as a 5-byte code 4 datagram
                    // whose payload would start at 6.
                    if (receiveBytes.Length < bme.MessageStart)
                    {
                        nogo = true;
                    }
                    if (!nogo)
                    {
                        // bme is a struct, so the copy added here does not get the OwnerId and
                        // View set below; those go only into AllBuffered.
                        CurrentFill.Add(bme);



                        //if its a buffered message add it to the buffer..
                        if (IsServer)
                        {
                            // A buffered RPC from a client is stored for future joiners with the
                            // sender's one-based id as owner and the view found by index.
                            if (receiveBytes[0] == 14)
                            {
                                Debug.Log("Gott buffered");
                                bme.OwnerId = ConnectedIps.IndexOf(RemoteIpEndPoint) + 1;

                                byte[] ctc = new byte[2];
                                ctc[0] = receiveBytes[1];
                                ctc[1] = receiveBytes[2];
                                int ind = BitConverter.ToUInt16(ctc, 0);
                                if (ind < NetworkViews.Count)
                                    bme.View = NetworkViews[ind];
                                AllBuffered.Add(bme);
                            }
                            // Relayed broadcasts go to MessagesToSendNext and out on the next send
                            // tick; reliable codes get a fresh id per client there.
                            if (receiveBytes[0] == 3 || receiveBytes[0] == 13 || receiveBytes[0] == 14)
                            {

                                MessagesToSendNext.Add(bme);
                            }

                            // The target's index sits at bytes 4-5 for code 4 and at 5-6 for code
                            // 15, after the reliable id.
                            if (receiveBytes[0] == 4 || receiveBytes[0] == 15)
                            {
                                //send to specific client
                                int getnext = 0;
                                if (receiveBytes[0] == 4)
                                {
                                    getind[0] = receiveBytes[4];
                                    getind[1] = receiveBytes[5];
                                }
                                if (receiveBytes[0] == 15)
                                {
                                    getind[0] = receiveBytes[5];
                                    getind[1] = receiveBytes[6];
                                }

                                getnext = BitConverter.ToUInt16(getind, 0);

                                if (getnext < ConnectedClients.Count)
                                {
                                    // Fills the list SendAll is not draining: ClientMessage at
                                    // index 0, ClientMessage2 at index 1.
                                    if (currentclinetmessage == 0)
                                    {
                                        ConnectedClients[getnext].ClientMessage.Add(bme);
                                    }
                                    else
                                    {
                                        ConnectedClients[getnext].ClientMessage2.Add(bme);
                                    }
                                }



                            }

                        }

                        rpccount++;
                    }
                    AddingMessage = false;
                }
            }
        }
    }
}
