using Newtonsoft.Json;
using System.Reflection;

namespace BelsaRen.Finder
{
    /// <summary>
    /// FinderEvent to report installer event
    /// </summary>
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderEvent
    {
        /// <summary>
        /// Millisecond timestamp sent as local_time_ms; the caller must set it, since nothing here
        /// fills it in.
        /// </summary>
        [JsonProperty("local_time_ms")]
        public long TimeStamp { get; set; }

        [JsonProperty("event")]
        public string? EventName { get; set; } = string.Empty;

        /// <summary>
        /// Additional infomation in Json
        /// </summary>
        [JsonProperty("params")]
        public string? Params { get; set; } = "{}";
    }
}
