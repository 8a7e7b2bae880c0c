using DeviceService;

namespace iAnyGo.Manager
{
    public class DeviceManager
    {
        static DeviceManager Instance = null;

        public static DeviceManager GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new DeviceManager();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        // Raised on every change of the device.
        public event ModeChangeEventHandler DeviceModePropertyChanged;

        // True while a restore runs, so pages do not leave on the reboots it causes.
        public bool isMaskState = false;

        // With no device it holds no data and its State is Disconnected.
        public DeviceInfo CurrentDevice { get; private set; } = new DeviceInfo { State = DeviceState.Disconnected };

        private DeviceManager()
        {
            DeviceMonitor.GetInstance().DeviceChanged += DeviceMonitor_DeviceChanged;
            DeviceMonitor.GetInstance().Start();
        }

        private void DeviceMonitor_DeviceChanged(DeviceInfo info)
        {
            CurrentDevice = info ?? new DeviceInfo { State = DeviceState.Disconnected };
            string productType = CurrentDevice.ProductVersion ?? string.Empty;
            DeviceType type = DeviceType.DeviceType_None;
            if (productType.StartsWith("iPhone"))
                type = DeviceType.DeviceType_iPhone;
            else if (productType.StartsWith("iPad"))
                type = DeviceType.DeviceType_iPad;
            else if (productType.StartsWith("iPod"))
                type = DeviceType.DeviceType_iPod;
            // ConnectStatus is 1 while a device is attached, 0 otherwise.
            DeviceModePropertyChanged?.Invoke(this, new DeviceModeEventArg { DeviceType = type, ConnectStatus = info == null ? 0 : 1, State = CurrentDevice.State });
        }
    }
}
