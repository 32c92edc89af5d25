/*
 * Plays the controller side of the program for the tests. PipeController deletes local storage,
 * opens a byte-mode named pipe under a fresh name and runs the program's entry point with that
 * name on a background STA thread. It then waits for the pipe to connect and for the main form's
 * handle, and collects every message the program sends into a locked list on a reader thread. App
 * creates that one controller lazily and adds helpers: UI-thread calls on the main form,
 * reflection on private members, session JSON, and opening or closing a remote window by vpsId.
 * Host is a loopback TCP listener that counts connections the stub RDP control opens and closes.
 * WaitFor removes each message it matches, so a reply is never matched twice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalneVan.Config;
using CalneVan.Forms;
using CalneVan.View;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// 测试充当控制端：开字节模式管道，像控制端一样用管道名启动 CalneVan 的 Program.Main
/// </summary>
public static class App
{
    /// <summary>
    /// Lazy so the program starts once per test process, on the first use of Controller, and every
    /// test class then shares that instance.
    /// </summary>
    static readonly Lazy<PipeController> controller = new Lazy<PipeController>(() => new PipeController());

    public static PipeController Controller => controller.Value;

    public static T OnUi<T>(Func<T> func)
    {
        // Invoke blocks until func has run on the thread that owns the main form and hands its
        // result back. RDPUIHelper.form must already be set; the PipeController constructor waits
        // for that.
        return (T)RDPUIHelper.form.Invoke(func);
    }

    public static void OnUi(Action action)
    {
        RDPUIHelper.form.Invoke(action);
    }

    /// <summary>
    /// 私有字段（控件都是窗体的私有成员）
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        // Searches the runtime type for an instance field of that exact name, public or not. A
        // misspelled name yields a null FieldInfo and so a NullReferenceException.
        return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
    }

    /// <summary>
    /// 在窗口线程上点击控件
    /// </summary>
    public static void Click(Control control)
    {
        // Runs the protected OnClick by reflection on the UI thread, so the control's Click
        // handlers fire as for a user click without any mouse messages.
        OnUi(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty }));
    }

    public static RemoteClientForm Window(string vpsId)
    {
        return OnUi(() => RDPUIHelper.GetRemoteFormByVpsId(vpsId));
    }

    /// <summary>
    /// 会话配置；linePorts 给出时每个端口一条线路
    /// </summary>
    public static JObject Session(string vpsId, int port, string device = null, long hangUpMinutes = 0, params int[] linePorts)
    {
        var lines = new JArray((linePorts.Length > 0 ? linePorts : new[] { port }).Select(p => new JObject { { "hostname", "127.0.0.1" }, { "port", p } }));
        var session = new JObject
        {
            { "session", new JObject { { "id", "s-" + vpsId }, { "tags", new JObject { { "vpsName", "测试机" }, { "vpsIp", "10.0.0.8" } } } } },
            { "clientRdpConfig", new JObject { { "hostname", "127.0.0.1" }, { "port", port }, { "username", "admin" }, { "password", "pw" }, { "hostPortList", lines } } },
            { "hangUpMinutes", hangUpMinutes },
            { "securityPolicyConfig", new JObject { { "events", new JArray() } } }
        };
        // The tests pass "own" for their own devices and leave this out for third-party ones,
        // which the program answers with different close dialogs.
        if (device != null)
        {
            session["vpsDeviceInfo"] = new JObject { { "id", device } };
        }
        return session;
    }

    /// <summary>
    /// 开一个远程窗口并等它连上
    /// </summary>
    public static RemoteClientForm Open(string vpsId, JObject session)
    {
        // Arguments are vpsId, then session, then vpsId again, which is the argument list
        // StartRDPController receives.
        Controller.Send("RDPControllerManagerModule", "StartRDPController", vpsId, session, vpsId);
        // Blocks, up to the default 20 seconds, until the stub control has reached the Host and
        // the program reports LoginSuccess.
        Controller.WaitFor("LoginSuccess", vpsId);
        return Window(vpsId);
    }

    public static void Close(string vpsId)
    {
        Controller.Send("RDPControllerManagerModule", "CloseAllClient", vpsId);
        Assert.True(TestUtil.Until(() => Window(vpsId) == null));
    }
}

public class PipeController
{
    readonly NamedPipeServerStream server;
    readonly List<JObject> received = new List<JObject>();

    public PipeController()
    {
        // 每次测试从空的本地存储开始
        if (Directory.Exists(FilePathConfig.AsyncStoragePath))
        {
            Directory.Delete(FilePathConfig.AsyncStoragePath, true);
        }
        var name = "cv" + Guid.NewGuid().ToString("N");
        // Only one client instance is allowed, and the Asynchronous option is what lets
        // WaitForConnectionAsync run alongside the program's startup.
        server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var connected = server.WaitForConnectionAsync();
        var main = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { name } })) { IsBackground = true };
        // An STAThread attribute on Main only affects the process's own startup thread, so the
        // apartment is set here before Main runs on this thread.
        main.SetApartmentState(ApartmentState.STA);
        main.Start();
        Assert.True(connected.Wait(20000));
        Assert.True(TestUtil.Until(() => RDPUIHelper.form != null && RDPUIHelper.form.IsHandleCreated));
        new Thread(Read) { IsBackground = true }.Start();
    }

    /// <summary>
    /// CalneVan 发来的消息是首尾相接的 JSON 对象
    /// </summary>
    void Read()
    {
        try
        {
            // SupportMultipleContent lets one reader parse objects sent back to back, such as
            // {...}{...}, without a separator.
            var reader = new JsonTextReader(new global::Controller.PipeReader(server)) { SupportMultipleContent = true };
            while (reader.Read())
            {
                // Read leaves the reader on the start of an object; ReadFrom consumes that whole
                // object before the next Read.
                var message = (JObject)JToken.ReadFrom(reader);
                lock (received)
                {
                    received.Add(message);
                }
            }
        }
        catch (Exception)
        {
            // 管道随测试进程结束
        }
    }

    public void Send(string body)
    {
        // Each message goes out as UTF-8 JSON followed by one NUL byte.
        var bytes = Encoding.UTF8.GetBytes(body + "\0");
        server.Write(bytes, 0, bytes.Length);
    }

    public void Send(string module, string action, string vpsId, params object[] args)
    {
        // Send("A", "B", "v", "x") writes {"module":"A","action":"B","args":["x"],"vpsId":"v"}.
        Send(new JObject { { "module", module }, { "action", action }, { "args", JArray.FromObject(args) }, { "vpsId", vpsId } }.ToString(Formatting.None));
    }

    /// <summary>
    /// 取出下一条 action 和 vpsId 都对得上的消息
    /// </summary>
    public JObject WaitFor(string action, string vpsId, int timeoutMs = 20000)
    {
        JObject found = null;
        Assert.True(TestUtil.Until(() =>
        {
            lock (received)
            {
                // Takes the oldest match in arrival order. When nothing matches, Remove(null)
                // changes nothing and the poll simply repeats.
                found = received.FirstOrDefault(m => m.Value<string>("action") == action && m.Value<string>("vpsId") == vpsId);
                received.Remove(found);
            }
            return found != null;
        }, timeoutMs), "CalneVan did not send " + action + " for " + vpsId);
        return found;
    }

    public bool Has(string action, string vpsId)
    {
        lock (received)
        {
            // Unlike WaitFor, it leaves the message in the list.
            return received.Any(m => m.Value<string>("action") == action && m.Value<string>("vpsId") == vpsId);
        }
    }
}

/// <summary>
/// 代替 VPS 的 TCP 监听：替身 RDP 控件只检查主机是否应答
/// </summary>
public class Host : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, which Port reads back after Start.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly ConcurrentQueue<TcpClient> clients = new ConcurrentQueue<TcpClient>();
    /// <summary>
    /// Both counters are raised with Interlocked on the accept and read threads; the tests poll
    /// them through TestUtil.Until.
    /// </summary>
    public int Accepted;
    public int ClosedByClient;

    public Host()
    {
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    clients.Enqueue(client);
                    Interlocked.Increment(ref Accepted);
                    new Thread(() =>
                    {
                        try
                        {
                            // The loop ends when the client closes (Read returns 0) or when
                            // Dispose closes the socket (Read throws). Both cases count as
                            // ClosedByClient.
                            while (client.GetStream().Read(new byte[64], 0, 64) > 0)
                            {
                            }
                        }
                        catch (Exception)
                        {
                        }
                        Interlocked.Increment(ref ClosedByClient);
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Dispose()
    {
        // Stop makes AcceptTcpClient throw, which ends the accept thread through its catch.
        listener.Stop();
        foreach (var client in clients)
        {
            client.Close();
        }
    }
}
