/*
 * Drives the UDP and TCP networking scripts over real loopback sockets, with the test playing the
 * other side: joiners talking to a host started from the GUI, or a server that the game's client
 * joins. Expect and Pump run engine frames while polling sockets or conditions, each stopped by a
 * frame count and by five seconds of real time. Send builds raw packets with the code, view, RPC
 * and message id bytes the scripts read. Static networking state outlives each test, so the tests
 * that depend on it reset it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests : TestBase
{
    /// <summary>
    /// Binding to port 0 lets the system choose a free port, which is read back and released for
    /// the scene to bind.
    /// </summary>
    static int FreePort()
    {
        using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>
    /// Port 0 gives each peer its own unused local port, so the host can tell peers apart by
    /// endpoint.
    /// </summary>
    static UdpClient Peer(int port = 0) => new UdpClient(new IPEndPoint(IPAddress.Loopback, port));

    // Runs paced frames until a packet that matches arrives at the peer (bounded by frames and real time).
    static byte[] Expect(UdpClient peer, Func<byte[], bool> match, List<IPEndPoint> from = null)
    {
        // Each frame sleeps 2 ms so packets can arrive, then drains the queue; packets that don't
        // match are read and dropped, and the loop ends at the first match, after five seconds, or
        // after 1500 frames.
        byte[] got = null;
        var sw = Stopwatch.StartNew();
        EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(2);
            while (got == null && peer.Available > 0)
            {
                var ep = new IPEndPoint(IPAddress.Any, 0);
                var p = peer.Receive(ref ep);
                if (match(p))
                {
                    got = p;
                    // The sender is recorded for tests that must answer a client whose port they
                    // can't know in advance.
                    from?.Add(ep);
                }
            }
            return got != null || sw.ElapsedMilliseconds > 5000;
        }, 1500);
        Assert.NotNull(got);
        return got;
    }

    static bool Pump(Func<bool> cond, int frames = 300)
    {
        var sw = Stopwatch.StartNew();
        // The final cond() check tells real success apart from the five-second stop, which also
        // ends RunUntil.
        return EngineLoop.RunUntil(() => { Thread.Sleep(2); return cond() || sw.ElapsedMilliseconds > 5000; }, frames) && cond();
    }

    static NetworkViewTELVOTRO UdpScene(int port, out TELVOTRONetworkUdp net)
    {
        // IsServer and MyPlayerId are static and may still hold another test's values, so they are
        // reset before the scene is built.
        TELVOTRONetworkUdp.IsServer = false;
        TELVOTRONetworkUdp.MyPlayerId = 0;
        TELVOTRONetworkUdp n = null;
        NetworkViewTELVOTRO view = null;
        // SpawnObject spawns this soldier prefab for each player.
        var prefab = EngineLoop.NewPrefab("soldier");
        prefab.AddComponent<NetworkViewTELVOTRO>();
        EngineLoop.Build(() =>
        {
            n = new GameObject("net").AddComponent<TELVOTRONetworkUdp>();
            n.Port = port;
            // A DisconnectClientTime of 1 lets the host drop a peer that goes quiet within Pump's
            // limits.
            n.DisconnectClientTime = 1;
            new GameObject("gui").AddComponent<GuiServerStuff>();
            var go = new GameObject("rpcview");
            // The tests address this rpcview object as view 0 and the spawner as view 1.
            view = go.AddComponent<NetworkViewTELVOTRO>();
            go.AddComponent<TestRpc>();
            var spawner = new GameObject("spawner");
            spawner.AddComponent<NetworkViewTELVOTRO>();
            var so = spawner.AddComponent<SpawnObject>();
            so.ObjectsToLoad = new[] { prefab };
            so.ExtraObjectsToSpawn = new Vector2[0];
        });
        net = n;
        return view;
    }

    [Fact]
    public void HostSeatsJoinersReplaysBufferedRpcsRunsTheirRpcsAndDropsLeaversAndSilentOnes()
    {
        int port = FreePort();
        var view = UdpScene(port, out var net);
        var shown = new List<string>();
        // Every drawn label is recorded so the test can wait for the RPC's text.
        GUI.Drawn = (r, s) => shown.Add(s);
        // Press, Step and Release click the Start Server button for one frame.
        GUI.Press("Start Server");
        EngineLoop.Step();
        GUI.Release(null);
        Assert.True(TELVOTRONetworkUdp.Online && TELVOTRONetworkUdp.IsServer);
        // The RPC is buffered before anyone joins, so every later joiner must have it replayed.
        view.RPC("Yoyo", "buffered", NetworkViewTELVOTRO.SendType.EveryoneBuffered);
        // The host spawns its own player object, named for player 0 and object 0.
        Assert.True(Pump(() => GameObject.Find("PLAYER 0 ob 0") != null));
        var server = new IPEndPoint(IPAddress.Loopback, port);
        using (var a = Peer())
        using (var b = Peer())
        {
            // A single byte 0 asks to join; the answer is two bytes read as a ushort, and this
            // first peer gets 0.
            a.Send(new byte[] { 0 }, 1, server);
            Assert.Equal(0, BitConverter.ToUInt16(Expect(a, p => p.Length == 2), 0));
            // The replay starts with 14 and carries its text from byte 5; the reply starting with
            // 100 echoes the replay's byte 4, followed by 199 and 0, in the same form as the
            // host's own answers further down.
            var replay = Expect(a, p => p[0] == 14);
            Assert.Equal("buffered", Encoding.UTF8.GetString(replay, 5, replay.Length - 5));
            a.Send(new byte[] { 100, replay[4], 199, 0 }, 4, server);
            // The spawn list arrives on view 1, RPC 4, as ushorts from byte 5; while only the host
            // has spawned, it holds three values.
            var spawns = Expect(a, p => p[0] == 13 && p[1] == 1 && p[3] == 4);
            Assert.Equal(new ushort[] { 0, 0, 2 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt16(spawns, 5 + 2 * i)));

            // "yo" sent to view 0, RPC 3, message id 0 is answered by a 100 packet echoing id 0,
            // and TestRpc's text appears in the GUI.
            Send(a, server, 12, 0, 3, 0, Encoding.UTF8.GetBytes("yo"));
            Assert.Equal(new byte[] { 100, 0, 199, 0 }, Expect(a, p => p[0] == 100));
            Assert.True(Pump(() => shown.Exists(s => s.StartsWith("Get message: yo rpcview"))));
            // A second value of 9 must be acknowledged and must raise no exception over the next
            // frames.
            Send(a, server, 12, 1, 3, 1, new ushort[] { 0, 9 });
            Assert.Equal(new byte[] { 100, 1, 199, 0 }, Expect(a, p => p[0] == 100));
            EngineLoop.Run(3);
            Assert.Empty(Errors);
            // With {0, 1}, the spawner creates this peer's object, named for player 1.
            Send(a, server, 12, 1, 3, 2, new ushort[] { 0, 1 });
            Assert.True(Pump(() => GameObject.Find("PLAYER 1 ob 0") != null));

            b.Send(new byte[] { 0 }, 1, server);
            Assert.Equal(1, BitConverter.ToUInt16(Expect(b, p => p.Length == 2), 0));
            Send(b, server, 12, 1, 3, 0, new ushort[] { 0, 2 });
            Assert.True(Pump(() => GameObject.Find("PLAYER 2 ob 0") != null));
            // Byte 255 is a's leave message: b then gets a new two-byte answer of 0, having moved
            // down one id, and only b stays connected.
            a.Send(new byte[] { 255 }, 1, server);
            Assert.Equal(0, BitConverter.ToUInt16(Expect(b, p => p.Length == 2), 0));
            Assert.Single(TELVOTRONetworkUdp.ConnectedClients);
            using (var c = Peer())
            {
                // c joins after a has left, so it takes id 1, and its spawn list holds six values
                // where a's held three.
                c.Send(new byte[] { 0 }, 1, server);
                Assert.Equal(1, BitConverter.ToUInt16(Expect(c, p => p.Length == 2), 0));
                var left = Expect(c, p => p[0] == 13 && p[1] == 1 && p[3] == 4);
                Assert.Equal(new ushort[] { 0, 0, 2, 0, 1, 3 }, Enumerable.Range(0, (left.Length - 5) / 2).Select(i => BitConverter.ToUInt16(left, 5 + 2 * i)));
            }
            // Neither b nor c sends anything after this, so the host must drop both once
            // DisconnectClientTime passes.
            Assert.True(Pump(() => TELVOTRONetworkUdp.ConnectedClients.Count == 0));
        }
        // The hook is cleared so later tests don't write into this list.
        GUI.Drawn = null;
    }

    // The views of a leaving player go as the host tells everyone; only later players move down one id.
    [Fact]
    public void ALeaversViewsGoAndOnlyLaterPlayersOwnerIdsMoveDownOnce()
    {
        TELVOTRONetworkUdp.IsServer = false;
        // Each view's ObjectId follows its place in this fresh list, as the renumbered ids at the
        // end show.
        TELVOTRONetworkUdp.NetworkViews = new List<NetworkViewTELVOTRO>();
        // With owners {0, 1, 1, 2, 0}, both views of player 1 go, player 2 moves down to 1 and
        // player 0 stays; the second call for player 1 must not move v3 down a second time.
        uint[] owners = { 0, 1, 1, 2, 0 };
        var v = new NetworkViewTELVOTRO[owners.Length];
        for (int i = 0; i < owners.Length; i++)
        {
            v[i] = new GameObject("v" + i).AddComponent<NetworkViewTELVOTRO>();
            v[i].OwnerId = owners[i];
        }
        v[1].DestroyTelvotroNow(1);
        v[2].DestroyTelvotroNow(1);
        Assert.Equal(new uint[] { 0, 1, 0 }, new[] { v[0].OwnerId, v[3].OwnerId, v[4].OwnerId });
        Assert.Equal(new uint[] { 0, 1, 2 }, new[] { v[0].ObjectId, v[3].ObjectId, v[4].ObjectId });
    }

    [Fact]
    public void JoinerHoldsAReliableCallMadeBeforeItsIdAndSendsItAfter()
    {
        int port = FreePort();
        var view = UdpScene(port, out var net);
        // The test binds the server port itself and plays the host.
        using (var server = Peer(port))
        {
            var client = new List<IPEndPoint>();
            GUI.Press("Join Server");
            // The client's join request is the single byte 0; its sender endpoint gives the
            // client's port.
            Expect(server, p => p.Length == 1 && p[0] == 0, client);
            GUI.Release(null);
            // The RPC is made before any id arrives, so the client must hold it.
            view.RPC("Yoyo", "early", NetworkViewTELVOTRO.SendType.ToServerReliable);
            using (var stranger = Peer())
            {
                // The same two bytes sent from an unknown endpoint must not connect the client
                // within 30 frames.
                stranger.Send(new byte[] { 0, 0 }, 2, client[0]);
                Assert.False(Pump(() => TELVOTRONetworkUdp.ConnectedToServer, 30));
            }
            Assert.Empty(Errors);
            // Sent from the server's endpoint, they do connect it, and the held RPC then goes out
            // as a code-12 packet with its text from byte 5.
            server.Send(new byte[] { 0, 0 }, 2, client[0]);
            var early = Expect(server, p => p[0] == 12);
            Assert.Equal("early", Encoding.UTF8.GetString(early, 5, early.Length - 5));
        }
    }

    [Fact]
    public void DestroyingTheOwnedTransformKeepsTheOthersSyncedUntilTheyGo()
    {
        TELVOTRONetworkUdp.IsServer = false;
        TELVOTRONetworkUdp.NetworkViews = new List<NetworkViewTELVOTRO>();
        // The static lists are replaced and AllTransforms cleared, so the first Step builds them
        // from these three objects only.
        TransformServer.TransformUpdates = new List<TransformSync>();
        TransformSync.AllTransforms = null;
        var t = new TransformSync[3];
        for (int i = 0; i < 3; i++)
        {
            var go = new GameObject("t" + i);
            // Only t0 is owned on this side.
            go.AddComponent<NetworkViewTELVOTRO>().IsOwner = i == 0;
            t[i] = go.AddComponent<TransformSync>();
        }
        EngineLoop.Step();
        UnityEngine.Object.Destroy(t[0].gameObject);
        EngineLoop.Step();
        // Destroying the owned object leaves the other two in AllTransforms; destroying t1
        // afterwards leaves only t2 in TransformUpdates.
        Assert.Equal(new[] { t[1], t[2] }, TransformSync.AllTransforms);
        UnityEngine.Object.Destroy(t[1].gameObject);
        EngineLoop.Step();
        Assert.Equal(new[] { t[2] }, TransformServer.TransformUpdates);
    }

    [Fact]
    public void JoinerGetsItsIdSpawnsPlayersAndFollowsTheirSyncedTransforms()
    {
        int port = FreePort();
        TELVOTRONetworkUdp.IsServer = false;
        TELVOTRONetworkUdp.MyPlayerId = 0;
        // AiId starts at -1 and is set to 0 further down, after which the client sends its packet
        // on view 2, RPC 6.
        ThirdPersoncam.AiId = -1;
        var prefab = EngineLoop.NewPrefab("soldier");
        prefab.AddComponent<NetworkViewTELVOTRO>();
        prefab.AddComponent<TransformSync>();
        prefab.AddComponent<TransformToAi>();
        EngineLoop.Build(() =>
        {
            var n = new GameObject("net").AddComponent<TELVOTRONetworkUdp>();
            n.Port = port;
            n.JoinIp = "127.0.0.1";
            new GameObject("gui").AddComponent<GuiServerStuff>();
            new GameObject("dirs").AddComponent<DirectionCalc>().SpeedLevels = new float[] { 1, 3, 6 };
            new GameObject("cam", typeof(Camera)).tag = "MainCamera";
            new GameObject("USWW2").AddComponent<Army>().enabled = false;
            var spawner = new GameObject("spawner");
            spawner.transform.position = new Vector3(100, 8, 200);
            spawner.AddComponent<NetworkViewTELVOTRO>();
            var so = spawner.AddComponent<SpawnObject>();
            so.ObjectsToLoad = new[] { prefab };
            so.ExtraObjectsToSpawn = new Vector2[0];
            var ts = new GameObject("transforms");
            ts.AddComponent<NetworkViewTELVOTRO>();
            ts.AddComponent<TransformServer>();
        });
        using (var server = Peer(port))
        {
            var client = new List<IPEndPoint>();
            GUI.Press("Join Server");
            Expect(server, p => p.Length == 1 && p[0] == 0, client);
            GUI.Release(null);
            // Answering {0, 0} makes the client reply with the single byte 243 and take player id
            // 1.
            server.Send(new byte[] { 0, 0 }, 2, client[0]);
            Expect(server, p => p.Length == 1 && p[0] == 243);
            Assert.Equal(1, TELVOTRONetworkUdp.MyPlayerId);

            // The client's request on RPC 3 carries the ushorts 0 and 1 from byte 5.
            var ask = Expect(server, p => p[0] == 12 && p[3] == 3);
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, ask.Skip(5));
            // The entries {0, 1, 2} and {0, 2, 3} are expected to give PLAYER 1 OB 2, owned
            // because 1 is this client's id, and PLAYER 2 OB 3, which is not owned.
            Send(server, client[0], 13, 0, 4, 0, new ushort[] { 0, 1, 2, 0, 2, 3 });
            Assert.Equal(new byte[] { 100, 0, 199, 0 }, Expect(server, p => p[0] == 100));
            var mine = GameObject.Find("PLAYER 1 OB 2");
            var other = GameObject.Find("PLAYER 2 OB 3");
            Assert.True(mine.GetComponent<NetworkViewTELVOTRO>().IsOwner);
            Assert.False(other.GetComponent<NetworkViewTELVOTRO>().IsOwner);

            var grid = Expect(server, p => p[0] == 12 && p[1] == 2 && p[3] == 3);
            Assert.Equal(new byte[] { 6, 0, 12 }, grid.Skip(5));

            // Setting AiId to 0 makes the client announce it on view 2, RPC 6, with the ushort 0.
            ThirdPersoncam.AiId = 0;
            var owned = Expect(server, p => p[0] == 13 && p[1] == 2 && p[3] == 6);
            Assert.Equal(0, BitConverter.ToUInt16(owned, 5));
            // The server assigns AI 5 through view 3, and the other player's TransformToAi must
            // then show MyAi 5.
            Send(server, client[0], 13, 3, 6, 1, (ushort)5);
            Send(server, client[0], 13, 1, 5, 2, new byte[] { 1, 0, 20, 1, 30 });
            // Codes below 10 put the payload at byte 4 with no message id; after these packets the
            // other player must reach the asserted position and a yaw near 90 within 60 frames.
            Send(server, client[0], 3, 1, 3, 0, new byte[] { 1, 0, 50, 100, 70 });
            Send(server, client[0], 3, 1, 4, 0, new byte[] { 1, 0, 0, 0, 64 });
            Assert.True(Pump(() => Vector3.Distance(other.transform.position, new Vector3(314.5996f, 21.38672f, 472.3145f)) < 0.01f
                && Mathf.Abs(other.transform.eulerAngles.y - 90) < 0.5f, 60));
            Assert.Equal(5, other.GetComponent<TransformToAi>().MyAi);

            byte walk = 0;
            // The owned soldier moves 1.2 units a second for 30 frames while its code-2 packets on
            // view 2, RPC 4 are read, and byte 8 of the last one is kept.
            for (int f = 0; f < 30; f++)
            {
                mine.transform.position += Vector3.forward * 1.2f / 60;
                EngineLoop.Step();
                Thread.Sleep(2);
                while (server.Available > 0)
                {
                    var ep = new IPEndPoint(IPAddress.Any, 0);
                    var p = server.Receive(ref ep);
                    walk = p[0] == 2 && p[1] == 2 && p[3] == 4 ? p[8] : walk;
                }
            }
            float z = other.transform.position.z;
            // Relaying that byte for the other player must move it more than 0.3 along z and give
            // it a forward MoveDirection.
            Send(server, client[0], 3, 1, 4, 0, new byte[] { 1, 0, 0, walk, 64 });
            Assert.True(Pump(() => other.transform.position.z > z + 0.3f, 120));
            Assert.Equal(Vector3.forward, other.GetComponent<TransformSync>().MoveDirection);
        }
        // Reset so later tests start without an AI id.
        ThirdPersoncam.AiId = -1;
    }

    static void Send(UdpClient server, IPEndPoint to, byte code, int view, int rpc, byte msgId, object payload)
    {
        // A ushort array is copied in memory order (little-endian on common hosts), a single
        // ushort goes through BitConverter, and anything else must already be a byte array.
        var body = payload is ushort[] u ? new byte[u.Length * 2] : payload is ushort one ? BitConverter.GetBytes(one) : (byte[])payload;
        if (payload is ushort[] us)
        {
            Buffer.BlockCopy(us, 0, body, 0, body.Length);
        }
        // Codes 10 and above have a 5-byte header with the message id at byte 4; lower codes have
        // a 4-byte header, so the body overwrites byte 4. Byte 2 stays 0, and view and rpc are cut
        // to one byte.
        int start = code >= 10 ? 5 : 4;
        var p = new byte[start + body.Length];
        p[0] = code;
        p[1] = (byte)view;
        p[3] = (byte)rpc;
        p[4] = msgId;
        body.CopyTo(p, start);
        server.Send(p, p.Length, to);
    }

    static TcpClient keptOpen;

    [Fact]
    public void TcpTestClientLogsServerTextAndSendsItsLineOnSpace()
    {
        var logs = new List<string>();
        // The list is locked because the test reads it while the callback may be adding to it.
        Application.LogCallback log = (m, st, t) => { lock (logs) { logs.Add(m); } };
        Application.logMessageReceived += log;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new GameObject("tcp").AddComponent<TCPTestClient>();
        client.IpConnect = "127.0.0.1";
        client.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // One Step starts the client's connection; Poll then waits up to 5,000,000 microseconds,
        // that is five seconds, for it to be pending.
        EngineLoop.Step();
        Assert.True(listener.Server.Poll(5000000, SelectMode.SelectRead));
        keptOpen = listener.AcceptTcpClient();
        listener.Stop();
        var stream = keptOpen.GetStream();
        stream.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
        Assert.True(Pump(() => { lock (logs) { return logs.Contains("server message received as: hello"); } }));
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Step();
        var buf = new byte[256];
        stream.ReadTimeout = 5000;
        // Space sends the client's Id followed by fixed text as plain ASCII with no length prefix,
        // all taken in one read.
        Assert.Equal(client.Id + " This is a message from one of your clients.", Encoding.ASCII.GetString(buf, 0, stream.Read(buf, 0, buf.Length)));
        Application.logMessageReceived -= log;

        // The server closing the connection ends the client's reading quietly, and Space then sends nothing.
        var unhandled = new List<object>();
        UnhandledExceptionEventHandler onThread = (o, e) => { lock (unhandled) { unhandled.Add(e.ExceptionObject); } };
        // An exception on the client's reading thread would reach this AppDomain handler as
        // unhandled, so it is watched while the connection closes.
        AppDomain.CurrentDomain.UnhandledException += onThread;
        keptOpen.Close();
        // The pause gives the reading thread time to see the close before Space is pressed again.
        Thread.Sleep(300);
        // Space is released for one frame so the following press happens after the close.
        Input.SetKey(KeyCode.Space, false);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Step();
        AppDomain.CurrentDomain.UnhandledException -= onThread;
        Assert.Empty(unhandled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TcpSendAllFramesEachPayloadWithItsLengthPrefix()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (var c = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
        using (var s = listener.AcceptTcpClient())
        {
            listener.Stop();
            TELVOTRONetworking.ConnectedClients = new List<TcpClient> { c };
            // Each payload is sent behind a two-byte little-endian length that counts the prefix
            // too: 3 bytes of payload give 5, so {7, 8, 9} arrives as {5, 0, 7, 8, 9}.
            TELVOTRONetworking.SendAll(new byte[] { 7, 8, 9 });
            var buf = new byte[5];
            s.GetStream().ReadTimeout = 5000;
            Assert.Equal(5, s.GetStream().Read(buf, 0, 5));
            Assert.Equal(new byte[] { 5, 0, 7, 8, 9 }, buf);
            // The static client list is cleared so no other test sends to this closed client.
            TELVOTRONetworking.ConnectedClients = null;
        }
    }

    static int TcpPort()
    {
        // Binding to port 0 and stopping again yields a free TCP port, one for the HTTP page and
        // one for the server.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    [Fact]
    public void TcpServerLearnsItsIpSendsTestStringsOnSpaceAndShowsBytesPerSecondReceived()
    {
        string url = "http://127.0.0.1:" + TcpPort() + "/";
        int port = TcpPort();
        using (var http = new HttpListener())
        {
            http.Prefixes.Add(url);
            http.Start();
            // The HTTP listener answers one request with a page holding the IP text, which the
            // server is expected to read into MyIp.
            http.GetContextAsync().ContinueWith(t =>
            {
                var r = t.Result.Response;
                var page = Encoding.ASCII.GetBytes("<html><body>Current IP Address: 127.0.0.1</body></html>");
                r.OutputStream.Write(page, 0, page.Length);
                r.Close();
            });
            // The byte counter is static, so it is reset to 0 here.
            TELVOTRONetworking.TotalBytesRecieved = 0;
            TELVOTRONetworking net = null;
            EngineLoop.Build(() =>
            {
                net = new GameObject("tcpnet").AddComponent<TELVOTRONetworking>();
                net.IpCheckUrl = url;
                net.LocalIp = "127.0.0.1";
                net.Port = port;
                net.TestStrings = new[] { "hi" };
            });
            var shown = new List<string>();
            GUI.Drawn = (r, s) => shown.Add(s);
            GUI.Press("Start Server");
            EngineLoop.Step();
            GUI.Release(null);
            using (var c = new TcpClient("127.0.0.1", port))
            {
                // Up to 2000 frames are allowed for the accept and the IP lookup to complete.
                Assert.True(Pump(() => TELVOTRONetworking.ConnectedClients.Count == 1 && net.MyIp == "127.0.0.1", 2000));
                Input.SetKey(KeyCode.Space, true);
                EngineLoop.Step();
                Input.SetKey(KeyCode.Space, false);
                var buf = new byte[4];
                c.GetStream().ReadTimeout = 5000;
                Assert.Equal(4, c.GetStream().Read(buf, 0, 4));
                // TestStrings "hi" arrives as 4, 0 and then ASCII 104, 105, the length 4 counting
                // the two prefix bytes.
                Assert.Equal(new byte[] { 4, 0, 104, 105 }, buf);
                TELVOTRONetworking.SendMessage(new byte[] { 104, 105 }, c);
                // The counter includes the prefix, so the framed "hi" adds 4; SpinWait is used
                // because it changes without any frame being run.
                Assert.True(SpinWait.SpinUntil(() => TELVOTRONetworking.TotalBytesRecieved == 4, 5000));
                shown.Clear();
                // The list is cleared first so that only rate text drawn after this message
                // counts.
                Assert.True(Pump(() => shown.Contains("Bytes Per Second: 2"), 150));

                // A message that arrives in pieces, its prefix split too, is read whole, and so is the one after it.
                int messages = TELVOTRONetworking.TotalMessagesRecieved;
                var stream = c.GetStream();
                // The pieces {5}, {0, 1} and {2, 3, 4, 0, 7, 8} hold a 5-byte message {5, 0, 1, 2,
                // 3} and a 4-byte one {4, 0, 7, 8}: 4 + 5 + 4 = 13 bytes and two more messages.
                // The pauses let each piece arrive on its own.
                stream.Write(new byte[] { 5 }, 0, 1);
                Thread.Sleep(200);
                stream.Write(new byte[] { 0, 1 }, 0, 2);
                Thread.Sleep(200);
                stream.Write(new byte[] { 2, 3, 4, 0, 7, 8 }, 0, 6);
                Assert.True(SpinWait.SpinUntil(() => TELVOTRONetworking.TotalBytesRecieved == 13, 5000));
                Assert.Equal(messages + 2, TELVOTRONetworking.TotalMessagesRecieved);
            }
            // Once the client is closed no more bytes arrive, so the rate drops to 0 while the
            // total stays at 13.
            Assert.True(Pump(() => shown.Contains("Bytes Per Second: 0"), 150));
            Assert.Equal(13, TELVOTRONetworking.TotalBytesRecieved);
        }
        // The hook is cleared so later tests don't write into this list.
        GUI.Drawn = null;
    }
}
