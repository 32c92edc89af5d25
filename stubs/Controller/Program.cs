// 控制端的替身：真正的控制端启动 CalneVan（参数是管道名），再通过命名管道给它发命令。
// 这里开一个命名管道服务端，把标准输入的每一行当作一条命令发出（UTF-8 + '\0'），
// 并把 CalneVan 发回的每个 JSON 对象（首尾相接，无分隔符）打印成一行。
// 用法：mono Controller.exe <pipeName> [path/to/CalneVan.exe]
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Controller
{
    internal class Program
    {
        private static readonly string Tag = "Controller";
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Controller.exe <pipeName> [path/to/CalneVan.exe]");
                return 2;
            }
            string pipeName = args[0];
            var output = new StreamWriter(Console.OpenStandardOutput(), Utf8) { AutoFlush = true };

            // 字节模式：Linux 上没有消息模式
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                Process process = null;
                if (args.Length > 1)
                {
                    process = StartCalneVan(args[1], pipeName);
                }
                Console.Error.WriteLine($"{Tag}: waiting for connection on pipe '{pipeName}'");
                // CalneVan 没连上就退出了，不必再等
                var connecting = server.WaitForConnectionAsync();
                while (!connecting.Wait(500))
                {
                    if (process != null && process.HasExited)
                    {
                        Console.Error.WriteLine($"{Tag}: CalneVan exited ({process.ExitCode}) before connecting");
                        return 1;
                    }
                }
                Console.Error.WriteLine($"{Tag}: connected");

                // 两个方向各一个线程，哪个先结束就退出
                var done = new ManualResetEvent(false);
                bool stdinEnded = false;
                new Thread(() => { ReadPipe(server, output); done.Set(); }) { IsBackground = true }.Start();
                new Thread(() => { SendStdin(server); stdinEnded = true; done.Set(); }) { IsBackground = true }.Start();
                done.WaitOne();

                // 标准输入结束时 CalneVan 还在跑，就结束它
                if (stdinEnded && process != null && !process.HasExited)
                {
                    Console.Error.WriteLine($"{Tag}: stdin ended, killing CalneVan");
                    process.Kill();
                }
            }
            return 0;
        }

        /// <summary>
        /// 启动 CalneVan，唯一的参数是管道名；Mono 下用 mono 启动
        /// </summary>
        private static Process StartCalneVan(string exePath, string pipeName)
        {
            var info = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", $"\"{exePath}\" \"{pipeName}\"")
                : new ProcessStartInfo(exePath, $"\"{pipeName}\"");
            info.UseShellExecute = false;
            Console.Error.WriteLine($"{Tag}: starting {info.FileName} {info.Arguments}");
            return Process.Start(info);
        }

        /// <summary>
        /// 标准输入每一行作为一条消息：UTF-8 字节 + '\0'
        /// </summary>
        private static void SendStdin(Stream pipe)
        {
            var input = new StreamReader(Console.OpenStandardInput(), Utf8);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Length == 0) continue;
                try
                {
                    byte[] data = Utf8.GetBytes(line + "\0");
                    pipe.Write(data, 0, data.Length);
                    pipe.Flush();
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine($"{Tag}: write failed: {e.Message}");
                    return;
                }
            }
        }

        /// <summary>
        /// 管道上是首尾相接的 JSON 对象，逐个读出，每个打印成一行
        /// </summary>
        private static void ReadPipe(Stream pipe, TextWriter output)
        {
            var reader = new JsonTextReader(new PipeReader(pipe))
            {
                SupportMultipleContent = true,
                DateParseHandling = DateParseHandling.None
            };
            try
            {
                while (reader.Read())
                {
                    output.WriteLine(JToken.ReadFrom(reader).ToString(Formatting.None));
                }
                Console.Error.WriteLine($"{Tag}: pipe closed");
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.Error.WriteLine($"{Tag}: read failed: {e.Message}");
            }
        }
    }

    /// <summary>
    /// 有多少读多少：StreamReader 读满缓冲后还会等下一块数据，管道上最后一条消息就会卡住
    /// </summary>
    public class PipeReader : TextReader
    {
        private readonly Stream stream;
        private readonly Decoder decoder = new UTF8Encoding(false).GetDecoder();
        private readonly byte[] bytes = new byte[4096];

        public PipeReader(Stream stream)
        {
            this.stream = stream;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            int chars = 0;
            while (chars == 0)
            {
                int n = stream.Read(bytes, 0, Math.Min(bytes.Length, count));
                if (n == 0)
                {
                    return 0;
                }
                chars = decoder.GetChars(bytes, 0, n, buffer, index);
            }
            return chars;
        }
    }
}
