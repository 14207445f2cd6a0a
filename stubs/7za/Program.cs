// Stand-in for the Windows 7za.exe (which can't be had here): hands its arguments, such as
// "a <archive> <files>" or "x <archive> -o<dir> -aoa", to Debian's 7za (p7zip-full), with "\" read
// as "/", and returns its exit code.
using System.Diagnostics;
using System.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        var arguments = string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\""));
        using (var process = Process.Start(new ProcessStartInfo("7za", arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
