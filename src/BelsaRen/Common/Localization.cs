/*
 * Supplies every user-facing string of the installer in Simplified Chinese or English. Each
 * property is computed on read and chooses its text from IsChinese, so callers read the property
 * wherever the text is needed. Several strings are composite-format templates with {0} or {1}
 * placeholders that the caller must fill through string.Format.
 */
using System.Threading;

namespace BelsaRen.Common
{
    internal static class Localization
    {
        public static string DialogTitleText => IsChinese ? "坚果云安装器" : "BelsaRen";

        public static string PreparingToDownload => IsChinese ? "正在准备下载坚果云客户端..." : "Preparing to download Renlenia client...";

        /// <summary>
        /// Takes two arguments: {0} is the percentage and {1} the speed text, to which the template
        /// appends "/s", e.g. Format(text, 42, "1.2 MB") ends in "downloaded: 42%  speed: 1.2
        /// MB/s".
        /// </summary>
        public static string ProgressDownloadingText => IsChinese ? "正在下载坚果云客户端... 已下载：{0}%  速度：{1}/s" : "Downloading Renlenia client... downloaded: {0}%  speed: {1}/s";

        public static string InstallingText => IsChinese ? "正在安装坚果云客户端..." : "Installing Renlenia client...";

        public static string VerifyingDownloadedFileText => IsChinese ? "正在验证已下载文件..." : "Verifying downloaded file...";

        public static string InstallSuccess => IsChinese ? "安装成功" : "Install success";

        /// <summary>
        /// {0} takes the failure detail; DownloadFailed below has the same single-placeholder
        /// shape.
        /// </summary>
        public static string InstallFailed => IsChinese ? "安装失败：{0}" : "Install failed: {0}";

        public static string DownloadFailed => IsChinese ? "下载失败：{0}" : "Download failed: {0}";

        public static string ContactService => IsChinese ? "如有问题，请联系坚果云客服。" : "If you have any questions, please contact Customer Support.";

        public static string NetWorkDisconnected => IsChinese ? "无法连接至服务器，请检查您的网络设置后重试。" : "Server cannot be connected, please check your network settings and retry.";

        public static string UninstallClientTipTitle => IsChinese ? "取消安装客户端" : "Cancel installation";

        public static string UninstallClientTipContent => IsChinese ? "您确定要取消安装坚果云客户端吗？" : "Are you sure you want to cancel installation?";

        public static string SignatureNotValid => IsChinese ? "文件签名无效，请尝试重新下载。" : "Signature of the downloaded file is invalid, please try download it again.";

        public static string UnableVerifySignature => IsChinese ? "无法验证已下载文件的签名，请与客服联系寻求帮助。" : "Unable to verify signature, please contact Support for assistance.";

        public static string LaunchButtonText => IsChinese ? "启动" : "Launch";

        public static string RetryButtonText => IsChinese ? "重试" : "Retry";

        public static string PackLogsButtonText => IsChinese ? "打包日志" : "Pack Logs";

        public static string PackLogsDialogTitle => IsChinese ? "打包坚果云日志" : "Package Renlenia Log";

        /// <summary>
        /// {0} is the only varying part of the archive name; the ".zip" extension is fixed by the
        /// template in both languages.
        /// </summary>
        public static string PackLogsFileName => IsChinese ? "坚果云安装日志_{0}.zip" : "Renlenia_Install_Logs_{0}.zip";

        public static string UnsupportSystem => IsChinese ? "您的系统不支持坚果云客户端，请使用网页版!" : "Unsupported system for the Renlenia client. Please use the web version.";



        public static string MessageBoxButton_Ok => IsChinese ? "确定" : "Ok";

        public static string MessageBoxButton_Yes => IsChinese ? "是" : "Yes";

        public static string MessageBoxButton_No => IsChinese ? "否" : "No";



        /// <summary>
        /// Each of these four ends with its numeric code in parentheses in both languages, so the
        /// code a user reports is the same whatever the language; the 3010 text describes success
        /// that needs a reboot, not a failure.
        /// </summary>
        public static string ERROR_INSTALL_FAILURE => IsChinese ? "安装过程中遇到意外错误，请检查后重试。(1603)" : "Fatal error during installation.(1603)";

        public static string ERROR_INSTALL_ALREADY_RUNNING => IsChinese ? "另一个安装正在进行中，在继续此安装之前请先完成其他安装。(1618)" : "Another installation is already in progress. Complete that installation before proceeding with this install.(1618)";

        public static string ERROR_INSTALL_PACKAGE_REJECTED => IsChinese ? "系统策略禁止此安装，请联系您的系统管理员。(1625)" : "This installation is forbidden by system policy. Contact your system administrator.(1625)";

        public static string ERROR_SUCCESS_REBOOT_REQUIRED => IsChinese ? "安装已经成功。但需要系统重新启动后，更改才会生效。(3010)" : "The requested operation is successful. Changes will not be effective until the system is rebooted.(3010)";



        /// <summary>
        /// Builds a new array on every read, so a caller that changes the returned array does not
        /// affect later reads.
        /// </summary>
        public static string[] ERROR_DETAIL_IGNORE_PREFIXES => new[]
        {
            "===",
            "操作结束",
            "Action ended"
        };


        /// <summary>
        /// LCID 2052 is Chinese (Simplified, PRC); any other UI culture, including other Chinese
        /// variants, gets English. The value is read once, from the UI culture of the thread that
        /// first touches this class, so later culture changes do not switch the language.
        /// </summary>
        public static readonly bool IsChinese = Thread.CurrentThread.CurrentUICulture.LCID == 2052;
    }
}
