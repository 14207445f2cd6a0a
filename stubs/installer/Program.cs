// Stand-in for the client's full installer (an MSI bootstrapper). Called as
// "<file> /qn /Le <log>", it writes an MSI-style log to <log> and exits with the code in the
// environment variable CLIENT_INSTALLER_EXIT_CODE (0 when unset).
using System;
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        var logIndex = Array.FindIndex(args, a => a.Equals("/Le", StringComparison.OrdinalIgnoreCase)) + 1;
        int.TryParse(Environment.GetEnvironmentVariable("CLIENT_INSTALLER_EXIT_CODE"), out var exitCode);
        var now = DateTime.Now;
        if (logIndex > 0 && logIndex < args.Length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[logIndex])));
            File.WriteAllLines(args[logIndex], new[]
            {
                $"=== Logging started: {now:d}  {now:T} ===",
                $"Action start {now:T}: INSTALL.",
                exitCode == 0 ? "Product: Renlenia -- Installation completed successfully." : $"Product: Renlenia -- Error {exitCode}. Installation failed.",
                $"Action ended {now:T}: INSTALL. Return value {(exitCode == 0 ? 1 : 3)}.",
                $"=== Logging stopped: {now:d}  {now:T} ==="
            });
        }
        return exitCode;
    }
}
