/*
 * Holds the product's ids and named links as one VersionInfo, which is replaced as a whole when
 * the file loads; listeners of UpdateVersionInfoEvent hear of it only after a successful load.
 * Before one, the ids are 0 and every link lookup returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iAnyGo.Helper;
using Newtonsoft.Json;

namespace iAnyGo.Manager
{
    /// <summary>
    /// The product's ids and links, read from Config\VersionInfo.json.
    /// </summary>
    public class VersionInfo
    {
        public int ProductID { get; set; }

        public int SiteID { get; set; }

        public string iTunesURL { get; set; }

        /// <summary>
        /// A file without Links keeps this empty dictionary.
        /// </summary>
        public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();
    }

    public class VersionManager
    {
        static VersionManager Instance = null;

        private static readonly object _lock = new object();

        private readonly string versionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\VersionInfo.json");

        public event Action UpdateVersionInfoEvent;

        public VersionInfo CurrentVersion { get; private set; } = new VersionInfo();

        public static VersionManager GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new VersionManager();
                    }
                }
            }
            return Instance;
        }

        private VersionManager() { }

        public void LoadVersionInfo()
        {
            try
            {
                CurrentVersion = JsonConvert.DeserializeObject<VersionInfo>(File.ReadAllText(versionFile));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, versionFile);
                // Returning here keeps the previous info and skips the event.
                return;
            }
            UpdateVersionInfoEvent?.Invoke();
        }

        public string GetCurrentVersionLinkInfo(string name)
        {
            string link;
            // A missing name gives an empty string rather than null, for example for a file with
            // no "buy" entry.
            return CurrentVersion.Links.TryGetValue(name, out link) ? link : string.Empty;
        }

        public string GetiTunesURL()
        {
            return CurrentVersion.iTunesURL;
        }
    }
}
