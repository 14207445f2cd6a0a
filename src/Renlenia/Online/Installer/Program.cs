/*
 * Entry point: sets up file and Sentry logging, turns on visual styles, then runs InstallerForm
 * until it closes.
 */
using BelsaRen.Common;
using System;
using System.Windows.Forms;

namespace Renlenia.Online.Installer
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Logger.ConfigureFileAppender(Config.InstallerLogFile, Config.SentryDsn);
            Application.EnableVisualStyles();
            Application.Run(new InstallerForm());
        }
    }
}
