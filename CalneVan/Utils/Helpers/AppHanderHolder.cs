namespace CalneVan.Utils.Helpers
{
    public static class AppHanderHolder
    {
        /// <summary>
        /// 事件日志包所在目录
        /// </summary>
        public static string WorkLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkLog");
    }
}
