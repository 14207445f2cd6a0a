/*
 * Drives a small setup window that downloads, verifies and silently installs a desktop client
 * while it also fetches and unpacks a private WebView2 runtime when the machine lacks one. On
 * load, StartDownload begins the installer download through a WebClient and, if needed, a parallel
 * WebView2 download through DownloadService. A finished installer is checked on a
 * BackgroundWorker, and only a passing signature leads to Install on a pool thread. The two paths
 * meet at _manualResetEvent: Install waits on it before reporting success or failure, so telemetry
 * covers both downloads. UI updates from worker threads go through Dispatcher.BeginInvoke, and the
 * action button's Tag selects what a click does.
 */
using Downloader;
using log4net;
using BelsaRen.Common;
using BelsaRen.Utils;
using SharpRaven;
using SharpRaven.Data;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Application = System.Windows.Application;
using FontFamily = System.Windows.Media.FontFamily;
using Localization = BelsaRen.Common.Localization;
using MessageBox = System.Windows.MessageBox;

namespace BelsaRen
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Event handlers are detached before being attached in DownloadDesktopClient, so retries
        /// on this same client never stack duplicate progress or completion handlers.
        /// </summary>
        private readonly InstallerWebClient _webClient = new InstallerWebClient();
        /// <summary>
        /// Random temp path for the installer, chosen once per window, so a retry overwrites the
        /// same file and OnClosing deletes it.
        /// </summary>
        private string _targetFile = string.Empty;
        private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindow));
        private BackgroundWorker _bgSigVerifier;
        /// <summary>
        /// True while the installer download is in flight; OnClosing reads it to decide whether
        /// closing needs a confirmation.
        /// </summary>
        private bool _isDownloading;
        private string _downloadUrl = string.Empty;
        /// <summary>
        /// default(DateTime) is a sentinel meaning no progress event has arrived yet; StartDownload
        /// resets it so speed is measured per attempt.
        /// </summary>
        private DateTime _startedAt;
        /// <summary>
        /// Replaced with a configured instance for each WebView2 download; the initial instance
        /// lets CancelDownload call CancelAsync even when no WebView2 download ran.
        /// </summary>
        private DownloadService _downloader = new DownloadService();
        private string _webView2RuntimeDirPath = string.Empty;
        /// <summary>
        /// Read by Install on a pool thread, hence volatile; true means Install must wait for the
        /// WebView2 deployment to finish.
        /// </summary>
        private volatile bool _shouldDeployWebView2;
        /// <summary>
        /// Guards against starting a second WebView2 deployment while one is still downloading or
        /// extracting.
        /// </summary>
        private volatile bool _isDeployingWebView2;
        private string _webView2RuntimeZipFile = string.Empty;
        /// <summary>
        /// Starts unsignalled; it is reset when a deployment starts and set on every way it ends
        /// (already present, cancelled, failed, extracted), which is what Install waits for.
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
        private readonly Stopwatch _downloadStopwatch = new Stopwatch();
        private readonly Stopwatch _installStopwatch = new Stopwatch();
        private readonly Stopwatch _webView2DownloadStopwatch = new Stopwatch();

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so the setup sequence runs only once even if Loaded is raised again.
            Loaded -= MainWindow_Loaded;
            WindowsEx.SetCaption(this, titleGrid);
            Title = Localization.DialogTitleText;
            txtMessage.Text = Localization.PreparingToDownload;
            _isDownloading = false;
            _targetFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_NsInstaller.exe");
            // No progress or cancellation support: the worker runs OnVerifySignature once and
            // reports its result through OnVerifySignatureCompleted.
            _bgSigVerifier = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            _bgSigVerifier.DoWork += OnVerifySignature;
            _bgSigVerifier.RunWorkerCompleted += OnVerifySignatureCompleted;
            _downloadUrl = GetDownloadUrl();
            StartDownload();
        }

        /// <summary>
        /// Picks the WPF build (ARM64 or default) when IsWpfVersionApplicable holds, otherwise the
        /// WinForms build; if the platform checks throw, it falls back to WinForms rather than
        /// aborting the setup.
        /// </summary>
        private string GetDownloadUrl()
        {
            try
            {
                return IsWpfVersionApplicable() ?
                    OSInfoUtils.IsArm64Platform() ? Config.WpfClientDownloadLink_ARM64 : Config.WpfClientDownloadLink :
                    Config.WinFormsClientDownloadLink;
            }
            catch (Exception e)
            {
                Log.Error("Unable to check if WPF version applicable", e);
                return Config.WinFormsClientDownloadLink;
            }
        }

        private bool IsWpfVersionApplicable()
        {
            // Both conditions must hold: Windows 7 or later and .NET Framework 4.6.2 or later.
            return OSInfoUtils.IsWin7OrLater && NetfxUtils.IsNet462OrLaterInstalled();
        }

        /// <summary>
        /// Entry point for the first attempt, the Retry button and the HTTP fallback; useHttps
        /// false rewrites the https text in the URL to http.
        /// </summary>
        private void StartDownload(bool useHttps = true)
        {
            // Start on an already-running stopwatch keeps accumulating, so the reported download
            // time spans all retries.
            _downloadStopwatch.Start();
            _startedAt = default(DateTime);
            // The action button is hidden during a download and only shown again by an error,
            // retry or finish state.
            btnAction.Visibility = Visibility.Hidden;
            progressBar.IsIndeterminate = false;
            progressBar.Value = progressBar.Minimum;
            progressBar.Foreground = Application.Current.Resources["Brushes.ThemeAccent"] as Brush;
            var url = useHttps ? _downloadUrl : _downloadUrl.Replace("https", "http");
            Log.Info($"Download url is : {url}");
            DownloadDesktopClient(new Uri(url), _targetFile);
            // Rechecked on every attempt, so a retry also starts the WebView2 download if the
            // runtime is still missing and no deployment is running.
            _shouldDeployWebView2 = !WebView2Utils.IsWebView2Available();
            if (_shouldDeployWebView2)
            {
                Log.Info("Start to download fixed WebView2 runtime.");
                DownloadWebView2Runtime();
            }
        }

        /// <summary>
        /// Downloads the runtime archive to a random temp file and unpacks it into the user's
        /// application data folder; completion continues in DownloadWebView2FileCompleted.
        /// </summary>
        private void DownloadWebView2Runtime()
        {
            if (_isDeployingWebView2)
                return;
            _isDeployingWebView2 = true;
            // Reset before any early return so Install blocks until this deployment signals an
            // end.
            _manualResetEvent.Reset();
            _webView2DownloadStopwatch.Start();
            _webView2RuntimeDirPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Renlenia", "WebView2Runtime");
            if (Directory.Exists(_webView2RuntimeDirPath) == false)
                Directory.CreateDirectory(_webView2RuntimeDirPath);
            _webView2RuntimeZipFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_WebView2Runtime.7z");

            // An existing msedgewebview2.exe means the runtime is already unpacked, so the event
            // is set at once and nothing is downloaded.
            if (File.Exists(Path.Combine(_webView2RuntimeDirPath, "msedgewebview2.exe")))
            {
                _webView2DownloadStopwatch.Stop();
                _isDeployingWebView2 = false;
                _manualResetEvent.Set();
                return;
            }

            string webview2RuntimeDownloadUrl;
            // ARM64 is checked first; otherwise the choice is x64 or x86 by the OS bitness.
            if (OSInfoUtils.IsArm64Platform())
                webview2RuntimeDownloadUrl = Config.WebView2RuntimeDownloadLink_arm64;
            else
                webview2RuntimeDownloadUrl = OSInfoUtils.Is64BitOperatingSystem ? Config.WebView2RuntimeDownloadLink_x64 : Config.WebView2RuntimeDownloadLink_x86;

            Log.Info($"WebView2 Runtime download url is :{webview2RuntimeDownloadUrl}");
            // The archive is fetched in six parallel chunks, with up to five retries after a
            // failed attempt.
            var downloadConfig = new DownloadConfiguration
            {
                BufferBlockSize = 10240,
                ChunkCount = 6,
                MaxTryAgainOnFailover = 5,
                ParallelDownload = true,
                ParallelCount = 6,
                Timeout = 3000,
                RangeDownload = false,
                MinimumSizeOfChunking = 4096,
                ReserveStorageSpaceBeforeStartingDownload = true
            };
            _downloader = new DownloadService(downloadConfig);
            _downloader.DownloadFileCompleted += DownloadWebView2FileCompleted;
            // Not awaited; the result arrives only through the DownloadFileCompleted handler
            // attached above.
            _downloader.DownloadFileTaskAsync(webview2RuntimeDownloadUrl, _webView2RuntimeZipFile);
        }

        private void DownloadDesktopClient(Uri url, string targetFilePath)
        {
            using (_webClient)
            {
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
        /// Cancels both downloads; each completion handler then sees e.Cancelled and, for WebView2,
        /// sets the event.
        /// </summary>
        private void CancelDownload()
        {
            _downloader?.CancelAsync();
            _webClient?.CancelAsync();
        }

        /// <summary>
        /// Every branch either sets the event now or hands off to ExtractWebView2Zip, whose finally
        /// block sets it, so Install never waits forever.
        /// </summary>
        private void DownloadWebView2FileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _webView2DownloadStopwatch.Stop();
            if (e.Cancelled)
            {
                _isDeployingWebView2 = false;
                _manualResetEvent.Set();
                Log.Info("User canceled the WebView2 Runtime download.");
                return;
            }
            if (e.Error != null)
            {
                _isDeployingWebView2 = false;
                _manualResetEvent.Set();
                FinderUtils.SendDownloadFailedEventAsync($"Downloading WebView2 failed: {e.Error.Message}");
                Log.Error("Downloading WebView2 Runtime failed", e.Error);
            }
            else
            {
                Log.Info($"WebView2 Runtime download succeeded. Timespan is {_webView2DownloadStopwatch.ElapsedMilliseconds}ms");
                // Extraction runs on a pool thread so the download service's callback returns
                // without waiting for the unpacking.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    ExtractWebView2Zip();
                });
            }
        }

        /// <summary>
        /// Cleared first so a failed or cancelled download lets the window close without the
        /// confirmation prompt.
        /// </summary>
        private void DownloadInstallFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _isDownloading = false;
            if (e.Cancelled)
            {
                Log.Info("User canceled the download.");
            }
            else if (e.Error != null)
            {
                Log.Warn("Downloading installer package failed", e.Error);

                // A TrustFailure status restarts the whole download over HTTP; the signature check
                // that follows still guards the downloaded file.
                if (e.Error is WebException we && we.Status == WebExceptionStatus.TrustFailure)
                {
                    // this ssl error is likely caused by clock skew, so let's try fetch http link instead.
                    Log.Warn("SSL error detected, switching the download url to HTTP...");
                    StartDownload(false);
                }
                else
                {
                    // The error status and the retry button are both queued on the dispatcher in
                    // this order, so the retry button set here replaces the pack-logs button
                    // DisplayErrorStatus may show.
                    DisplayErrorStatus(string.Format(Localization.DownloadFailed,
                        Localization.NetWorkDisconnected));
                    Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        btnAction.Visibility = Visibility.Visible;
                        btnAction.Content = Localization.RetryButtonText;
                        btnAction.Tag = ActionType.RetryDownload;
                    }));
                }
            }
            else
            {
                DisplayNormalStatus(Localization.VerifyingDownloadedFileText);
                // IsBusy prevents a second verification run if a completion event arrives while
                // one is in progress.
                if (_bgSigVerifier != null && !_bgSigVerifier.IsBusy)
                    _bgSigVerifier.RunWorkerAsync(_targetFile);
            }
        }

        /// <summary>
        /// The first event only stamps _startedAt and shows speed 0; later events use the average
        /// since then, e.g. 5,000,000 bytes after 2.5 s gives 2,000,000 bytes per second.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            double speed = 0;

            if (_startedAt == default(DateTime))
                _startedAt = DateTime.Now;
            else
            {
                var ts = DateTime.Now - _startedAt;
                if (ts.TotalSeconds > 0)
                    speed = e.BytesReceived / ts.TotalSeconds;
            }
            var netSpeed = speed.ToShortFormatSize();
            DisplayNormalStatus(string.Format(Localization.ProgressDownloadingText, e.ProgressPercentage, netSpeed));
        }

        /// <summary>
        /// e.Error carries any exception from OnVerifySignature; otherwise e.Result holds the
        /// combined check result.
        /// </summary>
        private void OnVerifySignatureCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DisplayErrorStatus(Localization.UnableVerifySignature);
                Log.Warn("Unable to verify signature", e.Error);
                _downloadStopwatch.Stop();
                // Install time is reported as 0 because installation never started.
                FinderUtils.SendInstallFailEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0, "Unable to verify signature.");
            }
            else if ((bool)e.Result)
            {
                Log.Info("Signature check passed.");
                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    progressBar.IsIndeterminate = true;
                }));
                // Install blocks on the installer process and possibly on the WebView2 event, so
                // it runs off the UI thread.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Install(_targetFile);
                });
            }
            else
            {
                DisplayErrorStatus(Localization.SignatureNotValid);
                Log.Warn("The downloaded file does not have a valid signature.");
                _downloadStopwatch.Stop();
                FinderUtils.SendInstallFailEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0, "The downloaded file does not have a valid signature.");
                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    btnAction.Visibility = Visibility.Visible;
                    btnAction.Content = Localization.RetryButtonText;
                    btnAction.Tag = ActionType.RetryDownload;
                }));
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread; the result is true only when both the Windows trust
        /// check and the signer-name check pass.
        /// </summary>
        private void OnVerifySignature(object sender, DoWorkEventArgs e)
        {
            CertUtils.CheckAndInstallCodeSigningCA();
            var file = (string)e.Argument;
            var winVerifyPassed = WinTrust.VerifyEmbeddedSignature(file);
            Log.Info("WinVerifyTrust = " + winVerifyPassed);
            // If the file carries no certificate this constructor throws, and the exception
            // reaches OnVerifySignatureCompleted as e.Error.
            var cert = new X509Certificate2(file);
            var commonNameMatches = VerifyCertCommonName(cert.Subject);
            Log.Info("commonNameMatches = " + commonNameMatches);
            e.Result = winVerifyPassed && commonNameMatches;
        }

        /// <summary>
        /// Only the first CN= component decides; e.g. "CN=Foo, O=Bar" yields "Foo", compared
        /// exactly and case-sensitively against Config.DigitalSignatureSigners. A subject with no
        /// CN returns false.
        /// </summary>
        private bool VerifyCertCommonName(string subject)
        {
            Log.Info("Cert.Subject = " + subject);
            var commonNames = subject.Split(new[] { ',' });
            foreach (var commonName in commonNames)
            {
                var trimmedName = commonName.Trim();
                if (trimmedName.StartsWith("CN="))
                {
                    var name = trimmedName.Substring(3).Trim();
                    return Config.DigitalSignatureSigners.Any(p => name.Equals(p));
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a pool thread; UI changes and message boxes go through the Display helpers and
        /// MessageBoxEx.
        /// </summary>
        private void Install(string targetPath)
        {
            Log.Info("Installing: " + targetPath);
            try
            {
                DisplayNormalStatus(Localization.InstallingText);
                _downloadStopwatch.Stop();
                _installStopwatch.Start();
                RegistryUtils.TrySetRenleniaIEEmulation();
                // Runs the installer hidden, with quiet and error-log switches; the log at
                // Config.InstallErrorLogFile is later read for 1603 details and uploaded on
                // failure.
                var psi = new ProcessStartInfo
                {
                    Arguments = $"/qn /Le \"{Config.InstallErrorLogFile}\"",
                    CreateNoWindow = true,
                    FileName = targetPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    UseShellExecute = false
                };
                using (var proc = Process.Start(psi))
                {
                    // A null process skips both the success and the failure reporting.
                    if (proc == null)
                        return;
                    proc.WaitForExit();
                    var code = proc.ExitCode;
                    Log.Info($"Install process exit with code: {code}");
                    _installStopwatch.Stop();
                    // 3010 counts as success; it additionally shows a restart notice after the
                    // finish state.
                    if (code == 0 || code == 3010) // ERROR_SUCCESS_REBOOT_REQUIRED: installed, a restart completes it
                    {
                        if (_shouldDeployWebView2)
                        {
                            // Success is reported only after the WebView2 deployment ends,
                            // whatever its outcome.
                            _manualResetEvent.WaitOne();
                        }

                        // The download phase time is the longer of the two parallel downloads.
                        FinderUtils.SendInstallSuccessEventAsync(Math.Max(_downloadStopwatch.Elapsed.TotalSeconds, _webView2DownloadStopwatch.Elapsed.TotalSeconds),
                            _installStopwatch.Elapsed.TotalSeconds);
                        DisplayFinishStatus();
                        if (code == 3010)
                            MessageBoxEx.Alert(this, Localization.ERROR_SUCCESS_REBOOT_REQUIRED, Localization.DialogTitleText,
                                MessageBoxImage.Information, true);
                    }
                    else
                    {
                        string errMsg;
                        switch (code)
                        {
                            case 1603:
                                errMsg = Localization.ERROR_INSTALL_FAILURE;
                                break;
                            case 1618:
                                errMsg = Localization.ERROR_INSTALL_ALREADY_RUNNING;
                                break;
                            case 1625:
                                errMsg = Localization.ERROR_INSTALL_PACKAGE_REJECTED;
                                break;
                            case 3010:
                                errMsg = Localization.ERROR_SUCCESS_REBOOT_REQUIRED;
                                break;
                            default:
                                errMsg = string.Empty;
                                break;
                        }

                        // For 1603 the detail is extended with text extracted from the installer's
                        // error log; unlisted codes get an empty message, so no dialog is shown
                        // for them.
                        var detail = errMsg;
                        if (code == 1603 && Logger.TryGetInstallerErrorDetail(Config.InstallErrorLogFile, out var detailStr))
                            detail += "\n\n" + detailStr;
                        if (!string.IsNullOrEmpty(detail))
                            MessageBoxEx.Alert(this, detail, Localization.DialogTitleText,
                                MessageBoxImage.Error, true);
                        // Thrown so the failure goes through the same catch block as any other
                        // exception: logging, waiting for WebView2, telemetry, error status and
                        // log upload.
                        throw new ArgumentException($"Install process terminated with non-success exit code: {code} {detail}");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Fatal("Unable to install renlenia client.", e);
                _installStopwatch.Stop();
                // Waits here too, so failure telemetry includes the WebView2 download time.
                if (_shouldDeployWebView2)
                {
                    _manualResetEvent.WaitOne();
                }

                FinderUtils.SendInstallFailEventAsync(Math.Max(_downloadStopwatch.Elapsed.TotalSeconds, _webView2DownloadStopwatch.Elapsed.TotalSeconds),
                    _installStopwatch.Elapsed.TotalSeconds,
                    e.Message);
                DisplayErrorStatus(string.Format(Localization.InstallFailed, Localization.ContactService));
                UploadInstallErrorLog(Config.InstallErrorLogFile);
            }
        }

        /// <summary>
        /// Runs on a pool thread after a successful WebView2 download; a missing archive is logged
        /// and skipped.
        /// </summary>
        private void ExtractWebView2Zip()
        {
            try
            {
                var stopwatch = Stopwatch.StartNew();
                if (!File.Exists(_webView2RuntimeZipFile))
                {
                    Log.Info("WebView2 Runtime zip file not found.");
                    return;
                }
                SevenZipUtils.Unzip(_webView2RuntimeZipFile, _webView2RuntimeDirPath);
                stopwatch.Stop();
                Log.Info($"WebView2 Runtime zip file extract succeeded. Time span {stopwatch.ElapsedMilliseconds}ms.");
            }
            catch (Exception e)
            {
                Log.Fatal("Failed to extract WebView2 zip file.", e);
            }
            finally
            {
                // In finally so the event is set whether extraction succeeded, failed, or found no
                // archive.
                _isDeployingWebView2 = false;
                _manualResetEvent.Set();
            }
        }

        /// <summary>
        /// Sends the whole log as one event, but only when the file exists and is within
        /// Config.LogFileUploadSizeLimit.
        /// </summary>
        private void UploadInstallErrorLog(string filepath)
        {
            var file = new FileInfo(filepath);
            if (file.Exists && file.Length <= Config.LogFileUploadSizeLimit)
            {
                var ravenClient = new RavenClient("https://SENTRY_PUBLIC_KEY@sentry.example/SENTRY_PROJECT_ID");
                var logContent = File.ReadAllText(filepath, Encoding.UTF8);
                var sentryEvent = new SentryEvent(new SentryMessage(logContent));
                ravenClient.Capture(sentryEvent);
            }
        }

        /// <summary>
        /// The Tag is set by the status methods; a missing or non-ActionType Tag makes the click do
        /// nothing.
        /// </summary>
        private void action_btn_Click(object sender, EventArgs e)
        {
            if (!(btnAction.Tag is ActionType tag))
                return;
            switch (tag)
            {
                case ActionType.Launch:
                    LaunchDesktopClient();
                    break;
                case ActionType.RetryDownload:
                    StartDownload();
                    break;
                case ActionType.PackLogs:
                    PackLogs();
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the logs folder is missing; any failure while zipping or opening
        /// Explorer is logged, not shown.
        /// </summary>
        private static void PackLogs()
        {
            try
            {
                if (!Directory.Exists(Config.LogsDir))
                    return;

                var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    RestoreDirectory = true,
                    Filter = "zip files (*.zip)|*.*",
                    FilterIndex = 1,
                    Title = Localization.PackLogsDialogTitle,
                    FileName = string.Format(Localization.PackLogsFileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"))
                };
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var savePath = saveFileDialog.FileName;
                    SevenZipUtils.Zip(Config.LogsDir, savePath, true);
                    OpenPathInExplorer(savePath);
                }
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred when packing log files.", e);
            }
        }

        /// <summary>
        /// The /select switch opens Explorer on the containing folder with the file highlighted.
        /// </summary>
        public static void OpenPathInExplorer(string targetPath)
        {
            var arguments = "/select, \"" + targetPath + "\"";
            var psi = new ProcessStartInfo
            {
                Arguments = arguments,
                FileName = "explorer.exe",
                UseShellExecute = false,
                ErrorDialog = true,
                WindowStyle = ProcessWindowStyle.Normal
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Tries the Program Files path first, then Program Files (x86); the window closes in every
        /// case, even when the client is not found.
        /// </summary>
        private void LaunchDesktopClient()
        {
            try
            {
                var exePath = string.Empty;
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "Renlenia", "Renlenia.exe");
                var path2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "Renlenia", "Renlenia.exe");
                if (File.Exists(path))
                {
                    exePath = path;
                }
                else if (File.Exists(path2))
                {
                    exePath = path2;
                }
                else
                {
                    throw new FileNotFoundException("File 'Renlenia.exe' is not found!");
                }
                // Waits at most 3 seconds for the client process before closing this window.
                Process.Start(exePath)?.WaitForExit(3000);
            }
            catch (Exception e)
            {
                Log.Error("Failed to launch RenleniaClient", e);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Marshals to the UI thread, fills the progress bar in the error color, and offers the
        /// pack-logs button only when the logs folder exists.
        /// </summary>
        private void DisplayErrorStatus(string errorMsg)
        {
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                txtMessage.Foreground = Application.Current.Resources["Brushes.Error"] as Brush;
                txtMessage.HorizontalAlignment = HorizontalAlignment.Left;
                txtMessage.Text = errorMsg;
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Maximum;
                progressBar.Foreground = Application.Current.Resources["Brushes.Error"] as Brush;
                if (Directory.Exists(Config.LogsDir))
                {
                    btnAction.Visibility = Visibility.Visible;
                    btnAction.Content = Localization.PackLogsButtonText;
                    btnAction.Tag = ActionType.PackLogs;
                }
            }));
        }

        /// <summary>
        /// Only changes the message text and color; the progress bar is left as is.
        /// </summary>
        private void DisplayNormalStatus(string message)
        {
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                txtMessage.Foreground = Application.Current.Resources["Brushes.ThemeForeground"] as Brush;
                txtMessage.HorizontalAlignment = HorizontalAlignment.Center;
                txtMessage.Text = message;
            }));
        }

        private void DisplayFinishStatus()
        {
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Maximum;
                // Called inside the dispatcher callback, so the text update is queued behind the
                // rest of this block.
                DisplayNormalStatus(Localization.InstallSuccess);
                btnAction.Content = Localization.LaunchButtonText;
                btnAction.Tag = ActionType.Launch;
                btnAction.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// A running installer download needs confirmation; declining cancels the close before any
        /// temp file is touched.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (_isDownloading)
            {
                if (MessageBoxEx.Confirm(this, Localization.UninstallClientTipContent,
                        Localization.UninstallClientTipTitle, MessageBoxImage.Warning, true) == MessageBoxResult.Yes)
                {
                    _downloadStopwatch.Stop();
                    // Reported before cancelling, with install time 0 since no installation ran.
                    FinderUtils.SendInstallCancelEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0);
                    CancelDownload();
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }

            try
            {
                // Deletes the temp installer and WebView2 archive; deletion errors, such as a file
                // still in use, are ignored so closing always proceeds.
                if (File.Exists(_targetFile)) File.Delete(_targetFile);
                if (File.Exists(_webView2RuntimeZipFile)) File.Delete(_webView2RuntimeZipFile);
            }
            catch (Exception) //maybe IO exception
            {
                // ignored
            }
        }
    }
}
