/*
 * Describes one line with its host and port, which serialize as hostname and port; the other four
 * properties keep their own names.
 */
using Newtonsoft.Json;
using System;

namespace CalneVan.Model
{
    [Serializable]
    public class LineInfo
    {
        public string LineName { get; set; }
        public string LineAuality { get; set; }
        public bool IsDefault { get; set; }
        public bool IsSeleted { get; set; }

        [JsonProperty("hostname")]
        public string HostName { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }
    }
}
