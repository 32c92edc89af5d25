namespace CalneVan.Config
{
    /// <summary>
    /// 程序目录下的数据路径
    /// </summary>
    public static class FilePathConfig
    {
        /// <summary>
        /// LocalStorageModel 的 .data 文件目录
        /// </summary>
        public static string AsyncStoragePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalStorage");

        /// <summary>
        /// LogHelper 的 log.txt 所在目录
        /// </summary>
        public static string LogPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
        }
    }
}
