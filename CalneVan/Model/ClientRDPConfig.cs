/*
 * Holds connection settings that map to and from JSON; every property uses a lowercase key except
 * Key, which keeps "Key".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalneVan.Model
{
    public class ClientRdpConfig
    {
        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("Key")]
        public string Key { get; set; }
        [JsonProperty("admin")]
        public bool Admin { get; set; }

        /// <summary>
        /// Bound to the JSON key hostPortList, not linesInfo; each entry carries its own hostname
        /// and port.
        /// </summary>
        [JsonProperty("hostPortList")]
        public List<LineInfo> linesInfo { get; set; }
    }
}
