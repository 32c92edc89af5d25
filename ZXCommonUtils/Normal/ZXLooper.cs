using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXCommonUtils.Normal
{
    public class ZXLooper<T> where T : IRetryable
    {
        protected int MAX_MESSAGE_NUM = 1024;

        AutoResetEvent resetEvent = new AutoResetEvent(false);

        ConcurrentQueue<T> messageQueue = new ConcurrentQueue<T>();

        public ZXLooper()
        {
            
        }

        public ZXLooper(Func<T, bool> loopAction)
        {
            StartLoop(loopAction);
        }

        public ZXLooper(int maxMessageQueueNmum)
        {
            MAX_MESSAGE_NUM = maxMessageQueueNmum;
        }

        public int CurrentNum()
        {
            return messageQueue.Count;
        }

        public void StartLoop(Func<T, bool> loopAction)
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    if (messageQueue.IsEmpty)
                    {
                        resetEvent.WaitOne();
                    }
                    var count = messageQueue.Count;
                    while (count-- > 0 && messageQueue.TryDequeue(out var message))
                    {
                        //首先检验是否成功
                        if (loopAction?.Invoke(message) ?? true)
                        {
                            continue;
                        }

                        if (messageQueue.Count > MAX_MESSAGE_NUM)
                        {
                            ZXConsole.Warn("===========================请注意失败消息过多===========================");
                            ZXConsole.Warn("Current Message:" + message.ToString());
                            ZXConsole.Warn("========================================================================");
                        }
                        //不需要重试的失败消息直接丢弃，需要重试的放回队尾
                        if (message.Retry)
                        {
                            messageQueue.Enqueue(message);
                        }
                    }
                    resetEvent.WaitOne();
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void AppendMessage(T message)
        {
            messageQueue.Enqueue(message);
            resetEvent.Set();
        }

        public void Flush()
        {
            resetEvent.Set();
        }
    }
}
