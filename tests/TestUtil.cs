using System;
using System.IO;
using System.Threading;
using Xunit;

// 消息中心和日志都是单例并在后台线程工作，测试依次执行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestUtil
{
    /// <summary>
    /// 测试进程里同时有很多传输，各自的接收循环占一个线程池线程等数据：先把线程池放大
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        ThreadPool.SetMinThreads(128, 128);
    }

    /// <summary>
    /// 等待条件成立，超时返回 false；条件抛异常（文件正被另一个线程写）算作还没成立
    /// </summary>
    public static bool Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (DateTime.Now < end)
        {
            try
            {
                if (condition())
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            Thread.Sleep(20);
        }
        return condition();
    }

    /// <summary>
    /// 和 LogHelper 一样共享读写打开，读的时候它还能写
    /// </summary>
    public static string ReadShared(string path)
    {
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }

    public static string TempFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "zx_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
