namespace CalneVan.Model
{
    public static class TimeModel
    {
        /// <summary>
        /// 当前时间，Unix 毫秒
        /// </summary>
        public static long CurTime => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
}
