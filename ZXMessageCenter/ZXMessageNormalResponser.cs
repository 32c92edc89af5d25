/*
 * A responser that hands each message to ReceiveMessageAction, if one is set.
 */
namespace ZXMessageCenterNS
{
    class ZXMessageNoremalResponser : ZXMessageResponser
    {
        public override bool Condition(ZXMessage message)
        {
            // A null Filter yields true, so every message matches.
            return Filter?.Invoke(message) ?? true;
        }

        public override void OnReceiveMessage(ZXMessage message)
        {
            ReceiveMessageAction?.Invoke(message);
        }
    }
}
