/*
 * Central, process-wide settings for the installer: download addresses for the client packages and
 * runtime archives, per-user data and log paths, the running assembly's version, and a list of
 * signer names. Each *_Demo constant is paired with a computed property that picks the demo or
 * regular address from IsRunInDemo at the moment it is read, so flipping that flag changes every
 * link returned afterwards. The path and version fields are static readonly and are fixed once,
 * when the class is first used.
 */
using System.IO;
using System.Reflection;

namespace BelsaRen.Common
{
    public static class Config
    {
        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.installer-cdn.example/5";

        public const string WinFormsClientDownloadLink_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";
        public const string WpfClientDownloadLink_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";
        public const string WpfClientDownloadLink_ARM64_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";
        public const string WebView2RuntimeDownloadLink_x64_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/WebView2Runtime-x64.7z";
        public const string WebView2RuntimeDownloadLink_x86_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/WebView2Runtime-x86.7z";
        public const string WebView2RuntimeDownloadLink_arm64_Demo = "https://pkg-cdn-demo.installer-cdn.example/static/exe/installer/WebView2Runtime-arm64.7z";

        /// <summary>
        /// Read on every access of the download-link properties below; the default false selects
        /// the regular addresses.
        /// </summary>
        public static bool IsRunInDemo { get; set; } = false;

        /// <summary>
        /// No initializer, so it stays null until a caller assigns it.
        /// </summary>
        public static WebCampaign WebCampaign { get; set; }

        public static string WinFormsClientDownloadLink => IsRunInDemo ? WinFormsClientDownloadLink_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";
        public static string WpfClientDownloadLink => IsRunInDemo ? WpfClientDownloadLink_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";
        public static string WpfClientDownloadLink_ARM64 => IsRunInDemo ? WpfClientDownloadLink_ARM64_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";
        public static string WebView2RuntimeDownloadLink_x64 => IsRunInDemo ? WebView2RuntimeDownloadLink_x64_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/WebView2Runtime-x64.7z";
        public static string WebView2RuntimeDownloadLink_x86 => IsRunInDemo ? WebView2RuntimeDownloadLink_x86_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/WebView2Runtime-x86.7z";
        public static string WebView2RuntimeDownloadLink_arm64 => IsRunInDemo ? WebView2RuntimeDownloadLink_arm64_Demo : "https://pkg-cdn.installer-cdn.example/static/exe/installer/WebView2Runtime-arm64.7z";

        /// <summary>
        /// Resolves under the current user's roaming application data folder; LogsDir and both log
        /// files build on it, so all four share one root.
        /// </summary>
        public static readonly string AppDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "BelsaRen");
        public static readonly string LogsDir = Path.Combine(AppDir, "Logs");
        public static readonly string InstallerLogFile = Path.Combine(LogsDir, "installer.log");
        public static readonly string InstallErrorLogFile = Path.Combine(LogsDir, "install_error.log");
        /// <summary>
        /// 0x80000 is 524288 bytes.
        /// </summary>
        public static readonly long LogFileUploadSizeLimit = 0x80000; // 512 KB

        public static readonly string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public static readonly string[] DigitalSignatureSigners =
        {
            "Example Signer One Co., Ltd.",
            "Example Signer Two Co., Ltd.",
            "Example Signer Three Co., Ltd.",
            "Example Signer Four Co., Ltd.",
            "EXAMPLE SIGNER FIVE PTE. LTD."
        };
    }
}
