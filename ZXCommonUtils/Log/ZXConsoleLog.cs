using System;
using ZXCommonUtils.Normal;

namespace ZXCommonUtils.Log
{
    public class ZXConsoleLog : ZXLog
    {
        public ZXConsoleLog()
        {
            looper = new ZXLooper<ZXLogInfo>((info) =>
            {
                Console.WriteLine("{0}{1}{2}:{3}", info.Emoji, info.Flag, info.CreateTime.ToString("yyyy-MM-dd HH:mm:ss:fff"), info.Content);
                return true;
            });
        }
    }
}
