/*
 * A process-wide singleton pool that recycles ZXMessage objects through a concurrent bag.
 * BuildMessage reuses a pooled message when the bag has one, or allocates a new one.
 * ReleaseMessage returns a message to the bag for later reuse until the bag reaches its cap.
 */
using System;
using System.Collections.Concurrent;
using ZXCommonUtils;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessagePool
    {
        private static ZXMessagePool _instance = new ZXMessagePool();
        public static ZXMessagePool Instance
        {
            get
            {
                return _instance;
            }
        }
        readonly ConcurrentBag<ZXMessage> pool = new ConcurrentBag<ZXMessage>();
        readonly Action<ZXMessage> actionOnGet;
        readonly Action<ZXMessage> actionOnRelease;
        /// <summary>
        /// Cap on cached messages: a release made while 2048 are already held leaves that message
        /// uncached.
        /// </summary>
        long MAX_CACHE_NUM = 2048;

        private ZXMessagePool()
        {

        }

        public ZXMessage BuildMessage()
        {
            try
            {
                ZXMessage result;
                if (pool.IsEmpty)
                {
                    result = new ZXMessage();
                }
                else
                {
                    pool.TryTake(out result);
                }
                actionOnGet?.Invoke(result);
                return result;
            }
            finally
            {
            }
        }



        public void ReleaseMessage(ZXMessage msg)
        {
            // At the cap the message is dropped rather than cached.
            if (pool.Count < MAX_CACHE_NUM)
            {
                pool.Add(msg);
                actionOnRelease?.Invoke(msg);
            }
            else
            {
            }
        }
    }
}
