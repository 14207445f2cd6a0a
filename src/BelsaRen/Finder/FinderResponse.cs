/*
 * Reply body from the event endpoint; a send counts as accepted only when "message" equals
 * "success", ignoring case.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace BelsaRen.Finder
{
    /// <summary>
    /// (Internal) Encapulated Finder Response
    /// </summary>
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    class FinderResponse
    {
        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("sc")]
        public int EventsNum { get; set; }
    }
}
