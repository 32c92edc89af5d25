/*
 * Value type carrying one message, with an id, sender, target, optional endpoint id, body text and
 * retry flag, plus helpers that hand it to ZXMessageCenter.Instance for sending.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using ZXCommonUtils;

namespace ZXMessageCenterNS
{
    public struct ZXMessage:IRetryable
    {
        public string msgid { set; get; }
        public string From { set; get; }
        public string Endpointid { set; get; }
        public string To { set; get; }
        public string Body { set; get; }
        public bool Retry { get; set; }

        public ZXMessage(string selfid, string remoteid, string body)
        {
            // The id is local time as two-digit year through seconds plus up to four fraction
            // digits (FFFF drops trailing zeros), so messages made within the same ten-thousandth
            // of a second share an id.
            msgid = DateTime.Now.ToString("yyMMddHHmmssFFFF");
            From = selfid;
            To = remoteid;
            Body = body;
            Endpointid = "";
            Retry = true;
        }

        public ZXMessage(string remoteid, string body) :this("",remoteid,body)
        {           
            // Frame 0 is this constructor and frame 1 its caller, so frame 2 is one level above
            // that; From becomes that method's declaring type full name plus method name, or empty
            // when no such frame exists.
            var method = new StackFrame(2).GetMethod();
            string fromString = "";
            if (method!=null)
            {
                fromString = method.DeclaringType.FullName + "." + method.Name;
            }
            From = fromString;
        }

        public override string ToString()
        {
            // Serializes every public property as indented JSON.
            return JsonConvert.SerializeObject(this,Formatting.Indented);
        }

        public void Send()
        {
            ZXMessageCenter.Instance.Send(this);
        }

        public void SendToEndpoint(string endpointid)
        {
            // Since this is a struct, the endpoint id is stored in the value the method is called
            // on and travels in the copy passed to Send.
            Endpointid = endpointid;
            ZXMessageCenter.Instance.Send(this);
        }

        public static void Send(string transferid, string messageBody)
        {
            ZXMessageCenter.Instance.Send(transferid, messageBody);
        }

        public static void SendToEndPoint(string endpoint, string messageBody)
        {
            ZXMessageCenter.Instance.SendToEndPoint(endpoint, messageBody);
        }

    }
}
