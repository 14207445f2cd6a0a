/*
 * Reports whether .NET Framework 4.6.2 or later is installed from the Release value under the HKLM
 * v4 Full setup key; a missing key or a value that is not an int gives false.
 */
using Microsoft.Win32;

namespace BelsaRen.Utils
{
    public static class NetfxUtils
    {
        private const string NetfxV4FullKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// 394802 is the lowest Release value of .NET Framework 4.6.2.
        /// </summary>
        private const int Net462Release = 394802;

        public static bool IsNet462OrLaterInstalled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(NetfxV4FullKey))
            {
                return key?.GetValue("Release") is int release && release >= Net462Release;
            }
        }
    }
}
