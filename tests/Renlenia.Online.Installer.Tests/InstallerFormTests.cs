/*
 * Drives InstallerForm through the FormDriver helpers. It checks the start screen, the retry path
 * after a failed download, which download URL the registry values lead to, the signer common-name
 * check, the code-signing CA install, the start log line, and reading error detail from an
 * MSI-style log. Several tests change machine-wide registry values and the current user's Root
 * certificate store.
 */
using BelsaRen.Common;
using BelsaRen.Utils;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Xunit;
using static Renlenia.Online.Installer.Tests.FormDriver;

namespace Renlenia.Online.Installer.Tests
{
    public class InstallerFormTests
    {
        private const string SystemEnvironmentKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        private const string NetfxKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every one.
        /// </summary>
        public InstallerFormTests()
        {
            ProxyListener.UseClosedPort();
        }

        [Fact]
        public void StartShowsTitleDownloadsAndRetriesAfterFailure()
        {
            ConfigureLogging();
            var logStart = new FileInfo(Config.InstallerLogFile).Length;
            using (var form = new InstallerForm())
            {
                var status = Control<Label>(form, "lblStatus");
                var button = Control<Button>(form, "btnAction");
                Assert.Equal(Localization.DialogTitleText, form.Text);
                Assert.Equal(Localization.PreparingToDownload, status.Text);

                form.Show();
                // The pump runs until the download started by Show has failed and turned the
                // button into Retry.
                PumpUntil(() => button.Visible && button.Text == Localization.RetryButtonText);
                Assert.Equal(string.Format(Localization.DownloadFailed, Localization.NetWorkDisconnected), status.Text);
                Assert.Equal(ActionType.RetryDownload, button.Tag);

                button.PerformClick();
                Assert.False(button.Visible);
                // The click hides the button and sets _isDownloading before it returns; the second
                // attempt then fails the same way.
                Assert.True((bool)Field(form, "_isDownloading"));
                PumpUntil(() => button.Visible && button.Text == Localization.RetryButtonText);
            }
            // Each attempt's failure is handled once.
            var log = File.ReadAllText(Config.InstallerLogFile).Substring((int)logStart);
            // Splitting on the message gives one piece more than it has matches, so 3 pieces mean
            // 2 failures, one per attempt.
            Assert.Equal(2, log.Split(new[] { "Downloading installer package failed" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void DownloadLinkFollowsWindowsNetfxAndArchitecture()
        {
            Registry.SetValue(SystemEnvironmentKey, "PROCESSOR_ARCHITECTURE", "AMD64");
            // 394254 is below 394802, the lowest 4.6.2 Release, so the WinForms link is expected;
            // an int given to SetValue is stored as a DWORD, which the Release check reads as an
            // int.
            Registry.SetValue(NetfxKey, "Release", 394254);
            using (var form = new InstallerForm())
            {
                // The form exists before the values change, so GetDownloadUrl must read them on
                // each call.
                Assert.Equal(Config.WinFormsClientDownloadLink, Call(form, "GetDownloadUrl"));

                Registry.SetValue(NetfxKey, "Release", 394802);
                Assert.Equal(Config.WpfClientDownloadLink, Call(form, "GetDownloadUrl"));

                Registry.SetValue(SystemEnvironmentKey, "PROCESSOR_ARCHITECTURE", "ARM64");
                Assert.Equal(Config.WpfClientDownloadLink_ARM64, Call(form, "GetDownloadUrl"));

                form.Show();
                // The CEF link follows the bitness of the OS, not PROCESSOR_ARCHITECTURE.
                var cefLink = Environment.Is64BitOperatingSystem ? Config.Cefx64DownloadLink : Config.Cefx86DownloadLink;
                Assert.Equal(cefLink, Field(form, "_cefDownloadUrl"));
                PumpUntil(() => !(bool)Field(form, "_isDownloading"));
            }
            // Puts the shared values back to AMD64 and a Release of 0, which reads as older than
            // 4.6.2.
            Registry.SetValue(SystemEnvironmentKey, "PROCESSOR_ARCHITECTURE", "AMD64");
            Registry.SetValue(NetfxKey, "Release", 0);
        }

        [Theory]
        [InlineData("CN=Example Signing Company, O=Example Signing Company, C=US", true)]
        [InlineData("C=US, O=Example Signing Company, CN=Example Signing Company", true)]
        [InlineData("C=US, O=Example Signing Company, CN=Other Signing Company", false)]
        [InlineData("O=Example Signing Company", false)]
        public void SignerCommonNameMustBeTheConfiguredOne(string subject, bool matches)
        {
            using (var form = new InstallerForm())
            {
                // The common name must equal the configured one wherever it sits in the subject;
                // another CN, or none, fails.
                Assert.Equal(matches, Call(form, "VerifyCertCommonName", subject));
            }
        }

        [Fact]
        public void CodeSigningCAIsInstalledOnce()
        {
            var ca = new X509Certificate2(Path.Combine(RepoRoot, "src", "BelsaRen", "Resources", "CodeSigningCA.cer"));
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(ca);

            CertUtils.CheckAndInstallCodeSigningCA();
            CertUtils.CheckAndInstallCodeSigningCA();

            store.Close();
            store.Open(OpenFlags.ReadOnly);
            // Reopened read-only for a fresh view; one match by thumbprint shows the second call
            // found the CA and added nothing.
            Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, ca.Thumbprint, false));
            store.Close();
        }

        [Fact]
        public void StartLogFileGetsTheFormsInfoLines()
        {
            ConfigureLogging();
            using (new InstallerForm())
            {
            }

            // Just creating and disposing the form writes the start line at INFO to the installer
            // log, which lies under LogsDir.
            Assert.StartsWith(Config.LogsDir, Config.InstallerLogFile);
            Assert.Contains("INFO  Renlenia.Online.Installer.InstallerForm - Online installer started", File.ReadAllText(Config.InstallerLogFile));
        }

        [Fact]
        public void InstallerErrorDetailDropsIgnoredLines()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "=== Logging started ===", "Error 1722. The custom action failed.", "", "Action ended 12:00:00: INSTALL. Return value 3.", "操作结束 12:00:00" });
            Assert.True(Logger.TryGetInstallerErrorDetail(file, out var detail));
            // Of the five lines only the error line and the blank line are kept, each ending in
            // \n; the banner, the Action ended line and the last line are dropped.
            Assert.Equal("Error 1722. The custom action failed.\n\n", detail);

            File.WriteAllText(file, string.Empty);
            // An empty file, a file of only ignored lines and a missing file all give false,
            // without throwing.
            Assert.False(Logger.TryGetInstallerErrorDetail(file, out _));
            File.WriteAllLines(file, new[] { "=== Verbose logging stopped ===" });
            Assert.False(Logger.TryGetInstallerErrorDetail(file, out _));
            File.Delete(file);
            Assert.False(Logger.TryGetInstallerErrorDetail(file, out _));
        }

        internal static string RepoRoot
        {
            get
            {
                // Climbs from the base directory until a folder holding src\BelsaRen appears; if
                // none does, GetDirectoryName reaches null at the root and Path.Combine throws.
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "src", "BelsaRen"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }
    }
}
