using System;
using System.IO;
using System.Text;
using ZXCommonUtils.Normal;
using Newtonsoft.Json;

namespace ZXCommonUtils.Log
{
    public class ZXFileLog : ZXLog
    {
        string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MCLog_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        
        int currentBatchNumber = 0;
        StringBuilder tempBatch = new StringBuilder();
        
        public ZXFileLog(int batchNum = 1)
        {
            looper = new ZXLooper<ZXLogInfo>((info) =>
            {
                var jsonString = JsonConvert.SerializeObject(info, Formatting.Indented);
                tempBatch.AppendLine(jsonString);
                currentBatchNumber++;
                if (currentBatchNumber >= batchNum)
                {
                    try
                    {
                        System.IO.File.AppendAllText(logPath, tempBatch.ToString());
                    }
                    catch (Exception)
                    {
                        //写不进去（目录不存在、文件被占用）时保留这一批，下一条日志再一起写
                        return true;
                    }
                    tempBatch.Clear();
                    currentBatchNumber = 0;
                }
                return true;
            });
        }

        public void updateLogPath(String logFilePath)
        {
            if (String.IsNullOrEmpty(logFilePath))
            {
                ZXConsole.Error("ZXFileLog updateLogPath logFilePath is null");
                return;
            }
            
            logPath = logFilePath;
        }
    }
}
