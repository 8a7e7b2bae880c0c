// Stand-in for the vendor's device library: backs up the simulated device by copying its
// user-data files into a folder.
using System;
using System.IO;
using System.Linq;

namespace DeviceService
{
    public enum BackupStatus
    {
        BackupStatus_Underway,
        BackupStatus_Stop,
        BackupStatus_Suc,
        BackupStatus_Fail,
        BackupStatus_NoEnoughSpace,
        BackupStatus_Unkown
    }

    public class DeviceBackupHelper
    {
        static DeviceBackupHelper Instance = null;

        public static DeviceBackupHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new DeviceBackupHelper();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        private volatile BackupStatus status = BackupStatus.BackupStatus_Unkown;
        private volatile bool stopRequested;

        public BackupStatus GetBackupStatus()
        {
            return status;
        }

        public void StopBackup()
        {
            stopRequested = true;
        }

        // Bytes of user data a backup copies; none without a device.
        public long GetBackupSize()
        {
            DeviceMonitor monitor = DeviceMonitor.GetInstance();
            return monitor.Read() == null ? 0 : monitor.GetUserFiles().Sum(f => new FileInfo(f).Length);
        }

        // Copies the user data into folder, reporting percent done; blocks until done, stopped or failed.
        public BackupStatus Backup(string folder, Action<double> progress)
        {
            stopRequested = false;
            status = BackupStatus.BackupStatus_Underway;
            try
            {
                string[] files = DeviceMonitor.GetInstance().GetUserFiles();
                string root = Path.GetFullPath(DeviceMonitor.DeviceFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(folder);
                for (int i = 0; i < files.Length; i++)
                {
                    if (stopRequested)
                        return status = BackupStatus.BackupStatus_Stop;
                    string target = Path.Combine(folder, Path.GetFullPath(files[i]).Substring(root.Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(files[i], target, true);
                    progress(100.0 * (i + 1) / files.Length);
                }
                return status = BackupStatus.BackupStatus_Suc;
            }
            catch (Exception)
            {
                return status = BackupStatus.BackupStatus_Fail;
            }
        }
    }
}
