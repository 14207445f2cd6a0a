/*
 * Starts server.py as a child process over a CDN folder with its own temp records folder, waits
 * for the port it writes there, and routes every WebRequest through it by setting the process-wide
 * default proxy. Tests read records back as text, and disposing kills the process and moves the
 * proxy to a closed port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Renlenia.Online.Installer.Tests
{
    /// <summary>
    /// Runs stubs/servers/server.py over a CDN folder and points the proxy setting at it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;

        public StandInServer(string cdn = null, int rate = 0)
        {
            Records = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Cdn = cdn ?? Environment.GetEnvironmentVariable("STAND_IN_CDN");
            _process = Process.Start(new ProcessStartInfo("python3", $"stubs/servers/server.py --cdn \"{Cdn}\" --records \"{Records}\" --rate {rate}")
            {
                WorkingDirectory = InstallerFormTests.RepoRoot,
                UseShellExecute = false
            });
            var portFile = Path.Combine(Records, "port");
            while (!File.Exists(portFile) || File.ReadAllText(portFile).Length == 0) Thread.Sleep(50);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + File.ReadAllText(portFile));
        }

        public string Cdn { get; }

        public string Records { get; }

        /// <summary>
        /// Trusts the server's TLS certificate in this run's HOME, as the start command does.
        /// </summary>
        public StandInServer Trusted()
        {
            Run("cert-sync", $"--user \"{Path.Combine(Records, "tls.pem")}\"");
            return this;
        }

        public string Record(string name)
        {
            var file = Path.Combine(Records, name);
            // A record not written yet reads as empty, so Contains checks fail instead of
            // throwing.
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public void Dispose()
        {
            _process.Kill();
            ProxyListener.UseClosedPort();
        }

        /// <summary>
        /// Both output streams are read to the end before waiting; any nonzero exit code fails the
        /// calling test.
        /// </summary>
        public static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Answers the next modal dialog of the form's thread: the action gets the dialog's form.
        /// </summary>
        public static void AnswerDialog(Action<Form> answer)
        {
            // Polls on a separate thread because the calling thread sits inside the dialog's modal
            // loop; BeginInvoke then runs the answer on the dialog's own thread.
            new Thread(() =>
            {
                Form dialog = null;
                while (dialog == null)
                {
                    Thread.Sleep(200);
                    dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                }
                dialog.BeginInvoke(answer, dialog);
            }) { IsBackground = true }.Start();
        }
    }
}
