/*
 * Event data for a connection event: an integer type code, a description, and transfer and
 * endpoint ids.
 */
using System;

namespace ZXMessageCenterNS
{
    class ZXMessageCenterConnectionEventArgs : EventArgs
    {
        public int EventType { get; set; }
        public string Desc { get; set; }

        public string Transferid { get; set; }
        public string Endpointid { get; set; }
    }
}
