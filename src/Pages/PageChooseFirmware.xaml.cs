/*
 * Drives the firmware selection step of the upgrade or downgrade flow. On load it asks the view
 * model for the firmware list, binds the upgrade or downgrade rows to the grid, and restores the
 * retain-data choice saved for the device. Update Now downloads or verifies the selected firmware,
 * or calls RestoreAction directly. RestoreAction checks registration for downgrades, then routes
 * to the restore page, a backup prompt or a trust dialog depending on device state. Network,
 * device-mode and language events are handled on the UI thread. The LeavePage and
 * WhetherGoBackupPage flags carry navigation intent between these handlers and the Loaded event.
 */
using iAnyGo.Dialog;
using iAnyGo.Helper;
using iAnyGo.Manager;
using iAnyGo.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Peldabex.UI.Command;
using Peldabex.Util;
using Peldabex.Util.NetUtils;
using Peldabex.UI.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using WebLogWrapper;

namespace iAnyGo.Pages
{
    /// <summary>
    /// PageChooseFirmware.xaml 的交互逻辑
    /// </summary>
    public partial class PageChooseFirmware : UserControl
    {
        /// <summary>
        /// View model shared with the XAML bindings through DataContext; the page also installs its
        /// callbacks on it.
        /// </summary>
        private readonly ChooseFirmwareViewModel _viewModel;
        /// <summary>
        /// Static lock object, so every instance of this page takes the same lock in
        /// Instance_DeviceModePropertyChanged.
        /// </summary>
        private static readonly Object modeObject = new Object();
        /// <summary>
        /// Set just before each navigation away; UserControl_Loaded reads it to decide whether to
        /// reload the firmware list when the page is shown again.
        /// </summary>
        private bool LeavePage = false;
        /// <summary>
        /// Set when the user chose to back up while the device was in Sync state; a later Connected
        /// or Trusted event then navigates to the backup page.
        /// </summary>
        private bool WhetherGoBackupPage = false;
        /// <summary>
        /// Firmware config JSON kept under the application's base directory, in the Config
        /// subfolder.
        /// </summary>
        private readonly string FirmwareInfoFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\FirmwareConfig.json");
        /// <summary>
        /// Retry dialog shown during a network outage; it is null while no dialog is open.
        /// </summary>
        MessageDialog downloadOutTimeDialog = null;
        /// <summary>
        /// Static so that a newly constructed page can unsubscribe the handler registered by the
        /// previous instance.
        /// </summary>
        private static EventHandler<NetworkStatusChangedArgs> networkHandler;
        /// <summary>
        /// Trust dialog shown modally from RestoreAction; Instance_DeviceModePropertyChanged closes
        /// it once the device reports Connected or Trusted.
        /// </summary>
        TrustDialog trustDialog = null;

        public PageChooseFirmware()
        {
            // The view model is set as DataContext before InitializeComponent, so the bindings
            // resolve against it as soon as the XAML loads.
            _viewModel = ChooseFirmwareViewModel.GetInstance();
            DataContext = _viewModel;

            InitializeComponent();

            // Runs only when the config file is missing from the application folder; an existing
            // file is never overwritten here.
            if (!File.Exists(FirmwareInfoFile))
            {
                // The old path must be read before the next line writes the new path into the same
                // registry value under HKLM, or the previous file could not be found.
                string path = RegistryHelper.GetRegistryData(Registry.LocalMachine, iAnyGoRegistryHelper.registryPath, iAnyGoRegistryHelper.firmwarePathFile);
                RegistryHelper.SetRegistryData(Registry.LocalMachine, iAnyGoRegistryHelper.registryPath, iAnyGoRegistryHelper.firmwarePathFile, FirmwareInfoFile);
                // A previous config file is copied in, overwriting any target, only if the
                // registry value pointed to an existing file; otherwise the folder stays without
                // one.
                if (File.Exists(path))
                {
                    File.Copy(path, FirmwareInfoFile, true);
                }
            }
            Link_OpneFolder.Text = LanguageHelper.GetInstance().GetString("SetSavePath");
            // Each construction resets the restore mode to Normal; the retain-data checkbox and
            // Update Now later switch it between Normal and Advance.
            RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Normal;
            // Starts the ping timer, the network subscription and the view-model callbacks for
            // this instance.
            HandleDownloadingEvent();
        }

        private void ButtonBack_Click(Object sender, RoutedEventArgs e)
        {
            // Marks the departure so that returning with the same restore type keeps the current
            // list and selection.
            LeavePage = true;
            PagesManager.GoToPage("/Pages/PageUpDown.xaml", null);
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            // Pause receives the current row's firmware URL as its parameter, whereas Continue
            // below passes null.
            _viewModel.PauseDownloadCommand.Execute(_viewModel.CurrentRowInfo.FirmwareURL);
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ContinueDownloadCommand.Execute(null);
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            // Stopping needs a Yes in the confirmation dialog; any other answer leaves the
            // download running.
            if (MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.YesOrNoMsgDialog, LanguageHelper.GetInstance().GetString("Msg_StopDownloadFirmware")) == MessageDialogResult.Yes)
            {
                this._viewModel.StopDownloadCommand.Execute(this._viewModel.CurrentRowInfo);
                // The config entry key is the URL's file name without extension plus "Temp"; for a
                // URL ending in "fw_1.bin" the key is "fw_1Temp".
                this._viewModel.RemoveFirmwareConfigItem(Path.GetFileNameWithoutExtension(_viewModel.CurrentRowInfo.FirmwareURL) + "Temp");
            }
        }

        private void NetworkStatus_AvailabilityChanged(object sender, NetworkStatusChangedArgs e)
        {
            // Dialogs are touched here, so the whole handler is marshalled onto the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (e.IsAvailable)
                {
                    if (downloadOutTimeDialog != null && downloadOutTimeDialog.IsLoaded)
                    {
                        // Once the network is back, the modal retry prompt is closed without
                        // asking the user, and the download is tried again: the timer below
                        // retries only while the prompt shows.
                        downloadOutTimeDialog.Close();
                        this._viewModel.DownloadFirmwareCommand.Execute(null);
                    }
                }
                else if (!e.IsAvailable)
                {

                    // A closed window can't be shown again, so each outage gets a new dialog. The
                    // IsLoaded check keeps a second modal from opening while one is already showing.
                    if (downloadOutTimeDialog == null)
                    {
                        downloadOutTimeDialog = new MessageDialog();
                        downloadOutTimeDialog.MessageBoxType = MessageDialogType.TryAgainCancelDialog;
                        downloadOutTimeDialog.Text = LanguageHelper.GetInstance().GetString("page_repair_download_downloading_NetworkConnectionFailed");
                        downloadOutTimeDialog.Owner = System.Windows.Application.Current.MainWindow;
                        downloadOutTimeDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    if (!downloadOutTimeDialog.IsLoaded)
                    {
                        // ShowDialog blocks until the user closes the dialog or the
                        // network-available branch above closes it. Clearing the field afterwards
                        // lets the next outage build a fresh dialog, and the dialog's result is
                        // not read.
                        downloadOutTimeDialog.ShowDialog();
                        downloadOutTimeDialog = null;
                    }
                }
            });

        }

        private void HandleDownloadingEvent()
        {
            // Timer on the UI dispatcher that fires every 5 seconds for as long as it runs.
            DispatcherTimer dispatchTimer = new DispatcherTimer();
            dispatchTimer.Interval = new TimeSpan(0, 0, 5);
            dispatchTimer.Tick += delegate(object p, EventArgs q)
            {
                // Each tick pings a public host. A download is retried only when the host answers
                // and the outage dialog is the active window.
                if (NetworkStatus.NetworkPing("www.apple.com"))
                {
                    if (downloadOutTimeDialog != null && downloadOutTimeDialog.IsActive)
                    {
                        this._viewModel.DownloadFirmwareCommand.Execute(null);
                    }
                }
            };
            dispatchTimer.Start();

            // Subscribed once per page instance, in the constructor. Each new instance removes
            // the handler of the page before it, and replaces its view-model callbacks, so only
            // the page shown answers.
            NetworkStatus.AvailabilityChanged -= networkHandler;
            networkHandler = NetworkStatus_AvailabilityChanged;
            NetworkStatus.AvailabilityChanged += networkHandler;

            _viewModel.DownloadOutTime = p =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                }
                                              );
            };

            // Callback for low disk space: it pauses the download and shows a message. It then
            // stops the download only after the user dismisses that message.
            _viewModel.LowDiskSpacCallBack = delegate(long usrSize, long totalSize)
            {
                _viewModel.PauseDownloadCommand.Execute(null);
                // usrSize is converted from bytes to GiB, doubled and rounded for the message;
                // 3221225472 bytes gives 3.0 GiB, and the message shows 6.
                double size = Math.Round(((Convert.ToDouble(usrSize) / 1024 / 1024 / 1024) * 2));
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    MessageDialog.Show(System.Windows.Application.Current.MainWindow, MessageDialogType.IKnowDialog, string.Format(LanguageHelper.GetInstance().GetString("page_repair_download_downloading_LowDiskSpac"), size));
                    _viewModel.StopDownloadCommand.Execute(null);
                }
                                              );
            }
            ;
        }

        /// <summary>
        /// Called from Update Now directly or through VerifyDoneCallback after a download or
        /// verification. All of its work is queued onto the UI thread.
        /// </summary>
        public void RestoreAction()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Cleared first so that a stale backup intent from an earlier attempt cannot
                // trigger navigation from a later device event.
                WhetherGoBackupPage = false;
                // Only downgrades need registration. An unregistered user who declines the notice
                // stops here, and so does one who picks the free trial. Any other register-dialog
                // result falls through to the device checks.
                if (!RegisterHelper.GetInstance().IsRegistered() && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_DOWNGRADE)
                {
                    NotifyRegisterResult notifyResult = (NotifyRegisterResult)DialogManager.ShowDialog(DialogType.DialogType_NotifyRegister);
                    if (notifyResult == NotifyRegisterResult.NotifyRegisterResult_Register)
                    {
                        RegisterDialogResult registerResult = (RegisterDialogResult)DialogManager.ShowDialog(DialogType.DialogType_Register);
                        if (registerResult == RegisterDialogResult.RegisterDialogResult_FreeTrial)
                        {
                            return;
                        }
                    }
                    else
                        return;
                }

                // In Normal or Restore state the page goes straight to the restore page, without
                // the backup prompt.
                if (DeviceManager.GetInstance().CurrentDevice.State == DeviceService.DeviceState.Normal || DeviceManager.GetInstance().CurrentDevice.State == DeviceService.DeviceState.Restore)
                {
                    LeavePage = true;
                    PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                    PagesManager.GoToPage("/Pages/PageRestore.xaml", parent);
                }
                else if (ViewModelLocator.GetInstance().InstallComponent.IsNeedInstall() != IsNeedInstallType.None)
                {
                    // When components still need installing, the notice is shown and the flow ends
                    // there without navigating.
                    MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.iTunesNotifyDialog, "");
                }
                else
                {
                    MessageDialogResult result = MessageDialogResult.None;
                    if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                    {
                        WebLogHelper.WriteWebLog(UserOperations.UPGRADE_NOW);
                        // Upgrade and downgrade show different backup prompts and log different
                        // web events; the order of logging and showing also differs between the
                        // two.
                        result = MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.UpgradeNotifyToBackupDialog, "");
                    }
                    else
                    {
                        result = MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.DowngradeNotifyToBackupDialog, "");
                        WebLogHelper.WriteWebLog(UserOperations.DOWNGRADE_NOW);
                    }
                    if (result == MessageDialogResult.BackUp)
                    {
                        WebLogHelper.WriteWebLog(UserOperations.BACKUP);
                        // In Sync state the backup cannot start yet. The page remembers the
                        // intent, dims the main window and shows the trust dialog modally until
                        // the user closes it or a Connected/Trusted event does.
                        if (DeviceManager.GetInstance().CurrentDevice.State == DeviceService.DeviceState.Sync)
                        {
                            WhetherGoBackupPage = true;
                            if (trustDialog == null)
                            {
                                trustDialog = new TrustDialog();
                                trustDialog.Owner = Application.Current.MainWindow;
                                trustDialog.Owner.Opacity = 0.6;
                                trustDialog.ShowDialog();
                                // Runs after ShowDialog returns: it restores the owner's opacity
                                // and clears the field so the next backup attempt creates a new
                                // dialog.
                                if (trustDialog != null)
                                {
                                    trustDialog.Owner.Opacity = 1;
                                    trustDialog = null;
                                }
                            }
                        }
                        else
                        {
                            LeavePage = true;
                            PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                            PagesManager.GoToPage("/Pages/PageBackup.xaml", parent);
                        }
                    }
                    else if (result == MessageDialogResult.Cancel)
                    {
                        // Cancel means the user declined the backup and wants to restore right
                        // away. Free space is checked on the drive that holds the chosen firmware
                        // (RestoreRowInfo, not the current selection).
                        DriveInfo dirInfo = new DriveInfo(Path.GetPathRoot(_viewModel.RestoreRowInfo.FirmwareSavePath));
                        // The restore needs the firmware size plus 1 GiB (1073741824 bytes) free.
                        // A 5 GiB firmware needs at least 6 GiB available. A drive that is not
                        // ready skips the check and goes on to restore.
                        if (dirInfo.IsReady && dirInfo.AvailableFreeSpace < _viewModel.RestoreRowInfo.Size + 1024 * 1024 * 1024 * 1.0)
                        {

                            // The message shows the required size and the drive letter, taken as
                            // the first character of the path root; a root of "C:\" gives 'C'.
                            MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.IKnowDialog, string.Format(LanguageHelper.GetInstance().GetString("PageRestore_FreeSpace"), Common.GetStringFromSize(_viewModel.RestoreRowInfo.Size + 1024 * 1024 * 1024 * 1.0), Path.GetPathRoot(_viewModel.RestoreRowInfo.FirmwareSavePath)[0]));
                        }
                        else
                        {
                            LeavePage = true;
                            PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                            PagesManager.GoToPage("/Pages/PageRestore.xaml", parent);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Opens a folder in the shell: the saved firmware's folder if that file exists, else the
        /// folder of the temp download file if that exists, else the default import save folder.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WebLogHelper.WriteWebLog(UserOperations.OPEN_FIRMWARE_PATH);

            try
            {
                String folderPath = String.Empty;
                if (_viewModel.CurrentRowInfo != null && _viewModel.CurrentRowInfo.FirmwareSavePath != null && File.Exists(_viewModel.CurrentRowInfo.FirmwareSavePath))
                    folderPath = Path.GetDirectoryName(_viewModel.CurrentRowInfo.FirmwareSavePath);
                else if (_viewModel.CurrentRowInfo != null && File.Exists(_viewModel.GetCurrentDeviceFirmwarePath(Path.GetFileNameWithoutExtension(_viewModel.CurrentRowInfo.FirmwareURL) + "Temp")))
                    folderPath = Path.GetDirectoryName(_viewModel.GetCurrentDeviceFirmwarePath(Path.GetFileNameWithoutExtension(_viewModel.CurrentRowInfo.FirmwareURL) + "Temp"));
                else
                    folderPath = SavePathManager.GetSaveFolderPath(FolderPathType.FOLDER_PATH_TYPE_IMPROT, 0);
                // The folder path is passed to Process.Start, which lets the shell open it.
                System.Diagnostics.Process.Start(folderPath);
            }
            catch(Exception exc)
            {
                LogHelper.WriteLog(exc,"");
                // Any failure is logged and then rethrown to the caller.
                throw;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // LeavePage is set before navigating away. When the page is shown again for the same
            // restore type, Loaded skips the reload once and resets the flag, so the list and the
            // selection stay as they were; another restore type reloads the list and the title.
            if (!LeavePage || _viewModel.CurrentRestoreType != RestoreHelper.GetInstance().CurrentRestoreType)
            {
                LeavePage = false;
                _viewModel.CurrentRestoreType = RestoreHelper.GetInstance().CurrentRestoreType;

                // The list callback is assigned to a static member of the view model type, so the
                // latest loaded page handles every list result. Each state is handled on the UI
                // thread.
                ChooseFirmwareViewModel.GetFirmwareListCallBack = p =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                          {
                                                              switch (p)
                                                              {
                                                                  case GetFirmwareListState.GetFirmwareListState_Start:
                                                                      break;
                                                                  case GetFirmwareListState.GetFirmwareListState_Failed:

                                                                      // On failure the user may retry. TryAgain requests
                                                                      // the list again, which reports back through this
                                                                      // same callback; any other answer just hides the
                                                                      // loading panel.
                                                                      if (MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.TryAgainCancelDialog, LanguageHelper.GetInstance().GetString("Msg_GetFirmwareFailed")) == MessageDialogResult.TryAgain)
                                                                      {

                                                                          _viewModel.GetFirmwareInfoList();
                                                                      }
                                                                      else
                                                                      {
                                                                          Wp_LoadingFirmware.Visibility = Visibility.Hidden;
                                                                      }
                                                                      break;
                                                                  case GetFirmwareListState.GetFirmwareListState_Succeed:
                                                                      Wp_LoadingFirmware.Visibility = Visibility.Hidden;
                                                                      // The list is initialised before UpdateUiData binds
                                                                      // the grid to it.
                                                                      _viewModel.InitFirmwareInfoList();
                                                                      UpdateUiData();
                                                                      // The first row is selected and highlighted only
                                                                      // when IsSafeRow(0) approves it; otherwise nothing
                                                                      // is preselected.
                                                                      if (_viewModel.IsSafeRow(0))
                                                                      {
                                                                          FirmwareDataGrid.SelectedIndex = 0;
                                                                          _viewModel.CurrentRowInfo.ShowImageHot = Visibility.Visible;
                                                                      }
                                                                      break;
                                                                  case GetFirmwareListState.GetFirmwareListState_Existed:
                                                                      // The grid source is cleared before UpdateUiData
                                                                      // assigns the list again, so the grid is bound
                                                                      // afresh to the list that already exists.
                                                                      FirmwareDataGrid.ItemsSource = null;
                                                                      UpdateUiData();

                                                                      int i = 0;
                                                                      // Reselects the row marked IsChecked, using indexes
                                                                      // that are checked against the grid's item count. If
                                                                      // several rows were checked, the last one wins, but
                                                                      // SelectionChanged normally leaves only one marked.
                                                                      foreach (var item in _viewModel.CurrentRowInfoList)
                                                                      {
                                                                          if (item.IsChecked)
                                                                          {
                                                                              if (i < FirmwareDataGrid.Items.Count)
                                                                                  FirmwareDataGrid.SelectedIndex = i;
                                                                          }
                                                                          i++;
                                                                      }
                                                                      break;
                                                                  default:
                                                                      break;
                                                              }
                                                          });
                };
                // Reset, clear the grid and show the loading panel before the list request,
                // because the callback above may hide the panel again.
                WhetherGoBackupPage = false;
                FirmwareDataGrid.ItemsSource = null;
                Wp_LoadingFirmware.Visibility = Visibility.Visible;

                _viewModel.GetFirmwareInfoList();

                iPhoneName.Text = LanguageHelper.GetInstance().GetString("Device_Name") + " " + DeviceManager.GetInstance().CurrentDevice.DeviceName;
                iPhoneModel.Text = LanguageHelper.GetInstance().GetString("Device_Model") + " " + DeviceManager.GetInstance().CurrentDevice.DeviceType;
                iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + DeviceManager.GetInstance().CurrentDevice.OSVersion;

                try
                {
                    // The retain-data choice is stored per device and restore type, under the
                    // device ID plus "_Upgrade" or "_Downgrade". Without a device ID the checkbox
                    // keeps its current value.
                    if (!string.IsNullOrEmpty(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID))
                    {
                        string retainData = null;

                        if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                            retainData = LocalConfigHelper.GetInstance().GetConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Upgrade");
                        else
                            retainData = LocalConfigHelper.GetInstance().GetConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Downgrade");

                        // The stored text comes from bool.ToString in CheckBoxRetainData_Click. A
                        // missing entry defaults to checked, and unparsable text throws into the
                        // catch below, which also checks the box.
                        if (retainData != null)
                            CheckBoxRetainData.IsChecked = bool.Parse(retainData);
                        else
                            CheckBoxRetainData.IsChecked = true;
                    }
                }
                catch (Exception exc)
                {
                    LogHelper.WriteLog(exc,"");
                    CheckBoxRetainData.IsChecked = true;
                }

                // Clears any earlier Update Now click; ButtonUpdateNow_Click sets it again.
                _viewModel.WhetherClickedUpgrade = false;
                // The button, empty-list text and title use restore-type-specific strings, which
                // Instance_ChangeLanguageEvent later translates through UpdateText.
                if (iAnyGo.Helper.RestoreHelper.GetInstance().CurrentRestoreType == iAnyGo.Helper.RestoreType.RESTORE_TYPE_UPGRADE)
                {
                    ButtonUpdateNow.Content = LanguageHelper.GetInstance().GetString("Button_UpgradeNow");

                    Tb_NoFirmware.Text = LanguageHelper.GetInstance().GetString("PageCF_NoVersionUpgrade");
                    this.TextTitle.Text = LanguageHelper.GetInstance().GetString("PageChooseFrimware_TitleUpgrade");
                }
                else
                {
                    ButtonUpdateNow.Content = LanguageHelper.GetInstance().GetString("Button_DowngradeNow");

                    Tb_NoFirmware.Text = LanguageHelper.GetInstance().GetString("PageCF_NoVersionDowngrade");
                    this.TextTitle.Text = LanguageHelper.GetInstance().GetString("PageChooseFrimware_TitleDowngrade");
                }

                //change the current page when device is not normal
                DeviceManager.GetInstance().DeviceModePropertyChanged -= Instance_DeviceModePropertyChanged;
                // Removing before adding keeps each handler subscribed once however often Loaded
                // runs.
                DeviceManager.GetInstance().DeviceModePropertyChanged += Instance_DeviceModePropertyChanged;

                LanguageHelper.GetInstance().ChangeLanguageEvent -= Instance_ChangeLanguageEvent;
                LanguageHelper.GetInstance().ChangeLanguageEvent += Instance_ChangeLanguageEvent;
            }
            else
            {
                LeavePage = false;
                // Same restore type on a return visit: the list is not reloaded, and only the
                // empty-list notice is hidden.
                Wp_NoFirmware.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Shows the OS version, preferring UpgradeVersionHelper.CurrentVersion when it is set. It
        /// binds the grid to the list for the current restore type and enables Update Now only when
        /// that list has rows.
        /// </summary>
        private void UpdateUiData()
        {
            LogHelper.WriteLog("Update Ui data start...");
            if (!string.IsNullOrEmpty(UpgradeVersionHelper.CurrentVersion))
                iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + UpgradeVersionHelper.CurrentVersion;
            else
                iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + DeviceManager.GetInstance().CurrentDevice.OSVersion;
            //判断upgrade还是downgrade，切换不通的页面数据
            if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
            {
                FirmwareDataGrid.ItemsSource = _viewModel.UpgradeRowInfoList;
                // CurrentRowInfoList points at the same list as the grid, so SelectionChanged and
                // the Existed reselect loop work on the rows that are shown.
                _viewModel.CurrentRowInfoList = _viewModel.UpgradeRowInfoList;
            }
            else
            {
                FirmwareDataGrid.ItemsSource = _viewModel.DowngradeRowInfoList;
                this._viewModel.CurrentRowInfoList = this._viewModel.DowngradeRowInfoList;
            }

            //根据数据判断
            if (_viewModel.CurrentRowInfoList == null || _viewModel.CurrentRowInfoList.Count == 0)
            {
                Wp_NoFirmware.Visibility = Visibility.Visible;
                _viewModel.IsButtonUpdateNowEnable = false;
            }
            else
            {
                Wp_NoFirmware.Visibility = Visibility.Hidden;
                _viewModel.IsButtonUpdateNowEnable = true;
            }

        }

        /// <summary>
        /// The click has already toggled IsChecked, so the handler sees the new value.
        /// </summary>
        private void CheckBoxRetainData_Click(object sender, RoutedEventArgs e)
        {
            String notify = string.Empty;
            if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                notify = LanguageHelper.GetInstance().GetString("Msg_KeepUserFileNotifyUpgrade");
            else
                notify = LanguageHelper.GetInstance().GetString("Msg_KeepUserFileNotifyDowngrade");
            // Unchecking needs confirmation. Declining puts the check back and returns before the
            // mode, the saved setting or the web log change.
            if ((sender as CheckBox).IsChecked == false)
            {
                if (MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.YesOrNoMsgDialog, notify) == MessageDialogResult.Yes)
                {

                }
                else
                {
                    (sender as CheckBox).IsChecked = true;
                    return;
                }

            }

            // Unchecked means Advance mode with "False" saved for this device and restore type;
            // checked means Normal with "True". UserControl_Loaded reads these strings back with
            // bool.Parse.
            if (CheckBoxRetainData.IsChecked == false)
            {
                RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Advance;
                if (!string.IsNullOrEmpty(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID))
                {
                    if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                        LocalConfigHelper.GetInstance().AddNewConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Upgrade", false.ToString());
                    else
                        LocalConfigHelper.GetInstance().AddNewConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Downgrade", false.ToString());
                }
            }

            else
            {
                RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Normal;
                if (!string.IsNullOrEmpty(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID))
                {
                    if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                        LocalConfigHelper.GetInstance().AddNewConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Upgrade", true.ToString());
                    else
                        LocalConfigHelper.GetInstance().AddNewConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Downgrade", true.ToString());
                }
            }
            // Every click that was not reverted is logged, with the event chosen by the restore
            // type.
            if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                WebLogHelper.WriteWebLog(UserOperations.KEEP_USER_FILE_CLICK_UPGRADE);
            else
                WebLogHelper.WriteWebLog(UserOperations.KEEP_USER_FILE_CLICK_DOWNGRADE);
        }


        private void FirmwareDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a current row the selection change is ignored and the IsChecked flags stay
            // as they were.
            if (_viewModel.CurrentRowInfo == null) return;
            foreach (var dataGridRowInfo in _viewModel.CurrentRowInfoList)
            {
                // All rows are unmarked and then only the current row is marked, so at most one
                // row in the list stays IsChecked.
                dataGridRowInfo.IsChecked = false;
            }
            _viewModel.CurrentRowInfo.IsChecked = true;

            // Update Now is disabled while the row downloads or is being verified, and enabled
            // otherwise.
            if (_viewModel.CurrentRowInfo.DownloadState == DownloadStatus.Downloading || _viewModel.CurrentRowInfo.VerifyState == VerifyStatus.Verifying)
                _viewModel.IsButtonUpdateNowEnable = false;
            else
                _viewModel.IsButtonUpdateNowEnable = true;

        }
        private void Instance_DeviceModePropertyChanged(object sender, DeviceModeEventArg e)
        {
            // Runs on the UI thread under the static modeObject lock, so the navigation checks
            // here do not run alongside another instance's.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (modeObject)
                {
                    switch (e.State)
                    {
                        case DeviceService.DeviceState.Unknown:
                        case DeviceService.DeviceState.Recovery:
                            {
                                // Unknown or Recovery sends the user back to the up/down page, but
                                // only when mask state is off and this page is the current one.
                                if (!DeviceManager.GetInstance().isMaskState && PagesManager.GetCurrentPage() == "/Pages/PageChooseFirmware.xaml")
                                {
                                    LeavePage = true;
                                    PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                    PagesManager.GoToPage("/Pages/PageUpDown.xaml", parent);
                                }
                                break;
                            }
                        case DeviceService.DeviceState.Connected:
                        case DeviceService.DeviceState.Trusted:
                            {
                                // Closing the trust dialog lets RestoreAction's blocked ShowDialog
                                // return, which then restores the window opacity.
                                if (trustDialog != null && trustDialog.IsLoaded)
                                {
                                    trustDialog.Close();
                                }
                                // The page goes on to the backup page only if the user chose
                                // backup while the device was in Sync state and this page is still
                                // current.
                                if (WhetherGoBackupPage && PagesManager.GetCurrentPage() == "/Pages/PageChooseFirmware.xaml")
                                {
                                    LeavePage = true;
                                    PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                    PagesManager.GoToPage("/Pages/PageBackup.xaml", parent);
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            });

        }

        private void ButtonUpdateNow_Click(object sender, RoutedEventArgs e)
        {

            // Marks that Update Now started the flow; it is cleared again below when the restore
            // starts at once.
            this._viewModel.WhetherClickedUpgrade = true;
            // Records the row the restore will use; RestoreAction's free-space check reads
            // RestoreRowInfo instead of the live selection.
            this._viewModel.RestoreRowInfo = _viewModel.CurrentRowInfo;
            WhetherGoBackupPage = false;
            if (CheckBoxRetainData.IsChecked == true)
                RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Normal;
            else
                RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Advance;
            // Installed before the download or verification starts, so that finishing either one
            // leads into RestoreAction.
            _viewModel.VerifyDoneCallback = p =>
            {
                RestoreAction();
            
            };
           
            // A missing file is downloaded first. An existing but unverified file is verified as
            // already downloaded. A verified file starts the restore flow at once.
            if (!File.Exists(_viewModel.CurrentRowInfo.FirmwareSavePath))
            {
                _viewModel.DownloadFirmwareCommand.Execute(null);
            }
            else if (!_viewModel.CurrentRowInfo.HaveBeenVarified)
            {
                _viewModel.VerifyFirmware(_viewModel.CurrentRowInfo, VarifyType.Download_Exist);
            }
            else
            {
                RestoreAction();
                this._viewModel.WhetherClickedUpgrade = false;
            }

        }

        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            // Only records the web log event; the button does nothing else here.
            WebLogHelper.WriteWebLog(UserOperations.DOWNLOAD_FIRMWARE);
        }

        //Current Language Changed event
        private void Instance_ChangeLanguageEvent(object sender, EventArgs args)
        {
            iPhoneName.Text = LanguageHelper.GetInstance().GetString("Device_Name") + " " + DeviceManager.GetInstance().CurrentDevice.DeviceName;
            iPhoneModel.Text = LanguageHelper.GetInstance().GetString("Device_Model") + " " + DeviceManager.GetInstance().CurrentDevice.DeviceType;
            iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + DeviceManager.GetInstance().CurrentDevice.OSVersion;
            Link_OpneFolder.Text = LanguageHelper.GetInstance().GetString("SetSavePath");
            // The button, empty-list text, title and row states hold keys that depend on state, so
            // UpdateText converts the text shown now rather than looking up a fixed key.
            ButtonUpdateNow.Content = LanguageHelper.GetInstance().UpdateText(ButtonUpdateNow.Content.ToString());

            Tb_NoFirmware.Text = LanguageHelper.GetInstance().UpdateText(Tb_NoFirmware.Text);
            TextTitle.Text = LanguageHelper.GetInstance().UpdateText(TextTitle.Text);

            foreach (var dataGridRowInfo in _viewModel.DowngradeRowInfoList)
            {
                dataGridRowInfo.State = LanguageHelper.GetInstance().UpdateText(dataGridRowInfo.State);
            }
            foreach (var dataGridRowInfo in _viewModel.UpgradeRowInfoList)
            {
                dataGridRowInfo.State = LanguageHelper.GetInstance().UpdateText(dataGridRowInfo.State);
            }


            // Overwrites the OS version set above, using the same rule as UpdateUiData: the
            // upgrade helper's version when it is present, else the device's.
            if (!string.IsNullOrEmpty(UpgradeVersionHelper.CurrentVersion))
                iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + UpgradeVersionHelper.CurrentVersion;
            else
                iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + DeviceManager.GetInstance().CurrentDevice.OSVersion;
        }
    }
}
