namespace ZXCommonUtils.Log
{
    public class ZXConsole
    {
        private static ZXLog consoleLog = new ZXConsoleLog();

        public static void RegistLoger(ZXLog loger)
        {
            consoleLog = loger;
        }
        
        public static int LogLevel
        {
            get
            {
                return consoleLog.LogLevel;
            }
            set
            {
                consoleLog.LogLevel = value; 
            }
        }
        
        public static void Info(string msg)
        {
            consoleLog.Info(msg);
        }

        public static void Warn(string msg)
        {
            consoleLog.Warn(msg);
        }

        public static void Error(string msg)
        {
            consoleLog.Error(msg);
        }

        public static void Log(string msg)
        {
            consoleLog.Log(msg);
        }
        
        public static void WriteLine(string format, object arg0)
        {
            var msg = string.Format(format, arg0);
            consoleLog.Log(msg);
        }

        public static void WriteLine(string format, params object[] arg)
        {
            var msg = string.Format(format, arg);
            consoleLog.Log(msg);
        }
    }
}
