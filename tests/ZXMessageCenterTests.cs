/*
 * Tests for the shared message center. They drive real Unix-socket, WebSocket and named-pipe
 * transfers, plus an in-process loop transfer, and check what listeners, responders and
 * notification observers receive. Most tests register transfers on the singleton under
 * GUID-suffixed ids and collect deliveries in concurrent queues. Because delivery is asynchronous,
 * they poll with TestUtil.Until, and they unregister every id at the end. One test builds a
 * private center through its non-public constructor, so closing every transfer leaves the shared
 * one running.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZXCommonUtils.Log;
using ZXCommonUtils.Normal;
using ZXMessageCenterNS;

public class ZXMessageCenterTests
{
    /// <summary>
    /// All tests but one share this singleton, so ids must stay unique and each test unregisters
    /// what it added.
    /// </summary>
    static ZXMessageCenter Center => ZXMessageCenter.Instance;

    /// <summary>
    /// 进程内回环通道：发出的消息原样作为收到的消息交给消息中心
    /// </summary>
    class LoopTransfer : ZXMessageTransfer
    {
        /// <summary>
        /// Set by Close, so a test can see that the center closed this transfer.
        /// </summary>
        public bool Closed;
        public override void Connect()
        {
            // Only bumps the inherited connection count. No channel is opened.
            CurrentNumberOfConnections++;
        }
        public override void Close()
        {
            Closed = true;
        }
        public override bool SendMessageImpl(ZXMessage message)
        {
            // Hands the outgoing endpoint id and body straight back as an incoming message, so
            // sending to a loop id produces a received message whose From is that id.
            OnReceiveMessage(message.Endpointid, message.Body);
            return true;
        }
    }

    static string NewId(string name)
    {
        // Format "N" gives 32 hex digits with no hyphens, for example "loop-" plus 32 characters,
        // so ids never clash across tests.
        return name + "-" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Returns a queue that fills as messages from the given transfer id arrive. It is concurrent
    /// because listeners run off the test thread.
    /// </summary>
    static ConcurrentQueue<ZXMessage> Listen(string from)
    {
        var received = new ConcurrentQueue<ZXMessage>();
        Center.AddListener(from, msg => received.Enqueue(msg));
        return received;
    }

    static int FreePort()
    {
        // Port 0 asks the OS for a free ephemeral port, which is released again so the WebSocket
        // server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void UnixSocketServerAndClientExchangeMessages()
    {
        var path = Path.Combine(TestUtil.TempFolder(), "center.sock");
        var serverId = Center.StartUnixSocksServer(path);
        // The socket file appears once the server listens, so waiting for it keeps the client from
        // connecting too early.
        Assert.True(TestUtil.Until(() => File.Exists(path)));
        var clientId = Center.StartUnixSocksClient(path);
        var atServer = Listen(serverId);
        var atClient = Listen(clientId);

        Center.Send(clientId, "to-server");
        Assert.True(TestUtil.Until(() => atServer.Any(m => m.Body == "to-server")));
        // 超过 4096 字节的中文消息，有字符跨在两块之间
        var chinese = string.Concat(Enumerable.Repeat("中文消息", 1000));
        // 4000 characters at 3 UTF-8 bytes each make 12000 bytes. Since 4096 is not a multiple of
        // 3, a character straddles the first block boundary.
        Center.Send(clientId, chinese);
        Assert.True(TestUtil.Until(() => atServer.Any(m => m.Body == chinese)));
        Center.Send(serverId, "to-client");
        Assert.True(TestUtil.Until(() => atClient.Any(m => m.Body == "to-client")));
        Center.UnRegist(clientId, null);
        Center.UnRegist(serverId, null);
    }

    [Fact]
    public void WebSocketServerAndClientExchangeMessages()
    {
        var location = "ws://127.0.0.1:" + FreePort();
        var serverId = Center.StartWebSocketServer(location);
        var clientId = Center.StartWebSocketClient(location);
        var otherId = NewId("ws-client");
        // A second client, registered under a chosen id through its transfer object rather than a
        // Start helper.
        Center.Regist(otherId, new ZXMessageTransWithWebSocketClient(location));
        var atServer = Listen(serverId);
        var atClient = Listen(clientId);
        var atOther = Listen(otherId);

        Center.Send(clientId, "to-server");
        Assert.True(TestUtil.Until(() => atServer.Any(m => m.Body == "to-server" && m.Endpointid.StartsWith("127.0.0.1:"))));
        Center.Send(serverId, "to-client");
        Assert.True(TestUtil.Until(() => atClient.Any(m => m.Body == "to-client")));

        // 第一个客户端离开：它报告自己断开，服务端不关，另一个客户端照样收到服务端的消息
        var disconnected = new ConcurrentQueue<string>();
        Action<object> onDisconnected = p => disconnected.Enqueue(((JObject)p).Value<string>("transferid"));
        ZXNotifyCenter.DefaultCenter.AddObserver(ZXNotifyIdentify.CLIENT_DISCONNECTED, onDisconnected);
        Center.UnRegist(clientId, null);
        Assert.True(TestUtil.Until(() => disconnected.Contains(clientId)));
        // Gives a late disconnect notification for the server time to arrive before asserting that
        // none was raised.
        Thread.Sleep(300);
        ZXNotifyCenter.DefaultCenter.RemoveObserver(ZXNotifyIdentify.CLIENT_DISCONNECTED, onDisconnected);
        Assert.DoesNotContain(serverId, disconnected);
        Center.Send(serverId, "after-leave");
        // With the first client gone, a send on the server id still reaches the remaining client.
        Assert.True(TestUtil.Until(() => atOther.Any(m => m.Body == "after-leave")));
        Center.UnRegist(otherId, null);
        Center.UnRegist(serverId, null);
    }

    [Fact]
    public void PipeClientTalksToAByteModePipeServer()
    {
        var name = "zx" + Guid.NewGuid().ToString("N");
        // Byte mode with a single instance. Asynchronous options allow WaitForConnectionAsync.
        using (var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
        {
            // Waiting starts before the client connects, so the connection is not missed.
            var connected = server.WaitForConnectionAsync();
            var clientId = Center.StartPipeClient(name);
            var atClient = Listen(clientId);
            Assert.True(connected.Wait(10000));

            // Messages are NUL-terminated. Two of them in one write must come out as two separate
            // messages.
            var hello = Encoding.UTF8.GetBytes("first\0second\0");
            server.Write(hello, 0, hello.Length);
            Assert.True(TestUtil.Until(() => atClient.Count(m => m.Body == "first" || m.Body == "second") == 2));

            Center.Send(clientId, "answer");
            var buffer = new byte[64];
            var read = server.ReadAsync(buffer, 0, buffer.Length);
            Assert.True(read.Wait(5000));
            // The test expects the first read to hold exactly the six bytes of "answer".
            Assert.Equal("answer", Encoding.UTF8.GetString(buffer, 0, read.Result));
            Center.UnRegist(clientId, null);
        }
    }

    [Fact]
    public void ListenersAndRespondersSeeTheMessagesTheyMatch()
    {
        var loopId = NewId("loop");
        Center.Regist(loopId, new LoopTransfer());
        var all = new ConcurrentQueue<string>();
        var fromLoop = new ConcurrentQueue<string>();
        var filtered = new ConcurrentQueue<string>();
        var responded = new ConcurrentQueue<string>();
        // A listener with no id or predicate sees every message.
        Center.AddListener(msg => all.Enqueue(msg.From + "|" + msg.Body));
        Center.AddListener(loopId, msg => fromLoop.Enqueue(msg.Body));
        // The predicate admits only bodies from the loop that start with "keep".
        Center.AddListener(msg => msg.From == loopId && msg.Body.StartsWith("keep"), msg => filtered.Enqueue(msg.Body));
        // The responder's Condition defers to Match. The test expects it to accept both messages
        // from the loop id.
        Center.AddResponser(new LoopResponser { From = loopId, Bodies = responded });

        Center.Send(loopId, "keep-1");
        Center.Send(loopId, "skip-2");
        // 每个监听者在各自的任务里收到消息，等到断言要看的集合都到齐
        Assert.True(TestUtil.Until(() => fromLoop.Count == 2 && responded.Count == 2 && filtered.Count == 1
            && all.Contains(loopId + "|keep-1") && all.Contains(loopId + "|skip-2")));
        Assert.Contains(loopId + "|keep-1", all);
        Assert.Contains(loopId + "|skip-2", all);
        // Of the two sends, only "keep-1" passes the predicate.
        Assert.Equal(new[] { "keep-1" }, filtered.ToArray());
        Center.UnRegist(loopId, null);
    }

    /// <summary>
    /// Records the body of every message its Condition accepts.
    /// </summary>
    class LoopResponser : ZXMessageResponser
    {
        public ConcurrentQueue<string> Bodies;
        public override bool Condition(ZXMessage message)
        {
            return Match(message);
        }
        public override void OnReceiveMessage(ZXMessage message)
        {
            Bodies.Enqueue(message.Body);
        }
    }

    [Fact]
    public void MessagesAreRoutedByTransferAndEndpoint()
    {
        var first = NewId("loop");
        var second = NewId("loop");
        Center.Regist(first, new LoopTransfer());
        Center.Regist(second, new LoopTransfer());
        var atFirst = Listen(first);
        var atSecond = Listen(second);

        // Sending by id, by message object, through the static helper and to an endpoint are all
        // expected to reach the named transfer.
        Center.Send(first, "by-id");
        Center.Send(new ZXMessage(second, "by-message"));
        ZXMessage.Send(second, "static-send");
        new ZXMessage(first, "to-endpoint").SendToEndpoint("endpoint-1");
        // 广播也发到 CalneVan 的管道，那边的控制端只读 JSON
        Center.SendToAll("{\"to\":\"all\"}");
        ZXMessage.SendToEndPoint("endpoint-2", "{\"to\":\"every-endpoint\"}");

        // Each loop gets two direct messages plus the two broadcasts, 4 in total.
        Assert.True(TestUtil.Until(() => atFirst.Count == 4 && atSecond.Count == 4));
        // Arrival order across listener tasks is not fixed, so bodies are sorted ordinally. "b" <
        // "t" < "{" gives the expected order.
        Assert.Equal(new[] { "by-id", "to-endpoint", "{\"to\":\"all\"}", "{\"to\":\"every-endpoint\"}" }, atFirst.Select(m => m.Body).OrderBy(b => b, StringComparer.Ordinal));
        Assert.Equal(new[] { "by-message", "static-send", "{\"to\":\"all\"}", "{\"to\":\"every-endpoint\"}" }, atSecond.Select(m => m.Body).OrderBy(b => b, StringComparer.Ordinal));
        // SendToEndpoint carries its endpoint id through the loop unchanged.
        Assert.Equal("endpoint-1", atFirst.Single(m => m.Body == "to-endpoint").Endpointid);
        Assert.Equal("endpoint-2", atSecond.Single(m => m.Body.Contains("every-endpoint")).Endpointid);
        // Looped messages arrive addressed to SELF_CLIENT.
        Assert.All(atFirst, m => Assert.Equal(ZXMessageTransferIdentify.SELF_CLIENT, m.To));
        Center.UnRegist(first, null);
        Center.UnRegist(second, null);
    }

    [Fact]
    public void ConnectionNotificationsOpenAndDropTransfers()
    {
        var connected = new ConcurrentQueue<string>();
        Action<object> onConnected = p => connected.Enqueue(((JObject)p).Value<string>("transferid"));
        ZXNotifyCenter.DefaultCenter.AddObserver(ZXNotifyIdentify.CLIENT_CONNECTED, onConnected);
        var path = Path.Combine(TestUtil.TempFolder(), "drop.sock");
        // Built directly instead of through a Start helper, so the test can read IsConnected.
        var server = new ZXMessageTransWithUnixSocksServer(path);
        var serverId = NewId("server");
        Center.Regist(serverId, server);
        Assert.True(TestUtil.Until(() => File.Exists(path)));
        var clientId = Center.StartUnixSocksClient(path);
        // Connection notifications carry the transfer id, and both the server and the client end
        // are expected to report.
        Assert.True(TestUtil.Until(() => server.IsConnected && connected.Contains(serverId) && connected.Contains(clientId)));
        ZXNotifyCenter.DefaultCenter.RemoveObserver(ZXNotifyIdentify.CLIENT_CONNECTED, onConnected);

        // 客户端离开后服务端去掉这个连接
        Center.UnRegist(clientId, null);
        // Removing the client should make the server drop its only connection.
        Assert.True(TestUtil.Until(() => !server.IsConnected));

        // 断开通知关闭并移除对应通道
        var loop = new LoopTransfer();
        var loopId = NewId("loop");
        Center.Regist(loopId, loop);
        // Raising CLIENT_DISCONNECTED by hand with the loop's id is expected to make the center
        // close and remove that transfer.
        ZXNotifyCenter.DefaultCenter.Notify(ZXNotifyIdentify.CLIENT_DISCONNECTED, new JObject { { "transferid", loopId } });
        Assert.True(TestUtil.Until(() => loop.Closed));
        var atLoop = Listen(loopId);
        Center.Send(loopId, "after-drop");
        Thread.Sleep(300);
        // Once the transfer is removed, the send has nowhere to go. The sleep gives any
        // asynchronous delivery time before checking the queue is still empty.
        Assert.Empty(atLoop);
        Center.UnRegist(serverId, null);
    }

    [Fact]
    public void CloseAllTransferClosesEveryTransfer()
    {
        // 自己的消息中心：共用的那个还承载着 CalneVan 的管道
        var center = (ZXMessageCenter)Activator.CreateInstance(typeof(ZXMessageCenter), true);
        var first = new LoopTransfer();
        var second = new LoopTransfer();
        center.Regist(NewId("loop"), first);
        center.Regist(NewId("loop"), second);
        center.CloseAllTransfer();
        Assert.True(first.Closed && second.Closed);
    }

    [Fact]
    public void ConsoleLogShowsReceivedMessagesAtTheLogLevel()
    {
        var output = new StringWriter();
        var origin = Console.Out;
        // Synchronized because log lines are written from other threads.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            var loopId = NewId("loop");
            Center.Regist(loopId, new LoopTransfer());
            ZXMessageCenter.EnableConsoleLog(ZXLogLevel.LOG);
            Center.Send(loopId, "logged-body");
            Assert.True(TestUtil.Until(() => output.ToString().Contains("logged-body")));
            // Messages logged at LOG level carry the "[Log]" tag.
            Assert.Contains("[Log]", output.ToString());
            Center.UnRegist(loopId, null);
        }
        finally
        {
            // Turns logging off and restores Console.Out even if an assertion fails, so other
            // tests are unaffected.
            ZXMessageCenter.EnableConsoleLog(ZXLogLevel.NONE);
            Console.SetOut(origin);
        }
    }

    [Fact]
    public void MessagePoolHandsBackReleasedMessages()
    {
        var message = ZXMessagePool.Instance.BuildMessage();
        message.Body = "pooled";
        ZXMessagePool.Instance.ReleaseMessage(message);
        // The next build hands back the released message with its Body still set.
        Assert.Equal("pooled", ZXMessagePool.Instance.BuildMessage().Body);
        // With the released message taken, the following build yields a message with a null Body.
        Assert.Null(ZXMessagePool.Instance.BuildMessage().Body);
    }
}
