// Stand-in for SharpRaven's RavenClient (the package is not served here): posts an event to the
// store endpoint of a Sentry DSN.
using Newtonsoft.Json;
using SharpRaven.Data;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly string _dsn;

        public RavenClient(string dsn)
        {
            _dsn = dsn;
        }

        /// <summary>
        /// Sends the event to &lt;scheme&gt;://&lt;host&gt;/api/&lt;project&gt;/store/ and returns its id, or
        /// null when anything fails.
        /// </summary>
        public string Capture(SentryEvent @event)
        {
            try
            {
                var dsn = new Uri(_dsn);
                var key = dsn.UserInfo.Split(':')[0];
                var project = dsn.AbsolutePath.Trim('/');
                var request = (HttpWebRequest)WebRequest.Create($"{dsn.Scheme}://{dsn.Authority}/api/{project}/store/");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("X-Sentry-Auth", $"Sentry sentry_version=7, sentry_client=sharpraven-stub/1.0, sentry_key={key}");

                // Only id, timestamp, level, logger, platform and message are sent; SharpRaven's
                // client also sends data such as exceptions, tags and extra values, which this
                // stub's event cannot carry.
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                {
                    event_id = @event.EventId,
                    timestamp = @event.TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"),
                    level = @event.Level,
                    logger = @event.Logger,
                    platform = "csharp",
                    message = @event.Message.Message
                }));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var id = JsonConvert.DeserializeAnonymousType(reader.ReadToEnd(), new { id = "" })?.id;
                    return string.IsNullOrEmpty(id) ? null : id;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
