/*
 * Sets up log4net for the installer and reads its log back. ConfigureFileAppender attaches a UTF-8
 * file appender and a Sentry appender to the root logger. The file appender takes Info and above,
 * and the Sentry appender takes only Error and above. TryGetInstallerErrorDetail turns a log file
 * into one block of error text.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Util;
using SharpRaven.Log4Net;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BelsaRen.Common
{
    static class Logger
    {
        /// <summary>
        /// Joins every line that does not start with an ignored prefix (case-insensitive), ending
        /// each with "\n". For example, lines A, ignored, B give "A\nB\n". A missing file, a read
        /// error or no remaining line gives false.
        /// </summary>
        public static bool TryGetInstallerErrorDetail(string logFile, out string detail)
        {
            detail = string.Empty;
            try
            {
                if (!File.Exists(logFile))
                {
                    return false;
                }

                var logLines = File.ReadAllLines(logFile);
                for (int i = 0; i < logLines.Length; ++i)
                {
                    var line = logLines[i];
                    if (Localization.ERROR_DETAIL_IGNORE_PREFIXES.Any(p => line.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    detail += line + "\n";
                }

                return !string.IsNullOrEmpty(detail);
            }
            catch
            {
                return false;
            }
        }

        public static void ConfigureFileAppender(string logFile, string dsn)
        {
            var fileAppender = GetFileAppender(logFile);
            var sentryAppender = GetSentryAppender(dsn);
            // Both appenders go on the root logger, which is set to Info, so Debug events reach
            // neither of them. Each appender's own threshold then filters further.
            BasicConfigurator.Configure(fileAppender, sentryAppender);
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;
        }

        private static IAppender? GetFileAppender(string logFile)
        {
            var layout = new PatternLayout("%date %-5level %logger - %message%newline")
            {
                Header = "[Header]\n",
                Footer = "[Footer]\n\n"
            };
            // ActivateOptions has to run after the properties are set, because log4net applies
            // them only then.
            layout.ActivateOptions();

            // MinimalLock opens the file only for each write and closes it afterwards. Between
            // writes the file can be read, as TryGetInstallerErrorDetail does.
            var appender = new FileAppender
            {
                File = logFile,
                Encoding = Encoding.UTF8,
                Threshold = Level.Info,
                Layout = layout,
                AppendToFile = true,
                LockingModel = new FileAppender.MinimalLock()
            };

            appender.ActivateOptions();
            return appender;
        }

        private static IAppender? GetSentryAppender(string dsn)
        {
            var appender = new SentryAppender
            {
                DSN = dsn,
                Threshold = Level.Error,
                Name = "SentryAppender"
            };
            appender.ActivateOptions();
            return appender;
        }
    }
}
