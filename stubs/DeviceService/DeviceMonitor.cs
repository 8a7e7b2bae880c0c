// Stand-in for the vendor's device library: the device is a folder holding Device.json (its
// identity, firmware and state) beside the files that are its user data; the folder is polled.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceService
{
    public class DeviceInfo
    {
        public string UniqueDeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string ProductVersion { get; set; }
        public string OSVersion { get; set; }
        public string BuildVersion { get; set; }
        public DeviceState State { get; set; }
    }

    public class DeviceMonitor
    {
        // Where the simulated device lives; the default is the Device folder beside the program.
        public static string DeviceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device");

        static DeviceMonitor Instance = null;

        public static DeviceMonitor GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new DeviceMonitor();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        private readonly object checkLock = new object();
        private Timer timer;
        private string lastInfo = "";

        // Raised with the device as it now is, or null when it went away.
        public event Action<DeviceInfo> DeviceChanged;

        private static string InfoFile
        {
            get { return Path.Combine(DeviceFolder, "Device.json"); }
        }

        // The driver service is ready once the device is being watched.
        public bool IsServiceRunning()
        {
            return timer != null;
        }

        public void Start()
        {
            if (timer == null)
                timer = new Timer(p => Check(), null, 0, 500);
        }

        public DeviceInfo Read()
        {
            return File.Exists(InfoFile) ? JsonConvert.DeserializeObject<DeviceInfo>(File.ReadAllText(InfoFile)) : null;
        }

        internal void Write(DeviceInfo info)
        {
            File.WriteAllText(InfoFile, JsonConvert.SerializeObject(info, Formatting.Indented, new StringEnumConverter()));
            Check();
        }

        // Every file of the device folder but Device.json; throws when there is no device.
        internal string[] GetUserFiles()
        {
            if (!File.Exists(InfoFile))
                throw new IOException("No device connected.");
            return Directory.GetFiles(DeviceFolder, "*", SearchOption.AllDirectories).Where(f => Path.GetFullPath(f) != Path.GetFullPath(InfoFile)).ToArray();
        }

        private void Check()
        {
            lock (checkLock)
            {
                DeviceInfo info;
                try
                {
                    info = Read();
                    if (info == null && File.Exists(InfoFile))
                        return;
                }
                catch (Exception)
                {
                    // An empty or broken file is one caught while it is written: it is read again on the next tick.
                    return;
                }
                string current = JsonConvert.SerializeObject(info);
                if (current == lastInfo)
                    return;
                lastInfo = current;
                DeviceChanged?.Invoke(info);
            }
        }
    }
}
