/*
 * Checks the ZXCommonUtils library: console and file logs filtered by a level mask, AES string
 * helpers, folder and file copying, the notification center and the retrying message looper. The
 * logs, the notifier and the looper act on background threads, so assertions wait with
 * TestUtil.Until or fixed sleeps before checking side effects. Each test uses its own temporary
 * folders and GUID keys, and Console.Out is restored after it is swapped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZXCommonUtils;
using ZXCommonUtils.Encryption;
using ZXCommonUtils.File;
using ZXCommonUtils.FileHelper;
using ZXCommonUtils.Log;
using ZXCommonUtils.Normal;

public class ZXCommonUtilsTests
{
    [Fact]
    public void ConsoleLogPrintsOnlyTheLevelsInItsMask()
    {
        var output = new StringWriter();
        var origin = Console.Out;
        // Log output arrives from other threads, so the capturing writer is synchronized.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            // The mask admits INFO and ERROR only, so Log and Warn must print nothing.
            var log = new ZXConsoleLog { LogLevel = ZXLogLevel.INFO | ZXLogLevel.ERROR };
            log.Log("log-hidden");
            log.Warn("warn-hidden");
            log.Info("info-shown");
            log.Error("error-shown");
            Assert.True(TestUtil.Until(() => output.ToString().Contains("error-shown")));
            Assert.Contains("[Info]", output.ToString());
            Assert.DoesNotContain("hidden", output.ToString());
        }
        finally
        {
            Console.SetOut(origin);
        }
    }

    [Fact]
    public void FileLogAppendsJsonOnceTheBatchIsFull()
    {
        var path = Path.Combine(TestUtil.TempFolder(), "file.log");
        var log = new ZXFileLog(2) { LogLevel = ZXLogLevel.ALL };
        log.updateLogPath(path);
        // An empty path must leave the earlier path in effect, since the entries later appear
        // there.
        log.updateLogPath("");
        log.Info("first");
        Thread.Sleep(300);
        // With a batch size of 2, one entry writes nothing; the second fills the batch, and both
        // entries are appended as JSON.
        Assert.False(System.IO.File.Exists(path));
        log.Info("second");
        Assert.True(TestUtil.Until(() => System.IO.File.Exists(path) && System.IO.File.ReadAllText(path).Contains("\"Content\": \"second\"")));
        Assert.Contains("\"Content\": \"first\"", System.IO.File.ReadAllText(path));

        // 目录不存在时写不进去：日志还在，换到能写的路径后一起写出
        log.updateLogPath(Path.Combine(path + ".missing", "file.log"));
        log.Info("third");
        log.Info("fourth");
        Thread.Sleep(300);
        log.updateLogPath(path);
        log.Info("fifth");
        Assert.True(TestUtil.Until(() => System.IO.File.ReadAllText(path).Contains("\"Content\": \"fifth\"")));
        Assert.Contains("\"Content\": \"third\"", System.IO.File.ReadAllText(path));
    }

    [Fact]
    public void AesRoundTripNeedsTheSameKey()
    {
        var key = "0123456789abcdefFEDCBA9876543210";
        // Swapping the two numbers must not restore the text, while the helper given the key's
        // first and second 16 characters must restore it.
        var secret = "远程密码 p@ss".AESEncrypt(key, 0, 16);
        Assert.NotEqual("", secret);
        Assert.Equal("远程密码 p@ss", secret.AESDecrypt(key, 0, 16));
        Assert.NotEqual("远程密码 p@ss", secret.AESDecrypt(key, 16, 0));
        Assert.Equal("远程密码 p@ss", ZXEncryptionHelper.AESDecryptString(secret, key.Substring(0, 16), key.Substring(16, 16)));
    }

    [Fact]
    public void CopyFolderCopiesRecursivelyAndFailsOnAnExistingFile()
    {
        var src = TestUtil.TempFolder();
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        System.IO.File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "a");
        System.IO.File.WriteAllText(Path.Combine(src, "b.txt"), "b");
        var dest = Path.Combine(TestUtil.TempFolder(), "copy");
        // CopyFolder returns 1 after copying the tree with its sub folder, and 0 on a second run
        // because the files already exist.
        Assert.Equal(1, ZXDirectory.CopyFolder(src, dest));
        Assert.Equal("a", System.IO.File.ReadAllText(Path.Combine(dest, "sub", "a.txt")));
        Assert.Equal(0, ZXDirectory.CopyFolder(src, dest));
    }

    [Fact]
    public void CopySrcFilesHonoursTheCopyOption()
    {
        var src = TestUtil.TempFolder();
        var dest = TestUtil.TempFolder();
        var file = Path.Combine(src, "a.txt");
        System.IO.File.WriteAllText(file, "new");
        System.IO.File.WriteAllText(Path.Combine(dest, "a.txt"), "old");
        // 子目录里的文件：目标子目录还不存在
        var sub = Path.Combine(Directory.CreateDirectory(Path.Combine(src, "sub")).FullName, "z.txt");
        System.IO.File.WriteAllText(sub, "z");
        // CopyIfNotExist keeps the existing a.txt and creates the missing sub folder for z.txt;
        // CopyIfFileDiff below then replaces the differing a.txt.
        ZXFile.CopySrcFilesToDestFolder(new[] { file, sub }, src, dest, CopyOption.CopyIfNotExist);
        Assert.False(ZXFile.FileCompare(file, Path.Combine(dest, "a.txt")));
        Assert.True(ZXFile.FileCompare(sub, Path.Combine(dest, "sub", "z.txt")));
        ZXFile.CopySrcFilesToDestFolder(new[] { file }, src, dest, CopyOption.CopyIfFileDiff);
        Assert.True(ZXFile.FileCompare(file, Path.Combine(dest, "a.txt")));
    }

    [Fact]
    public void NotifyCenterCallsObserversUntilRemoved()
    {
        var key = "key-" + Guid.NewGuid();
        var calls = new ConcurrentQueue<string>();
        Action<object> first = p => calls.Enqueue("first:" + p);
        Action<object> second = p => calls.Enqueue("second:" + p);
        ZXNotifyCenter.DefaultCenter.AddObserver(key, first);
        ZXNotifyCenter.DefaultCenter.AddObserver(key, second);
        // Notify reaches both observers asynchronously, so the calls are awaited.
        ZXNotifyCenter.DefaultCenter.Notify(key, 1);
        Assert.True(TestUtil.Until(() => calls.Count == 2));

        ZXNotifyCenter.DefaultCenter.RemoveObserver(key, first);
        ZXNotifyCenter.DefaultCenter.Notify(key, 2);
        Assert.True(TestUtil.Until(() => calls.Contains("second:2")));
        // Removing by key alone drops the remaining observer, so notification 3 reaches no one.
        ZXNotifyCenter.DefaultCenter.RemoveObserver(key);
        ZXNotifyCenter.DefaultCenter.Notify(key, 3);
        Thread.Sleep(200);
        // The calls are sorted because the order in which observers run is not relied on.
        Assert.Equal(new[] { "first:1", "second:1", "second:2" }, calls.ToArray().OrderBy(c => c));
    }

    /// <summary>
    /// Message type for the looper; Retry marks whether a failed message may stay queued.
    /// </summary>
    class Item : IRetryable
    {
        public string Name;
        public bool Retry { get; set; }
    }

    [Fact]
    public void LooperRetriesOnlyRetryableMessages()
    {
        // "retry" 第三次才成功，其它消息一次成功或一直失败
        var attempts = new ConcurrentDictionary<string, int>();
        // The handler reports success for ok always, for retry from its third attempt, and for
        // anything else never.
        var looper = new ZXLooper<Item>(item =>
        {
            var n = attempts.AddOrUpdate(item.Name, 1, (k, v) => v + 1);
            return item.Name == "retry" ? n >= 3 : item.Name == "ok";
        });
        Thread.Sleep(200);

        looper.AppendMessage(new Item { Name = "retry", Retry = true });
        Thread.Sleep(200);
        // A failed retryable message stays queued but is not retried on its own within 200 ms.
        Assert.Equal(1, attempts["retry"]);
        Assert.Equal(1, looper.CurrentNum());
        // 后来的消息成功时只移除它自己，等待重试的消息还在队列里
        looper.AppendMessage(new Item { Name = "ok", Retry = true });
        // Appending ran another pass, which gave retry its second attempt.
        Assert.True(TestUtil.Until(() => attempts["retry"] == 2 && attempts.ContainsKey("ok")));
        // Flush forces a pass, in which retry succeeds on its third attempt and the queue empties
        // without running ok again.
        looper.Flush();
        Assert.True(TestUtil.Until(() => attempts["retry"] == 3 && looper.CurrentNum() == 0));
        Assert.Equal(1, attempts["ok"]);

        // A message with Retry set to false is dropped after one failure and is not tried again on
        // Flush.
        looper.AppendMessage(new Item { Name = "drop", Retry = false });
        Assert.True(TestUtil.Until(() => attempts.ContainsKey("drop") && looper.CurrentNum() == 0));
        looper.Flush();
        Thread.Sleep(200);
        Assert.Equal(1, attempts["drop"]);
    }
}
