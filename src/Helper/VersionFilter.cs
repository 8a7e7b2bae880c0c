using System;
using System.Collections.Generic;
using System.Linq;

namespace iAnyGo.Helper
{
    /// <summary>
    /// Accepts the firmware entries that SoftwareVersionsHelper read for one device type when they
    /// have a download URL.
    /// </summary>
    public class VersionFilter
    {
        // The entries are read for deviceType already.
        public VersionFilter(string deviceType)
        {
        }

        public bool Accept(FirmwareInfo info)
        {
            return info != null && !String.IsNullOrEmpty(info.FirmwareURL);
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
