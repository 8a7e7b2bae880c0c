/*
 * Runs a device backup on its own screen and then leads on to the restore page. On load it points
 * the shared BackupViewModel's callback at this page, subscribes to language and device-mode
 * events, and starts the backup. Status reports go through BackupStatusChanged to the UI thread,
 * where UpdateUI shows one of four panels. LeavePage is set when the user moves away, so the next
 * Loaded skips the restart once and clears it. BackupWarningDlg is shared by the Back and Stop
 * buttons, so only one warning is open at a time, and UpdateUI closes it on a final state.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Peldabex.UI.Controls;
using System.Threading;
using System.Diagnostics;
using iAnyGo.Manager;
using DeviceService;
using iAnyGo.ViewModel;
using iAnyGo.Helper;
using iAnyGo.Dialog;
using System.IO;
using Peldabex.Util;
using Path = System.IO.Path;
using VisualTreeHelper = iAnyGo.Helper.VisualTreeHelper;


namespace iAnyGo.Pages
{
	/// <summary>
	/// PageBackup.xaml 的交互逻辑
	/// </summary>
	public partial class PageBackup : UserControl
	{

		private Storyboard StoryboardTranslation;

		private BackupViewModel _ViewModel = null;

		/// <summary>
		/// Set by Back, Upgrade Now and the disconnect timeout. The next Loaded reads it, skips all
		/// setup and resets it to false.
		/// </summary>
		private bool LeavePage = false;

		/// <summary>
		/// Keeps the storyboard from being started a second time when Loaded runs again.
		/// </summary>
		private bool StoryboardTranslationIsPlaying = false;

		/// <summary>
		/// Signalled when the device returns to Normal or Initializing. The disconnect handler
		/// waits on it for up to 3000 ms before leaving the page.
		/// </summary>
		AutoResetEvent reconnectedEvent = null;

		/// <summary>
		/// Back and Stop use the same instance, and it is nulled after each ShowDialog so the next
		/// click builds a fresh dialog.
		/// </summary>
		private MessageDialog BackupWarningDlg = null;

		public PageBackup()
		{

			InitializeComponent();

			// The view model is a shared instance, so backup state and progress outlive this page
			// object.
			_ViewModel = BackupViewModel.GetInstance();
			this.DataContext = _ViewModel;

			if (null == reconnectedEvent)
				reconnectedEvent = new AutoResetEvent(false);
		}

		public override void OnApplyTemplate()
		{
			// FindResource throws if the key is absent, so the XAML must define
			// StoryboardTranslation.
			StoryboardTranslation = (Storyboard)FindResource("StoryboardTranslation");
			base.OnApplyTemplate();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!LeavePage)
			{
				// Loaded can fire again when the page is shown again; the early-leave path below
				// keeps the backup from restarting then. Assigned, not added, so the shared view
				// model answers only this page, however many pages came before it.
				_ViewModel.BackupCallback = BackupStatusChanged;

				if (!StoryboardTranslationIsPlaying)
				{
					// The true argument makes the storyboard controllable. Compose blends it with
					// any animation already running on the same properties.
					this.BeginStoryboard(StoryboardTranslation, HandoffBehavior.Compose, true);
					StoryboardTranslationIsPlaying = true;
				}
				UpdateUI(BackupStep.BackupStep_BackingUp);

				if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
					ButtonRestoreNow.Content = LanguageHelper.GetInstance().GetString("Button_UpgradeNow");
				else
					ButtonRestoreNow.Content = LanguageHelper.GetInstance().GetString("Button_DowngradeNow");

				// Removing before adding leaves exactly one subscription, even when Loaded runs
				// more than once.
				LanguageHelper.GetInstance().ChangeLanguageEvent -= new ChangeLanguageEventHandle(Instance_ChangeLanguageEvent);
				LanguageHelper.GetInstance().ChangeLanguageEvent += new ChangeLanguageEventHandle(Instance_ChangeLanguageEvent);

				DeviceManager.GetInstance().DeviceModePropertyChanged -= new ModeChangeEventHandler(Instance_DeviceModePropertyChanged);
				DeviceManager.GetInstance().DeviceModePropertyChanged += new ModeChangeEventHandler(Instance_DeviceModePropertyChanged);

				// Started last, so the callback and the device handlers are in place before any
				// status can arrive.
				_ViewModel.Startbackup();
			}
			else
			{
				//已经backup成功，就直接不退出
				LeavePage = false;
			}
		}
		/// <summary>
		/// The status is stored at once, and the panel changes are posted to the dispatcher, so the
		/// callback can arrive from any thread.
		/// </summary>
		private void BackupStatusChanged(DeviceService.BackupStatus status)
		{
			_ViewModel.backupState = status;
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				switch (status)
				{
					case DeviceService.BackupStatus.BackupStatus_Suc:
					// Unknown is treated like success: the timer stops and the success panel
					// shows.
					case DeviceService.BackupStatus.BackupStatus_Unkown:
						if (DeviceService.BackupStatus.BackupStatus_Suc == status)
							iAnyGo.Helper.WebLogHelper.WriteWebLog(WebLogWrapper.UserOperations.BACKUP_SUC);
						if (_ViewModel.BackupTimer != null)
						{
							_ViewModel.BackupTimer.IsEnabled = false;
							_ViewModel.BackupTimer.Stop();
						}

						// If the device is gone, the lambda returns before any panel changes and
						// leaves the outcome to the disconnect handler.
						if (DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Invalid ||
							DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Disconnected)
						{
							return;
						}
						_ViewModel.ProgressBarValue = 100;
						UpdateUI(BackupStep.BackupStep_Suc);
						break;
					case DeviceService.BackupStatus.BackupStatus_Fail:
						if (DeviceService.BackupStatus.BackupStatus_Suc == status)
							iAnyGo.Helper.WebLogHelper.WriteWebLog(WebLogWrapper.UserOperations.BACKUP_SUC);
						if (_ViewModel.BackupTimer != null)
						{
							_ViewModel.BackupTimer.IsEnabled = false;
							_ViewModel.BackupTimer.Stop();
						}
						_ViewModel.FailReasonText = LanguageHelper.GetInstance().GetString("BackupState_Failed");
						UpdateUI(BackupStep.BackupStep_Unsuc);
						break;
#region 磁盘空间不够
					// The timer is not stopped here; only the panel changes and a blocking notice
					// is shown.
					case DeviceService.BackupStatus.BackupStatus_NoEnoughSpace:
						UpdateUI(BackupStep.BackupStep_NoEnoughSpace);
						MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.IKnowDialog, LanguageHelper.GetInstance().GetString("Msg_BackupLackStorage"));
						break;
#endregion
				}
			});
		}


		public enum BackupStep {
			BackupStep_None = -1,

			BackupStep_BackingUp,
			BackupStep_Suc,
			BackupStep_Unsuc,
			BackupStep_NoEnoughSpace,
		}

		/// <summary>
		/// Hides all four panels, then shows the one for the step; None leaves all of them hidden.
		/// Any final state also closes an open warning dialog.
		/// </summary>
		void UpdateUI(BackupStep _type)
		{
			Grid_BackupDiskNotEnough.Visibility = Visibility.Hidden;
			Grid_BackingUp.Visibility = Visibility.Hidden;
			Grid_BackupSuc.Visibility = Visibility.Hidden;
			Grid_BackupFailed.Visibility = Visibility.Hidden;

			switch (_type)
			{
				case BackupStep.BackupStep_None:
					break;
				case BackupStep.BackupStep_BackingUp:
					Grid_BackingUp.Visibility = Visibility.Visible;
					break;
				case BackupStep.BackupStep_Suc:
					Grid_BackupSuc.Visibility = Visibility.Visible;
					break;
				case BackupStep.BackupStep_Unsuc:
					Grid_BackupFailed.Visibility = Visibility.Visible;
					break;
				case BackupStep.BackupStep_NoEnoughSpace:
					Grid_BackupDiskNotEnough.Visibility = Visibility.Visible;
					break;
			}
			if (BackupStep.BackupStep_NoEnoughSpace == _type
				|| BackupStep.BackupStep_Suc == _type
				|| BackupStep.BackupStep_Unsuc == _type)
			{
				if(BackupWarningDlg!=null&& BackupWarningDlg.IsLoaded)
				{
					BackupWarningDlg.Close();
				}
				
			}
		}

		/// <summary>
		/// While the backup is Underway or Stop, this only shows a warning and stays on the page.
		/// Otherwise it goes back to firmware selection.
		/// </summary>
		private void ButtonBack_Click(object sender, RoutedEventArgs e)
		{
			LeavePage = true;
			if (DeviceService.DeviceBackupHelper.GetInstance().GetBackupStatus()==DeviceService.BackupStatus.BackupStatus_Underway || DeviceService.DeviceBackupHelper.GetInstance().GetBackupStatus() == DeviceService.BackupStatus.BackupStatus_Stop)
			{
				if (null == BackupWarningDlg)
				{
					BackupWarningDlg = new MessageDialog();
					BackupWarningDlg.MessageBoxType = MessageDialogType.IKnowDialog;
					BackupWarningDlg.Text = LanguageHelper.GetInstance().GetString("Msg_BackupClickBack");
					BackupWarningDlg.Owner = Application.Current.MainWindow;
					BackupWarningDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					BackupWarningDlg.Owner.Opacity = 0.6;
				}
				if (!BackupWarningDlg.IsLoaded)
				{
					// ShowDialog blocks until the dialog closes. Then the main window's opacity is
					// restored and the reference dropped.
					BackupWarningDlg.ShowDialog();

					if (null != BackupWarningDlg)
					{
						BackupWarningDlg.Owner.Opacity = 1;
						BackupWarningDlg = null;
					}
				}
			}
			else
			{
				var mainFrame = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
				PagesManager.GoToPage("/Pages/PageChooseFirmware.xaml", mainFrame);
			}
		}

		private void ButtonUpgradeNow_Click(object sender, RoutedEventArgs e)
		{
			DataGridRowInfo selectData = ChooseFirmwareViewModel.GetInstance().RestoreRowInfo;
			// Checks free space on the drive that holds the firmware save path.
			DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(selectData.FirmwareSavePath));
			// For example, Size 5,000,000,000 needs 5,000,000,000 + 1,073,741,824 = 6,073,741,824
			// bytes, so a drive with 6,000,000,000 free shows the message and stays on the page.
			if (driveInfo.IsReady && driveInfo.AvailableFreeSpace < (selectData.Size + 1073741824.0))//保证可用空间大于总空间加额外空间
			{
				MessageDialog.Show(Application.Current.MainWindow, MessageDialogType.IKnowDialog,
					String.Format(LanguageHelper.GetInstance().GetString("PageRestore_FreeSpace"), Common.GetStringFromSize(selectData.Size + 1073741824.0), Path.GetPathRoot(selectData.FirmwareSavePath).Substring(0, 1)));
				return;
			}
			LeavePage = true;
			PagesManager.GoToPage("/Pages/PageRestore.xaml", null);
		}

		private void ButtonCheckForBackup_Click(object sender, RoutedEventArgs e)
		{
			// Opens the backup location through the shell, and only once the view model has a
			// path.
			if (_ViewModel.BackupPath != null)
				Process.Start(_ViewModel.BackupPath);
		}

		private void ButtonTryAgain_Click(object sender, RoutedEventArgs e)
		{
			// Shows the progress panel again before starting over, since a failure left the failed
			// panel visible.
			UpdateUI(BackupStep.BackupStep_BackingUp);
			_ViewModel.Startbackup();
		}

		/// <summary>
		/// A static lock, so it is shared by every PageBackup instance; the handler body already
		/// runs on the UI thread.
		/// </summary>
		private static readonly object modeObject = new object();

		void Instance_DeviceModePropertyChanged(object sender, DeviceModeEventArg e)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				lock (modeObject)
				{
					switch (e.State)
					{
						case DeviceState.Invalid:
						case DeviceState.Disconnected:
							// Acts only while this page is current, so a disconnect elsewhere does
							// not change the backup panels.
							if ("/Pages/PageBackup.xaml" == PagesManager.GetCurrentPage())
							{
								// A backup that has already succeeded keeps its success panel; any
								// other state is shown as failed.
								if (!(_ViewModel.GetBackupState() == DeviceService.BackupStatus.BackupStatus_Suc))
								{
									_ViewModel.FailReasonText = LanguageHelper.GetInstance().GetString("BackupState_Failed");
									UpdateUI(BackupStep.BackupStep_Unsuc);
								}
								//如果ios端恢复完，会主动reboot导致断开，此时为备份已成功，主动断开的情况下也不会回到第一个页面。
                                Task.Factory.StartNew(() =>
                                {
                                    // Reset drops any earlier signal, so only a reconnect after
                                    // this disconnect counts. If the device comes back within 3000
                                    // ms, Set releases the wait and the page stays; otherwise it
                                    // goes to PageUpDown.
                                    reconnectedEvent.Reset();
                                    if (!reconnectedEvent.WaitOne(3000))
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            LeavePage = true;
                                            var mainFrame = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                            PagesManager.GoToPage("/Pages/PageUpDown.xaml", mainFrame);
                                        });
                                    }
                                });
							}
							break;
                        case DeviceState.Normal:
						case DeviceState.Initializing:
							// Releases the wait in the disconnect task.
							reconnectedEvent.Set();
							break;
					}
				}
			});
		}

		void Instance_ChangeLanguageEvent(object sender, EventArgs args)
		{
			// Re-translates the current button and progress texts in place, and sets the failure
			// text fresh.
			ButtonRestoreNow.Content = LanguageHelper.GetInstance().UpdateText(ButtonRestoreNow.Content.ToString());
			_ViewModel.ProgressText = LanguageHelper.GetInstance().UpdateText(_ViewModel.ProgressText);
			_ViewModel.FailReasonText = LanguageHelper.GetInstance().GetString("BackupState_Failed");
		}

		/// <summary>
		/// Asks for confirmation before stopping. The dialog is built here only when neither Back
		/// nor Stop has one open.
		/// </summary>
		private void ButtonStop_Click(object sender, RoutedEventArgs e)
		{
			if (null == BackupWarningDlg)
			{
				BackupWarningDlg = new MessageDialog();
				BackupWarningDlg.MessageBoxType = MessageDialogType.YesOrNoMsgDialog;
				BackupWarningDlg.Text = LanguageHelper.GetInstance().GetString("Msg_StopBackup");
				BackupWarningDlg.Owner = Application.Current.MainWindow;
				BackupWarningDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				BackupWarningDlg.Owner.Opacity = 0.6;
			}
			if (!BackupWarningDlg.IsLoaded)
			{
				BackupWarningDlg.ShowDialog();

				//调用stop方法
				MessageDialogResult result = BackupWarningDlg.MessageBoxResult;
				if (result == MessageDialogResult.Yes)
				{
					// StopBackup runs on a worker thread so the UI does not block. The callback
					// then reports success at once, which stops the timer and shows the success
					// panel.
					Task.Factory.StartNew(() =>
					{
						DeviceService.DeviceBackupHelper.GetInstance().StopBackup();
					});
					_ViewModel.BackupCallback?.Invoke(DeviceService.BackupStatus.BackupStatus_Suc);
				}


				// Restores the main window, which was dimmed to 0.6 while the dialog was open.
				if (null != BackupWarningDlg)
				{
					BackupWarningDlg.Owner.Opacity = 1;
					BackupWarningDlg = null;
				}
			}
		}
	}
}
