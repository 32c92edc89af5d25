/*
 * Bundles an RDP config, a display size and hang-up timing values into VPSSettings, and declares
 * DevicesInfos as a pair of boolean flags.
 */
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalneVan.Model
{
    public class VPSSettings
    {
        public ClientRdpConfig clientRdpConfig { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        [JsonProperty("hangUpMinutes")]
        public long HangUpMinutes { get; set; }

        [JsonProperty("hangUpExpireTs")]
        public long HangUpExpireTs { get; set; }

        [JsonProperty("nowTs")]
        public long NowTs { get; set; }
        public bool IsOpenHandUp { get; set; }

        /// <summary>
        /// Each of the three timing values falls back to 0 when its lookup in conifg yields null;
        /// IsOpenHandUp is not set here, so it starts false.
        /// </summary>
        public VPSSettings(ClientRdpConfig clientRdpConfig, int width, int height, JObject conifg)
        {
            this.clientRdpConfig = clientRdpConfig;
            this.Width = width;
            this.Height = height;
            this.HangUpMinutes = conifg.Value<long?>("hangUpMinutes", null) ?? 0;
            this.HangUpExpireTs = conifg.Value<long?>("hangUpExpireTs", null) ?? 0;
            this.NowTs = conifg.Value<long?>("nowTs", null) ?? 0;
        }



    }


    public class DevicesInfos
    {
        public bool isOver10Hours { get; set; }
        public bool isUsingByOther { get; set; }
    }


}
