/*
 * Reports installer events as JSON over HTTPS, one event per POST, without blocking the caller.
 * SendEventAsync wraps the event in a message with a user ID and a header. SendMessage posts the
 * message and maps the status code to success, retry or failure, and GetResponseResult reads the
 * body on a 200. The user ID, SMBIOS UUID and header are resolved lazily and kept in static
 * fields, so later sends reuse them. Exceptions thrown while building or sending a message are
 * logged as warnings in SendEventAsync and not rethrown.
 */
using log4net;
using Newtonsoft.Json;
using BelsaRen.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BelsaRen.Finder
{
    /// <summary>
    /// Finder message sender
    /// </summary>
    public static class FinderSender
    {
        // The endpoint to report finder events
        // PATH: /v2/event/json
        private const string RequestUrl = "https://mcs.ctobsnssdk.com/v2/event/json";

        /// <summary>
        /// HTTP method
        /// </summary>
        private const string Method = "POST";

        private const string ContentType = "application/json";

        /// <summary>
        /// With MaxRetryCount 3 an event gets at most four attempts. The wait before retry n is
        /// RetryDelayMilliseconds times n, which gives 1 s, 2 s and 3 s.
        /// </summary>
        private const int MaxRetryCount = 3;
        private const int RetryDelayMilliseconds = 1000;

        // appkey request http header
        private const string AppKeyHeaderName = "X-MCS-AppKey";
        private const string AppKeyHeaderValue = "YOUR_APP_KEY";

        // For getting smBIOS UUID on Windows Platform
        private const string UuidCategory = "Win32_ComputerSystemProduct";
        private const string UuidProperty = "UUID";

        /// <summary>
        /// Returns at once and sends on the thread pool. Every failure is logged as a warning and
        /// swallowed. Only a 429 reply leads to another attempt, at most MaxRetryCount times, each
        /// queued with the same event after a longer wait.
        /// </summary>
        public static void SendEventAsync(FinderEvent finderEvent, int retryCount = 0)
        {
            // Everything runs on a pool thread, including building the user ID and header, so the
            // WMI, DNS and registry lookups do not block the caller.
            Task.Run(() =>
            {
                try
                {
                    if (!SendMessage(new FinderMessage
                    {
                        User = new FinderUser(GetUserUniqueId()),
                        Header = GetHeader(),
                        Events = new List<FinderEvent>(1) { finderEvent }
                    }, out var needRetry))
                    {
                        // Only a 429 sets needRetry. A 200 whose body is not "success", or a 400,
                        // 413 or 503, returns false without a retry. When retryCount is 3 this
                        // check fails, so the fourth attempt is the last.
                        if (needRetry && retryCount < MaxRetryCount) // retry
                        {
                            // The delay is not awaited. This task ends at once, and the
                            // continuation queues a fresh send with the count raised by one.
                            Task.Delay(RetryDelayMilliseconds * (retryCount + 1)).ContinueWith(_ => SendEventAsync(finderEvent, retryCount + 1));
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn($"Failed to send finder message. [{finderEvent?.EventName}]", e);
                }
            });
        }

        private static bool SendMessage(FinderMessage message, out bool needRetry)
        {
#pragma warning disable SYSLIB0014
            // Set first so that every path reports no retry unless the 429 case changes it.
            needRetry = false;

            var request = WebRequest.Create(RequestUrl) as HttpWebRequest;
            if (request == null)
                throw new InvalidOperationException($"WebRequest create from {RequestUrl} is not HttpWebRequest");

            HttpWebResponse response;
            var messageJson = JsonConvert.SerializeObject(message);
            try
            {
                request.Method = Method;
                request.ContentType = ContentType;
                request.Headers.Add(AppKeyHeaderName, AppKeyHeaderValue);
                using (var stream = request.GetRequestStream())
                {
                    using (var streamWriter = new StreamWriter(stream))
                    {
                        streamWriter.Write(messageJson);
                    }

                    // The writer is disposed before GetResponse, so the whole JSON body is flushed
                    // and the request stream closed before the reply is read.
                    response = request.GetResponse() as HttpWebResponse;
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException for error statuses such as 400 or 429. When
                // the exception carries an HTTP response, that response is classified by the
                // switch like a normal one. Failures with no response, such as DNS or connection
                // errors, are rethrown.
                if (ex.Response is HttpWebResponse webResponse)
                {
                    response = webResponse;
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                throw new Exception("Get finder HttpWebResponse failed");
            }

            // The status is taken as an int for the switch. The using then disposes the response
            // after whichever case returns or throws.
            int statusCode = (int)response.StatusCode;
            using (response)
            switch (statusCode)
            {
                case 200: // OK
                    Log.Info($"Finder request succeed. {Environment.NewLine} Request Json : {messageJson}");
                    // The body is read here while the response is still open inside the using.
                    return GetResponseResult(response);

                case 400: // Bad http request
                    Log.Info($"Finder request malformed. {Environment.NewLine} Request Json : {messageJson}");
                    return false;

                case 413: // Too many events
                    Log.Info($"Too many finder events {message.Events.Count}");
                    return false;

                case 429: // Too many requests
                    needRetry = true;
                    Log.Info("Too many finder requests");
                    return false;

                case 503:
                    Log.Info("Finder sever error");
                    return false;

                // Any other code, e.g. 401 or 500, throws. SendEventAsync logs it as a warning,
                // with no retry.
                default:
                    throw new Exception($"Unknown finder response code : {statusCode}");
            }
#pragma warning restore SYSLIB0014
        }

        private static bool GetResponseResult(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                // An empty body deserializes to null, and a missing message does the same, so the
                // ?? fallback gives false. A body that is not valid JSON throws instead.
                return JsonConvert.DeserializeObject<FinderResponse>(reader.ReadToEnd())
                    ?.Message?.Equals("success", StringComparison.OrdinalIgnoreCase) ?? false;
            }
        }

        private static FinderHeader GetHeader()
        {
            // Built once on first use, so the app version and client IP are captured at that
            // moment and reused for all later messages.
            if (_header == null)
                _header = new FinderHeader(Common.Config.AppVersion, GetIpAddress());

            return _header;
        }

        private static string GetIpAddress()
        {
            try
            {
                // Takes the first IPv4 entry resolved for the local machine name and skips IPv6
                // entries. If there is none, or the lookup throws, the header carries an empty IP.
                foreach (var ipAddress in Dns.GetHostEntry(Environment.MachineName).AddressList)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ipAddress.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to get ip address", e);
            }

            return string.Empty;
        }

        private static string GetUserUniqueId()
        {
            // Only a non-empty value is cached. If every source below yields an empty string, the
            // whole lookup runs again on the next send.
            if (!string.IsNullOrEmpty(_userUniqueId))
            {
                return _userUniqueId;
            }

            // Case 1: If webCampaign is set, use its ID as user unique ID
            var webCampaignId = Common.Config.WebCampaign?.ID;
            if (!string.IsNullOrEmpty(webCampaignId))
            {
                _userUniqueId = webCampaignId;
                return _userUniqueId;
            }

            // Case 2: Otherwise, use the current PC smBIOS UUID
            var smBiosUuid = GetSmBiosUuid();
            if (!string.IsNullOrEmpty(smBiosUuid))
            {
                _userUniqueId = smBiosUuid;
                return smBiosUuid;
            }

            // Case 3: Otherwise, use locally generated GUID if it has been saved in registry
            // or generate and save it to registry if had no one.
            _userUniqueId = GetLocalUserUniqueId();
            return _userUniqueId;
        }

        /// <summary>
        /// Get the SMBIOS UUID
        /// </summary>
        public static string GetSmBiosUuid()
        {
            try
            {
                // An empty cache means either no earlier call or an earlier failure, and both
                // cases query WMI again.
                if (!string.IsNullOrEmpty(_smBiosUuid))
                {
                    return _smBiosUuid;
                }

                using (var searcher = new ManagementClass(UuidCategory))
                using (var collection = searcher.GetInstances())
                {
                    // Takes the first instance whose UUID property is a non-empty string. Each
                    // instance is disposed as the loop leaves it, including the one returned.
                    foreach (ManagementBaseObject o in collection)
                    {
                        using (o)
                        {
                            if (o[UuidProperty] is string uuidStr && !string.IsNullOrEmpty(uuidStr))
                            {
                                _smBiosUuid = uuidStr;
                                return _smBiosUuid;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The empty result sends GetUserUniqueId on to the registry-based GUID.
                Log.Info("Unable to read smBIOS UUID", e);
            }

            return string.Empty;
        }

        private static string GetLocalUserUniqueId()
        {
            try
            {
                var existedGuid = RegistryUtils.GetUserUniqueId();
                if (string.IsNullOrEmpty(existedGuid))
                {
                    // Guid.ToString() gives the 36-character hyphenated form, which is upper-cased
                    // and then saved through RegistryUtils. If saving throws, the catch returns an
                    // empty string rather than the unsaved GUID.
                    existedGuid = Guid.NewGuid().ToString().ToUpper();
                    RegistryUtils.SetUserUniqueId(existedGuid);
                }

                return existedGuid;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to GetLocalUserUniqueId", e);
            }

            return string.Empty;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(FinderSender));

        // Cached PC smBIOS UUID
        private static string _smBiosUuid = string.Empty;

        // Cached UserUniqueId
        private static string _userUniqueId = string.Empty;

        /// <summary>
        /// Stays null until GetHeader first runs.
        /// </summary>
        private static FinderHeader? _header = null;
    }
}
