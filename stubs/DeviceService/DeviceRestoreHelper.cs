// Stand-in for the vendor's device library: restores an extracted firmware onto the simulated
// device, which then reports the firmware's version and build in the state it had before.
using System;
using System.IO;
using Peldabex.Util.PListNet;
using Peldabex.Util.PListNet.Nodes;

namespace DeviceService
{
    public class DeviceRestoreHelper
    {
        static DeviceRestoreHelper Instance = null;

        public static DeviceRestoreHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new DeviceRestoreHelper();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        // Restores the firmware in firmwareFolder, reporting percent done; user data is erased
        // unless keepUserData. Returns false when the firmware or the device is missing.
        public bool Restore(string firmwareFolder, bool keepUserData, Action<double> progress)
        {
            string plistFile = Path.Combine(firmwareFolder, "Restore.plist");
            DeviceMonitor monitor = DeviceMonitor.GetInstance();
            DeviceInfo device = monitor.Read();
            if (!File.Exists(plistFile) || device == null)
                return false;
            DictionaryNode plist;
            using (Stream stream = File.OpenRead(plistFile))
                plist = (DictionaryNode)PList.Load(stream);

            DeviceState before = device.State;
            device.State = DeviceState.Recovery;
            monitor.Write(device);
            progress(10);
            device.State = DeviceState.Restore;
            monitor.Write(device);
            if (!keepUserData)
            {
                foreach (string file in monitor.GetUserFiles())
                    File.Delete(file);
            }
            progress(50);
            device.OSVersion = ((StringNode)plist["ProductVersion"]).Value;
            device.BuildVersion = ((StringNode)plist["ProductBuildVersion"]).Value;
            // The device comes back up in the state it had before the restore.
            device.State = before;
            monitor.Write(device);
            progress(100);
            return true;
        }
    }
}
