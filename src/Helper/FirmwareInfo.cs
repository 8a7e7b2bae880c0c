namespace iAnyGo.Helper
{
    /// <summary>
    /// One entry of a firmware list: where to download it, its size in bytes, its version (such
    /// as "14.7.1"), its SHA-1 and its "version (build)" text (such as "14.7.1 (18G82)").
    /// </summary>
    public class FirmwareInfo
    {
        public string FirmwareURL { get; set; }

        public double FirmwareSize { get; set; }

        public string FirmwareVersion { get; set; }

        public string FirmwareSHA1 { get; set; }

        public string FirmwareBuildVersion { get; set; }
    }
}
