using System;

namespace ZXCommonUtils.Log
{
    public class ZXLogInfo : IRetryable
    {
        public DateTime CreateTime { get; set; }
        
        public string Content { get; set; }

        public bool Retry { get; set; }
        
        public string Flag { get; set; }
        
        public string Emoji { get; set; }
        
        public ZXLogInfo(string content)
        {
            Content = content;
            this.CreateTime = DateTime.Now;
            this.Retry = false;
        }
    }
}
