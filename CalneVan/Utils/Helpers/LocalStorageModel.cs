/*
 * Stores string values per key as "<key>.data" files under FilePathConfig.AsyncStoragePath, with a
 * static in-memory dictionary in front of the files, and builds a persistent work queue on top of
 * that storage. Writes update the dictionary at once and then rewrite the file, either inline or
 * through TaskHelpers. Reads answer from the dictionary when allowed; otherwise they read the file
 * and fill the dictionary. Queue entries live together in one JSON object stored under a "Queue_"
 * key, and every add, peek and delete reloads and resaves that object under a per-key lock.
 */
using CalneVan.Config;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalneVan.Utils.Helpers
{
    public class LocalStorageModel
    {
        /// <summary>
        /// Shared by every key and every thread, and each access locks on the dictionary itself. A
        /// key can map to null, which records that its file was found missing, and that null is
        /// served as a hit.
        /// </summary>
        private static readonly Dictionary<string, string> sLocalStorageCache = new Dictionary<string, string>();
        /// <summary>
        /// Empties only the memory layer and leaves the .data files in place, so the next read of a
        /// key goes back to disk.
        /// </summary>
        public static void Clear()
        {
            lock (sLocalStorageCache)
            {
                sLocalStorageCache.Clear();
            }
        }
        public static void AsyncSetLocalStorage(string key, string value, bool memoryCache = true)
        {
            AsyncSetLocalStorage(key, value, memoryCache , true);
        }
        /// <summary>
        /// The dictionary is updated before the file work runs, so a read right after an
        /// asynchronous set already sees the new value even if the file is not yet written. A null
        /// value deletes the file and writes nothing in its place.
        /// </summary>
        public static void AsyncSetLocalStorage(string key, string value, bool memoryCache,bool isAsync)
        {
            lock (sLocalStorageCache)
            {
                sLocalStorageCache[key] = value;
            }
            Action action = () => {
                string path = Path.Combine(FilePathConfig.AsyncStoragePath, key + ".data");
                // Reads take this same per-path lock, so a reader never sees the file between its
                // delete and its rewrite.
                lock (LockHelpers.GetPathLock(path))
                {
                    if (!Directory.Exists(FilePathConfig.AsyncStoragePath))
                    {
                        Directory.CreateDirectory(FilePathConfig.AsyncStoragePath);
                    }
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    if (value != null)
                    {
                        FileHelpers.SaveStrToFile(value, path);
                    }
                }
            };
            if (isAsync)
            {
                TaskHelpers.RunWithQueue(action);
            }
            else
            {
                action();
            }
        }
        /// <summary>
        /// Runs the file write on the calling thread, so the file is in place when the call
        /// returns.
        /// </summary>
        public static void SetLocalStorage(string key, string value, bool memoryCache = true)
        {
            AsyncSetLocalStorage(key, value,memoryCache, false);
        }

        public static void AsyncGetLocalStorage(string key, Action<string> callback, bool memoryCache = true)
        {
            AsyncGetLocalStorage(key, callback, memoryCache, true);
        }
        /// <summary>
        /// The callback runs on the calling thread when the cache hits or isAsync is false;
        /// otherwise it runs inside the action given to TaskHelpers.Run.
        /// </summary>
        public static void AsyncGetLocalStorage(string key, Action<string> callback, bool memoryCache, bool isAsync)
        {
            if (memoryCache)
            {
                lock (sLocalStorageCache)
                {
                    if (sLocalStorageCache.ContainsKey(key))
                    {

                        // The callback runs while the dictionary lock is still held.
                        callback?.Invoke(sLocalStorageCache[key]);
                        return;
                    }
                }
            }
            Action action = () => {
                string path = Path.Combine(FilePathConfig.AsyncStoragePath, key + ".data");
                lock (LockHelpers.GetPathLock(path))
                {
                    String ret = null;
                    if (File.Exists(path))
                    {

                        ret = FileHelpers.GetFileToString(path);
                    }
                    // Caches null as well when the file is missing, so repeated reads of an absent
                    // key skip the disk until the key is set.
                    if (memoryCache)
                    {
                        lock (sLocalStorageCache)
                        {
                            sLocalStorageCache[key] = ret;
                        }
                    }
                    callback?.Invoke(ret);
                }
            };
            if (isAsync)
            {
                TaskHelpers.Run(action);
            }
            else {
                action();
            }
        }
        /// <summary>
        /// Forces the synchronous path (isAsync false), so the callback has assigned ret before the
        /// method returns. The lock keyed on "GetLocalStorage" plus the key serialises concurrent
        /// reads of the same key.
        /// </summary>
        public static String GetLocalStorage(String key, bool memoryCache = true)
        {
            String ret = null;
            lock (LockHelpers.GetKeyValueLock("GetLocalStorage" + key)) {
                AsyncGetLocalStorage(key,  delegate (String value)
                {
                    ret = value;

                }, memoryCache,false);
            }
            return ret;
        }


        /// <summary>
        /// 异步队列缓存数据
        /// key:  数据Key
        /// obj : json 对象
        /// action: 处理回调函数
        /// maxTry: 尝试次数 默认3次
        /// </summary>
        public static void Queue(String key, JObject obj, Func<JObject, bool> action, int maxTry = 3){
            // The prefix is used both as the storage key and as the lock key for TryAdd, TryGet
            // and TryDel.
            key = "Queue_" + key;
            if (obj != null) {
                TryAdd(key, obj);
            }
            if (action == null) {
                return;
            }
            // Takes the first stored entry over and over and calls action on it up to maxTry
            // times, stopping early once it returns true. The entry is then deleted whether or not
            // any call succeeded; with maxTry 3 and action always false, it is called three times
            // and dropped. An exception also deletes the entry. The loop ends when the stored
            // object is empty. With a null obj only the draining runs; with a null action the
            // entry is only stored.
            TaskHelpers.RunLonlyAsync(key,()=> {

                while (true) {
                    KeyValuePair<String, JToken> valuePair;
                    if (!TryGet(key, out valuePair)) {
                        break;
                    }
                    try
                    {
                        int tryCount = 0;
                        while (tryCount < maxTry)
                        {
                            tryCount++;
                            if (action((JObject)valuePair.Value))
                            {
                                break;
                            }
                        }
                        TryDel(key,valuePair.Key);
                    }
                    catch (Exception e)
                    {
                        TryDel(key, valuePair.Key);
                    }
                    
                }
            });
        }
        /// <summary>
        /// A missing or empty stored string gives a new empty object, so callers never receive
        /// null.
        /// </summary>
        private static JObject LoadQueue(String key) {
            String str = GetLocalStorage(key);
            JObject ret;
            if (!String.IsNullOrEmpty(str)) {
                ret = JsonConvert.DeserializeObject<JObject>(str);
            }
            else {
                ret = new JObject();
            }
            return ret;
        }
        /// <summary>
        /// 保存队列
        /// </summary>
        private static void SaveQueue(String key,JObject obj)
        {
             // SetLocalStorage writes the file synchronously, so the queue file is updated before
             // the caller releases its key lock.
             SetLocalStorage(key, JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// 尝试增加对列数据
        /// </summary>
        private static void TryAdd(String key, JObject obj)
        {
            // Load, modify and save happen under one key lock, so concurrent adds cannot overwrite
            // each other's entries. A new GUID name keeps each entry distinct.
            lock (LockHelpers.GetKeyValueLock(key))
            {
                JObject queue = LoadQueue(key);
                queue.Add(Guid.NewGuid().ToString(), obj);
                SaveQueue(key, queue);
            }

        }
        /// <summary>
        /// 尝试获取一个对列数据
        /// </summary>
        private static bool TryGet(String key,out KeyValuePair<String,JToken> valuePair){
            lock (LockHelpers.GetKeyValueLock(key))
            {
                JObject queue = LoadQueue(key);
                if (queue.Count > 0)
                {
                    // Returns the first property, which is the oldest entry because JObject keeps
                    // insertion order and Add appends. The entry stays stored until TryDel removes
                    // it.
                    foreach (var item in queue)
                    {
                        valuePair = item;
                        return true;
                    }
                }
                valuePair = new KeyValuePair<string, JToken>();
                return false;
            }
        }

        /// <summary>
        /// 删除指定对列数据
        /// </summary>
        private static void TryDel(String key,String dataKey)
        {
            lock (LockHelpers.GetKeyValueLock(key))
            {
                JObject queue = LoadQueue(key);
                // If the entry is already gone, nothing is saved.
                if (queue.ContainsKey(dataKey)) {
                    queue.Remove(dataKey);
                    SaveQueue(key, queue);
                } 
            }
        }
    }
}
