/*
 * Builds the device and app header sent with each reported message. Json.NET writes only the
 * attributed properties, under the snake_case names given. Package, OS name, device model and
 * traffic type are fixed strings, and the OS version is read when an instance is constructed. The
 * app version and client IP come from the constructor.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace BelsaRen.Finder
{
    /// <summary>
    /// (internal) Finder Data header
    /// </summary>
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderHeader
    {
        [JsonProperty("app_version")]
        public string? AppVersion { get; set; }

        [JsonProperty("app_package")]
        public string AppPackage { get; } = "belsaren";

        [JsonProperty("os_name")]
        public string OsName
        {
            get { return "Windows"; }
        }

        [JsonProperty("os_version")]
        public string OsVersion { get; } = Environment.OSVersion.VersionString;

        [JsonProperty("device_model")]
        public string DeviceModel { get; } = "Windows";  // PC

        [JsonProperty("client_ip")]
        public string? ClientIp { get; set; }

        [JsonProperty("traffic_type")]
        public string TrafficType { get; } = "install";

        public FinderHeader(string appVersion, string clientIp)
        {
            AppVersion = appVersion;
            ClientIp = clientIp;
        }
    }
}
