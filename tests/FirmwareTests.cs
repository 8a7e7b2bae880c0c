/*
 * Checks how SoftwareVersionsHelper reads a cached Config\FirmwareVersion.plist: a broken cache is
 * deleted, and a good one is queried by product type for a single build or a list of builds. Also
 * checks how the MaxFilter extension picks among FirmwareInfo entries with a VersionFilter.
 */
using System;
using System.IO;
using iAnyGo.Helper;
using Xunit;

namespace iAnyGo.Tests
{
    public class FirmwareTests
    {
        // One build's Restore entry, as the version plist holds it.
        private static string Build(string build, string version)
        {
            // The URL and SHA1 each carry the version, so an assertion can tell which build was
            // picked.
            return "<key>" + build + "</key><dict><key>Restore</key><dict><key>BuildVersion</key><string>" + build + "</string>"
                + "<key>FirmwareURL</key><string>https://firmware.example.com/" + version + ".ipsw</string>"
                + "<key>FirmwareSHA1</key><string>sha1-" + version + "</string><key>ProductVersion</key><string>" + version + "</string></dict></dict>";
        }

        [Fact]
        public void BrokenCachedPlistStillAnswersThenAGoodOneIsRead()
        {
            // The cache is written beside the test binaries, where the helper looks for
            // Config\FirmwareVersion.plist.
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            Directory.CreateDirectory(dir);
            string cache = Path.Combine(dir, "FirmwareVersion.plist");
            bool? answered = null;
            FirmwareInfo info = null;
            string message = null;
            // The callback stores the last answer. The asserts follow each call at once, so the
            // helper has to answer before it returns.
            Action<bool, FirmwareInfo, string> callback = (suc, i, msg) => { answered = suc; info = i; message = msg; };

            // A cache that does not parse is deleted, and the caller is told so.
            File.WriteAllText(cache, "<plist><dict><key>Broken");
            SoftwareVersionsHelper.GetFirmwareInfo("iPhone12,1", callback);
            Assert.False(answered);
            Assert.NotNull(message);
            Assert.False(File.Exists(cache));

            // The nesting runs MobileDeviceSoftwareVersionsByVersion, key 1,
            // MobileDeviceSoftwareVersions, then product type, then build, then Restore.
            // iPhone12,1 has builds for 9.3 and 14.6, and iPad8,1 has one for 15.0.
            File.WriteAllText(cache, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>MobileDeviceSoftwareVersionsByVersion</key>"
                + "<dict><key>1</key><dict><key>MobileDeviceSoftwareVersions</key><dict><key>iPhone12,1</key><dict>" + Build("17E262", "9.3") + Build("18F72", "14.6")
                + "</dict><key>iPad8,1</key><dict>" + Build("19A346", "15.0") + "</dict></dict></dict></dict></dict></plist>");
            SoftwareVersionsHelper.GetFirmwareInfo("iPhone12,1", callback);
            Assert.True(answered);
            // Picking 14.6 over 9.3 needs a numeric version comparison, because as strings "9.3"
            // sorts after "14.6".
            Assert.Equal("https://firmware.example.com/14.6.ipsw", info.FirmwareURL);
            Assert.Equal("sha1-14.6", info.FirmwareSHA1);
            // The build version is reported as the version followed by the build in brackets.
            Assert.Equal("14.6 (18F72)", info.FirmwareBuildVersion);
            SoftwareVersionsHelper.GetFirmwareInfo("iPhone13,2", callback);
            // A product type that the plist lacks gives a null FirmwareInfo.
            Assert.Null(info);
            int count = 0;
            SoftwareVersionsHelper.GetFirmwareInfoList("iPhone12,1", (suc, list, msg) => count = list.Count);
            // The list holds both builds of iPhone12,1.
            Assert.Equal(2, count);
        }

        [Fact]
        public void MaxFilterKeepsOnlyAcceptedEntries()
        {
            var high = new FirmwareInfo { FirmwareURL = "https://firmware.example.com/14.6.ipsw", FirmwareVersion = "14.6" };
            var low = new FirmwareInfo { FirmwareURL = "https://firmware.example.com/9.3.ipsw", FirmwareVersion = "9.3" };
            var noUrl = new FirmwareInfo { FirmwareVersion = "15.0" };
            VersionFilter filter = new VersionFilter("iPhone12,1");

            // noUrl has the highest version, 15.0, yet is not chosen, so an entry without a URL is
            // dropped; 14.6 beats 9.3 by numeric comparison.
            Assert.Same(high, new[] { low, high, noUrl }.MaxFilter(filter));
            // When no entry is accepted, MaxFilter returns null rather than throwing.
            Assert.Null(new[] { noUrl }.MaxFilter(filter));
        }
    }
}
