namespace iAnyGo.Helper
{
    /// <summary>
    /// Registry key and value names under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class iAnyGoRegistryHelper
    {
        public const string registryPath = @"SOFTWARE\iAnyGo";
        public const string regFile = "RegFile";
        public const string firmwarePathFile = "FirmwarePathFile";
    }
}
