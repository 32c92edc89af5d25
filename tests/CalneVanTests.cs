using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using CalneVan;
using CalneVan.Config.CalneVan.Config;
using CalneVan.Enums;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using MSTSCLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class CalneVanTests
{
    /// <summary>
    /// 测试充当控制端：开字节模式管道，CalneVan 的通道连上来
    /// </summary>
    public class Controller : IDisposable
    {
        readonly NamedPipeServerStream server;
        readonly JsonTextReader reader;

        public Controller()
        {
            var name = "cv" + Guid.NewGuid().ToString("N");
            server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var connected = server.WaitForConnectionAsync();
            ClientPipeChannel.Start(name);
            Assert.True(connected.Wait(10000));
            reader = new JsonTextReader(new StreamReader(server, Encoding.UTF8)) { SupportMultipleContent = true };
        }

        public void Send(string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body + "\0");
            server.Write(bytes, 0, bytes.Length);
        }

        public void Send(string module, string action, string vpsId, params object[] args)
        {
            Send(new JObject { { "module", module }, { "action", action }, { "args", JArray.FromObject(args) }, { "vpsId", vpsId } }.ToString(Formatting.None));
        }

        /// <summary>
        /// 读下一条 CalneVan 发来的消息（首尾相接的 JSON 对象）
        /// </summary>
        public JObject Next(int timeoutMs = 10000)
        {
            var read = System.Threading.Tasks.Task.Run(() => reader.Read() ? (JObject)JToken.ReadFrom(reader) : null);
            Assert.True(read.Wait(timeoutMs), "no message from CalneVan");
            return read.Result;
        }

        /// <summary>
        /// 跳过其它消息，直到某个 action
        /// </summary>
        public JObject NextAction(string action, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                var message = Next((int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds));
                if (message.Value<string>("action") == action)
                {
                    return message;
                }
            }
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    [Fact]
    public void CommandsOverThePipeAreAnsweredOverThePipe()
    {
        using (var controller = new Controller())
        {
            var before = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            controller.Send("not json");
            controller.Send("UnknownModule", "Anything", "v1");
            controller.Send("TimeModule", "GetCurrentTime", "v1");
            var answer = controller.Next();
            Assert.Equal("TimeModule", answer.Value<string>("module"));
            Assert.Equal("GetCurrentTime", answer.Value<string>("action"));
            Assert.Equal("v1", answer.Value<string>("vpsId"));
            Assert.Equal(0, answer.Value<int>("code"));
            Assert.InRange(long.Parse(answer.Value<string>("data")), before, DateTimeOffset.Now.ToUnixTimeMilliseconds());

            // 参数个数对不上的调用没有方法处理，通道继续工作
            controller.Send("TimeModule", "GetCurrentTime", "v1", "extra");
            controller.Send("LoginModule", "LoginSuccess", "v1", "v1", "extra");
            controller.Send("LoginModule", "LoginFail", "v2", "v2");
            Assert.Equal("LoginFail", controller.Next().Value<string>("action"));
            Assert.Equal(0, controller.Next().Value<int>("code"));
        }
    }

    [Fact]
    public void ValueFollowsDottedPathsAndFallsBackToTheDefault()
    {
        var jo = JObject.Parse("{\"session\":{\"id\":\"s1\",\"tags\":{\"vpsIp\":null,\"port\":\"3389\"}},\"events\":[1,2]}");
        Assert.Equal("s1", jo.Value("session.id", "none"));
        Assert.Equal(3389, jo.Value("session.tags.port", 0));
        Assert.Equal("none", jo.Value("session.tags.vpsIp", "none"));
        Assert.Equal("none", jo.Value("session.tags.vpsName", "none"));
        Assert.Equal("none", jo.Value("session.id.deeper", "none"));
        Assert.Null(jo.Value<long?>("nowTs", null));
        Assert.Equal(2, jo.Value("events", new JArray()).Count);
        Assert.Equal("{\"id\":1,\"name\":\"a\"}", new { id = 1, name = "a" }.ToJson());
    }

    [Fact]
    public void AddEventRunsOnTheNextFireTagOnly()
    {
        var tag = "tag-" + Guid.NewGuid();
        int runs = 0;
        var task = TaskHelpers.AddEvent(tag, () => runs++);
        Assert.False(task.Wait(200));
        TaskHelpers.FireTag(tag);
        Assert.True(task.Wait(1000));
        TaskHelpers.FireTag(tag);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void RunLonlyAsyncRunsOneActionPerKeyAtATime()
    {
        var key = "key-" + Guid.NewGuid();
        var release = new ManualResetEventSlim();
        int runs = 0;
        TaskHelpers.RunLonlyAsync(key, () => { Interlocked.Increment(ref runs); release.Wait(5000); });
        Assert.True(TestUtil.Until(() => runs == 1));
        TaskHelpers.RunLonlyAsync(key, () => Interlocked.Increment(ref runs));
        release.Set();
        Thread.Sleep(300);
        Assert.Equal(1, runs);
        TaskHelpers.RunLonlyAsync(key, () => Interlocked.Increment(ref runs));
        Assert.True(TestUtil.Until(() => runs == 2));
    }

    [Fact]
    public void UnreachableHostsAreReportedAs50028()
    {
        foreach (var reason in new[] { DisconnectReason.SocketConnectFailed, DisconnectReason.ConnectionTimedOut, DisconnectReason.DNSLookupFailed })
        {
            Assert.NotEmpty(AppConfig.GetErrorMessage(reason, out int code));
            Assert.Equal(50028, code);
        }
        Assert.NotEmpty(AppConfig.GetErrorMessage(DisconnectReason.AtClientWinsockFDCLOSE, out int closed));
        Assert.Equal(2308, closed);
        Assert.Empty(AppConfig.GetErrorMessage(DisconnectReason.NoInfo, out _));
        Assert.NotEmpty(AppConfig.GetExtendedErrorMessage(ExtendedDisconnectReasonCode.exDiscReasonServerIdleTimeout, out int extended));
        Assert.Equal(3, extended);
    }

    [Fact]
    public void LocalStorageSurvivesARestartOfItsCache()
    {
        var key = "key_" + Guid.NewGuid().ToString("N");
        LocalStorageModel.SetLocalStorage(key, "1600,900");
        LocalStorageModel.Clear();
        Assert.Equal("1600,900", LocalStorageModel.GetLocalStorage(key));
        LocalStorageModel.SetLocalStorage(key, null);
        LocalStorageModel.Clear();
        Assert.Null(LocalStorageModel.GetLocalStorage(key));
    }
}
