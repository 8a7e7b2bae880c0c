/*
 * Drives the simulated device by writing Device.json and user files into a TestDevice folder, then
 * checks how the device manager, backup view model, firmware list and restore helper react. The
 * constructor gives every test an empty folder and points DeviceMonitor at it, so each test starts
 * with no device connected. Device changes reach the program only on the monitor's 500 ms ticks,
 * so most checks poll with SpinWait.SpinUntil instead of asserting at once. The managers and
 * helpers come from GetInstance and outlive a single test, so handlers are unhooked and the
 * restore mode is reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using DeviceService;
using iAnyGo.Helper;
using iAnyGo.Manager;
using iAnyGo.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace iAnyGo.Tests
{
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Both paths sit beside the test binaries. The folder replaces the monitor's default
        /// Device folder for every test.
        /// </summary>
        private readonly string deviceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestDevice");
        private readonly string firmwareFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestFirmware.ipsw");

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Deleting
        /// first also clears anything a run that stopped early left behind.
        /// </summary>
        public DeviceTests()
        {
            if (Directory.Exists(deviceFolder))
                Directory.Delete(deviceFolder, true);
            Directory.CreateDirectory(deviceFolder);
            DeviceMonitor.DeviceFolder = deviceFolder;
        }

        public void Dispose()
        {
            Directory.Delete(deviceFolder, true);
            // File.Delete does not throw when the archive was never made, so tests that build no
            // firmware can share this Dispose.
            File.Delete(firmwareFile);
        }

        /// <summary>
        /// Writes Device.json directly rather than through DeviceMonitor.Write, so the program sees
        /// the change only on the monitor's next tick. State is given by name, and Json.NET reads a
        /// name back into the DeviceState enum.
        /// </summary>
        private void WriteDevice(string state, string productVersion = "iPhone12,1")
        {
            File.WriteAllText(Path.Combine(deviceFolder, "Device.json"), JsonConvert.SerializeObject(new { UniqueDeviceID = "TEST-0001", DeviceName = "Test iPhone", DeviceType = "iPhone 11", ProductVersion = productVersion, OSVersion = "14.6", BuildVersion = "18F72", State = state }));
        }

        /// <summary>
        /// An empty folder name puts the file at the root of the device folder, as Photo.jpg in the
        /// backup test shows.
        /// </summary>
        private string WriteUserFile(string folder, string name)
        {
            Directory.CreateDirectory(Path.Combine(deviceFolder, folder));
            string path = Path.Combine(deviceFolder, folder, name);
            File.WriteAllText(path, "data of " + name);
            return path;
        }

        /// <summary>
        /// The Restore.plist holds only the two keys that DeviceRestoreHelper.Restore reads. Create
        /// mode fails when the file already exists, so a test can build only one archive; Dispose
        /// removes it.
        /// </summary>
        private string MakeFirmware(string version, string build)
        {
            using (ZipArchive zip = ZipFile.Open(firmwareFile, ZipArchiveMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("Restore.plist").Open()))
                    writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>ProductVersion</key><string>" + version + "</string><key>ProductBuildVersion</key><string>" + build + "</string></dict></plist>");
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("Firmware/all_flash/LLB.img4").Open()))
                    writer.Write("boot loader");
            }
            return firmwareFile;
        }

        [Fact]
        public void DeviceManagerReportsADeviceThatAppearsChangesAndGoesAway()
        {
            DeviceManager manager = DeviceManager.GetInstance();
            // With no Device.json the manager still reports a device object, in state
            // Disconnected. Waiting for that first keeps a device left by an earlier test from
            // adding events to this list.
            Assert.True(SpinWait.SpinUntil(() => manager.CurrentDevice.State == DeviceState.Disconnected, 5000));
            List<DeviceModeEventArg> events = new List<DeviceModeEventArg>();
            ModeChangeEventHandler handler = (s, e) => { lock (events) events.Add(e); };
            // Events arrive on the monitor's timer thread, so the list is read and written under
            // its own lock.
            Func<DeviceState, bool> lastIs = state => { lock (events) return events.Count > 0 && events.Last().State == state; };
            manager.DeviceModePropertyChanged += handler;
            try
            {
                WriteDevice("Normal");
                // Each wait allows up to 5 s, about ten ticks of the monitor.
                Assert.True(SpinWait.SpinUntil(() => lastIs(DeviceState.Normal), 5000));
                Assert.Equal("iPhone12,1", manager.CurrentDevice.ProductVersion);
                WriteDevice("Recovery");
                Assert.True(SpinWait.SpinUntil(() => lastIs(DeviceState.Recovery), 5000));
                File.Delete(Path.Combine(deviceFolder, "Device.json"));
                Assert.True(SpinWait.SpinUntil(() => lastIs(DeviceState.Disconnected), 5000));
            }
            finally
            {
                manager.DeviceModePropertyChanged -= handler;
            }
            // The last three events are the device appearing, changing and going away.
            List<DeviceModeEventArg> tail = events.Skip(events.Count - 3).ToList();
            // Earlier events may have come in before the handler was hooked up or during the first
            // wait, so only the last three are compared.
            Assert.Equal("Normal Recovery Disconnected", string.Join(" ", tail.Select(e => e.State)));
            Assert.Equal(DeviceType.DeviceType_iPhone, tail[0].DeviceType);
            // ConnectStatus is 1 while a device is present and 0 once Device.json is gone.
            Assert.Equal(1, tail[1].ConnectStatus);
            Assert.Equal(0, tail[2].ConnectStatus);
            // After the device goes away, CurrentDevice is still an object, but its identity has
            // been cleared.
            Assert.Null(manager.CurrentDevice.UniqueDeviceID);
        }

        [Fact]
        public void BackupCopiesTheUserDataAndEndsInSuc()
        {
            WriteDevice("Normal");
            WriteUserFile("Notes", "Note1.txt");
            WriteUserFile("", "Photo.jpg");
            BackupViewModel viewModel = BackupViewModel.GetInstance();
            BackupStatus result = BackupStatus.BackupStatus_Unkown;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The callback may come from another thread, so the event lets the test wait up to 10
            // s for it.
            viewModel.BackupCallback = s => { result = s; done.Set(); };

            viewModel.Startbackup();

            Assert.True(done.Wait(10000));
            Assert.Equal(BackupStatus.BackupStatus_Suc, result);
            // The folder layout under the device folder is kept in the backup, and file contents
            // are copied unchanged.
            Assert.Equal("data of Note1.txt", File.ReadAllText(Path.Combine(viewModel.BackupPath, "Notes", "Note1.txt")));
            Assert.True(File.Exists(Path.Combine(viewModel.BackupPath, "Photo.jpg")));
            // Device.json holds the device's state, not its user data, so the backup leaves it
            // out, as GetUserFiles does.
            Assert.False(File.Exists(Path.Combine(viewModel.BackupPath, "Device.json")));
        }

        [Fact]
        public void StoppedBackupEndsInStopWithoutReportingAResult()
        {
            WriteDevice("Normal");
            // A thousand files make the copy last long enough to catch it while it is underway.
            for (int i = 0; i < 1000; i++)
                WriteUserFile("Photos", "IMG_" + i + ".jpg");
            BackupViewModel viewModel = BackupViewModel.GetInstance();
            bool reported = false;
            viewModel.BackupCallback = s => reported = true;
            DeviceBackupHelper library = DeviceBackupHelper.GetInstance();

            viewModel.Startbackup();
            Assert.True(SpinWait.SpinUntil(() => library.GetBackupStatus() == BackupStatus.BackupStatus_Underway, 5000));
            library.StopBackup();

            Assert.True(SpinWait.SpinUntil(() => library.GetBackupStatus() != BackupStatus.BackupStatus_Underway, 10000));
            Assert.Equal(BackupStatus.BackupStatus_Stop, library.GetBackupStatus());
            // Fewer than 1000 copied files shows the stop took effect in the middle of the copy.
            Assert.True(Directory.GetFiles(viewModel.BackupPath, "*", SearchOption.AllDirectories).Length < 1000);
            // The pause gives a late callback time to arrive before the test checks that none did.
            Thread.Sleep(200);
            Assert.False(reported);
        }

        [Fact]
        public void BackupLargerThanTheFreeSpaceReportsNoEnoughSpace()
        {
            WriteDevice("Normal");
            // A sparse file larger than the free space of the backup drive.
            using (FileStream stream = File.Create(Path.Combine(deviceFolder, "Video.mov")))
                stream.SetLength(new DriveInfo(Path.GetPathRoot(deviceFolder)).AvailableFreeSpace + (1L << 30));
            BackupViewModel viewModel = BackupViewModel.GetInstance();
            BackupStatus result = BackupStatus.BackupStatus_Unkown;
            viewModel.BackupCallback = s => result = s;

            viewModel.Startbackup();

            // The result is checked without waiting, so the missing space has to be reported
            // before Startbackup returns.
            Assert.Equal(BackupStatus.BackupStatus_NoEnoughSpace, result);
            // Nothing is copied when the space check fails.
            Assert.False(File.Exists(Path.Combine(viewModel.BackupPath, "Video.mov")));
        }

        [Fact]
        public void FirmwareListSplitsIntoVersionsAboveAndBelowTheDevicesOwn()
        {
            // The shipped Config\firmware_list_test.json answers when the vendor's server can't be reached.
            WriteDevice("Normal");
            // Waiting for the build makes sure the manager has read this test's device before the
            // firmware list is asked for.
            Assert.True(SpinWait.SpinUntil(() => DeviceManager.GetInstance().CurrentDevice.BuildVersion == "18F72", 5000));

            // Both lists run newest first: 15.0 and 14.7.1 lie above the device's 14.6, and 14.4
            // and 13.7 lie below it.
            Assert.Equal("15.0 14.7.1", string.Join(" ", UpgradeVersionHelper.GetUpgradeFirmwareVersionInfo().Select(f => f.FirmwareVersion)));
            Assert.Equal("14.4 13.7", string.Join(" ", UpgradeVersionHelper.GetDowngradeFirmwareVersionInfo().Select(f => f.FirmwareVersion)));
            // CurrentVersion is the device's OSVersion as written by WriteDevice.
            Assert.Equal("14.6", UpgradeVersionHelper.CurrentVersion);

            // A device the list lacks gets no entries, not those of the device before it.
            WriteDevice("Normal", "iPad8,1");
            Assert.True(SpinWait.SpinUntil(() => DeviceManager.GetInstance().CurrentDevice.ProductVersion == "iPad8,1", 5000));
            Assert.Empty(UpgradeVersionHelper.GetUpgradeFirmwareVersionInfo());
        }

        /// <summary>
        /// Normal mode keeps the user data and Advance mode erases it, matching the keepUserData
        /// flag of DeviceRestoreHelper.Restore.
        /// </summary>
        [Theory]
        [InlineData(RestoreMode.Normal, true)]
        [InlineData(RestoreMode.Advance, false)]
        public void RestoreLeavesTheDeviceOnTheFirmwareAndErasesUserDataOnlyInAdvanceMode(RestoreMode mode, bool kept)
        {
            WriteDevice("Trusted");
            string userFile = WriteUserFile("Notes", "Note1.txt");
            RestoreHelper helper = RestoreHelper.GetInstance();
            List<RepairSystemStatus> statuses = new List<RepairSystemStatus>();
            RepairStatusChangedEventHandle handler = (s, e) => statuses.Add(e.Statue);
            helper.RepairStatusChanged += handler;
            // The mode is set on a helper that outlives this test, so the finally block puts it
            // back to Normal for the tests that follow.
            helper.CurrentRestoreMode = mode;
            try
            {
                Assert.True(helper.Restore(MakeFirmware("15.0", "19A346")));
            }
            finally
            {
                helper.RepairStatusChanged -= handler;
                helper.CurrentRestoreMode = RestoreMode.Normal;
            }

            // Only two statuses are raised: Start, then Succeed.
            Assert.Equal("Start Succeed", string.Join(" ", statuses));
            DeviceInfo device = DeviceManager.GetInstance().CurrentDevice;
            Assert.Equal("15.0", device.OSVersion);
            Assert.Equal("19A346", device.BuildVersion);
            // The device passes through Recovery and Restore but ends in Trusted, the state it had
            // before the restore.
            Assert.Equal(DeviceState.Trusted, device.State);
            Assert.Equal(kept, File.Exists(userFile));
            // The mask state set during the restore is cleared again once the restore ends.
            Assert.False(DeviceManager.GetInstance().isMaskState);
        }

        [Fact]
        public void RestoreOfABrokenFileFailsAndCountsTheRetry()
        {
            WriteDevice("Normal");
            // A file that is not a zip archive makes the restore fail before the device is
            // touched.
            File.WriteAllText(firmwareFile, "not a zip archive");
            RestoreHelper helper = RestoreHelper.GetInstance();
            List<RepairSystemStatus> statuses = new List<RepairSystemStatus>();
            RepairStatusChangedEventHandle handler = (s, e) => statuses.Add(e.Statue);
            helper.RepairStatusChanged += handler;
            try
            {
                Assert.False(helper.Restore(firmwareFile));
                // The first failure counts no retry and the second counts one, so the count covers
                // only the attempts after the first.
                Assert.Equal(0, helper.GetRetryTimes());
                Assert.False(helper.Restore(firmwareFile));
                Assert.Equal(1, helper.GetRetryTimes());
            }
            finally
            {
                helper.RepairStatusChanged -= handler;
            }

            Assert.Equal(RepairSystemStatus.Failed, statuses.Last());
            // Read goes straight to Device.json, and the OSVersion there is still the 14.6 that
            // WriteDevice wrote.
            Assert.Equal("14.6", DeviceMonitor.GetInstance().Read().OSVersion);
            Assert.False(DeviceManager.GetInstance().isMaskState);
        }
    }
}
