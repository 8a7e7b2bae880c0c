using System;
using System.Collections.Generic;
using System.Linq;

namespace iAnyGo.Helper
{
    /// <summary>
    /// Accepts the firmware entries read for one device type: SoftwareVersionsHelper fills each
    /// entry it reads with the device type it was asked for, so an entry is accepted when it has a
    /// download URL and its version names that type.
    /// </summary>
    public class VersionFilter
    {
        private readonly string deviceType;

        public VersionFilter(string deviceType)
        {
            this.deviceType = deviceType;
        }

        public bool Accept(FirmwareInfo info)
        {
            return info != null && !String.IsNullOrEmpty(info.FirmwareURL) && info.FirmwareVersion == deviceType;
        }
    }

    public static class VersionFilterExtensions
    {
        /// <summary>
        /// Keeps the entries the filter accepts and returns the highest version among them
        /// (UpgradeVersionHelper.CompareFirmwareVersion), or null when none is left.
        /// </summary>
        public static FirmwareInfo MaxFilter(this IEnumerable<FirmwareInfo> firmwares, VersionFilter filter)
        {
            List<FirmwareInfo> accepted = firmwares.Where(filter.Accept).ToList();
            if (accepted.Count == 0) return null;
            return accepted.Aggregate((max, info) => UpgradeVersionHelper.CompareFirmwareVersion(info.FirmwareVersion, max.FirmwareVersion) == CompareResult.CompareResult_Height ? info : max);
        }
    }
}
