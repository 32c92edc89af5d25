/*
 * Plain data holder that pairs an id and name with a Behavior, a target string, a SecurityPolicy
 * effect and a raw JSON array of keycodes.
 */
using CalneVan.Enums;
using Newtonsoft.Json.Linq;

namespace CalneVan.Model
{
    public class Event
    {
        public int id { get; set; }
        public string name { get; set; }
        public Behavior behavior { get; set; }
        public string target { get; set; }
        public SecurityPolicy effect { get; set; }
        public JArray keyboardInputKeycodes { get; set; }
    }
}
