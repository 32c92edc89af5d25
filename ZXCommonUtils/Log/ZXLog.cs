using ZXCommonUtils.Normal;

namespace ZXCommonUtils.Log
{
    public abstract class ZXLog
    {
        public int LogLevel = ZXLogLevel.NONE;

        protected ZXLooper<ZXLogInfo> looper = null;

        protected ZXLog()
        {
        }

        public virtual void Info(string msg)
        {
            if ((LogLevel & ZXLogLevel.INFO) > 0)
            {
                var info = new ZXLogInfo(msg);
                info.Flag = "[Info]";
                info.Emoji = "✔\uFE0F";
                looper?.AppendMessage(info);
            }
        }

        public virtual void Warn(string msg)
        {
            if ((LogLevel & ZXLogLevel.WARN) > 0)
            {
                var info = new ZXLogInfo(msg);
                info.Flag = "[Warn]";
                info.Emoji = "⚠\uFE0F";
                info.Retry = true;
                looper?.AppendMessage(info);
            }
        }

        public virtual void Error(string msg)
        {
            if ((LogLevel & ZXLogLevel.ERROR) > 0)
            {
                var info = new ZXLogInfo(msg);
                info.Flag = "[Error]";
                info.Emoji = "❌";
                info.Retry = true;
                looper?.AppendMessage(info);
            }
        }

        public virtual void Log(string msg)
        {
            if ((LogLevel & ZXLogLevel.LOG) > 0)
            {
                var info = new ZXLogInfo(msg);
                info.Flag = "[Log]";
                info.Emoji = "⚐";
                looper?.AppendMessage(info);
            }
        }
    }
}
