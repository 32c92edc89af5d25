using System.Collections.Concurrent;

namespace CalneVan.Utils.Helpers
{
    public static class TaskHelpers
    {
        private static readonly string Tag = "TaskHelpers";

        private static readonly object queueLock = new object();

        private static Task queue = Task.CompletedTask;

        private static readonly ConcurrentDictionary<string, bool> runningKeys = new ConcurrentDictionary<string, bool>();

        private static readonly ConcurrentDictionary<string, List<Action>> tagEvents = new ConcurrentDictionary<string, List<Action>>();

        /// <summary>
        /// 后台执行，异常记日志
        /// </summary>
        public static Task Run(Action action)
        {
            return Task.Run(() => Invoke(action, "Run"));
        }

        /// <summary>
        /// 排队依次执行
        /// </summary>
        public static void RunWithQueue(Action action)
        {
            lock (queueLock)
            {
                queue = queue.ContinueWith(t => Invoke(action, "RunWithQueue"));
            }
        }

        /// <summary>
        /// 后台执行，同一个 key 同时只跑一个，已在跑时忽略
        /// </summary>
        public static void RunLonlyAsync(string key, Action action)
        {
            if (!runningKeys.TryAdd(key, true))
            {
                return;
            }
            Task.Run(() =>
            {
                Invoke(action, "RunLonlyAsync");
                runningKeys.TryRemove(key, out _);
            });
        }

        /// <summary>
        /// 登记一个事件，下一次 FireTag(tag) 时执行；返回的任务在事件执行后结束
        /// </summary>
        public static Task AddEvent(string tag, Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            // 和 FireTag 取走列表用同一把锁：取到的列表在加进事件之前不会被取走执行
            lock (tagEvents)
            {
                var list = tagEvents.GetOrAdd(tag, key => new List<Action>());
                list.Add(() =>
                {
                    Invoke(action, "AddEvent");
                    tcs.TrySetResult(true);
                });
            }
            return tcs.Task;
        }

        public static void FireTag(string tag)
        {
            List<Action> list;
            lock (tagEvents)
            {
                tagEvents.TryRemove(tag, out list);
            }
            list?.ForEach(item => item());
        }

        private static void Invoke(Action action, string name)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, name, e.Message);
            }
        }
    }
}
