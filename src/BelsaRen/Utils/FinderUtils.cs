/*
 * Builds named analytics events for install and download outcomes and hands each one to
 * FinderSender.SendEventAsync. Each public method packs its own parameters, such as durations
 * rounded to whole numbers and failure text, into a JObject. BuildFinderEvent then adds the device
 * id and any web campaign fields, stamps the current time, and serializes the parameters to a JSON
 * string. The only outside state read is Config.WebCampaign, checked each time an event is built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelsaRen.Common;
using BelsaRen.Finder;
using System;

namespace BelsaRen.Utils
{
    public static class FinderUtils
    {
        private const string DownloadTimeParamName = "download_time";

        private const string InstallTimeParamName = "install_time";

        private const string FailInfoParamName = "fail_info";

        private const string DeviceUniqueIdParamName = "device_unique_id";

        private const string InstallStartEventName = "pc_install_start";
        private const string InstallSuccessEventName = "pc_install_success";
        private const string InstallCancelEventName = "pc_install_cancel";
        private const string InstallFailEventName = "pc_install_fail";

        private const string DownloadFailedEventName = "pc_download_fail";

        public static void SendInstallStartEventAsync()
        {
            // A start event has no parameters of its own; BuildFinderEvent replaces the null with
            // an empty object, so the event still carries the device id and campaign fields.
            FinderSender.SendEventAsync(BuildFinderEvent(InstallStartEventName, null));
        }

        public static void SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            // Math.Round uses round-half-to-even by default, so 2.5 is sent as 2 and 3.5 as 4; the
            // values are still doubles in the JSON.
            var paramsJobj = new JObject
            {
                { DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)) }
            };

            FinderSender.SendEventAsync(BuildFinderEvent(InstallSuccessEventName, paramsJobj));
        }

        public static void SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            var paramsJobj = new JObject
            {
                { DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)) }
            };

            FinderSender.SendEventAsync(BuildFinderEvent(InstallCancelEventName, paramsJobj));
        }

        public static void SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string failInfo)
        {
            var paramsJobj = new JObject
            {
                { DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)) },
                { FailInfoParamName, JToken.FromObject(failInfo) }
            };

            FinderSender.SendEventAsync(BuildFinderEvent(InstallFailEventName, paramsJobj));
        }

        public static void SendDownloadFailedEventAsync(string failInfo)
        {
            var paramsJobj = new JObject
            {
                { FailInfoParamName, JToken.FromObject(failInfo) }
            };

            FinderSender.SendEventAsync(BuildFinderEvent(DownloadFailedEventName, paramsJobj));
        }

        private static FinderEvent BuildFinderEvent(string eventName, JObject paramsJobj)
        {
            if (paramsJobj == null)
            {
                paramsJobj = new JObject();
            }

            // JObject.Add throws if the name is already present, so callers must not put
            // device_unique_id in their own parameters.
            paramsJobj.Add(DeviceUniqueIdParamName, FinderSender.GetSmBiosUuid());

            if (Config.WebCampaign != null)
            {
                // The campaign object's serializable properties become fields, and Merge with
                // default settings replaces same-named fields and skips null values, so a campaign
                // field named like an existing parameter overwrites it.
                var webCampaignObj = JObject.FromObject(Config.WebCampaign);
                paramsJobj.Merge(webCampaignObj);
            }

            // Params holds the serialized JSON text rather than an object, for example
            // {"download_time":12.0,"install_time":3.0,"device_unique_id":...}.
            var finderEvent = new FinderEvent
            {
                EventName = eventName,
                TimeStamp = GetCurrentUnixTimeStamp(),
                Params = JsonConvert.SerializeObject(paramsJobj)
            };

            return finderEvent;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC; the cast drops any fraction, so 1.5 seconds
        /// past the epoch gives 1500.
        /// </summary>
        private static long GetCurrentUnixTimeStamp()
        {
            // UTC time
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
