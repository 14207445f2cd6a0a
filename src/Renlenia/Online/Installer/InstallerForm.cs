/*
 * Runs the online installer window. On load it picks a client package URL and a cef archive URL,
 * then starts both downloads at once, and only the client download drives the progress bar. When
 * the client download finishes, a BackgroundWorker checks the file's embedded signature and signer
 * name. If the check passes, a thread-pool thread runs Install, which waits on _manualResetEvent
 * until the cef download has finished or failed, then runs the installer silently. A certificate
 * trust failure on either download restarts it over plain http. The single action button's Tag
 * decides whether a click retries, launches the client or zips the logs, and analytics events mark
 * each success, cancel and failure.
 */
using BelsaRen.Common;
using BelsaRen.Utils;
using log4net;
using ICSharpCode.SharpZipLib.Zip;
using SharpRaven;
using SharpRaven.Data;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace Renlenia.Online.Installer
{
    public class InstallerForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InstallerForm));

        /// <summary>
        /// Two separate clients let the client package and the cef archive download at the same
        /// time, each with its own completion handler.
        /// </summary>
        private readonly InstallerWebClient _webClient = new InstallerWebClient();
        private readonly InstallerWebClient _cefWebClient = new InstallerWebClient();

        private readonly string _targetFile;

        private readonly BackgroundWorker _bgSigVerifier;
        /// <summary>
        /// Starts unset. DownloadCef resets it for each attempt, and DownloadCefFileCompleted sets
        /// it when the cef download succeeds or fails with a non-trust error. Install blocks on it
        /// before launching the installer.
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

        private string _downloadUrl;
        private bool _isDownloading;

        /// <summary>
        /// The default value means no progress event has arrived yet for the current attempt.
        /// StartDownload resets it, so the speed shown is measured per attempt.
        /// </summary>
        private DateTime _startedAt;

        private readonly string _targetCefFile;

        private string _cefDownloadUrl;
        /// <summary>
        /// Guards DownloadCef against starting a second cef download while one is still running,
        /// for example when the user retries the client download. FormClosing also reads it to
        /// decide whether to ask before closing.
        /// </summary>
        private volatile bool _isDownloadingCef;

        /// <summary>
        /// Set once on load and not reset by retries, so the download time reported in events
        /// includes failed attempts.
        /// </summary>
        private DateTime _downloadStartTime;
        private DateTime _installStartTime;

        private IContainer components;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Button btnAction;

        public InstallerForm()
        {
            InitializeComponent();
            Text = Localization.DialogTitleText;
            DisplayNormalStatus(Localization.PreparingToDownload);
            btnAction.Visible = false;
            _isDownloading = false;

            // Appending the suffix to the temp file name gives a path ending in .exe, which
            // Install later starts directly as the installer.
            _targetFile = Path.GetTempFileName() + "_NsInstaller.exe";

            var cefPlatform = OSInfoUtils.Is64BitOperatingSystem ? "x64" : "x86";
            // Picks the x64 or x86 cef archive path from the operating system's bitness, matching
            // the URL chosen on load.
            _targetCefFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Renlenia\cef-" + cefPlatform + ".zip";

            _bgSigVerifier = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            // OnVerifySignature runs on a worker thread so the window stays responsive. Its
            // exceptions arrive in RunWorkerCompletedEventArgs.Error, and its bool result arrives
            // in Result.
            _bgSigVerifier.DoWork += OnVerifySignature;
            _bgSigVerifier.RunWorkerCompleted += OnVerifySignatureCompleted;

            Log.Info($"Current version is {Assembly.GetExecutingAssembly().GetName().Version}");
            Log.Info($"Environment OSVersion is {Environment.OSVersion.Version}");
            Log.Info("Online installer started");
        }

        private void InstallerForm_Load(object sender, EventArgs e)
        {
            // The URLs are chosen here, after construction, so that any IsRunInDemo setting made
            // before the form loads is respected.
            _downloadUrl = GetDownloadUrl();
            _cefDownloadUrl = OSInfoUtils.Is64BitOperatingSystem ? Config.Cefx64DownloadLink : Config.Cefx86DownloadLink;

            _downloadStartTime = DateTime.Now;
            StartDownload();
        }

        /// <summary>
        /// Returns the WPF package (the ARM64 build on ARM64 machines) when WPF applies. Otherwise
        /// it returns the WinForms package, which is also the fallback when the check throws.
        /// </summary>
        private string GetDownloadUrl()
        {
            try
            {
                if (IsWpfVersionApplicable())
                {
                    if (OSInfoUtils.IsArm64Platform())
                    {
                        return Config.WpfClientDownloadLink_ARM64;
                    }
                    else
                    {
                        return Config.WpfClientDownloadLink;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to check if WPF version applicable", ex);
            }

            return Config.WinFormsClientDownloadLink;
        }

        /// <summary>
        /// WPF applies only on Windows 7 or later with .NET 4.6.2 or later installed.
        /// </summary>
        private bool IsWpfVersionApplicable()
        {
            return OSInfoUtils.IsWin7OrLater && NetfxUtils.IsNet462OrLaterInstalled();
        }

        private void StartDownload(bool useHttps = true)
        {
            btnAction.Visible = false;
            _startedAt = default(DateTime);
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Value = progressBar.Minimum;
            ControlUtils.SetProgressBarColor(progressBar, ProgressBarColor.Green);

            string desktopDownloadUrl = useHttps ? _downloadUrl : _downloadUrl.Replace("https", "http");
            Log.Info("Download url is : " + desktopDownloadUrl);
            // If the cef download is still running, DownloadCef returns at once, so a retry
            // restarts only the client download.
            DownloadCef(useHttps);
            DownloadDesktopClient(new Uri(desktopDownloadUrl), _targetFile);
        }

        private void DownloadCef(bool useHttps = true)
        {
            if (_isDownloadingCef)
            {
                return;
            }

            // Resetting here makes Install wait for this attempt, even if an earlier attempt had
            // already set the event.
            _manualResetEvent.Reset();
            string cefDownloadUrl = useHttps ? _cefDownloadUrl : _cefDownloadUrl.Replace("https", "http");
            Log.Info("Cef download url is :" + cefDownloadUrl);

            using (_cefWebClient)
            {
                // Removing the handler before adding it keeps exactly one subscription, however
                // many times this runs, so repeated attempts don't run the handler twice.
                _cefWebClient.DownloadFileCompleted -= DownloadCefFileCompleted;
                _cefWebClient.DownloadFileCompleted += DownloadCefFileCompleted;
                string dir = Path.GetDirectoryName(_targetCefFile);
                // The target folder under roaming application data may not exist yet, and the
                // download could not write the file without it.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                _cefWebClient.DownloadFileAsync(new Uri(cefDownloadUrl), _targetCefFile);
                // Marks the cef download as running, so FormClosing asks before closing and
                // repeated DownloadCef calls are ignored.
                _isDownloadingCef = true;
            }
        }

        private void DownloadDesktopClient(Uri url, string targetFilePath)
        {
            using (_webClient)
            {
                // Handlers are removed before being added again, so a retry or http fallback does
                // not double the progress updates or completion handling.
                _webClient.DownloadProgressChanged -= DownloadProgressChanged;
                _webClient.DownloadFileCompleted -= DownloadInstallFileCompleted;
                _webClient.DownloadProgressChanged += DownloadProgressChanged;
                _webClient.DownloadFileCompleted += DownloadInstallFileCompleted;
                _webClient.DownloadFileAsync(url, targetFilePath);

                Log.Info("Download started");
                _isDownloading = true;
            }
        }

        /// <summary>
        /// After cancellation, each client's completion handler sees Cancelled and calls Close.
        /// </summary>
        private void CancelDownload()
        {
            _cefWebClient?.CancelAsync();
            _webClient?.CancelAsync();
        }

        /// <summary>
        /// The running flag is cleared first so that the http retry below is not skipped by
        /// DownloadCef's own guard.
        /// </summary>
        private void DownloadCefFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _isDownloadingCef = false;
            if (e.Cancelled)
            {
                Log.Info("User canceled the cef download.");
                // Cancellation follows CancelDownload, which runs after the user confirms leaving,
                // so the window is closed.
                Close();
                return;
            }

            if (e.Error != null)
            {
                if (e.Error is WebException webEx && webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    // As for the installer download: an https certificate error downgrades to http.
                    Log.Warn("SSL error detected, switching the cef download url to HTTP...", e.Error);
                    DownloadCef(false);
                    // Returns without signalling, because the http retry will signal when it
                    // finishes.
                    return;
                }
                // Other errors are reported and logged, but the event is still set below, so a
                // failed cef download does not stop the client from installing.
                FinderUtils.SendDownloadFailedEventAsync(e.Error.Message);
                Log.Error("Downloading cef package failed", e.Error);
            }
            _manualResetEvent.Set();
        }

        private void DownloadInstallFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared first so that FormClosing stops treating the client as downloading and can
            // delete the temporary installer.
            _isDownloading = false;
            if (e.Cancelled)
            {
                Log.Info("User canceled the download.");
                Close();
                return;
            }
            if (e.Error != null)
            {
                Log.Warn("Downloading installer package failed", e.Error);
                if (e.Error is WebException webEx && webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    // https certificate error, probably invalid date set, downgrade to http.
                    Log.Warn("SSL error detected, switching the download url to HTTP...");
                    // Restarts the client download over http. The cef download is restarted too,
                    // but only if it is no longer running.
                    StartDownload(false);
                    return;
                }
                // DisplayErrorStatus may set the button to pack logs. The lines that follow
                // override it with a retry button.
                DisplayErrorStatus(string.Format(Localization.DownloadFailed, Localization.NetWorkDisconnected));
                btnAction.Visible = true;
                btnAction.Text = Localization.RetryButtonText;
                btnAction.Tag = ActionType.RetryDownload;
                return;
            }

            DisplayNormalStatus(Localization.VerifyingDownloadedFileText);
            // RunWorkerAsync throws if the worker is still busy, so a completion that arrives
            // during a running check does not start a second one.
            if (!_bgSigVerifier.IsBusy)
            {
                _bgSigVerifier.RunWorkerAsync(_targetFile);
            }
        }

        /// <summary>
        /// Speed is the average bytes per second since the first progress event of this attempt.
        /// For example, 3,000,000 bytes received after 2 s gives 1,500,000 B/s. The first event
        /// only records the start time and shows a speed of 0.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;

            double speed = 0;
            if (_startedAt == default(DateTime))
            {
                _startedAt = DateTime.Now;
            }
            else
            {
                TimeSpan ts = DateTime.Now - _startedAt;
                if (ts.TotalSeconds > 0.0)
                {
                    speed = e.BytesReceived / ts.TotalSeconds;
                }
            }
            string downloadSpeedStr = speed.ToShortFormatSize();

            DisplayNormalStatus(string.Format(Localization.ProgressDownloadingText,
                    e.ProgressPercentage, downloadSpeedStr));
        }

        /// <summary>
        /// An exception thrown by OnVerifySignature ends in a pack-logs offer with no retry button.
        /// A false result ends in a retry button.
        /// </summary>
        private void OnVerifySignatureCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DisplayErrorStatus(Localization.UnableVerifySignature);
                Log.Warn("Unable to verify signature", e.Error);
                TimeSpan downloadSeconds = DateTime.Now - _downloadStartTime;
                FinderUtils.SendInstallFailEventAsync(downloadSeconds.TotalSeconds, 0.0, "Unable to verify signature.");
                return;
            }

            if ((bool)e.Result)
            {
                Log.Info("Signature check passed.");
                DisplayNormalStatus(Localization.InstallingText);
                progressBar.Style = ProgressBarStyle.Marquee;
                // Install runs on a thread-pool thread because it blocks on the cef event and on
                // the installer process exiting.
                ThreadPool.QueueUserWorkItem(_ => Install(_targetFile));
            }
            else
            {
                DisplayErrorStatus(Localization.SignatureNotValid);
                Log.Warn("The downloaded file does not have a valid signature.");
                FinderUtils.SendInstallFailEventAsync((DateTime.Now - _downloadStartTime).TotalSeconds, 0.0, "The downloaded file does not have a valid signature.");
                btnAction.Visible = true;
                btnAction.Text = Localization.RetryButtonText;
                btnAction.Tag = ActionType.RetryDownload;
            }
        }

        /// <summary>
        /// Its result is true only when both the embedded-signature check and the signer-name check
        /// pass. An exception here, such as X509Certificate2 failing to read a certificate from an
        /// unsigned file, reaches the completion handler as e.Error.
        /// </summary>
        private void OnVerifySignature(object sender, DoWorkEventArgs e)
        {
            CertUtils.CheckAndInstallCodeSigningCA();

            var filePath = (string)e.Argument;
            var winVerifyTrustResult = WinTrust.VerifyEmbeddedSignature(filePath);
            Log.Info("WinVerifyTrust = " + winVerifyTrustResult.ToString());
            var cert = new X509Certificate2(filePath);
            bool commonNameMatches = VerifyCertCommonName(cert.Subject);
            Log.Info("commonNameMatches = " + commonNameMatches.ToString());
            e.Result = winVerifyTrustResult && commonNameMatches;
        }

        /// <summary>
        /// Splits the subject on commas and compares the first CN= entry, trimmed, with the
        /// configured signer name. For example, "CN=Name, O=Org" yields "Name". A subject without a
        /// CN entry gives false.
        /// </summary>
        private bool VerifyCertCommonName(string subject)
        {
            Log.Info("Cert.Subject = " + subject);
            var entries = subject.Split(',');
            foreach (var entry in entries)
            {
                var trimmedEntry = entry.Trim();
                if (trimmedEntry.StartsWith("CN="))
                {
                    return trimmedEntry.Substring(3).Trim().Equals(Config.DigitalSignatureSigner);
                }
            }
            return false;
        }

        private void Install(string targetPath)
        {
            Log.Info("Installing: " + targetPath);

            try
            {
                // Waits until the cef download has ended successfully or with an error before the
                // installer starts.
                _manualResetEvent.WaitOne();
                TimeSpan downloadSeconds = DateTime.Now - _downloadStartTime;
                _installStartTime = DateTime.Now;

                using (Process process = Process.Start(
                    new ProcessStartInfo
                    {
                        Arguments = "/qn /Le \"" + Config.InstallErrorLogFile + "\"",
                        CreateNoWindow = true,
                        FileName = targetPath,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        ErrorDialog = false,
                        UseShellExecute = false
                    }))
                {
                    // If no process object comes back, the method returns without any UI update or
                    // event.
                    if (process == null)
                    {
                        return;
                    }
                    process.WaitForExit();
                    int result = process.ExitCode;

                    Log.Info($"Install process exit with code: {result}");

                    if (result == 0 || result == 3010) // ERROR_SUCCESS_REBOOT_REQUIRED: installed, a restart completes it
                    {
                        TimeSpan installSeconds = DateTime.Now - _installStartTime;
                        FinderUtils.SendInstallSuccessEventAsync(downloadSeconds.TotalSeconds, installSeconds.TotalSeconds);

                        // Controls must be changed on the UI thread, so this update is queued with
                        // BeginInvoke from the worker thread.
                        BeginInvoke(new MethodInvoker(() =>
                        {
                            progressBar.Style = ProgressBarStyle.Continuous;
                            progressBar.Value = progressBar.Maximum;
                            DisplayNormalStatus(Localization.InstallSuccess);
                            btnAction.Text = Localization.LaunchButtonText;
                            btnAction.Tag = ActionType.Launch;
                            btnAction.Visible = true;
                        }));
                        // The restart notice is shown from this worker thread after the success UI
                        // has been queued.
                        if (result == 3010)
                        {
                            MessageBoxEx.Show(Localization.ERROR_SUCCESS_REBOOT_REQUIRED, Localization.DialogTitleText,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        string errorMessage;
                        // Maps known exit codes to localized text. Any other code gives an empty
                        // message, and no box is shown for it.
                        switch (result)
                        {
                            case 1603: //ERROR_INSTALL_FAILURE
                                errorMessage = Localization.ERROR_INSTALL_FAILURE;
                                break;
                            case 1618: //ERROR_INSTALL_ALREADY_RUNNING
                                errorMessage = Localization.ERROR_INSTALL_ALREADY_RUNNING;
                                break;
                            case 1625: //ERROR_INSTALL_PACKAGE_REJECTED
                                errorMessage = Localization.ERROR_INSTALL_PACKAGE_REJECTED;
                                break;
                            case 3010: //ERROR_SUCCESS_REBOOT_REQUIRED
                                errorMessage = Localization.ERROR_SUCCESS_REBOOT_REQUIRED;
                                break;
                            default:
                                errorMessage = string.Empty;
                                break;
                        }

                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            MessageBoxEx.Show(errorMessage, Localization.DialogTitleText,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        // Throwing sends every non-success exit through the catch below, so
                        // failure reporting is handled in one place.
                        throw new Exception(string.Format("Install process terminated with non-success exit code: {0} {1}", result, errorMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Unable to install", ex);
                TimeSpan downloadSeconds = DateTime.Now - _downloadStartTime;
                TimeSpan installSeconds = DateTime.Now - _installStartTime;
                FinderUtils.SendInstallFailEventAsync(downloadSeconds.TotalSeconds, installSeconds.TotalSeconds, ex.Message);

                BeginInvoke(new MethodInvoker(() =>
                {
                    DisplayErrorStatus(string.Format(Localization.InstallFailed, Localization.ContactService));
                }));
                // Runs after the error display has been queued, so the UI shows the failure while
                // the log is being read and sent.
                UploadInstallErrorLog(Config.InstallErrorLogFile);
            }
        }

        /// <summary>
        /// Sends the installer's error log as the message of a single RavenClient event. It does
        /// this only when the file exists and is at most 524,288 bytes, and otherwise does nothing.
        /// </summary>
        private void UploadInstallErrorLog(string filepath)
        {
            FileInfo fi = new FileInfo(filepath);
            if (fi.Exists && fi.Length <= Config.LogFileUploadSizeLimit)
            {
                RavenClient ravenClient = new RavenClient(Config.SentryDsn);
                string logContent = File.ReadAllText(filepath, Encoding.UTF8);
                ravenClient.Capture(new SentryEvent(logContent));
            }
        }

        /// <summary>
        /// The Tag holds whichever action the last status update assigned. A click on a button with
        /// no ActionType tag does nothing.
        /// </summary>
        private void action_btn_Click(object sender, EventArgs e)
        {
            if (btnAction.Tag is ActionType actionType)
            {
                switch (actionType)
                {
                    case ActionType.Launch:
                        {
                            LaunchDesktopClient();
                            break;
                        }
                    case ActionType.RetryDownload:
                        {
                            StartDownload();
                            break;
                        }
                    case ActionType.PackLogs:
                        {
                            PackLogs();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Any exception from dialogs, zipping or launching Explorer is logged rather than escaping
        /// the click handler.
        /// </summary>
        private static void PackLogs()
        {
            try
            {
                CriticalPackLogs();
            }
            catch (Exception ex)
            {
                Log.Error("An unexpected exception occurred when packing log files.", ex);
            }
        }

        /// <summary>
        /// Returns silently when there is no log folder. Otherwise it asks where to save a file
        /// named from a timestamp in yyyyMMdd_HHmmss format, zips the whole log folder recursively
        /// into it, and shows the result in Explorer.
        /// </summary>
        private static void CriticalPackLogs()
        {
            if (!Directory.Exists(Config.LogsDir))
            {
                return;
            }

            SaveFileDialog fileDialog = new SaveFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                RestoreDirectory = true,
                Filter = @"zip files (*.zip)|*.*",
                FilterIndex = 1,
                Title = Localization.PackLogsDialogTitle,
                FileName = string.Format(Localization.PackLogsFileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"))
            };

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                string targetPath = fileDialog.FileName;

                var fastZip = new FastZip();
                fastZip.CreateZip(targetPath, Config.LogsDir, recurse: true, fileFilter: null);

                OpenPathInExplorer(targetPath);
            }
        }

        public static void OpenPathInExplorer(string targetPath)
        {
            // Explorer's /select option opens the containing folder with the file highlighted. The
            // quotes keep paths that contain spaces intact.
            string arguments = "/select, \"" + targetPath + "\"";
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                FileName = "explorer.exe",
                UseShellExecute = true,
                ErrorDialog = true,
                WindowStyle = ProcessWindowStyle.Normal
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// Launches the client through its URI scheme handler. The window closes whether or not the
        /// launch succeeds, because Close is in finally.
        /// </summary>
        private void LaunchDesktopClient()
        {
            try
            {
                Process.Start("renlenia://telvenex/awake");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to launch RenleniaClient", ex);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Fills the bar and turns it red. The pack-logs button is offered only when the log folder
        /// exists; otherwise the button is left as it was.
        /// </summary>
        private void DisplayErrorStatus(string errorMsg)
        {
            lblStatus.ForeColor = Color.Red;
            lblStatus.Text = errorMsg;
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Value = progressBar.Maximum;
            ControlUtils.SetProgressBarColor(progressBar, ProgressBarColor.Red);
            if (Directory.Exists(Config.LogsDir))
            {
                btnAction.Visible = true;
                btnAction.Text = Localization.PackLogsButtonText;
                btnAction.Tag = ActionType.PackLogs;
            }
        }

        /// <summary>
        /// Changes only the label and leaves the progress bar as it is.
        /// </summary>
        private void DisplayNormalStatus(string message)
        {
            lblStatus.ForeColor = Color.Black;
            lblStatus.Text = message;
        }

        /// <summary>
        /// While either download is running, closing is always cancelled. Confirming sends a cancel
        /// event and calls CancelDownload, and the completion handlers then call Close again.
        /// </summary>
        private void InstallerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 当下载过程还没完成时给予提示和操作
            if (_isDownloading || _isDownloadingCef)
            {
                e.Cancel = true;
                if (MessageBoxEx.Show(this, Localization.UninstallClientTipContent,
                    Localization.UninstallClientTipTitle,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    FinderUtils.SendInstallCancelEventAsync((DateTime.Now - _downloadStartTime).TotalSeconds, 0.0);
                    CancelDownload();
                }
            }

            // This also runs after an install succeeds or fails, so the downloaded installer is
            // deleted when the window closes. Any error from the delete is swallowed.
            if (!_isDownloading)
            {
                // 未在下载过程中，清理临时文件
                try
                {
                    if (File.Exists(_targetFile))
                    {
                        File.Delete(_targetFile);
                    }
                }
                catch
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three controls from resources and wires up the button click, FormClosing and
        /// Load. Load is what starts the downloads.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallerForm));
            progressBar = new ProgressBar();
            lblStatus = new Label();
            btnAction = new Button();
            SuspendLayout();

            resources.ApplyResources(progressBar, "progressBar");
            progressBar.Name = "progressBar";
            progressBar.Step = 1;
            progressBar.Style = ProgressBarStyle.Continuous;

            resources.ApplyResources(lblStatus, "lblStatus");
            lblStatus.Name = "lblStatus";

            resources.ApplyResources(btnAction, "btnAction");
            btnAction.Name = "btnAction";
            btnAction.UseVisualStyleBackColor = true;
            btnAction.Click += action_btn_Click;

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Controls.Add(btnAction);
            Controls.Add(lblStatus);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InstallerForm";
            FormClosing += InstallerForm_FormClosing;
            Load += InstallerForm_Load;
            ResumeLayout(false);
        }
    }
}
