/*
 * Keeps the current device's firmware rows and runs one firmware download and its SHA-1 check at a
 * time. GetFirmwareInfoList fetches the upgrade and downgrade lists on a background thread.
 * InitFirmwareInfoList then turns them into rows and records the device ID plus build, so the next
 * fetch for that same device and build reports Existed without fetching. A download records its
 * partial file in Config\FirmwareConfig.json under "<name>Temp", streams on a background thread
 * that polls the volatile pause and stop flags between reads, and settles the row's state on the
 * UI thread; a verified file is recorded under "<name>Verified". Every read and write of that JSON
 * file goes through _configLock, since the UI thread and the download thread both touch it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using iAnyGo.Dialog;
using iAnyGo.Helper;
using iAnyGo.Manager;
using Newtonsoft.Json;
using Peldabex.UI.Command;
using WebLogWrapper;

namespace iAnyGo.ViewModel
{
    /// <summary>
    /// PageChooseFirmware's data: the firmware rows of the current device, and the download and
    /// verification of the firmware chosen. One download runs at a time.
    /// </summary>
    public class ChooseFirmwareViewModel : INotifyPropertyChanged
    {
        static ChooseFirmwareViewModel Instance = null;
        private static readonly object _lock = new object();
        private static readonly object _configLock = new object();
        /// <summary>
        /// Maps "&lt;name&gt;Temp" to a partial download's path and "&lt;name&gt;Verified" to the
        /// SHA-1 that passed, where name is the firmware URL's file name without extension, so
        /// "fw.ipsw" gives "fwTemp" and "fwVerified".
        /// </summary>
        private readonly string FirmwareConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\FirmwareConfig.json");

        private DataGridRowInfo currentRowInfo;
        private bool isButtonUpdateNowEnable;
        /// <summary>
        /// Replaced as a whole by GetFirmwareInfoList's thread; rows are built from these lists
        /// only when InitFirmwareInfoList runs.
        /// </summary>
        private List<FirmwareInfo> upgradeFirmwareList = new List<FirmwareInfo>();
        private List<FirmwareInfo> downgradeFirmwareList = new List<FirmwareInfo>();
        // Device ID and build the rows were made for.
        private string rowsDeviceKey;
        /// <summary>
        /// The row of the download started last; it stays set after that download ends, and
        /// PauseDownload and StopDownloadCommand fall back to it.
        /// </summary>
        private DataGridRowInfo downloadRow;
        /// <summary>
        /// isDownloading is set and cleared on the UI thread; pauseDownload and stopDownload are
        /// set by commands and polled by the download thread, and volatile makes those writes
        /// visible across threads.
        /// </summary>
        private volatile bool isDownloading;
        private volatile bool pauseDownload;
        private volatile bool stopDownload;

        public static ChooseFirmwareViewModel GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new ChooseFirmwareViewModel();
                    }
                }
            }
            return Instance;
        }

        private ChooseFirmwareViewModel()
        {
            // Each command acts on the row passed as parameter and falls back to the selected row;
            // the stop command tries the running download's row before the selected one.
            DownloadFirmwareCommand = new RelayCommand(p => DownloadFirmware(p as DataGridRowInfo ?? CurrentRowInfo), null);
            PauseDownloadCommand = new RelayCommand(p => PauseDownload(p as string), null);
            ContinueDownloadCommand = new RelayCommand(p => ContinueDownload(), null);
            StopDownloadCommand = new RelayCommand(p => StopDownload(p as DataGridRowInfo ?? downloadRow ?? CurrentRowInfo), null);
        }

        /// <summary>
        /// Static, and called on the fetching background thread, not the UI thread.
        /// </summary>
        public static Action<GetFirmwareListState> GetFirmwareListCallBack;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called with the row when its download stalls or breaks off; its partial file stays.
        /// </summary>
        public Action<DataGridRowInfo> DownloadOutTime;

        /// <summary>
        /// Called with the firmware size and the drive's total size when the drive lacks room.
        /// </summary>
        public Action<long, long> LowDiskSpacCallBack;

        /// <summary>
        /// Called with the row once its firmware verified.
        /// </summary>
        public Action<DataGridRowInfo> VerifyDoneCallback { get; set; }

        public List<DataGridRowInfo> UpgradeRowInfoList { get; private set; } = new List<DataGridRowInfo>();

        public List<DataGridRowInfo> DowngradeRowInfoList { get; private set; } = new List<DataGridRowInfo>();

        public List<DataGridRowInfo> CurrentRowInfoList { get; set; }

        public DataGridRowInfo CurrentRowInfo
        {
            get { return currentRowInfo; }
            set { currentRowInfo = value; OnPropertyChanged("CurrentRowInfo"); }
        }

        /// <summary>
        /// The row Update Now was clicked for; the backup and restore pages read it.
        /// </summary>
        public DataGridRowInfo RestoreRowInfo { get; set; }

        public bool IsButtonUpdateNowEnable
        {
            get { return isButtonUpdateNowEnable; }
            set { isButtonUpdateNowEnable = value; OnPropertyChanged("IsButtonUpdateNowEnable"); }
        }

        /// <summary>
        /// Set by Update Now: a download that finishes then goes on to verify, and a verified
        /// firmware on to the restore.
        /// </summary>
        public bool WhetherClickedUpgrade { get; set; }

        public RestoreType CurrentRestoreType { get; set; }

        public RelayCommand DownloadFirmwareCommand { get; private set; }

        public RelayCommand PauseDownloadCommand { get; private set; }

        public RelayCommand ContinueDownloadCommand { get; private set; }

        public RelayCommand StopDownloadCommand { get; private set; }

        /// <summary>
        /// Fetches the upgrade and downgrade lists off the UI thread and reports through
        /// GetFirmwareListCallBack.
        /// </summary>
        public void GetFirmwareInfoList()
        {
            new Thread(() =>
            {
                Report(GetFirmwareListState.GetFirmwareListState_Start);
                // The device ID and build are joined without a separator into one key.
                string deviceKey = DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + DeviceManager.GetInstance().CurrentDevice.BuildVersion;
                // Existed needs InitFirmwareInfoList to have run for this key; a fetch alone does
                // not set rowsDeviceKey, so fetching again without building rows fetches again.
                if (deviceKey == rowsDeviceKey)
                {
                    Report(GetFirmwareListState.GetFirmwareListState_Existed);
                    return;
                }
                List<FirmwareInfo> upList = UpgradeVersionHelper.GetUpgradeFirmwareVersionInfo();
                List<FirmwareInfo> downList = UpgradeVersionHelper.GetDowngradeFirmwareVersionInfo();
                // If either fetch gives null, both earlier lists stay as they were; empty lists
                // count as success.
                if (upList == null || downList == null)
                {
                    Report(GetFirmwareListState.GetFirmwareListState_Failed);
                    return;
                }
                upgradeFirmwareList = upList;
                downgradeFirmwareList = downList;
                Report(GetFirmwareListState.GetFirmwareListState_Succeed);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Makes the rows from the lists fetched last, each showing what is on disk for it.
        /// </summary>
        public void InitFirmwareInfoList()
        {
            // The folder that the page's "Open folder" link opens.
            string folder = SavePathManager.GetSaveFolderPath(FolderPathType.FOLDER_PATH_TYPE_IMPROT, 0);
            Dictionary<string, string> config;
            lock (_configLock)
            {
                config = ReadFirmwareConfig();
            }
            // New list objects replace the old ones, so a grid still bound to the old lists does
            // not see these rows.
            UpgradeRowInfoList = upgradeFirmwareList.Select(info => CreateRow(info, folder, config)).ToList();
            DowngradeRowInfoList = downgradeFirmwareList.Select(info => CreateRow(info, folder, config)).ToList();
            // Each list starts with its first row checked, so the page has a row to reselect.
            if (UpgradeRowInfoList.Count > 0) UpgradeRowInfoList[0].IsChecked = true;
            if (DowngradeRowInfoList.Count > 0) DowngradeRowInfoList[0].IsChecked = true;
            rowsDeviceKey = DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + DeviceManager.GetInstance().CurrentDevice.BuildVersion;
        }

        public bool IsSafeRow(int index)
        {
            // False when no list is set; otherwise index must lie from 0 to Count - 1.
            return CurrentRowInfoList != null && index >= 0 && index < CurrentRowInfoList.Count;
        }

        /// <summary>
        /// The value saved under key in Config\FirmwareConfig.json (the partial download's path
        /// under "name" + "Temp"), or null.
        /// </summary>
        public string GetCurrentDeviceFirmwarePath(string key)
        {
            string value;
            lock (_configLock)
            {
                // A missing key leaves value null.
                ReadFirmwareConfig().TryGetValue(key, out value);
            }
            return value;
        }

        public void RemoveFirmwareConfigItem(string key)
        {
            // Null is the value WriteFirmwareConfigItem reads as removal.
            WriteFirmwareConfigItem(key, null);
        }

        /// <summary>
        /// Compares the file's SHA-1 with the row's off the UI thread. A match is kept in
        /// Config\FirmwareConfig.json and calls VerifyDoneCallback; a mismatch asks whether to
        /// verify again (TryAgain) or download again (Cancel).
        /// </summary>
        public void VerifyFirmware(DataGridRowInfo row, VarifyType type)
        {
            // Set before the thread starts, so ShowRowState disables Update Now for the selected
            // row at once.
            row.VerifyState = VerifyStatus.Verifying;
            ShowRowState(row, "FirmwareState_Verifying");
            new Thread(() =>
            {
                // Stays null when the file cannot be opened or read, which fails the comparison
                // with any row that has a hash.
                string sha1 = null;
                try
                {
                    using (FileStream file = File.OpenRead(row.FirmwareSavePath))
                    using (SHA1 hash = SHA1.Create())
                    {
                        // ComputeHash gives 20 bytes; BitConverter writes them as dash-separated
                        // hex pairs, and removing the dashes leaves 40 hex digits, compared below
                        // without regard to case.
                        sha1 = BitConverter.ToString(hash.ComputeHash(file)).Replace("-", "");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(ex, "Verify firmware failed.");
                }
                // The outcome is handled on the UI thread, because it shows a modal dialog and
                // sets bound properties.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (String.Equals(sha1, row.FirmwareSHA1, StringComparison.OrdinalIgnoreCase))
                    {
                        row.VerifyState = VerifyStatus.VerifySuccess;
                        row.HaveBeenVarified = true;
                        // CreateRow later counts the row as verified only when this stored hash
                        // equals the row's current SHA-1, so a new hash under the same file name
                        // must be verified again.
                        WriteFirmwareConfigItem(Path.GetFileNameWithoutExtension(row.FirmwareURL) + "Verified", row.FirmwareSHA1);
                        ShowRowState(row, "FirmwareState_Verified");
                        // Cleared before VerifyDoneCallback, so a later download that finishes is
                        // not verified on its own unless Update Now sets the flag again.
                        WhetherClickedUpgrade = false;
                        if (VerifyDoneCallback != null) VerifyDoneCallback(row);
                        return;
                    }
                    row.VerifyState = VerifyStatus.VerifyFailed;
                    ShowRowState(row, "FirmwareState_VerifyFailed");
                    WebLogHelper.WriteWebLog(UserOperations.VARIFY_UNSUC);
                    MessageDialogResult result = MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.VerifyFailedDialog, LanguageHelper.GetInstance().GetString("Msg_VerifyFirmwareFailed"));
                    // TryAgain hashes the same file again on a new thread; Cancel downloads
                    // afresh; any other answer leaves the row VerifyFailed with its file kept.
                    if (result == MessageDialogResult.TryAgain)
                    {
                        VerifyFirmware(row, type);
                    }
                    else if (result == MessageDialogResult.Cancel)
                    {
                        // The file must go first, because DownloadFirmware returns at once while
                        // the save path exists.
                        File.Delete(row.FirmwareSavePath);
                        row.DownloadState = DownloadStatus.None;
                        DownloadFirmware(row);
                    }
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts or resumes the row's download on a background thread. It returns silently for a
        /// null row and while any download runs, whatever its row. Otherwise it picks the partial
        /// file and checks the room left for the bytes still missing. It then sets the flags and
        /// the row to Downloading and hands off to DownloadThread.
        /// </summary>
        private void DownloadFirmware(DataGridRowInfo row)
        {
            // A downloaded file is not fetched again while it is there.
            if (row == null || isDownloading || File.Exists(row.FirmwareSavePath)) return;
            downloadRow = row;
            string key = Path.GetFileNameWithoutExtension(row.FirmwareURL) + "Temp";
            string tempPath = GetCurrentDeviceFirmwarePath(key);
            // A recorded path is reused so that a resume appends to the same partial file;
            // otherwise the save path plus ".tmp" is recorded before the thread starts, so
            // CreateRow can later show the row as Paused.
            if (String.IsNullOrEmpty(tempPath))
            {
                tempPath = row.FirmwareSavePath + ".tmp";
                WriteFirmwareConfigItem(key, tempPath);
            }
            // Bytes already on disk; the download asks the server for the rest from there.
            long done = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0;
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(tempPath));
            // Only the missing bytes need room: with Size 5 GB and 2 GB done, 3 GB free is enough.
            // A drive that is not ready skips the check, and the callback gets the full size and
            // the drive's total size, not its free space.
            if (drive.IsReady && drive.AvailableFreeSpace < (long)row.Size - done)
            {
                if (LowDiskSpacCallBack != null) LowDiskSpacCallBack((long)row.Size, drive.TotalSize);
                return;
            }
            // The flags are reset here, so a pause or stop requested for an earlier download does
            // not end this one.
            isDownloading = true;
            pauseDownload = false;
            stopDownload = false;
            row.DownloadState = DownloadStatus.Downloading;
            ShowRowState(row, "FirmwareState_Downloading");
            new Thread(() => DownloadThread(row, key, tempPath, done)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Streams the firmware into tempPath, appending from done when resuming. complete becomes
        /// true only after the file has moved to its save name and its Temp record is gone; any
        /// exception leaves it false.
        /// </summary>
        private void DownloadThread(DataGridRowInfo row, string key, string tempPath, long done)
        {
            bool complete = false;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(row.FirmwareURL);
                // A connection or a read that stalls this long breaks the download off.
                req.Timeout = 20 * 1000;
                req.ReadWriteTimeout = 20 * 1000;
                // Asks for the bytes from offset done to the end of the file.
                if (done > 0) req.AddRange(done);
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream stream = resp.GetResponseStream())
                {
                    // A server that ignores the range sends the whole file again.
                    if (resp.StatusCode != HttpStatusCode.PartialContent) done = 0;
                    // A 206 reply's ContentLength counts only the remaining bytes, so done is
                    // added: 300 on disk and 700 sent gives 1000. An unknown length (-1) falls
                    // back to the row's size.
                    long total = resp.ContentLength >= 0 ? done + resp.ContentLength : (long)row.Size;
                    using (FileStream file = new FileStream(tempPath, done > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[81920];
                        int read, shown = -1;
                        // The flags are checked before each read, so a pause or stop takes effect
                        // after the buffer being written; Read returning 0 ends the stream.
                        while (!pauseDownload && !stopDownload && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, read);
                            done += read;
                            // Integer division: 512 of 1000 bytes gives 51. Starting shown at -1
                            // posts the first percent, and later ones post only when the whole
                            // percent changes.
                            int percent = (int)(done * 100 / total);
                            if (percent != shown)
                            {
                                shown = percent;
                                // percent is declared inside the loop, so each posted lambda shows
                                // the value of its own pass.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => row.State = LanguageHelper.GetInstance().GetString("FirmwareState_Downloading") + " " + percent + "%");
                            }
                        }
                    }
                    if (!pauseDownload && !stopDownload)
                    {
                        // A stream that ends short throws, so the row ends Failed with its partial
                        // file and record kept for a resume.
                        if (done < total) throw new IOException("The connection closed before the whole firmware arrived.");
                        // The move comes before the record is removed, so a failing move leaves
                        // the Temp record pointing at the partial file.
                        File.Move(tempPath, row.FirmwareSavePath);
                        RemoveFirmwareConfigItem(key);
                        complete = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "Download firmware failed.");
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Cleared first, so StopDownload and DownloadFirmware called from this block see
                // no download running.
                isDownloading = false;
                if (complete)
                {
                    row.DownloadState = DownloadStatus.Finished;
                    ShowRowState(row, "FirmwareState_Downloaded");
                    WebLogHelper.WriteWebLog(UserOperations.DOWNLOAD_FIRMWARE_SUC);
                    // The verify starts only for the row Update Now chose, and only while that
                    // click's flag is still set.
                    if (WhetherClickedUpgrade && row == RestoreRowInfo) VerifyFirmware(row, VarifyType.Download_Firmware);
                }
                else if (stopDownload)
                {
                    // The page may already have removed the record naming the partial file.
                    File.Delete(tempPath);
                    // With isDownloading now false, StopDownload takes its removal branch: the
                    // record goes and the row returns to None.
                    StopDownload(row);
                }
                else if (pauseDownload)
                {
                    row.DownloadState = DownloadStatus.Paused;
                    ShowRowState(row, "FirmwareState_Paused");
                }
                else
                {
                    // Reached on a timeout, a network error, a short stream or any other
                    // exception; the partial file and its record stay, so ContinueDownload can
                    // resume.
                    row.DownloadState = DownloadStatus.Failed;
                    ShowRowState(row, "FirmwareState_DownloadFailed");
                    if (DownloadOutTime != null) DownloadOutTime(row);
                }
            });
        }

        private void PauseDownload(string url)
        {
            // A null url pauses whatever download runs; otherwise only a download whose URL
            // matches is paused. downloadRow is set whenever isDownloading is true.
            if (isDownloading && (url == null || url == downloadRow.FirmwareURL)) pauseDownload = true;
        }

        private void ContinueDownload()
        {
            // Only the selected row in Paused or Failed resumes, from the length its partial file
            // has.
            if (CurrentRowInfo != null && (CurrentRowInfo.DownloadState == DownloadStatus.Paused || CurrentRowInfo.DownloadState == DownloadStatus.Failed))
                DownloadFirmware(CurrentRowInfo);
        }

        /// <summary>
        /// Removes the row's partial file and its record; a running download is told to stop
        /// and comes back here when it has.
        /// </summary>
        private void StopDownload(DataGridRowInfo row)
        {
            // A finished row keeps its file; this only clears partial downloads.
            if (row == null || row.DownloadState == DownloadStatus.Finished) return;
            // The running download is only flagged here; its thread deletes its partial file and
            // calls back in once it ends.
            if (isDownloading && row == downloadRow)
            {
                stopDownload = true;
                return;
            }
            string key = Path.GetFileNameWithoutExtension(row.FirmwareURL) + "Temp";
            string tempPath = GetCurrentDeviceFirmwarePath(key);
            // A missing record gives a null path, for which File.Exists is false, so only the
            // record and the row state are reset.
            if (File.Exists(tempPath)) File.Delete(tempPath);
            RemoveFirmwareConfigItem(key);
            row.DownloadState = DownloadStatus.None;
            ShowRowState(row, "FirmwareState_NotDownloaded");
        }

        /// <summary>
        /// Builds one row whose save path is the download folder plus the URL's file name. A
        /// complete file wins over a partial one: the row is Finished, and Verified only when the
        /// stored hash equals the row's SHA-1. A Temp record whose file still exists makes the row
        /// Paused; anything else leaves it Not downloaded with DownloadState None.
        /// </summary>
        private DataGridRowInfo CreateRow(FirmwareInfo info, string folder, Dictionary<string, string> config)
        {
            string name = Path.GetFileNameWithoutExtension(info.FirmwareURL);
            string value;
            DataGridRowInfo row = new DataGridRowInfo
            {
                FirmwareURL = info.FirmwareURL,
                FirmwareVersion = info.FirmwareVersion,
                FirmwareSHA1 = info.FirmwareSHA1,
                Size = info.FirmwareSize,
                FirmwareSavePath = Path.Combine(folder, Path.GetFileName(info.FirmwareURL)),
                State = LanguageHelper.GetInstance().GetString("FirmwareState_NotDownloaded")
            };
            if (File.Exists(row.FirmwareSavePath))
            {
                row.DownloadState = DownloadStatus.Finished;
                row.HaveBeenVarified = config.TryGetValue(name + "Verified", out value) && value == info.FirmwareSHA1;
                row.VerifyState = row.HaveBeenVarified ? VerifyStatus.VerifySuccess : VerifyStatus.None;
                row.State = LanguageHelper.GetInstance().GetString(row.HaveBeenVarified ? "FirmwareState_Verified" : "FirmwareState_Downloaded");
            }
            else if (config.TryGetValue(name + "Temp", out value) && File.Exists(value))
            {
                row.DownloadState = DownloadStatus.Paused;
                row.State = LanguageHelper.GetInstance().GetString("FirmwareState_Paused");
            }
            return row;
        }

        /// <summary>
        /// Shows the row's state; for the selected row, Update Now is disabled only while it
        /// downloads or is verified.
        /// </summary>
        private void ShowRowState(DataGridRowInfo row, string key)
        {
            row.State = LanguageHelper.GetInstance().GetString(key);
            // Only the selected row drives the button; other rows change only their text.
            if (row == CurrentRowInfo)
                IsButtonUpdateNowEnable = row.DownloadState != DownloadStatus.Downloading && row.VerifyState != VerifyStatus.Verifying;
        }

        private void Report(GetFirmwareListState state)
        {
            // The local copy keeps a subscriber removed between the check and the call from
            // causing a call on null.
            Action<GetFirmwareListState> callBack = GetFirmwareListCallBack;
            if (callBack != null) callBack(state);
        }

        /// <summary>
        /// A missing file, or a file holding JSON null, gives an empty dictionary; callers hold
        /// _configLock, since this reads without it.
        /// </summary>
        private Dictionary<string, string> ReadFirmwareConfig()
        {
            if (!File.Exists(FirmwareConfigFile)) return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FirmwareConfigFile)) ?? new Dictionary<string, string>();
        }

        // A null value removes the key.
        private void WriteFirmwareConfigItem(string key, string value)
        {
            // The whole file is read, changed and written back under the lock, so a write from the
            // download thread and one from the UI thread cannot drop each other's keys.
            lock (_configLock)
            {
                Dictionary<string, string> config = ReadFirmwareConfig();
                if (value == null)
                    config.Remove(key);
                else
                    config[key] = value;
                File.WriteAllText(FirmwareConfigFile, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
