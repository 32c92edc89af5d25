namespace ZXCommonUtils.Log
{
    public class ZXLogLevel
    {
        public const int NONE = 0;
        public const int LOG = 1;
        public const int INFO = 2;
        public const int WARN = 4;
        public const int ERROR = 8;
        public const int ALL = 15;
    }
}
