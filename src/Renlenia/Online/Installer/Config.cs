/*
 * Holds the installer's fixed settings: the client package and cef archive download addresses, the
 * expected signer name, the log paths and the log upload limit. Each link property reads
 * IsRunInDemo every time it is accessed and returns the demo constant when the flag is true and
 * the production address otherwise. Whatever sets the flag must do so before the links are read.
 */
using System;
using System.IO;

namespace Renlenia.Online.Installer
{
    public static class Config
    {
        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/5";

        public const string WinFormsClientDownloadLink_Demo = "https://pkg-cdn-demo.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";
        public const string WpfClientDownloadLink_Demo = "https://pkg-cdn-demo.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";
        public const string WpfClientDownloadLink_ARM64_Demo = "https://pkg-cdn-demo.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";
        public const string Cefx86DownloadLink_Demo = " https://pkg-cdn-demo.example/static/exe/installer/cef-x86.7z";
        public const string Cefx64DownloadLink_Demo = "https://pkg-cdn-demo.example/static/exe/installer/cef-x64.7z";

        public static string WinFormsClientDownloadLink => IsRunInDemo ? WinFormsClientDownloadLink_Demo : "https://pkg-cdn.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";
        public static string WpfClientDownloadLink => IsRunInDemo ? WpfClientDownloadLink_Demo : "https://pkg-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";
        public static string WpfClientDownloadLink_ARM64 => IsRunInDemo ? WpfClientDownloadLink_ARM64_Demo : "https://pkg-cdn.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";

        public static string Cefx86DownloadLink => IsRunInDemo ? Cefx86DownloadLink_Demo : " https://pkg-cdn.example/static/exe/installer/cef-x86.7z";
        public static string Cefx64DownloadLink => IsRunInDemo ? Cefx64DownloadLink_Demo : "https://pkg-cdn.example/static/exe/installer/cef-x64.7z";

        /// <summary>
        /// InstallerForm.VerifyCertCommonName compares this exactly, and case-sensitively, with the
        /// CN value of the downloaded installer's certificate subject.
        /// </summary>
        public const string DigitalSignatureSigner = "Example Signing Company";

        /// <summary>
        /// This is the roaming application data folder plus a fixed subfolder. DisplayErrorStatus
        /// offers the pack-logs button, and CriticalPackLogs zips anything, only when this
        /// directory exists.
        /// </summary>
        public static readonly string LogsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BelsaRen\Logs");
        public static string InstallerLogFile = Path.Combine(LogsDir, "installer.log");
        public static string InstallErrorLogFile = Path.Combine(LogsDir, "install_error.log");
        /// <summary>
        /// The limit is 512 × 1024 = 524,288 bytes. UploadInstallErrorLog sends the error log only
        /// when its length is at or below this.
        /// </summary>
        public static long LogFileUploadSizeLimit = 512 * 1024;

        /// <summary>
        /// Defaults to false, so the production addresses are used unless the flag is set first.
        /// </summary>
        public static bool IsRunInDemo { get; set; } = false;

    }
}
