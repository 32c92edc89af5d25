/*
 * Abstract base for message receivers: ProcessMessage passes each message through the subclass's
 * Condition and hands only passing messages to OnReceiveMessage.
 */
using System;

namespace ZXMessageCenterNS
{
    public abstract class ZXMessageResponser
    {
        public string From { get; set; }
        public Func<ZXMessage, bool> Filter { get; set; }
        public Action<ZXMessage> ReceiveMessageAction { get; set; }

        public virtual void ProcessMessage(ZXMessage message)
        {
            if (Condition(message))
            {
                OnReceiveMessage(message);
            }
        }

        /// <summary>
        /// Checks run in order: a non-empty From decides alone by exact, case-sensitive equality
        /// and Filter is then ignored; otherwise Filter decides; with neither set, every message
        /// matches.
        /// </summary>
        public bool Match(ZXMessage message)
        {
            if (!string.IsNullOrEmpty(From))
            {
                return message.From.Equals(From);
            }
            if (Filter != null)
            {
                return Filter(message);
            }
            return true;
        }

        public abstract bool Condition(ZXMessage message);
        public abstract void OnReceiveMessage(ZXMessage message);
    }
}
