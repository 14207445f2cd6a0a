/*
 * Drives the 7za.exe command-line tool for archiving and extraction. The executable is copied out
 * of this assembly's embedded resources into the application data folder on first need and reused
 * afterwards. Unzip and Zip build a quoted command string and hand it to ProcessSevenZipCommand,
 * which starts 7za.exe hidden and blocks until it exits.
 */
using log4net;
using BelsaRen.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelsaRen.Utils
{
    /// <summary>
    /// Runs the bundled 7za.exe as a hidden child process. Every failure of 7za.exe is logged and
    /// swallowed, so callers get no result; only a target archive that Zip cannot delete throws.
    /// </summary>
    public static class SevenZipUtils
    {
        private const string AddCommandFormat = "a {0} {1}";
        /// <summary>
        /// -o takes the output folder with no space after it, and -aoa overwrites existing files
        /// without prompting, so the hidden process never waits for input.
        /// </summary>
        private const string ExtractCommandFormat = "x {0} -o{1} -aoa";

        private static readonly ILog log = LogManager.GetLogger(typeof(SevenZipUtils));
        private static readonly string SevenZipExePath = Path.Combine(Config.AppDir, "7za.exe");

        public static void Unzip(string sourceFilePath, string targetDirectoryPath)
        {
            if (!IsExistsSevenZipExeFile())
            {
                return;
            }

            ProcessSevenZipCommand(string.Format(ExtractCommandFormat, WrapPath(sourceFilePath), WrapPath(targetDirectoryPath)));
        }

        public static void Zip(string sourcePath, string targetPath, bool containDirPrefixInArchive = false)
        {
            // Appending "\*" archives the folder's contents rather than the folder, e.g.
            // "C:\Temp\Logs" becomes "C:\Temp\Logs\*" and entries are stored as "installer.log"
            // instead of "Logs\installer.log". A file path, or a directory with
            // containDirPrefixInArchive true, passes unchanged.
            if (!containDirPrefixInArchive && Directory.Exists(sourcePath))
            {
                sourcePath += "\\*";
            }
            Zip(new[] { sourcePath }, targetPath);
        }

        private static void Zip(System.Collections.Generic.IEnumerable<string> sourcePaths, string targetPath)
        {
            // The "a" command adds to an existing archive, so an old file at targetPath is removed
            // first to get an archive holding only the new sources.
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

            ProcessSevenZipCommand(string.Format(AddCommandFormat, WrapPath(targetPath), string.Join(" ", sourcePaths.Select(WrapPath))));
        }

        private static void ProcessSevenZipCommand(string command)
        {
            try
            {
                if (!IsExistsSevenZipExeFile())
                {
                    return;
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo(SevenZipExePath, command)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(processStartInfo))
                {
                    // Blocks the calling thread until 7za.exe exits; the exit code is not read.
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to process 7za.exe. Command is " + command + ".", e);
            }
        }

        private static bool IsExistsSevenZipExeFile()
        {
            try
            {
                if (File.Exists(SevenZipExePath))
                {
                    return true;
                }

                var dirName = Path.GetDirectoryName(SevenZipExePath);

                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }

                var assembly = Assembly.GetExecutingAssembly();
                // Single requires exactly one embedded resource name containing "7za.exe"; none or
                // several throws, which the catch turns into false.
                var resName = assembly.GetManifestResourceNames().Single(x => x.Contains("7za.exe"));
                using (var resFileStream = assembly.GetManifestResourceStream(resName))
                using (var copyFileStream = new FileStream(SevenZipExePath, FileMode.Create))
                {
                    resFileStream.CopyTo(copyFileStream);
                }

                return File.Exists(SevenZipExePath);
            }
            catch (Exception e)
            {
                log.Warn("Failed to check 7za.exe file exists.", e);
                return false;
            }
        }

        private static string WrapPath(string path)
        {
            // Quotes keep a path containing spaces as one argument on the 7za.exe command line.
            return @"""" + path + @"""";
        }
    }
}
