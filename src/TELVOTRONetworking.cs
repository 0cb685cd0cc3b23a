/*
 * Runs a raw TCP link in which this component either listens for peers or joins one, then
 * exchanges frames made of a two-byte length prefix followed by a payload. The GUI buttons pick
 * the role and start a background thread: a listener that keeps accepting clients, or a joiner
 * that connects once, and each new connection then gets its own receive thread. Outgoing data
 * either goes straight to every connected client through SendAll, or is queued round-robin into
 * ThreadSends slots that Update hands, one slot per frame, to short-lived send threads. Static
 * counters bumped on those threads feed the per-second statistics and the on-screen readout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using System.Threading;

public class TELVOTRONetworking : MonoBehaviour
{
    public string JoinIp;
    public string LocalIp;
    public int SendThreadCount = 2;
    float pingtimer;
    Thread servthread;


    public string MyIp;
    public string IpCheckUrl = "http://checkip.dyndns.org";
    /// <summary>
    /// Static copy of MyIp, filled only when GetMyIPAddress parses a reply.
    /// </summary>
    public static string MyPublicIp;
    bool started;
    public GameObject Ser;
    public GameObject Client;
    public class ClientInfo
    {
        public int MyThread;
        public int ClientId;
    }
    public static int port = 8002;
    public int Port = 8002;
    private static TcpClient socketConnection;
    private static int clientthreadcnt;

    private static TcpListener tcpListener;
    private static TcpClient connectedTcpClient;

    /// <summary>
    /// Shared by the main, accept, receive and send threads; on a server it holds the accepted
    /// clients, on a joiner the one outgoing connection.
    /// </summary>
    public static List<TcpClient> ConnectedClients;

    public static List<ClientInfo> ClientsInfo;

    public List<Thread> threads;
    public static bool IsServer;
    public static bool IsClient;
    Thread join;
    Thread listen;
    private byte[] Incoming;
    private byte[] Send;


    public bool ThreadedSend;
    public bool sendBytes;
    public string[] TestStrings;
    private float rttimer;
    public float MaxRate = 0.05f;
    private byte[] TestBytes;
    public static byte[] IncommingSave;
    public int ByteSendTestAmount = 512;

    public byte[] incommingSave;


    static List<int> inbytes;
    public List<int> Inbytes;

    public int totalBytesRecieved;
    public static int TotalBytesRecieved;

    public int totalBytesSent;
    public static int TotalBytesSent;
    int bytecounter;
    public int BytesSentPerSec;

    int messagecount;
    int lastmessage;
    public static int TotalMessagesRecieved;

    float btmer;
    int bcounter;
    public float PingRate = 2f;
    public float BytePerSec;
    public float MessagesPerSec;
    Thread[] sendthread;
    public int SendMult =1;
    /// <summary>
    /// Static so the static SendAllThreaded and SendThreadedNow can reach it; it is built in Start,
    /// so nothing may queue before Start has run.
    /// </summary>
    public static SendThread[] ThreadSends;
    [Serializable]
    public class SendThread
    {
        public Thread thread;
        /// <summary>
        /// BytesToSend is the open queue that SendAllThreaded fills, while bytesToSend is the
        /// snapshot Update takes for a send thread to walk, so new data can queue during a send.
        /// </summary>
        public List<Bytes> BytesToSend;
        public Bytes[] bytesToSend;
    }
    [Serializable]
    public struct Bytes
    {
        public byte[] bytes;
        public bool Sent;
    }
    /// <summary>
    /// ThreadCounter picks the slot the next queued message goes to; MyThread passes a slot index
    /// to the send thread Update starts next.
    /// </summary>
    static int ThreadCounter;
    static int MyThread;
    int threadcheck;

    void Start()
    {
        // These threads are created but never started here; Update swaps in a fresh Thread each
        // time it sends a batch.
        ThreadSends = new SendThread[SendThreadCount];
        for (int i = 0; i < ThreadSends.Length; i++)
        {
            ThreadSends[i] = new SendThread();
            ThreadSends[i].thread = new Thread(SendThreadedNow);
            ThreadSends[i].BytesToSend = new List<Bytes>();
        }
        TestBytes = new byte[ByteSendTestAmount];
        threads = new List<Thread>();
        Send = new byte[100];
        Send[0] = 250;
        Incoming = new byte[0];
        ConnectedClients = new List<TcpClient>();
        StartCoroutine(GetMyIPAddress());
    }

    void Update()
    {
        // The static totals grow on other threads, so the gap from last frame's snapshot is what
        // arrived or left since then.
        bcounter += TotalBytesRecieved - totalBytesRecieved;
        messagecount += TotalMessagesRecieved - lastmessage;
        bytecounter += TotalBytesSent - totalBytesSent;

        totalBytesSent = TotalBytesSent;
        totalBytesRecieved = TotalBytesRecieved;
        lastmessage = TotalMessagesRecieved;
        btmer += Time.deltaTime;

        // Figures cover a two-second window, so 4000 bytes received in that window give BytePerSec
        // = 2000.
        if (btmer >= 2)
        {
            btmer = 0;
            BytePerSec = bcounter / 2;
            bcounter = 0;
            BytesSentPerSec = bytecounter;
            MessagesPerSec = messagecount;
            bytecounter = 0;
            messagecount = 0;
        }
        incommingSave = IncommingSave;
        Inbytes = inbytes;


        // Unscaled time keeps the test send rate fixed when timeScale changes.
        rttimer -= Time.unscaledDeltaTime;
        if (Input.GetKey(KeyCode.Space))
        {
            if (rttimer <= 0)
            {
                rttimer = MaxRate;
                int change = 0;
                if (TestBytes.Length != ByteSendTestAmount)
                {

                    TestBytes = new byte[ByteSendTestAmount];
                }
                for (int f = 0; f < SendMult; f++)
                {
                    if (sendBytes)
                    {
                        if (ThreadedSend)
                        {
                            SendAllThreaded(TestBytes);
                        }
                        else
                        {
                            SendAll(TestBytes);

                        }
                    }
                    else
                    {
                        for (int i = 0; i < TestStrings.Length; i++)
                        {
                            if (ThreadedSend)
                            {
                                SendAllThreaded(Encoding.UTF8.GetBytes(TestStrings[i]));
                            }
                            else
                            {
                                SendAll(Encoding.UTF8.GetBytes(TestStrings[i]));
                            }
                            change += TestStrings[i].Length;
                        }
                    }
                }
            }
        }

        // Only one slot is checked per frame; a thread that is not alive has finished its last
        // batch or was never started.
        if (ThreadSends[threadcheck].BytesToSend.Count > 0)
        {
            if (ThreadSends[threadcheck].thread.IsAlive == false)
            {
                ThreadSends[threadcheck].thread = new Thread(SendThreadedNow);
                // MyThread and the snapshot must be set before Start, because SendThreadedNow
                // reads MyThread as soon as it begins.
                MyThread = threadcheck;
                ThreadSends[threadcheck].thread.Priority = System.Threading.ThreadPriority.Highest;
                ThreadSends[threadcheck].bytesToSend = ThreadSends[threadcheck].BytesToSend.ToArray();
                ThreadSends[threadcheck].BytesToSend.Clear();
                int changex = 0;
                for (int g = 0; g < ThreadSends[threadcheck].bytesToSend.Length; g++)
                {
                    changex += ThreadSends[threadcheck].bytesToSend[g].bytes.Length;
                }
                Debug.Log("sending off bytes: " + changex);
                ThreadSends[threadcheck].thread.Start();
   
            }
        }
        // Cycles threadcheck 0, 1, …, SendThreadCount-1, then back to 0.
        if(threadcheck < ThreadSends.Length-1)
        {
            threadcheck++;
        }
        else
        {
            threadcheck = 0;
        }
    }
    /// <summary>
    /// Decodes the prefix with BitConverter in machine byte order, matching how SendMessage encodes
    /// it.
    /// </summary>
    int GetLength(byte b1, byte b2)
    {
        return BitConverter.ToUInt16(new byte[] { b1, b2 }, 0);
    }
    /// <summary>
    /// Copies length bytes from start; Array.Copy throws if that range runs past the source.
    /// </summary>
    byte[] GetPacket(byte[] bytes, int start, int length)
    {
        byte[] packet = new byte[length];
        Array.Copy(bytes, start, packet, 0, length);
        return packet;
    }
    void GetStreams()
    {
        // 65536 bytes, enough for the largest length a two-byte prefix can state.
        byte[] bytes = new byte[ushort.MaxValue + 1];

        int MAXSIZE = bytes.Length - 1;
        int bufferSizeToRead = 1;
        // Takes the newest client, so this must start right after that client is added, as
        // NewStream calls do.
        TcpClient client = ConnectedClients[ConnectedClients.Count - 1];
        int threadid = ConnectedClients.Count;
        inbytes = new List<int>();
        // l false means the next read is a prefix, true means a body; the loop alternates between
        // them.
        bool l = false;
        int FullMSgLength = 0;
        try
        {
            while (true)
            {
                if (client != null)
                {
                    NetworkStream stream = client.GetStream();

                    int e = 0;
                    if (l == false)
                    {
                        l = true;
                        e = stream.Read(bytes, 0, 2);
                        // A zero-byte read means the peer closed the connection, which ends this
                        // receive thread.
                        if (e == 0)
                        {
                            break;
                        }
                        // The prefix too may be split across reads.
                        if (e == 1)
                        {
                            stream.Read(bytes, 1, 1);
                        }
                        // The stated length counts the two prefix bytes themselves.
                        FullMSgLength = GetLength(bytes[0], bytes[1]);
                        TotalMessagesRecieved++;

                        TotalBytesRecieved += 2;
                    }
                    else
                    {
                        // A prefix of 12 gives a body of 10 bytes; the clamp keeps the read
                        // between 0 and the buffer size.
                        bufferSizeToRead = Mathf.Max(0, Mathf.Min(MAXSIZE, FullMSgLength - 2));
                        // A single Read may return fewer bytes than asked, so reads go on until the
                        // whole body is in or the peer closes.
                        e = stream.Read(bytes, 0, bufferSizeToRead);
                        int more = e;
                        while (more > 0 && e < bufferSizeToRead)
                        {
                            more = stream.Read(bytes, e, bufferSizeToRead - e);
                            e += more;
                        }

                        byte[] temp = new byte[e];
                        Array.Copy(bytes, 0, temp, 0, e);

                        l = false;
                        TotalBytesRecieved += e;
                    }
                }

            }
        }
        catch (Exception socketException)
        {
            // Any socket or stream error ends this receive thread after logging.
            Debug.Log("Error " + socketException);
        }
    }
    void NewStream()
    {
        // Tracked in threads so OnDestroy can abort it.
        Thread recievestream = new Thread(GetStreams);
        recievestream.Start();
        threads.Add(recievestream);
    }

    void OnDestroy()
    {
        // Closing the sockets first lets blocked reads on receive threads fail before those
        // threads are aborted.
        for (int i = 0; i < ConnectedClients.Count; i++)
        {
            ConnectedClients[i].Close();
        }
        if (join != null)
        {
            join.Abort();
        }
        if (listen != null)
        {
            listen.Abort();
        }
        for (int i = 0; i < threads.Count; i++)
        {
            threads[i].Abort();
        }
    }
    /// <summary>
    /// Only queues; nothing goes out until Update starts that slot's thread. With two slots,
    /// messages alternate 0, 1, 0, 1.
    /// </summary>
    public static void SendAllThreaded(byte[] bytes)
    {
        Bytes forsend = new Bytes();
        forsend.bytes = bytes;
        ThreadSends[ThreadCounter].BytesToSend.Add(forsend);
        if (ThreadCounter < ThreadSends.Length - 1)
        {
            ThreadCounter++;
        }
        else
        {
            ThreadCounter = 0;
        }
    }
    /// <summary>
    /// Copies MyThread at once into a local so that, if Update later changes it, this thread keeps
    /// sending its own slot.
    /// </summary>
    public static void SendThreadedNow()
    {
        int send = MyThread;
        for (int i = 0; i < ThreadSends[send].bytesToSend.Length; i++)
        {
            SendAll(ThreadSends[send].bytesToSend[i].bytes);
        }
    }
    /// <summary>
    /// Sends the same frame to every connected client in list order, on the calling thread.
    /// </summary>
    public static void SendAll(byte[] bytes)
    {
        for (int i = 0; i < ConnectedClients.Count; i++)
        {
            SendMessage(bytes, ConnectedClients[i]);
        }
    }
    public static void SendMessage(byte[] bytes, TcpClient Client)
    {
        NetworkStream stream = Client.GetStream();

        if (stream.CanWrite)
        {
            // A 10-byte payload becomes a 12-byte frame whose prefix holds 12; only the low 16
            // bits of the length are kept, so a frame fits when the payload is at most 65533
            // bytes.
            TotalBytesSent += bytes.Length + 2;
            byte[] send = new byte[bytes.Length + 2];
            Array.Copy(bytes, 0, send, 2, bytes.Length);
            bytes = send;
            byte[] intArray = BitConverter.GetBytes((uint)send.Length);
            send[0] = intArray[0];
            send[1] = intArray[1];

            // Send threads can write to the same client at once, so each frame is written whole
            // under the client's lock.
            lock (Client)
            {
                stream.Write(send, 0, send.Length);

                stream.Flush();
            }
        }
        else
        {
            Debug.Log("cant write!");
        }
    }
    void StartServer()
    {
        // Binds to LocalIp and the instance Port, not the static port.
        tcpListener = new TcpListener(IPAddress.Parse(LocalIp), Port);
        tcpListener.Start();
    }
    void JoinServer()
    {
        // The TcpClient constructor connects and blocks until it succeeds or throws, which is why
        // JoinServer runs on its own thread.
        socketConnection = new TcpClient(JoinIp, Port);
        socketConnection.ReceiveBufferSize = 200000;
        socketConnection.SendBufferSize = 200000;
        ConnectedClients.Add(socketConnection);
        ClientInfo forClient = new ClientInfo();
        forClient.ClientId = ConnectedClients.Count;
        forClient.MyThread = clientthreadcnt;
        if (clientthreadcnt < ConnectedClients.Count - 1)
        {
            clientthreadcnt++;
        }
        clientthreadcnt = 0;
        NewStream();

        Debug.Log("JOIN SUCCESS!");
    }
    void ServerListen()
    {
        // AcceptTcpClient blocks, so this loop lives on the listen thread and runs until aborted.
        while (true)
        {
            connectedTcpClient = tcpListener.AcceptTcpClient();
            if (connectedTcpClient != null)
            {
                if (ConnectedClients.Contains(connectedTcpClient) == false)
                {
                    connectedTcpClient.ReceiveBufferSize = 200000;
                    connectedTcpClient.SendBufferSize = 200000;
                    ConnectedClients.Add(connectedTcpClient);
                    Debug.Log("Client connected! " + ConnectedClients.Count);
                    NewStream();
                }
            }
        }
    }



    public void OnGUI()
    {

        GUI.Label(new Rect(0, 50, 200, 30), "FPS: " + (1 / Time.smoothDeltaTime));
        GUI.Label(new Rect(0, 70, 300, 30), "Bytes Per Second: " + BytePerSec);
        // Once either role is chosen, started hides both buttons, so a component acts as server or
        // joiner but not both.
        if (started == false)
        {
            if (GUI.Button(new Rect(0, 0, 100, 25), "Start Server"))
            {
                StartServer();

                listen = new Thread(ServerListen);
                listen.Start();
                started = true;
            }
            if (GUI.Button(new Rect(0, 30, 100, 25), "Join Server"))
            {

                join = new Thread(JoinServer);
                join.Start();
                started = true;
            }
        }

    }
    IEnumerator GetMyIPAddress()
    {
        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(IpCheckUrl);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Takes the text after the first colon, drops its first character and stops at the
            // first '<'; a reply without a colon throws here.
            string YourIpAddress = (www.downloadHandler.text.Split(':')[1].Substring(1)).Split('<')[0];
            MyIp = YourIpAddress;
            MyPublicIp = MyIp;
        }
    }
}
