/*
 * Reads the settings file once, when the singleton is first created, and keeps it in a dictionary;
 * every write updates the dictionary and rewrites the whole file under the same lock that guards
 * creation. A missing or unreadable file starts an empty set, and the next write replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace iAnyGo.Helper
{
    /// <summary>
    /// Key/value settings kept in Config\Config.json, saved on every change.
    /// </summary>
    public class LocalConfigHelper
    {
        static LocalConfigHelper Instance = null;

        private static readonly object _lock = new object();

        private readonly string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\Config.json");

        private Dictionary<string, string> configDic;

        public static LocalConfigHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new LocalConfigHelper();
                    }
                }
            }
            return Instance;
        }

        private LocalConfigHelper()
        {
            if (File.Exists(configFile))
            {
                try
                {
                    // A file holding JSON null gives null here, which the check below also turns
                    // into an empty set.
                    configDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(configFile));
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(ex, configFile);
                }
            }
            if (configDic == null)
                configDic = new Dictionary<string, string>();
        }

        public void AddNewConfigInfo(string key, string value)
        {
            lock (_lock)
            {
                // The indexer adds a new key or overwrites an existing one, so a key appears at
                // most once in the file.
                configDic[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(configFile));
                File.WriteAllText(configFile, JsonConvert.SerializeObject(configDic, Formatting.Indented));
            }
        }

        public string GetConfigInfo(string key)
        {
            lock (_lock)
            {
                string value;
                // Null means the key was never set.
                return configDic.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
