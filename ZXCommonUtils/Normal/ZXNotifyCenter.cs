using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZXCommonUtils.Normal
{
    public class ZXNotifyCenter
    {
        static ZXNotifyCenter _instance = new ZXNotifyCenter();
        
        public static ZXNotifyCenter DefaultCenter
        {
            get
            {
                return _instance;
            }
        }
        
        
        ConcurrentDictionary<string, List<Action<Object>>> observeDict = new ConcurrentDictionary<string, List<Action<Object>>>();

        private ZXNotifyCenter()
        {
        }

        public void AddObserver(string key, Action<Object> callback)
        {
            if (observeDict.ContainsKey(key))
            {
                if (!observeDict[key].Contains(callback))
                {
                    observeDict[key].Add(callback);
                }
            }
            else
            {
                var temp = new List<Action<Object>>();
                temp.Add(callback);
                observeDict.AddOrUpdate(key, temp, (k, list) => { list.Add(callback); return list; });
            }
        }

        public void RemoveObserver(string msg, Action<Object> callback = null)
        {
            var enumerator = observeDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var item = enumerator.Current;
                if (item.Key == msg)
                {
                    if (callback == null)
                    {
                        observeDict.TryRemove(item.Key, out _);
                        return;
                    }

                    if (observeDict[item.Key].Contains(callback))
                    {
                        observeDict[item.Key].Remove(callback);
                        return;
                    }
                }
            }
        }

        public void Notify(string msg, Object param)
        {
            var enumerator = observeDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var item = enumerator.Current;
                if (item.Key == msg)
                {
                    var list = item.Value;
                    foreach (var actionItem in list.ToArray())
                    {
                        Task.Factory.StartNew(() =>
                        {
                            actionItem.Invoke(param);
                        });
                    }
                }
            }
        }
    }
}
