/*
 * Checks shared BelsaRen code: the order in which FinderSender picks a user id, the params
 * FinderUtils puts into an event, when WebView2Utils finds the runtime, what RegistryUtils writes,
 * and a SevenZipUtils zip and unzip round trip. Private members are reached by reflection, and
 * cached static fields are cleared between steps so each call works its result out again.
 * Parallelization is disabled for the assembly, so tests that change Config.WebCampaign and
 * current-user registry keys run one at a time.
 */
using BelsaRen.Common;
using BelsaRen.Finder;
using BelsaRen.Utils;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaRen.Tests
{
    public class BelsaRenTests
    {
        private const string WebView2Key = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        /// <summary>
        /// Calls a non-public static method by name; an exception inside it arrives wrapped in
        /// TargetInvocationException, and an unknown name ends in a NullReferenceException here.
        /// </summary>
        private static object Call(Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UserIdPrefersCampaignThenSmBiosThenTheKeptId()
        {
            // Clearing _userUniqueId makes GetUserUniqueId choose again rather than return the id
            // from the step before.
            SetStatic(typeof(FinderSender), "_userUniqueId", string.Empty);
            SetStatic(typeof(FinderSender), "_smBiosUuid", "SMBIOS-UUID");
            Config.WebCampaign = new WebCampaign { ID = "campaign-7" };
            Assert.Equal("campaign-7", Call(typeof(FinderSender), "GetUserUniqueId"));

            SetStatic(typeof(FinderSender), "_userUniqueId", string.Empty);
            Config.WebCampaign = new WebCampaign();
            // A campaign without an ID falls through to the SMBIOS UUID, so the campaign ID above
            // won over it.
            Assert.Equal("SMBIOS-UUID", Call(typeof(FinderSender), "GetUserUniqueId"));

            // Mono has no SMBIOS: the id kept in the registry is created once, then reused.
            SetStatic(typeof(FinderSender), "_userUniqueId", string.Empty);
            SetStatic(typeof(FinderSender), "_smBiosUuid", string.Empty);
            Config.WebCampaign = null;
            // With neither source, a GUID is created, upper-cased and stored through
            // RegistryUtils.
            var created = (string)Call(typeof(FinderSender), "GetUserUniqueId");
            Assert.True(Guid.TryParse(created, out _));
            Assert.Equal(created.ToUpper(), created);
            Assert.Equal(created, RegistryUtils.GetUserUniqueId());
            SetStatic(typeof(FinderSender), "_userUniqueId", string.Empty);
            // The same value comes back after the cache is cleared, so it was read back from the
            // registry.
            Assert.Equal(created, Call(typeof(FinderSender), "GetUserUniqueId"));
        }

        [Fact]
        public void EventsCarryTheDeviceIdAndTheCampaign()
        {
            Config.WebCampaign = new WebCampaign { ID = "campaign-7" };
            var start = (FinderEvent)Call(typeof(FinderUtils), "BuildFinderEvent", "pc_install_start", null);
            // Cleared before the second event, so its params must lack the campaign's ID.
            Config.WebCampaign = null;
            var plain = (FinderEvent)Call(typeof(FinderUtils), "BuildFinderEvent", "pc_install_fail", new JObject { { "fail_info", "x" } });

            Assert.Equal("pc_install_start", start.EventName);
            // Params is a JSON string holding device_unique_id, equal to the SMBIOS UUID, plus the
            // campaign's ID; the given fail_info is merged in the same way.
            // JToken.EqualityComparer compares the parsed trees, so property order does not
            // matter.
            Assert.Equal(JObject.Parse("{device_unique_id:'" + FinderSender.GetSmBiosUuid() + "',ID:'campaign-7'}"), JObject.Parse(start.Params), JToken.EqualityComparer);
            Assert.Equal(JObject.Parse("{fail_info:'x',device_unique_id:'" + FinderSender.GetSmBiosUuid() + "'}"), JObject.Parse(plain.Params), JToken.EqualityComparer);
            // TimeStamp is in Unix milliseconds and must fall within the five seconds before this
            // check.
            Assert.InRange(start.TimeStamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 5000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// 101.x with its exe counts as available; 100.x, a missing exe and an unparsable pv do
        /// not.
        /// </summary>
        [Theory]
        [InlineData("101.0.1210.39", true, true)]
        [InlineData("100.0.1185.36", true, false)]
        [InlineData("101.0.1210.39", false, false)]
        [InlineData("not a version", true, false)]
        public void WebView2NeedsAVersionAbove100AndItsExe(string version, bool exePresent, bool available)
        {
            var location = NewFolder();
            if (exePresent)
            {
                // The exe is put in a folder named after pv under location, the place the check is
                // expected to look.
                Directory.CreateDirectory(Path.Combine(location, version));
                File.WriteAllText(Path.Combine(location, version, "msedgewebview2.exe"), string.Empty);
            }
            Registry.SetValue(WebView2Key, "pv", version);
            Registry.SetValue(WebView2Key, "location", location);

            Assert.Equal(available, WebView2Utils.IsWebView2Available());
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\EdgeUpdate");
            Assert.False(WebView2Utils.IsWebView2Available());
        }

        [Fact]
        public void RegistryKeepsTheUserIdAndAnExistingIEEmulation()
        {
            Assert.True(RegistryUtils.SetUserUniqueId("ID-1"));
            Assert.Equal("ID-1", RegistryUtils.GetUserUniqueId());

            const string emulation = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // With false this is a no-op when the key is missing, so the first call below finds no
            // value and writes 9999.
            Registry.CurrentUser.DeleteSubKeyTree(emulation, false);
            RegistryUtils.TrySetRenleniaIEEmulation();
            Assert.Equal(9999, Registry.CurrentUser.OpenSubKey(emulation).GetValue("RenleniaClient.exe"));
            // An existing value is kept: the second call leaves 11001 in place.
            Registry.SetValue(@"HKEY_CURRENT_USER\" + emulation, "RenleniaClient.exe", 11001);
            RegistryUtils.TrySetRenleniaIEEmulation();
            Assert.Equal(11001, Registry.CurrentUser.OpenSubKey(emulation).GetValue("RenleniaClient.exe"));
        }

        [Fact]
        public void SevenZipZipsAFolderAndUnzipsThroughTheEmbedded7za()
        {
            var source = NewFolder();
            File.WriteAllText(Path.Combine(source, "installer.log"), "log line");
            var work = NewFolder();
            var contents = Path.Combine(work, "contents.7z");
            var withFolder = Path.Combine(work, "folder.7z");

            // Without the third argument the archive holds the folder's contents; with true the
            // folder itself is the top entry, hence the extra Path.GetFileName(source) level under
            // b.
            SevenZipUtils.Zip(source, contents);
            SevenZipUtils.Zip(source, withFolder, true);
            SevenZipUtils.Unzip(contents, Path.Combine(work, "a"));
            SevenZipUtils.Unzip(withFolder, Path.Combine(work, "b"));

            // The test expects 7za.exe in Config.AppDir once the calls above have run.
            Assert.True(File.Exists(Path.Combine(Config.AppDir, "7za.exe")));
            Assert.Equal("log line", File.ReadAllText(Path.Combine(work, "a", "installer.log")));
            Assert.Equal("log line", File.ReadAllText(Path.Combine(work, "b", Path.GetFileName(source), "installer.log")));
        }
    }
}
