/*
 * Helpers shared by the installer tests: ProxyListener is a minimal HTTP server that the default
 * proxy points at, and FormDriver shows, pumps and inspects forms. The proxy setting, environment
 * variables and logging setup are process-wide, so the assembly attribute turns off parallel runs
 * and each test owns them in turn.
 */
using BelsaRen.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlenia.Online.Installer.Tests
{
    /// <summary>
    /// A local HTTP endpoint that the code reaches as its proxy: it records each request and
    /// answers with the queued replies, then with 200 success.
    /// </summary>
    public sealed class ProxyListener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Concurrent because the constructor fills it while the serve thread drains it, one reply
        /// per connection.
        /// </summary>
        private readonly ConcurrentQueue<(int Status, string Body)> _replies = new ConcurrentQueue<(int, string)>();

        public ProxyListener(params (int Status, string Body)[] replies)
        {
            foreach (var reply in replies) _replies.Enqueue(reply);
            _listener.Start();
            // Port 0 lets the OS pick a free port, which is read back after Start and set as the
            // default proxy.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public List<(string RequestLine, string Body)> Requests { get; } = new List<(string, string)>();

        private void Serve()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends the loop through the
            // catch below.
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                        var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
                        // Substring(15) skips "Content-Length:", so "Content-Length: 42" gives 42;
                        // with no such header the length is 0 and the body is empty.
                        var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                        var body = new byte[length];
                        // Read may return fewer bytes than asked, so this loops until the whole
                        // body is in.
                        for (int read = 0; read < length;) read += stream.Read(body, read, length - read);
                        lock (Requests) Requests.Add((lines[0], Encoding.UTF8.GetString(body)));

                        (int Status, string Body) reply = _replies.TryDequeue(out var next) ? next : (200, "{\"message\":\"success\",\"sc\":1}");
                        var replyBody = Encoding.UTF8.GetBytes(reply.Body);
                        var replyHead = Encoding.ASCII.GetBytes($"HTTP/1.1 {reply.Status} Status\r\nContent-Type: application/json\r\nContent-Length: {replyBody.Length}\r\nConnection: close\r\n\r\n");
                        stream.Write(replyHead, 0, replyHead.Length);
                        stream.Write(replyBody, 0, replyBody.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            UseClosedPort();
        }

        /// <summary>
        /// Points the proxy setting at a local port that nothing listens on.
        /// </summary>
        public static void UseClosedPort()
        {
            // Binds port 0 to get a free port and releases it at once, so nothing listens there
            // when requests are later sent to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }
    }

    public static class FormDriver
    {
        /// <summary>
        /// Logger setup happens once per process even though every test constructor calls
        /// ConfigureLogging.
        /// </summary>
        private static bool _loggingConfigured;

        /// <summary>
        /// Configures logging once, as the start does.
        /// </summary>
        public static void ConfigureLogging()
        {
            if (_loggingConfigured) return;
            Logger.ConfigureFileAppender(Config.InstallerLogFile, Config.SentryDsn);
            _loggingConfigured = true;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        /// <summary>
        /// Pumps the form's messages until the condition holds; fails after the timeout.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            // The condition is checked before the deadline, so one holding just after time runs
            // out still passes; DoEvents keeps the form's handlers running on this thread.
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out waiting for the form");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Reaches private instance members only; a wrong name gives null and a
            // NullReferenceException.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }
}
