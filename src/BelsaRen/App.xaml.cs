/*
 * Sets up file and Sentry logging, fires the install-start event without awaiting it, then shows
 * the main window.
 */
using BelsaRen.Common;
using BelsaRen.Utils;
using System.Windows;

namespace BelsaRen
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.ConfigureFileAppender(Config.InstallerLogFile, Config.SentryDsn);
            FinderUtils.SendInstallStartEventAsync();
            new MainWindow().Show();
        }
    }
}
