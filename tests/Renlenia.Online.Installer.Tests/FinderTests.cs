/*
 * Checks FinderUtils and FinderSender against a ProxyListener that records each HTTP request and
 * answers with queued status and body pairs. It verifies the event names and params that are sent,
 * how SendMessage reads each status, and how often a 429 is resent. SendMessage is private and is
 * called by reflection.
 */
using BelsaRen.Finder;
using Newtonsoft.Json.Linq;
using Renlenia.Online.Installer.Finder;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Renlenia.Online.Installer.Tests
{
    public class FinderTests
    {
        /// <summary>
        /// The body holds an events array whose params field is itself a JSON string; it is parsed
        /// and the event name added under "event", so one comparison checks both.
        /// </summary>
        private static JObject SentParams(ProxyListener listener, int index = 0)
        {
            var ev = JObject.Parse(listener.Requests[index].Body)["events"][0];
            var param = JObject.Parse((string)ev["params"]);
            param.Add("event", ev["event"]);
            return param;
        }

        [Fact]
        public void FinderUtilsSendsInstallAndDownloadEvents()
        {
            using (var listener = new ProxyListener())
            {
                FinderUtils.SendInstallSuccessEventAsync(12.4, 3.6);
                FinderUtils.SendInstallCancelEventAsync(7.5, 0.0);
                FinderUtils.SendInstallFailEventAsync(1.2, 2.5, "exit 1603");
                FinderUtils.SendDownloadFailedEventAsync("ConnectFailure");

                // The request line carries the absolute URL, the form a client uses when sending
                // through an HTTP proxy.
                Assert.Equal("POST http://mcs.snssdk.com/v2/event/json HTTP/1.1", listener.Requests[0].RequestLine);
                var device = FinderSender.GetSmBiosUuid();
                // Times are rounded half to even: 12.4 gives 12, 3.6 gives 4, 7.5 gives 8 and 2.5
                // gives 2.
                Assert.Equal(JObject.Parse("{download_time:12.0,install_time:4.0,device_unique_id:'" + device + "',event:'pc_install_success'}"), SentParams(listener, 0), JToken.EqualityComparer);
                Assert.Equal(JObject.Parse("{download_time:8.0,install_time:0.0,device_unique_id:'" + device + "',event:'pc_install_cancel'}"), SentParams(listener, 1), JToken.EqualityComparer);
                Assert.Equal(JObject.Parse("{download_time:1.0,install_time:2.0,fail_info:'exit 1603',device_unique_id:'" + device + "',event:'pc_install_fail'}"), SentParams(listener, 2), JToken.EqualityComparer);
                Assert.Equal(JObject.Parse("{fail_info:'ConnectFailure',device_unique_id:'" + device + "',event:'pc_download_fail'}"), SentParams(listener, 3), JToken.EqualityComparer);
            }
        }

        /// <summary>
        /// Only a 200 with message Success counts as sent; other 200 bodies and 400, 413 and 503
        /// fail without the retry flag, and 429 fails with it set.
        /// </summary>
        [Theory]
        [InlineData(200, "{\"message\":\"Success\",\"sc\":1}", true, false)]
        [InlineData(200, "{\"message\":\"failed\"}", false, false)]
        [InlineData(200, "{}", false, false)]
        [InlineData(400, "", false, false)]
        [InlineData(413, "", false, false)]
        [InlineData(429, "", false, true)]
        [InlineData(503, "", false, false)]
        public void SenderReadsEachStatus(int status, string body, bool success, bool retry)
        {
            using (new ProxyListener((status, body)))
            {
                // Reflection writes the flag SendMessage returns through its second parameter back
                // into this slot.
                var args = new object[] { NewMessage("pc_install_start"), null };
                Assert.Equal(success, SendMessage(args));
                Assert.Equal(retry, args[1]);
            }
        }

        [Fact]
        public void SenderThrowsOnOtherStatusAndResendsOnlyAfter429()
        {
            using (new ProxyListener((500, "")))
            {
                // Any other status throws; reflection wraps the exception, and its message names
                // the status.
                var ex = Assert.Throws<TargetInvocationException>(() => SendMessage(new object[] { NewMessage("x"), null }));
                Assert.Contains("500", ex.InnerException.Message);
            }

            // 429 is sent again three times, after a wait, and then given up.
            using (var listener = new ProxyListener((429, ""), (429, ""), (429, ""), (429, ""), (429, "")))
            {
                // The test expects one request as SendEventAsync returns, four within 15 seconds
                // and still four 1.5 seconds later, so the fifth queued answer goes unused.
                FinderSender.SendEventAsync(new FinderEvent { EventName = "pc_install_start" });
                Assert.Single(listener.Requests);
                Assert.True(SpinWait.SpinUntil(() => listener.Requests.Count == 4, 15000));
                Thread.Sleep(1500);
                Assert.Equal(4, listener.Requests.Count);
            }
        }

        private static FinderMessage NewMessage(string name)
        {
            return new FinderMessage { Events = new List<FinderEvent> { new FinderEvent { EventName = name } } };
        }

        private static bool SendMessage(object[] args)
        {
            return (bool)typeof(FinderSender).GetMethod("SendMessage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
    }
}
