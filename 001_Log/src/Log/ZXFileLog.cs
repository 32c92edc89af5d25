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
                    System.IO.File.AppendAllText(logPath, tempBatch.ToString());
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
