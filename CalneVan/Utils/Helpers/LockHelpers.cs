/*
 * Hands out one shared lock object per string key, so separate code can synchronise on a name such
 * as a path, URL or id without sharing object references. The specialised getters only add a fixed
 * prefix before calling GetKeyValueLock, which puts, for example, a path and a URL with the same
 * text on different locks.
 */
namespace CalneVan.Utils.Helpers
{
    public static class LockHelpers
    {
        /// <summary>
        /// Entries are never removed, so every call with the same key returns the same object for
        /// the life of the process.
        /// </summary>
        private static readonly Dictionary<String, Object> sKeyValueLockMap = new Dictionary<String, Object>();
        //获取浏览器锁对象 创建时加锁
        public static Object GetBrowserLock(String browserId)
        {
            return GetKeyValueLock("browserId:" + browserId);
        }
        public static Object GetUrlLock(String url)
        {
            return GetKeyValueLock("Url:" + url);
        }
        public static Object GetPathLock(String path)
        {
            return GetKeyValueLock("Path:" + path);
        }
        //获取下载锁对象 传输文件加锁
        public static Object GetDownloadLock(String downloadId)
        {
            return GetKeyValueLock("downloadId:" + downloadId);
        }

        //获取插件锁对象 传输文件加锁
        public static Object GetBuiltinPlugLock(String builtinPlugId)
        {
            return GetKeyValueLock("builtinPlugId:" + builtinPlugId);
        }

        //获取key 对应的锁对象
        public static Object GetKeyValueLock(String key)
        {
            // Lookup and insert happen under one lock on the map, so two threads asking for a new
            // key cannot each create their own object.
            lock (sKeyValueLockMap) //保证Get Key 是线程安全的
            {
                Object ret = null;
                if (sKeyValueLockMap.ContainsKey(key))
                {
                    ret = sKeyValueLockMap[key];
                }
                else
                {
                    ret = new Object();
                    sKeyValueLockMap.Add(key, ret);
                }
                return ret;
            }
        }
    }
}
