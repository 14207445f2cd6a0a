/*
 * Builds install-funnel analytics events and hands them to FinderSender.SendEventAsync. Each
 * public method fills a JSON parameter object with whole-second durations and/or failure text.
 * BuildFinderEvent then adds the event name, the current Unix time in milliseconds and the device
 * id from FinderSender.GetSmBiosUuid. Finally it serializes the parameters into the event's Params
 * string.
 */
using BelsaRen.Finder;
using Renlenia.Online.Installer.Finder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Renlenia.Online.Installer
{
    public static class FinderUtils
    {
        private const string DownloadTimeParamName = "download_time";
        private const string InstallTimeParamName = "install_time";
        private const string FailInfoParamName = "fail_info";
        private const string DeviceUniqueIdParamName = "device_unique_id";

        private const string InstallSuccessEventName = "pc_install_success";
        private const string InstallCancelEventName = "pc_install_cancel";
        private const string InstallFailEventName = "pc_install_fail";
        private const string DownloadFailedEventName = "pc_download_fail";

        //安装成功事件
        public static void SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            JObject paramsJobj = new JObject();
            // Durations are rounded to whole seconds before being stored, so 12.6 becomes 13.
            // Math.Round uses banker's rounding by default, so 12.5 becomes 12 and 13.5 becomes
            // 14.
            paramsJobj.Add(DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)));
            paramsJobj.Add(InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)));

            FinderSender.SendEventAsync(BuildFinderEvent(InstallSuccessEventName, paramsJobj));
        }

        //安装取消事件
        public static void SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            JObject paramsJobj = new JObject();
            paramsJobj.Add(DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)));
            paramsJobj.Add(InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)));

            FinderSender.SendEventAsync(BuildFinderEvent(InstallCancelEventName, paramsJobj));
        }

        //安装失败事件
        public static void SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string failInfo)
        {
            JObject paramsJobj = new JObject();
            paramsJobj.Add(DownloadTimeParamName, JToken.FromObject(Math.Round(downloadSeconds)));
            paramsJobj.Add(InstallTimeParamName, JToken.FromObject(Math.Round(installSeconds)));
            // The failure text is stored as a string value next to the two rounded durations.
            paramsJobj.Add(FailInfoParamName, JToken.FromObject(failInfo));

            FinderSender.SendEventAsync(BuildFinderEvent(InstallFailEventName, paramsJobj));
        }

        //下载失败事件
        public static void SendDownloadFailedEventAsync(string failInfo)
        {
            JObject paramsJobj = new JObject();
            // A download failure carries only the failure text and the device id, with no timing
            // values.
            paramsJobj.Add(FailInfoParamName, JToken.FromObject(failInfo));

            FinderSender.SendEventAsync(BuildFinderEvent(DownloadFailedEventName, paramsJobj));
        }

        /// <summary>
        /// A null parameter object is replaced with an empty one, so every event carries at least
        /// the device id. Because the device id key is added here, a caller that had already added
        /// the same key would make JObject.Add throw on the duplicate name.
        /// </summary>
        private static FinderEvent BuildFinderEvent(string eventName, JObject paramsJobj)
        {
            FinderEvent ev = new FinderEvent
            {
                EventName = eventName,
                TimeStamp = GetCurrentUnixTimeStamp()
            };

            if (paramsJobj == null)
            {
                paramsJobj = new JObject();
            }
            paramsJobj.Add(DeviceUniqueIdParamName, FinderSender.GetSmBiosUuid());

            // Params holds the parameters as a JSON text string, not a nested object. An example
            // is {"download_time":13.0,"install_time":40.0,"device_unique_id":"…"}, since the
            // rounded values are doubles.
            ev.Params = JsonConvert.SerializeObject(paramsJobj);
            return ev;
        }

        private static long GetCurrentUnixTimeStamp()
        {
            // Gives milliseconds since the Unix epoch in UTC, with the fraction truncated by the
            // cast. For example, 1.5 seconds after the epoch gives 1500.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
