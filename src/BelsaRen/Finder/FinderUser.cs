/*
 * Holds the per-user identifier that is serialized as user_unique_id; only code in this assembly
 * can construct it.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace BelsaRen.Finder
{
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderUser
    {
        [JsonProperty("user_unique_id")]
        public string UserUniqueId { get; }

        internal FinderUser(string uid)
        {
            UserUniqueId = uid;
        }
    }
}
