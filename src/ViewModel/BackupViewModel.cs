/*
 * Runs one device backup into a fresh timestamped folder and feeds its progress to bound
 * properties. Startbackup checks the drive's free space against the helper's backup size. It then
 * starts a 500 ms DispatcherTimer and a background task together: the task's progress callback
 * writes the shared progress field, and each timer tick copies that field into ProgressBarValue
 * and ProgressText on the UI thread. The task's final status goes to BackupCallback from the
 * worker thread, except for a stopped backup. Startbackup must be called on the UI thread, because
 * the timer ticks on the dispatcher of the thread that creates it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using DeviceService;
using iAnyGo.Helper;
using iAnyGo.Manager;

namespace iAnyGo.ViewModel
{
    public class BackupViewModel : INotifyPropertyChanged
    {
        static BackupViewModel Instance = null;

        /// <summary>
        /// The second null check inside the lock keeps two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static BackupViewModel GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new BackupViewModel();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        // Told the result of each backup; a stopped one was already told by the page that stopped it.
        public Action<BackupStatus> BackupCallback;

        public BackupStatus backupState = BackupStatus.BackupStatus_Unkown;

        // Moves ProgressBarValue and ProgressText to the progress the library reported.
        public DispatcherTimer BackupTimer;

        /// <summary>
        /// Written by the backup task's progress callback and read only by the timer tick, so the
        /// bound properties change on the UI thread and at most twice a second.
        /// </summary>
        private double progress = 0;

        private double progressBarValue = 0;
        public double ProgressBarValue
        {
            get { return progressBarValue; }
            set { progressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
        }

        private string progressText = string.Empty;
        public string ProgressText
        {
            get { return progressText; }
            set { progressText = value; OnPropertyChanged("ProgressText"); }
        }

        private string failReasonText = string.Empty;
        public string FailReasonText
        {
            get { return failReasonText; }
            set { failReasonText = value; OnPropertyChanged("FailReasonText"); }
        }

        // The folder of this backup, under the backup folder.
        public string BackupPath { get; private set; }

        private BackupViewModel() { }

        public BackupStatus GetBackupState()
        {
            return backupState;
        }

        public void Startbackup()
        {
            DeviceInfo device = DeviceManager.GetInstance().CurrentDevice;
            // The folder name is the device ID, an underscore and the local time to the second, so
            // two backups started within the same second share one folder.
            BackupPath = Path.Combine(SavePathManager.GetSaveFolderPath(FolderPathType.FOLDER_PATH_TYPE_BACKUP, 0), device.UniqueDeviceID + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            // Reset before the timer starts, so its first tick does not show the previous backup's
            // percent.
            progress = 0;
            ProgressBarValue = 0;
            // On too little room the callback runs at once on the calling thread, and neither the
            // timer nor the task is started.
            if (new DriveInfo(Path.GetPathRoot(BackupPath)).AvailableFreeSpace < DeviceBackupHelper.GetInstance().GetBackupSize())
            {
                BackupCallback?.Invoke(BackupStatus.BackupStatus_NoEnoughSpace);
                return;
            }
            BackupTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            BackupTimer.Tick += (s, e) =>
            {
                ProgressBarValue = progress;
                // The cast truncates, so 66.7 percent shows as 66.
                ProgressText = string.Format(LanguageHelper.GetInstance().GetString("Backup_Progress"), (int)progress);
            };
            BackupTimer.Start();
            Task.Factory.StartNew(() =>
            {
                BackupStatus status = DeviceBackupHelper.GetInstance().Backup(BackupPath, p => progress = p);
                // A stopped backup is skipped here; every other status, success or failure,
                // reaches the callback on the task's thread, not the UI thread.
                if (status != BackupStatus.BackupStatus_Stop)
                    BackupCallback?.Invoke(status);
            });
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
