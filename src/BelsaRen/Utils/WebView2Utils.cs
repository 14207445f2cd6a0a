/*
 * Decides whether a usable WebView2 runtime is installed by reading the EdgeUpdate client keys in
 * the registry. IsWebView2Available asks GetWebView2VersionString for a version, which tries four
 * keys in a fixed order and returns the first non-empty result of
 * GetWebView2VersionStringFromRegistry. A key counts only if it has both a "pv" version value and
 * a "location" folder that actually contains the runtime executable. Failures along the way are
 * logged and end as "not available".
 */
using log4net;
using System;
using System.IO;
using System.Linq;

namespace BelsaRen.Utils
{
    public static class WebView2Utils
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebView2Utils));

        private const string REGISTRY_KEY_HKLM_X64_WEBVIEW2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKCU_X64_WEBVIEW2 = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKLM_X86_WEBVIEW2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKCU_X86_WEBVIEW2 = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        public static bool IsWebView2Available()
        {
            try
            {
                var webVersionString = GetWebView2VersionString();
                // Versions with a major part of 100 or less count as absent, e.g. "100.0.1185.36"
                // gives false while "101.0.1210.39" gives true. A string Version cannot parse
                // throws and ends in the catch, also giving false.
                if (!string.IsNullOrEmpty(webVersionString) && new Version(webVersionString).Major <= 100)
                {
                    webVersionString = string.Empty;
                }
                Logger.Info($"Current system WebView2 version is [{webVersionString}]");
                return !string.IsNullOrEmpty(webVersionString);
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to check WebView2 installation status.", e);
            }
            return false;
        }

        /// <summary>
        /// 获取 WebView2 版本
        /// </summary>
        /// <remarks>
        /// 参考 https://docs.microsoft.com/en-us/microsoft-edge/webview2/concepts/distribution#detect-if-a-webview2-runtime-is-already-installed
        /// </remarks>
        private static string GetWebView2VersionString()
        {
            try
            {
                // Keys are tried as HKLM_X64, HKCU_X64, HKLM_X86, then HKCU_X86; the first
                // yielding a version wins and later keys are not read.
                var webviewVersion = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKLM_X64_WEBVIEW2);
                if (!string.IsNullOrEmpty(webviewVersion))
                {
                    return webviewVersion;
                }
                webviewVersion = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKCU_X64_WEBVIEW2);
                if (!string.IsNullOrEmpty(webviewVersion))
                {
                    return webviewVersion;
                }
                webviewVersion = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKLM_X86_WEBVIEW2);
                if (!string.IsNullOrEmpty(webviewVersion))
                {
                    return webviewVersion;
                }
                webviewVersion = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKCU_X86_WEBVIEW2);
                if (!string.IsNullOrEmpty(webviewVersion))
                {
                    return webviewVersion;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("GetWebView2VersionString failed.", ex);
            }
            // An empty string, never null, means no key produced a version.
            return string.Empty;
        }

        private static string GetWebView2VersionStringFromRegistry(string registryKey)
        {
            try
            {
                // With a null default, Registry.GetValue yields null whether the key or just the
                // value is missing, so either case returns an empty string here.
                var version = Microsoft.Win32.Registry.GetValue(registryKey, "pv", null);
                if (version == null)
                {
                    return string.Empty;
                }

                var location = Microsoft.Win32.Registry.GetValue(registryKey, "location", null);
                if (location == null)
                {
                    return string.Empty;
                }

                // Searches the location folder and all its subfolders for a name ending in
                // msedgewebview2.exe; a missing or inaccessible folder throws and is caught below,
                // giving an empty string.
                var webview2ExeFiles = Directory.EnumerateFiles(location.ToString(), "*msedgewebview2.exe", SearchOption.AllDirectories);
                if (webview2ExeFiles.Any())
                {
                    // The "pv" value is returned as text only once the executable is found;
                    // otherwise this key is treated as having no runtime.
                    return version.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Check if WebView2 process file exist failed.", e);
            }

            return string.Empty;
        }
    }
}
