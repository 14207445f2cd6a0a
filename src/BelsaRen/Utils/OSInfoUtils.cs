using Microsoft.Win32;
using System;

namespace BelsaRen.Utils
{
    public static class OSInfoUtils
    {
        private const string REGISTRY_KEY_SYSTEM_ENVIRONMENT = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Windows 7 is version 6.1.
        /// </summary>
        public static bool IsWin7OrLater => Environment.OSVersion.Version >= new Version(6, 1);

        /// <summary>
        /// The machine-wide PROCESSOR_ARCHITECTURE names the native processor, also when this
        /// process runs emulated as x86 or x64.
        /// </summary>
        public static bool IsArm64Platform()
        {
            var architecture = Registry.GetValue(REGISTRY_KEY_SYSTEM_ENVIRONMENT, "PROCESSOR_ARCHITECTURE", null) as string;
            return string.Equals(architecture, "ARM64", StringComparison.OrdinalIgnoreCase);
        }
    }
}
