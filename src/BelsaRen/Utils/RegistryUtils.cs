/*
 * Reads and writes per-user values under HKEY_CURRENT_USER\Software\Renlenia, namely the install
 * channel and a user unique id, and adds the client executable to the Internet Explorer browser
 * emulation feature key. Every method catches and logs all exceptions, so registry errors never
 * reach callers. Instead callers get a fallback: an empty string, false, or no effect.
 */
using log4net;
using Microsoft.Win32;
using System;

namespace BelsaRen.Utils
{
    public static class RegistryUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryUtils));

        /// <summary>
        /// The full path includes the hive name because Registry.SetValue and GetValue take a
        /// root-prefixed key name; the emulation key below is relative because it is opened from
        /// Registry.CurrentUser.
        /// </summary>
        private const string REGISTRY_KEY_SOFTWARE_RENLENIA = @"HKEY_CURRENT_USER\Software\Renlenia";

        private const string REGISTRY_NAME_CHANNEL = "InstallChannel";

        private const string REGISTRY_NAME_USER_UNIQUE_ID = "UserUniqueId";

        private const string REGISTRY_KEY_IE_EMULATION = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        private const string RenleniaClientExeName = "RenleniaClient.exe";

        public static void SetInstallChannel(string channel)
        {
            try
            {
                // Registry.SetValue creates the key if it is missing and stores a string as
                // REG_SZ; a null channel makes it throw, which is logged here.
                Registry.SetValue(REGISTRY_KEY_SOFTWARE_RENLENIA, REGISTRY_NAME_CHANNEL, channel);
            }
            catch (Exception e)
            {
                Log.Error("Failed to set HKEY_CURRENT_USER\\Software\\Renlenia value from registry InstallChannel", e);
            }
        }

        /// <summary>
        /// 获取注册表的 UserUniqueId 值
        /// </summary>
        /// <returns>
        /// If failed, return EmptyString instead.
        /// </returns>
        public static string GetUserUniqueId()
        {
            try
            {
                // GetValue returns the empty-string default when the key exists but the value does
                // not, and null when the key is missing; both cases end as an empty string.
                var value = Registry.GetValue(REGISTRY_KEY_SOFTWARE_RENLENIA, REGISTRY_NAME_USER_UNIQUE_ID, string.Empty);
                if (value != null)
                {
                    // A value stored with a non-string kind, such as a DWORD, makes this cast
                    // throw, so the method logs the error and falls back to an empty string.
                    return (string)value;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get HKEY_CURRENT_USER\\Software\\Renlenia value from registry UserUniqueId", e);
            }

            return string.Empty;
        }

        public static bool SetUserUniqueId(string id)
        {
            try
            {
                Registry.SetValue(REGISTRY_KEY_SOFTWARE_RENLENIA, REGISTRY_NAME_USER_UNIQUE_ID, id);
                // Reaching this line means the write went through; any failure skips it and
                // returns false.
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to set HKEY_CURRENT_USER\\Software\\Renlenia value from registry UserUniqueId", e);
            }

            return false;
        }

        public static void TrySetRenleniaIEEmulation()
        {
            try
            {
                // CreateSubKey opens the key if it exists or creates it, in both cases with write
                // access to the subtree.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY_IE_EMULATION, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // 修复 IE 版本过低的情况下，客户端内部浏览器的 js 编译问题。
                    var value = key.GetValue(RenleniaClientExeName);
                    // The value is written only when absent, so an existing setting for this
                    // executable is never overwritten.
                    if (value == null)
                    {
                        Log.Info("Set IE FEATURE_BROWSER_EMULATION registry.");
                        // Keyed by executable file name, so it only applies to a process named
                        // RenleniaClient.exe.
                        key.SetValue(RenleniaClientExeName, 9999, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to set IE FEATURE_BROWSER_EMULATION registry.", e);
            }
        }
    }
}
