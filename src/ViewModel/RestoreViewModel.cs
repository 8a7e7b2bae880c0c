/*
 * Runs a firmware restore through RestoreHelper and turns its events into bound progress
 * properties and RestoreResultCallBack calls. The private constructor subscribes to the helper's
 * progress and status events, and each handler moves its work to the UI thread. DoRestore takes
 * the firmware path from RestoreRowInfo, which must be set first. It marks the device's
 * ProductVersion in RestoreRecordDict, runs the blocking Restore on a task, and stores whether it
 * failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using iAnyGo.Helper;
using iAnyGo.Manager;

namespace iAnyGo.ViewModel
{
    public class RestoreViewModel : INotifyPropertyChanged
    {
        static RestoreViewModel Instance = null;

        public static RestoreViewModel GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new RestoreViewModel();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        // Start, Repairing while it runs, then Succeed or Failed; always on the UI thread.
        public Action<RepairSystemStatus> RestoreResultCallBack;

        public DataGridRowInfo RestoreRowInfo { get; set; }

        public RepairSystemStep RepairStep { get; private set; } = RepairSystemStep.STEP_VERIFY;

        // True for a ProductVersion whose restore has started and not finished successfully.
        public Dictionary<string, bool> RestoreRecordDict { get; } = new Dictionary<string, bool>();

        public string ReibootDownloadUrl { get; set; }

        private string progressText = string.Empty;
        public string ProgressText
        {
            get { return progressText; }
            set { progressText = value; OnPropertyChanged("ProgressText"); }
        }

        private double progressBarValue = 0;
        public double ProgressBarValue
        {
            get { return progressBarValue; }
            set { progressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
        }

        private string imagePath;
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; OnPropertyChanged("ImagePath"); }
        }

        private RestoreViewModel()
        {
            // Subscribed in the private constructor, so the single instance subscribes once;
            // RepairStep is set on the event's thread, before the UI update.
            RestoreHelper.GetInstance().RepairProgressChanged += (s, e) =>
            {
                // e.Code must be the exact name of a RepairSystemStep member; any other string
                // makes Enum.Parse throw.
                RepairStep = (RepairSystemStep)Enum.Parse(typeof(RepairSystemStep), e.Code);
                // Only the decompression step shows "Restore_Decompressing"; every other step
                // shows "Restore_Repairing".
                string key = RepairStep == RepairSystemStep.STEP_DECOMPRESSION ? "Restore_Decompressing" : "Restore_Repairing";
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ProgressBarValue = e.Progress;
                    // The cast truncates, so 42.9 percent shows as 42.
                    ProgressText = string.Format(LanguageHelper.GetInstance().GetString(key), (int)e.Progress);
                    // Every progress event also reports Repairing, so the callback gets it many
                    // times during one restore.
                    RestoreResultCallBack?.Invoke(RepairSystemStatus.Repairing);
                });
            };
            RestoreHelper.GetInstance().RepairStatusChanged += (s, e) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => RestoreResultCallBack?.Invoke(e.Statue));
            };
        }

        public void DoRestore()
        {
            // A null ProductVersion becomes an empty key, because a Dictionary rejects null keys.
            string productVersion = DeviceManager.GetInstance().CurrentDevice.ProductVersion ?? string.Empty;
            // Read on the calling thread before the task starts, so changing RestoreRowInfo
            // afterwards does not change this restore; a null RestoreRowInfo throws here.
            string firmwarePath = RestoreRowInfo.FirmwareSavePath;
            // Marked before the restore starts, so the record is already true while Restore runs.
            RestoreRecordDict[productVersion] = true;
            Task.Factory.StartNew(() =>
            {
                // A failed restore stays recorded, so that the device entering recovery mode resumes it.
                RestoreRecordDict[productVersion] = !RestoreHelper.GetInstance().Restore(firmwarePath);
            });
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
