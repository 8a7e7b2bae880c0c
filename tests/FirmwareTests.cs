using System;
using System.IO;
using iAnyGo.Helper;
using Xunit;

namespace iAnyGo.Tests
{
    // UpgradeVersionHelper (version order, upgrade/downgrade split) keeps a WPF ResourceDictionary in
    // a static field, so Mono cannot load the class at all; these tests cover what does load.
    public class FirmwareTests
    {
        private const string Plist = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>"
            + "<key>MobileDeviceSoftwareVersionsByVersion</key><dict><key>1</key><dict/></dict></dict></plist>";

        [Fact]
        public void BrokenCachedPlistStillAnswersThenAGoodOneIsRead()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            Directory.CreateDirectory(dir);
            string cache = Path.Combine(dir, "FirmwareVersion.plist");
            bool? answered = null;
            FirmwareInfo info = null;
            string message = null;
            Action<bool, FirmwareInfo, string> callback = (suc, i, msg) => { answered = suc; info = i; message = msg; };

            // A cache that does not parse is deleted, and the caller is told so.
            File.WriteAllText(cache, "<plist><dict><key>Broken");
            SoftwareVersionsHelper.GetFirmwareInfo("iPhone12,1", callback);
            Assert.False(answered);
            Assert.NotNull(message);
            Assert.False(File.Exists(cache));

            File.WriteAllText(cache, Plist);
            SoftwareVersionsHelper.GetFirmwareInfo("iPhone12,1", callback);
            Assert.True(answered);
            Assert.Equal("iPhone12,1", info.FirmwareVersion);
            Assert.False(string.IsNullOrEmpty(info.FirmwareURL));
        }

        [Fact]
        public void MaxFilterKeepsOnlyAcceptedEntries()
        {
            var mine = new FirmwareInfo { FirmwareURL = "https://firmware.example.com/a.ipsw", FirmwareVersion = "iPhone12,1" };
            var other = new FirmwareInfo { FirmwareURL = "https://firmware.example.com/b.ipsw", FirmwareVersion = "iPad8,1" };
            var noUrl = new FirmwareInfo { FirmwareVersion = "iPhone12,1" };
            VersionFilter filter = new VersionFilter("iPhone12,1");

            Assert.Same(mine, new[] { other, mine, noUrl }.MaxFilter(filter));
            Assert.Null(new[] { other, noUrl }.MaxFilter(filter));
        }
    }
}
