/*
 * End-to-end tests that show a real InstallerForm, pump its message loop until a status or button
 * appears, and then check the form, files on disk and the records kept by a StandInServer. Each
 * test starts a server first, which sets the process-wide default proxy, and may trust its
 * certificate or serve a private CDN copy from CopyCdn so files can be removed or replaced. Modal
 * dialogs are answered by AnswerDialog before the call that opens them, and private state is read
 * through FormDriver.Field.
 */
using BelsaRen.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Renlenia.Online.Installer.Tests.FormDriver;

namespace Renlenia.Online.Installer.Tests
{
    /// <summary>
    /// The WinForms installer run end to end against the stand-ins (scripts/test.sh prepares them).
    /// </summary>
    public class StandInTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each one; the exit code
        /// variable is cleared because ShowUntilInstallFailed sets it process-wide and a leftover
        /// value would fail later installs.
        /// </summary>
        public StandInTests()
        {
            FormDriver.ConfigureLogging();
            Environment.SetEnvironmentVariable("CLIENT_INSTALLER_EXIT_CODE", null);
        }

        private static Label Status(Form form) => Control<Label>(form, "lblStatus");

        private static Button Action(Form form) => Control<Button>(form, "btnAction");

        /// <summary>
        /// The status handler is added before Show so the earliest texts are caught too; with a
        /// null list it records nothing. The caller owns and must dispose the returned form.
        /// </summary>
        private static InstallerForm ShowUntil(Func<InstallerForm, bool> done, List<string> seen = null)
        {
            var form = new InstallerForm();
            Status(form).TextChanged += (s, e) => seen?.Add(Status(form).Text);
            form.Show();
            PumpUntil(() => done(form), 60000);
            return form;
        }

        private static bool Shows(Form form, string action) => Action(form).Visible && Action(form).Text == action;

        private static void Click(Form dialog, string button) => dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();

        private static bool Installed(Form form) => Shows(form, Localization.LaunchButtonText);

        [Fact]
        public void FullInstallDownloadsVerifiesInstallsAndReports()
        {
            using (var server = new StandInServer().Trusted())
            {
                var seen = new List<string>();
                using (var form = ShowUntil(Installed, seen))
                {
                    Assert.Equal(Localization.InstallSuccess, Status(form).Text);
                    // Some progress text must match this format, for example "downloaded: 42%
                    // speed: 1.5 MB/s", with two spaces before "speed" and a comma also allowed in
                    // the number.
                    Assert.Contains(seen, s => Regex.IsMatch(s, @"^Downloading Renlenia client\.\.\. downloaded: \d+%  speed: [\d.,]+ [KM]?B/s$"));
                    Assert.Contains(Localization.VerifyingDownloadedFileText, seen);
                    var cef = (string)Field(form, "_targetCefFile");
                    // The downloaded file must equal the CDN's .7z of the same base name in size:
                    // a target named X.exe is compared with static/exe/installer/X.7z.
                    Assert.Equal(new FileInfo(Path.Combine(server.Cdn, "static/exe/installer", Path.GetFileNameWithoutExtension(cef) + ".7z")).Length, new FileInfo(cef).Length);
                    Assert.Contains("Installation completed successfully", File.ReadAllText(Config.InstallErrorLogFile));
                }
                // Checked after the form is disposed; params is JSON inside a string, so its
                // quotes appear escaped in the record, and both times must be whole numbers
                // written with .0.
                Assert.Matches("\"event\": \"pc_install_success\", \"params\": \"{\\\\\"download_time\\\\\":\\d+\\.0,\\\\\"install_time\\\\\":\\d+\\.0", server.Record("events.log"));
                Assert.Contains("GET /static/exe/installer/RenleniaWindowsWinform_Full.exe", server.Record("requests.log"));
            }
        }

        [Fact]
        public void UntrustedHttpsFallsBackToHttp()
        {
            // Without Trusted the server's TLS certificate is not accepted, so the test expects a
            // CONNECT to port 443 followed by a plain http GET of the same installer.
            using (var server = new StandInServer())
            using (ShowUntil(Installed))
            {
                var requests = server.Record("requests.log");
                Assert.Contains("CONNECT pkg-cdn.example:443", requests);
                Assert.Contains("GET http://pkg-cdn.example/static/exe/installer/RenleniaWindowsWinform_Full.exe", requests);
            }
        }

        /// <summary>
        /// Copies only the installer folder of the shared CDN into a new random temp folder and
        /// returns that root; dir receives the installer folder, so a test can delete or replace
        /// files without touching the shared copy.
        /// </summary>
        private static string CopyCdn(out string dir)
        {
            var cdn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            dir = Path.Combine(cdn, "static", "exe", "installer");
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("STAND_IN_CDN"), "static", "exe", "installer")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return cdn;
        }

        [Fact]
        public void FailedCefDownloadIsReportedAndTheInstallGoesOn()
        {
            var cdn = CopyCdn(out var dir);
            // With every cef-* file gone the cef download fails; the failure must be reported and
            // the main install must still succeed.
            foreach (var cef in Directory.GetFiles(dir, "cef-*")) File.Delete(cef);
            using (var server = new StandInServer(cdn).Trusted())
            using (ShowUntil(Installed))
            {
                Assert.Contains("\"event\": \"pc_download_fail\"", server.Record("events.log"));
                Assert.Contains("\"event\": \"pc_install_success\"", server.Record("events.log"));
            }
        }

        /// <summary>
        /// Both cases sign the installer with a fresh self-signed code-signing certificate; the
        /// first leaves it untrusted, the second adds it to the current user's root store under
        /// another subject name, and both must end on the retry button with a signature error.
        /// </summary>
        [Theory]
        [InlineData("Example Signing Company", false)]
        [InlineData("Other Signing Company", true)]
        public void InvalidSignatureIsRefused(string signer, bool trustSigner)
        {
            var cdn = CopyCdn(out var dir);
            var key = Path.Combine(cdn, "signer.key");
            var cert = Path.Combine(cdn, "signer.pem");
            StandInServer.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -keyout \"{key}\" -out \"{cert}\" -subj \"/O=Example/CN={signer}\" -addext extendedKeyUsage=codeSigning");
            var target = Path.Combine(dir, "RenleniaWindowsWinform_Full.exe");
            File.Delete(target);
            StandInServer.Run("osslsigncode", $"sign -certs \"{cert}\" -key \"{key}\" -in \"{Path.Combine(InstallerFormTests.RepoRoot, "stubs/installer/bin/Debug/net48/ClientInstaller.exe")}\" -out \"{target}\"");
            if (trustSigner)
            {
                var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(cert));
                store.Close();
            }

            using (var server = new StandInServer(cdn).Trusted())
            using (var form = ShowUntil(form => Shows(form, Localization.RetryButtonText)))
            {
                Assert.Equal(Localization.SignatureNotValid, Status(form).Text);
                Assert.Contains("\"event\": \"pc_install_fail\"", server.Record("events.log"));
                Assert.Contains("The downloaded file does not have a valid signature.", server.Record("events.log"));
            }
        }

        /// <summary>
        /// Sets the exit code that the failed-install tests then expect in the reports, and waits
        /// for the pack-logs button, which marks a failed install.
        /// </summary>
        private static InstallerForm ShowUntilInstallFailed()
        {
            Environment.SetEnvironmentVariable("CLIENT_INSTALLER_EXIT_CODE", "2");
            return ShowUntil(form => Shows(form, Localization.PackLogsButtonText));
        }

        [Fact]
        public void FailedInstallReportsAndUploadsItsLog()
        {
            using (var server = new StandInServer().Trusted())
            using (var form = ShowUntilInstallFailed())
            {
                Assert.Equal(string.Format(Localization.InstallFailed, Localization.ContactService), Status(form).Text);
                Assert.Contains("non-success exit code: 2", server.Record("events.log"));
                // The upload ends after the button appears, so this pumps until the record shows
                // it instead of reading it once.
                PumpUntil(() => server.Record("sentry.log").Contains("Error 2. Installation failed."));
                Assert.Contains("Unable to install", server.Record("sentry.log"));
            }
        }

        [Fact]
        public void ClosingWhileDownloadingAsksToCancel()
        {
            // A nonzero rate is passed to the server, and the wait needs a percentage in the
            // status while _isDownloadingCef is false, so the close below meets the main download.
            using (var server = new StandInServer(rate: 300).Trusted())
            using (var form = ShowUntil(f => Status(f).Text.Contains("%") && !(bool)Field(f, "_isDownloadingCef")))
            {
                // Registered before Close because the confirmation is modal: Close does not return
                // until the queued click runs inside the dialog's own message loop.
                StandInServer.AnswerDialog(dialog => Click(dialog, "Cancel"));
                form.Close();
                var downloading = Status(form).Text;
                // After Cancel the status keeps changing, the download goes on and no cancel event
                // is sent.
                PumpUntil(() => Status(form).Text != downloading);
                Assert.True((bool)Field(form, "_isDownloading"));
                Assert.DoesNotContain("pc_install_cancel", server.Record("events.log"));

                StandInServer.AnswerDialog(dialog => Click(dialog, "OK"));
                form.Close();
                PumpUntil(() => form.IsDisposed);
                Assert.Contains("\"event\": \"pc_install_cancel\"", server.Record("events.log"));
                Assert.Contains("User canceled the download.", File.ReadAllText(Config.InstallerLogFile));
            }
        }

        [Fact]
        public void PackLogsZipsTheLogsFolderAndShowsIt()
        {
            var zip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
            var record = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // EXPLORER_RECORD names a file the test then waits for; it must hold the chosen zip
            // path.
            Environment.SetEnvironmentVariable("EXPLORER_RECORD", record);
            using (new StandInServer().Trusted())
            using (var form = ShowUntilInstallFailed())
            {
                StandInServer.AnswerDialog(dialog =>
                {
                    // The file name box starts with the default Renlenia_Install_Logs_ name and is
                    // replaced by a random temp path before Save.
                    dialog.Controls.OfType<ComboBox>().Single(box => box.Text.StartsWith("Renlenia_Install_Logs_")).Text = zip;
                    Click(dialog, "Save");
                });
                Action(form).PerformClick();
                PumpUntil(() => File.Exists(record));
                Assert.Equal(zip, File.ReadAllText(record).Trim());
                var entries = new ZipFile(zip).Cast<ZipEntry>().Select(e => e.Name).ToList();
                Assert.Contains("installer.log", entries);
            }
        }

        [Fact]
        public void LaunchHandsTheLinkToTheShellAndCloses()
        {
            using (new StandInServer().Trusted())
            using (var form = ShowUntil(Installed))
            {
                // PerformClick runs the handler synchronously, so the form is already disposed on
                // return; the log must still show the failed client start.
                Action(form).PerformClick();
                Assert.True(form.IsDisposed);
                Assert.Contains("ERROR Renlenia.Online.Installer.InstallerForm - Failed to launch RenleniaClient", File.ReadAllText(Config.InstallerLogFile));
            }
        }
    }
}
