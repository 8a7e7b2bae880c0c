// Stand-in for the vendor's RegistryHelper: reads and writes string values under Microsoft.Win32.
using System;
using Microsoft.Win32;

namespace Peldabex.Util
{
    public static class RegistryHelper
    {
        public static string GetRegistryData(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    object value = key == null ? null : key.GetValue(name);
                    return value == null ? string.Empty : value.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void SetRegistryData(RegistryKey root, string path, string name, string value)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(path))
                {
                    key.SetValue(name, value);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteRegistKey(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path, true))
                {
                    if (key != null)
                        key.DeleteValue(name, false);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
