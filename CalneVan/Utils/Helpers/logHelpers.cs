/*
 * Queues log records through a ZXLooper and writes only Exception and Warn records to log.txt in
 * the directory given by FilePathConfig.LogPath(), rotating the file once it passes 1 MB. Info,
 * Exception and Warn wrap their arguments in a LogInfo stamped with the local time and append it
 * to the looper. The handler that saves records is installed only by Init. Info records pass
 * through that handler but are never saved.
 */
namespace CalneVan.Utils.Helpers
{
    using CalneVan.Config;
    using CalneVan.Utils.Helpers;
    using ZXCommonUtils;
    using ZXCommonUtils.Normal;

    public static class LogHelper
    {
        static String Tag = "LogHelper";

        private static ZXLooper<LogInfo> looper = new ZXLooper<LogInfo>();
        // 初始化
        public static void Init()
        {
            // The handler returns true for every record, including the Info records it skips.
            looper.StartLoop((LogInfo msg) => {
                if (msg.type.Equals("Exception") || msg.type.Equals("Warn"))
                {
                  SaveTextToFile(msg.ToJson(), FilePathConfig.LogPath());
                }
                return true;
            });
        }
        public static void Info(String tag, String action, String msg, string vpsId = null)
        {
            looper.AppendMessage(new LogInfo("Info", tag, action, msg, vpsId));
        }
        public static void Exception(String tag, String action, String msg, string vpsId = null)
        {
            looper.AppendMessage(new LogInfo("Exception", tag, action, msg, vpsId));
        }
        public static void Warn(String tag, String action, String msg, string vpsId = null)
        {
            // Warn records whose action is exactly "GetCurrentTime" are dropped before queueing,
            // and the comparison is case-sensitive.
            if (action.Equals("GetCurrentTime"))
            {
                return;
            }
            looper.AppendMessage(new LogInfo("Warn", tag, action, msg, vpsId));
        }

        /// <summary>
        /// 将文本追加到指定目录下的log.txt文件中，文件超过1MB时先备份并清空。
        /// </summary>
        /// <param name="text">需要保存的文本内容。</param>
        /// <param name="filePath">日志文件所在的目录路径。</param>
        public static void SaveTextToFile(string text, string filePath)
        {
            try
            {
                // Locks on the directory path, so writers in this process that target the same
                // directory do not interleave rotation and appends.
                lock (LockHelpers.GetPathLock(filePath))
                {
                    long maxFileSize = 1024 * 1024; // 1MB

                    // 判断目录是否存在 不存在就创建一个
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }

                    string logFilePath = Path.Combine(filePath, "log.txt");

                    // 判断生成文件 不存在就创建一个
                    if (!File.Exists(logFilePath))
                    {
                        File.Create(logFilePath).Dispose();
                    }

                    // 创建FileInfo对象
                    FileInfo fileInfo = new FileInfo(logFilePath);

                    // 判断文件大小是否超过指定大小
                    if (fileInfo.Exists && fileInfo.Length > maxFileSize)
                    {
                        Console.WriteLine("Log file size exceeded. Creating backup...");

                        // 创建备份文件名
                        string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        string backupFilePath = Path.Combine(filePath, "backup_log_" + timestamp + ".txt");

                        // 读取当前文件中的内容
                        string existingContent = File.ReadAllText(logFilePath);

                        // 创建备份文件目录（如果不存在）
                        Directory.CreateDirectory(filePath);

                        // 将内容保存到备份文件
                        File.WriteAllText(backupFilePath, existingContent);

                        // 清空原文件内容
                        File.WriteAllText(logFilePath, string.Empty);
                    }

                    // FileShare.ReadWrite lets other handles keep the file open for reading or
                    // writing during the append, and WriteLine adds a newline after the text.
                    using (FileStream fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter writer = new StreamWriter(fileStream))
                        {
                            writer.WriteLine(text);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // 日志本身写不进去时只打到控制台，不再走日志队列：否则写失败、记日志、再写失败会一直循环
                Console.WriteLine(LogHelper.Tag + " SaveTextToFile:" + e.Message);
            }
        }
    }


    /// <summary>
    /// A record with public fields. time is set from DateTime.Now.ToString() at construction, so it
    /// uses the current culture's format and marks when the message was queued, not when it was
    /// written. Retry starts as true.
    /// </summary>
    public class LogInfo : IRetryable
    {
        public string tag;
        public string action;
        public string msg;
        public string time;
        public string type;
        public string vpsId;
        public bool Retry { get; set; } = true;

        public LogInfo(string type, string tag, string action, string msg, string vpsId = null)
        {
            this.type = type;
            this.tag = tag;
            this.action = action;
            this.msg = msg;
            this.time = DateTime.Now.ToString();
            this.vpsId = vpsId;
        }
        public override string ToString()
        {
            // Builds a readable multi-line block, but SaveTextToFile is passed msg.ToJson(), not
            // this text.
            return "{\nType : " + type + "\nTag : " + tag + "\nVpsId : " + vpsId + "\nAction : " + action + "\nTime : " + time + "\nMsg :\n" + msg + "\n}\n";
        }
    }

}
