// Stand-in for the vendor's device library: the states a device reports.
namespace DeviceService
{
    public enum DeviceState
    {
        Unknown = -1,
        Invalid,
        Disconnected,
        Connected,
        Trusted,
        Sync,
        Normal,
        Initializing,
        Recovery,
        NormalRecovery,
        Restore,
        NetWork,
        TrustPage,
        PasscodeLocked,
        UnrecognizedUsbDevice,
        UnrecognizedUsbDeviceNoImage
    }
}
