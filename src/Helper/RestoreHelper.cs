/*
 * Runs one firmware restore on the calling thread: unpacks the .ipsw archive into a FirmwareCache
 * folder named after the file, passes that folder to DeviceRestoreHelper and deletes it when that
 * returns. Progress goes out through RepairProgressChanged with the step name as Code, and status
 * through RepairStatusChanged as Start and then Succeed or Failed. DeviceManager.isMaskState stays
 * true for the whole run, and the path of a failed firmware is kept to count retries.
 */
using System;
using System.IO;
using System.IO.Compression;
using DeviceService;
using iAnyGo.Manager;

namespace iAnyGo.Helper
{
    public class RestoreHelper
    {
        static RestoreHelper Instance = null;

        public static RestoreHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new RestoreHelper();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        /// <summary>
        /// Path of the firmware whose last restore failed; null before any restore and after a
        /// success.
        /// </summary>
        private string failedFirmware = null;
        private int retryTimes = 0;

        public RestoreType CurrentRestoreType { get; set; } = RestoreType.RESTORE_TYPE_NONE;

        public RestoreMode CurrentRestoreMode { get; set; } = RestoreMode.Normal;

        public event RepairProgressChangedEventHandle RepairProgressChanged;

        public event RepairStatusChangedEventHandle RepairStatusChanged;

        // How often the firmware of the current restore was tried again after it failed.
        public int GetRetryTimes()
        {
            return retryTimes;
        }

        // Extracts the .ipsw into the firmware cache and restores the device from it; blocks until done.
        public bool Restore(string firmwarePath)
        {
            // Counts only back-to-back tries of the same path: A fails, A again gives 1, A again
            // gives 2; any other path, or A after a success, gives 0.
            retryTimes = firmwarePath == failedFirmware ? retryTimes + 1 : 0;
            RepairStatusChanged?.Invoke(this, new RepairStatusEventArgs { Statue = RepairSystemStatus.Start });
            string folder = Path.Combine(SavePathManager.GetSaveFolderPath(FolderPathType.FOLDER_PATH_TYPE_FIRMCACHE, 0), Path.GetFileNameWithoutExtension(firmwarePath));
            bool succeed = false;
            DeviceManager.GetInstance().isMaskState = true;
            try
            {
                // Leftovers of an earlier run are removed because ExtractToFile without overwrite
                // throws on a file that already exists.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                using (ZipArchive archive = ZipFile.OpenRead(firmwarePath))
                {
                    for (int i = 0; i < archive.Entries.Count; i++)
                    {
                        ZipArchiveEntry entry = archive.Entries[i];
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Directory entries have an empty Name; for them only the folder is
                        // created.
                        if (entry.Name != string.Empty)
                            entry.ExtractToFile(target);
                        // The share of entries done, e.g. the third of four entries reports 75.
                        OnProgress(RepairSystemStep.STEP_DECOMPRESSION, 100.0 * (i + 1) / archive.Entries.Count);
                    }
                }
                // The step changes before the device reboots into recovery mode.
                OnProgress(RepairSystemStep.STEP_REPAIRING, 0);
                succeed = DeviceRestoreHelper.GetInstance().Restore(folder, CurrentRestoreMode == RestoreMode.Normal, p => OnProgress(RepairSystemStep.STEP_REPAIRING, p));
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "Restore failed: " + firmwarePath);
            }
            // Cleared after the catch, so an exception still ends the mask.
            DeviceManager.GetInstance().isMaskState = false;
            failedFirmware = succeed ? null : firmwarePath;
            RepairStatusChanged?.Invoke(this, new RepairStatusEventArgs { Statue = succeed ? RepairSystemStatus.Succeed : RepairSystemStatus.Failed });
            return succeed;
        }

        private void OnProgress(RepairSystemStep step, double progress)
        {
            RepairProgressChanged?.Invoke(this, new RepairProgressEventArgs { Code = step.ToString(), Progress = progress });
        }
    }
}
