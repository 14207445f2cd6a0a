using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Data model for all message meet the RESTful API requirement.
/// </summary>
namespace BelsaRen.Finder
{
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderMessage
    {
        [JsonProperty("user")]
        public FinderUser? User { get; set; }

        [JsonProperty(PropertyName = "header")]
        public FinderHeader? Header { get; set; }

        /// <summary>
        /// FinderSender always puts exactly one event in a message; a 413 reply means the service
        /// refused the event count.
        /// </summary>
        [JsonProperty(PropertyName = "events")]
        public ICollection<FinderEvent>? Events { get; set; }
    }
}
