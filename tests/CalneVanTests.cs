using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalneVan;
using CalneVan.Config;
using CalneVan.Enums;
using CalneVan.Model;
using CalneVan.Module;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using MSTSCLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class CalneVanTests
{
    [Fact]
    public void CommandsOverThePipeAreAnsweredOverThePipe()
    {
        var controller = App.Controller;
        var before = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        controller.Send("not json");
        controller.Send("UnknownModule", "Anything", "t1");
        // 参数个数对不上的调用没有方法处理，通道继续工作
        controller.Send("TimeModule", "GetCurrentTime", "t1", "extra");
        controller.Send("TimeModule", "GetCurrentTime", "t1");
        var answer = controller.WaitFor("GetCurrentTime", "t1");
        Assert.Equal("TimeModule", answer.Value<string>("module"));
        Assert.Equal(0, answer.Value<int>("code"));
        Assert.InRange(long.Parse(answer.Value<string>("data")), before, DateTimeOffset.Now.ToUnixTimeMilliseconds());
        Thread.Sleep(300);
        Assert.False(controller.Has("GetCurrentTime", "t1"));
        Assert.True(TestUtil.Until(() => TestUtil.ReadShared(Path.Combine(FilePathConfig.LogPath(), "log.txt")).Contains("UnknownModule")));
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
    public void StartSTATaskEndsWhenItsActionReturns()
    {
        Assert.True(RDPControllerManagerModule.StartSTATask(() => { }).Wait(5000));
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

    [Fact]
    public void QueueTriesAnItemUpToMaxTryTimes()
    {
        var key = "q" + Guid.NewGuid().ToString("N");
        int tries = 0;
        LocalStorageModel.Queue(key, new JObject { { "n", 1 } }, item => { Interlocked.Increment(ref tries); return false; }, 3);
        Assert.True(TestUtil.Until(() => LocalStorageModel.GetLocalStorage("Queue_" + key) == "{}"));
        Assert.Equal(3, tries);
        // 换一个 key：上一个处理任务可能还没退出，同一个 key 不会再起处理任务
        key += "b";
        LocalStorageModel.Queue(key, new JObject { { "n", 2 } }, item => { Interlocked.Increment(ref tries); return item.Value<int>("n") == 2; });
        Assert.True(TestUtil.Until(() => LocalStorageModel.GetLocalStorage("Queue_" + key) == "{}"));
        Assert.Equal(4, tries);
    }

    [Fact]
    public void LogHelperKeepsWarningsAndBacksUpPastOneMegabyte()
    {
        App.Controller.ToString(); // Program.Main 已经调过 LogHelper.Init
        var mark = Guid.NewGuid().ToString("N");
        LogHelper.Info("Test", "Info", "info-" + mark);
        LogHelper.Warn("Test", "Warn", "warn-" + mark);
        LogHelper.Exception("Test", "Exception", "exception-" + mark);
        Func<string> log = () => TestUtil.ReadShared(Path.Combine(FilePathConfig.LogPath(), "log.txt"));
        Assert.True(TestUtil.Until(() => log().Contains("exception-" + mark)));
        Assert.Contains("warn-" + mark, log());
        Assert.DoesNotContain("info-" + mark, log());

        var folder = TestUtil.TempFolder();
        File.WriteAllText(Path.Combine(folder, "log.txt"), new string('x', 1024 * 1024 + 1));
        LogHelper.SaveTextToFile("after backup", folder);
        Assert.Equal("after backup" + Environment.NewLine, File.ReadAllText(Path.Combine(folder, "log.txt")));
        Assert.Equal(1024 * 1024 + 1, new FileInfo(Directory.GetFiles(folder, "backup_log_*.txt").Single()).Length);

        // log.txt 是个目录、写不进去时：这次失败不再记回日志，否则写失败、记日志、再写失败一直循环
        var logFile = Path.Combine(FilePathConfig.LogPath(), "log.txt");
        lock (LockHelpers.GetPathLock(FilePathConfig.LogPath()))
        {
            File.Move(logFile, logFile + "." + mark);
            Directory.CreateDirectory(logFile);
        }
        LogHelper.Warn("Test", "Warn", "lost-" + mark);
        Thread.Sleep(500);
        Directory.Delete(logFile);
        LogHelper.Warn("Test", "Warn", "back-" + mark);
        Assert.True(TestUtil.Until(() => File.Exists(logFile) && log().Contains("back-" + mark)));
        Assert.DoesNotContain("SaveTextToFile", log());
    }

    [Fact]
    public void GlobalHookMatchesExactlyTheKeyCombinationOfAnEvent()
    {
        var copy = new Event { name = "复制", behavior = Behavior.KEYBOARD_INPUT, effect = SecurityPolicy.INTERCEPT, keyboardInputKeycodes = new JArray(17, 67) };
        var hook = new GlobalHook();
        hook.Start(0, new List<Event>(), new List<Event> { copy }, null);
        hook.keydownList.AddRange(new[] { 67, 17 });
        Assert.Same(copy, hook.MatchKeyboardEvent());
        hook.keydownList.Add(16);
        Assert.Null(hook.MatchKeyboardEvent());
        hook.keydownList.Remove(67);
        hook.keydownList.Remove(16);
        Assert.Null(hook.MatchKeyboardEvent());
        hook.Stop();
        Assert.Empty(hook.keydownList);
    }
}
