/*
 * Runs a firmware upgrade or downgrade through the shared RestoreViewModel and switches this
 * page's result panels as status reports come back. On load it picks upgrade or downgrade visuals
 * from RestoreHelper's current restore type, subscribes to device-mode and language events, copies
 * the chosen firmware row from ChooseFirmwareViewModel and calls DoRestore. The view model reports
 * through RestoreResultCallBack into UpdateRestoreUI, which hides every panel and shows the one
 * matching the status, restore type, restore mode and retry flags. Retry buttons set IsReRestore
 * and either restart the restore or, when the device is in Recovery or Unknown state, show
 * recovery-mode instructions. Device-mode changes then either restart the restore or navigate to
 * PageUpDown.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using iAnyGo.Helper;
using iAnyGo.Manager;
using DeviceService;
using Peldabex.UI.Controls;
using iAnyGo.ViewModel;
using WebLogWrapper;

namespace iAnyGo.Pages
{
    /// <summary>
    /// PageRestore.xaml 的交互逻辑
    /// </summary>
    public partial class PageRestore : UserControl
    {
        /// <summary>
        /// Comes from RestoreViewModel.GetInstance() and is also the page's DataContext, so
        /// bindings and code-behind read the same object.
        /// </summary>
        private RestoreViewModel _ViewModel;
        /// <summary>
        /// Set true just before each navigation away from this page; when Loaded next fires with it
        /// set, the handler only clears it and skips setup and DoRestore.
        /// </summary>
        private bool LeavePage = false;
        /// <summary>
        /// Set by every retry handler and never cleared in this class; once set, UpdateRestoreUI
        /// sends downgrade results to the advanced panels instead of the plain downgrade ones.
        /// </summary>
        private bool IsReRestore = false;
        /// <summary>
        /// Cleared on every Loaded and set by the advanced downgrade button; while set, advanced
        /// results also log the "after failed" web events.
        /// </summary>
        private bool AdvanceDowngradeClicked = false;
        public PageRestore()
        {
            InitializeComponent();
            _ViewModel = RestoreViewModel.GetInstance();
            this.DataContext = _ViewModel;
            // Assigned, not added: the shared view model answers only the page made last.
            _ViewModel.RestoreResultCallBack = (p) =>
            {
                // Every status report comes through here, including Repairing, which
                // UpdateRestoreUI ignores.
                UpdateRestoreUI(p);
            };
        }

        /// <summary>
        /// 页面加载时更新UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset even when LeavePage makes the rest of the handler skip setup.
            AdvanceDowngradeClicked = false;
            if (!LeavePage)
            {
                _ViewModel.ReibootDownloadUrl = VersionManager.GetInstance().GetCurrentVersionLinkInfo("reiboot").ToString();
                // Any restore type other than upgrade takes the downgrade image and texts.
                if (RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                {
                    _ViewModel.ImagePath = "pack://application:,,,/iAnyGo;component/Themes/Images/upgrading.png";
                    Tb_ResoreTitle.Text = LanguageHelper.GetInstance().GetString("PageRestoreUpgrade_Title");
                    Tb_ResoreWarning.Text = LanguageHelper.GetInstance().GetString("PageRestoreUpgrade_Note");
                }
                else
                {
                    _ViewModel.ImagePath = "pack://application:,,,/iAnyGo;component/Themes/Images/downgrading.png";
                    Tb_ResoreTitle.Text = LanguageHelper.GetInstance().GetString("PageRestoreDowngrade_Title");
                    Tb_ResoreWarning.Text = LanguageHelper.GetInstance().GetString("PageRestoreDowngrade_Note");
                }
                // Builds the note line with its inline hyperlink from the current language
                // strings.
                UpdateTb_NoteCheck();
                Tb_TryReiboot.Text = LanguageHelper.GetInstance().GetString("PageUpFailed_TryReiboot");

                // Removing before adding keeps exactly one subscription per handler, however many
                // times Loaded runs.
                DeviceManager.GetInstance().DeviceModePropertyChanged -= Instance_DeviceModePropertyChanged;
                DeviceManager.GetInstance().DeviceModePropertyChanged += Instance_DeviceModePropertyChanged;
                LanguageHelper.GetInstance().ChangeLanguageEvent -= Instance_ChangeLanguageEvent;
                LanguageHelper.GetInstance().ChangeLanguageEvent += Instance_ChangeLanguageEvent;
                // Set before DoRestore is called so the restore starts with the firmware row
                // picked on the firmware page.
                _ViewModel.RestoreRowInfo = ChooseFirmwareViewModel.GetInstance().RestoreRowInfo;
                _ViewModel.DoRestore();
            }
            else
                LeavePage = false;
        }

        /// <summary>
        /// 点击超链接跳转到PageChooseFirmware页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tb_NoteCheckLinkClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before navigating so that a later Loaded of this page does not start another
                // restore.
                LeavePage = true;
                // The hyperlink always switches the shared restore type to downgrade before
                // opening the firmware chooser.
                RestoreHelper.GetInstance().CurrentRestoreType = RestoreType.RESTORE_TYPE_DOWNGRADE;
                PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                PagesManager.GoToPage("/Pages/PageChooseFirmware.xaml", parentWindow);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // A State of Unknown or Recovery means the device cannot simply be left; the user is shown
            // recovery-mode instructions instead of going back.
            if (DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Unknown || 
                DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Recovery
                )
            {
                // Back stays disabled until a later status other than Start or Repairing reaches
                // UpdateRestoreUI, which re-enables it.
                EnterRecoveryMode.Visibility = System.Windows.Visibility.Visible;
                ButtonBack.IsEnabled = false;
            }
            else
            {
                LeavePage = true;
                PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                PagesManager.GoToPage("/Pages/PageChooseFirmware.xaml", parentWindow);
            }
        }

        /// <summary>
        /// 刷机结束回调
        /// </summary>
        /// <param name="status"></param>
        public void UpdateRestoreUI(RepairSystemStatus status)
        {
            try
            {
                // Progress reports return before anything changes, so panels and the Back button
                // stay as they are while repairing.
                if (status == RepairSystemStatus.Repairing) return;
                    // Every result and instruction panel is hidden first, so only the panel chosen
                    // by this call stays visible.
                    Grid_Restoring.Visibility = System.Windows.Visibility.Hidden;
                UpgradeSuc.Visibility = System.Windows.Visibility.Hidden;
                UpgradeFailed.Visibility = System.Windows.Visibility.Hidden;
                DowngradeSuc.Visibility = System.Windows.Visibility.Hidden;
                DowngradeFailed.Visibility = System.Windows.Visibility.Hidden;
                AdvanceDowngradeSuc.Visibility = System.Windows.Visibility.Hidden;
                AdvanceDowngradeFailed.Visibility = System.Windows.Visibility.Hidden;
                EnterRecoveryMode.Visibility = System.Windows.Visibility.Hidden;
                EnterDfuMode.Visibility = System.Windows.Visibility.Hidden;
                // Upgrade results ignore IsReRestore and the restore mode; only plain and advanced
                // downgrade results are split.
                if (status == RepairSystemStatus.Succeed && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                {
                    WebLogHelper.WriteWebLog(UserOperations.STA_UPGRADE_SUC);
                    UpgradeSuc.Visibility = System.Windows.Visibility.Visible;
                }
                if (status == RepairSystemStatus.Failed && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_UPGRADE)
                {
                    WebLogHelper.WriteWebLog(UserOperations.STA_UPGRADE_UNSUC);
                    UpgradeFailed.Visibility = System.Windows.Visibility.Visible;
                }
                if (status == RepairSystemStatus.Succeed && IsReRestore == false && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_DOWNGRADE && RestoreHelper.GetInstance().CurrentRestoreMode != RestoreMode.Advance)
                {
                    WebLogHelper.WriteWebLog(UserOperations.STA_DOWNGRADE_SUC);
                    DowngradeSuc.Visibility = System.Windows.Visibility.Visible;
                }
                // Example: status Failed, downgrade type, Normal mode, IsReRestore false and zero
                // retries shows DowngradeFailed with Try Again; pressing it sets IsReRestore, so
                // the next Failed report shows AdvanceDowngradeFailed instead.
                if (status == RepairSystemStatus.Failed && IsReRestore == false  && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_DOWNGRADE && RestoreHelper.GetInstance().CurrentRestoreMode != RestoreMode.Advance)
                {
                    WebLogHelper.WriteWebLog(UserOperations.STA_DOWNGRADE_UNSUC);

                    // Zero retries offers Try Again; any other count offers advanced downgrade
                    // instead. These two buttons are not part of the hide block above, so their
                    // state persists until this branch runs again.
                    if (RestoreHelper.GetInstance().GetRetryTimes() == 0)
                    {
                        ButtonTryAgain.Visibility = System.Windows.Visibility.Visible;
                        ButtonAdvancedDowngrade.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        ButtonTryAgain.Visibility = System.Windows.Visibility.Hidden;
                        ButtonAdvancedDowngrade.Visibility = System.Windows.Visibility.Visible;
                    }

                    DowngradeFailed.Visibility = System.Windows.Visibility.Visible;
                }
                // Advance mode or a re-restore shows only the advanced panels; the plain downgrade
                // blocks above skip Advance mode.
                if (status == RepairSystemStatus.Succeed && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_DOWNGRADE && 
                    (RestoreHelper.GetInstance().CurrentRestoreMode == RestoreMode.Advance || IsReRestore == true))
                {
                    // The plain advanced event is logged every time; the second event is added
                    // only when the user reached this result through the advanced downgrade
                    // button.
                    WebLogHelper.WriteWebLog(UserOperations.ADVANCE_DOWNGRADE_SUC);
                    if (AdvanceDowngradeClicked == true)
                        WebLogHelper.WriteWebLog(UserOperations.ADVACE_DOWNGRADE_SUC_AFTER_FAILED);
                    AdvanceDowngradeSuc.Visibility = System.Windows.Visibility.Visible;
                }
                if (status == RepairSystemStatus.Failed && RestoreHelper.GetInstance().CurrentRestoreType == RestoreType.RESTORE_TYPE_DOWNGRADE &&
                    (RestoreHelper.GetInstance().CurrentRestoreMode == RestoreMode.Advance || IsReRestore == true))
                {
                    WebLogHelper.WriteWebLog(UserOperations.ADVANCE_DOWNGRADE_UNSUC);
                    if (AdvanceDowngradeClicked == true)
                        WebLogHelper.WriteWebLog(UserOperations.ADVACE_DOWNGRADE_UNSUC_AFTER_FAILED);
                    AdvanceDowngradeFailed.Visibility = System.Windows.Visibility.Visible;
                }
                // Start shows the progress grid and locks Back; any other status that gets this
                // far, such as Succeed or Failed, re-enables Back.
                if (status == RepairSystemStatus.Start)
                {
                    Grid_Restoring.Visibility = System.Windows.Visibility.Visible;
                    ButtonBack.IsEnabled = false;
                }
                else ButtonBack.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the panels stay as far as the method got
                // before the throw.
                LogHelper.WriteLog(ex);
            }
        }

        private void ButtonReUpgrade_Click(object sender, RoutedEventArgs e)
        {
            IsReRestore = true;
            // Restarts at once without checking the device state.
            _ViewModel.DoRestore();
        }

        private void ButtonFeedBack_Click(object sender, RoutedEventArgs e)
        {
            WebLogHelper.WriteWebLog(UserOperations.FEEDBACK_AFTER_FAILED);
            iAnyGo.Dialog.FeedbackDialog.ShowFeedbackDialog();
        }

        private void ButtonAdvancedDowngrade_Click(object sender, RoutedEventArgs e)
        {
            AdvanceDowngradeClicked = true;
            WebLogHelper.WriteWebLog(UserOperations.ADVANCE_DOWNGRADE_AFTER_FAILED);
            // Switches the shared mode to Advance, so the results of this and later restores go to
            // the advanced panels.
            RestoreHelper.GetInstance().CurrentRestoreMode = RestoreMode.Advance;
            // A per-device config entry keyed by the device id plus "_Downgrade" is stored with
            // the value "False"; it is skipped when the device has no id.
            if (!string.IsNullOrEmpty(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID))
            {
                LocalConfigHelper.GetInstance().AddNewConfigInfo(DeviceManager.GetInstance().CurrentDevice.UniqueDeviceID + "_Downgrade", false.ToString());
            }
            // In Recovery or Unknown state nothing is started here; the device-mode handler
            // restarts the restore or navigates once the device reports a new state.
            if (DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Recovery ||
                DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Unknown
                )
            {
                ButtonBack.IsEnabled = false;
                EnterRecoveryMode.Visibility = System.Windows.Visibility.Visible;
            }
            else
                _ViewModel.DoRestore();
        }

        private void ReDowngrade_Click(object sender, RoutedEventArgs e)
        {
            // Set before the state check, so even when only instructions are shown, later
            // downgrade results go to the advanced panels.
            IsReRestore = true;
            if (DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Recovery ||
                DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Unknown)
            {
                ButtonBack.IsEnabled = false;
                EnterRecoveryMode.Visibility = System.Windows.Visibility.Visible;
            }
            else
                _ViewModel.DoRestore();
        }

        /// <summary>
        /// Static, so one lock object is shared by every instance of this page.
        /// </summary>
        private static object modeObject = new object();
        private void Instance_DeviceModePropertyChanged(object sender, DeviceModeEventArg e)
        {
            // The body reads and changes controls, which WPF allows only on the UI thread, so it
            // is passed to DispatcherHelper.CheckBeginInvokeOnUI.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (modeObject)
                {
                    // Events arriving while another page is current are ignored, since the
                    // subscription remains after navigating away.
                    if (PagesManager.GetCurrentPage() == "/Pages/PageRestore.xaml")
                    {
                        switch (e.State)
                        {
                            case DeviceState.Recovery:
                                // In Recovery, the page moves on to PageUpDown while decompressing
                                // or after any success panel is shown; otherwise it does so only
                                // if recovery or DFU instructions were showing.
                                if (_ViewModel.RepairStep == RepairSystemStep.STEP_DECOMPRESSION ||
                                    UpgradeSuc.Visibility == System.Windows.Visibility.Visible ||
                                    DowngradeSuc.Visibility == System.Windows.Visibility.Visible ||
                                    AdvanceDowngradeSuc.Visibility == System.Windows.Visibility.Visible)
                                {
                                    LeavePage = true;
                                    PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                    PagesManager.GoToPage("/Pages/PageUpDown.xaml", parentWindow);
                                }
                                else if (EnterRecoveryMode.Visibility == System.Windows.Visibility.Visible || 
                                    EnterDfuMode.Visibility == System.Windows.Visibility.Visible)
                                {
                                    // The instructions are hidden before leaving so they are not
                                    // visible when the page is shown again.
                                    EnterRecoveryMode.Visibility = System.Windows.Visibility.Hidden;
                                    EnterDfuMode.Visibility = System.Windows.Visibility.Hidden;
                                    LeavePage = true;
                                    PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                    PagesManager.GoToPage("/Pages/PageUpDown.xaml", parentWindow);
                                }
                                break;
                            case DeviceState.NormalRecovery:
                                if(EnterRecoveryMode.Visibility == System.Windows.Visibility.Visible ||
                                   EnterDfuMode.Visibility == System.Windows.Visibility.Visible)
                                {
                                    EnterRecoveryMode.Visibility = System.Windows.Visibility.Hidden;
                                    EnterDfuMode.Visibility = System.Windows.Visibility.Hidden;
                                    // The restore restarts only when RestoreRecordDict has an
                                    // entry for the device's ProductVersion and that entry is
                                    // true; a missing or false entry sends the user to PageUpDown
                                    // instead.
                                    if (_ViewModel.RestoreRecordDict.ContainsKey(DeviceManager.GetInstance().CurrentDevice.ProductVersion) && _ViewModel.RestoreRecordDict[DeviceManager.GetInstance().CurrentDevice.ProductVersion])
                                    {
                                        _ViewModel.DoRestore();
                                    }
                                    else
                                    {
                                        LeavePage = true;
                                        PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                        PagesManager.GoToPage("/Pages/PageUpDown.xaml", parentWindow);
                                    }
                                }
                                break;
                            // These three states lead to PageUpDown only while instructions are
                            // showing; otherwise they change nothing.
                            case DeviceState.NetWork:
                            case DeviceState.UnrecognizedUsbDevice:
                            case DeviceState.UnrecognizedUsbDeviceNoImage:
                                if (EnterRecoveryMode.Visibility == System.Windows.Visibility.Visible ||
                                    EnterDfuMode.Visibility == System.Windows.Visibility.Visible)
                                {
                                    EnterRecoveryMode.Visibility = System.Windows.Visibility.Hidden;
                                    EnterDfuMode.Visibility = System.Windows.Visibility.Hidden;
                                    LeavePage = true;
                                    PeldabexFrame parentWindow = iAnyGo.Helper.VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
                                    PagesManager.GoToPage("/Pages/PageUpDown.xaml", parentWindow);
                                }
                                break;
                            // Trust requests, passcode locks and any other state leave the page
                            // unchanged.
                            case DeviceState.TrustPage:// 请求信任页面，
                                break;
                            case DeviceState.PasscodeLocked:
                                break;
                            default:
                                
                                break;
                        }
                    }
                }
            });
        }

        private void Instance_ChangeLanguageEvent(object sender, EventArgs args)
        {
            try
            {
                // The note line is rebuilt rather than translated, because its hyperlink is split
                // out of the localized sentence.
                UpdateTb_NoteCheck();

                // UpdateText re-translates whatever text is currently shown, so the title keeps
                // its upgrade or downgrade wording without checking the restore type again.
                Tb_ResoreTitle.Text = LanguageHelper.GetInstance().UpdateText(Tb_ResoreTitle.Text);
                Tb_ResoreWarning.Text = LanguageHelper.GetInstance().UpdateText(Tb_ResoreWarning.Text);
                Tb_TryReiboot.Text = LanguageHelper.GetInstance().GetString("PageUpFailed_TryReiboot");
                Tb_TryReiboot.IsEnabled = false;
                Tb_TryReiboot.IsEnabled = true;
                // The progress text is re-translated in the view model, so the bound control
                // updates through the binding.
                _ViewModel.ProgressText = LanguageHelper.GetInstance().UpdateText(_ViewModel.ProgressText);
            }
            catch (Exception ex)
            {
                // Exceptions, including one from UpdateTb_NoteCheck, are logged and swallowed
                // here, unlike the same call made from Loaded.
                LogHelper.WriteLog(ex);
            }
        }

        /// <summary>
        /// Splits the localized note around the link phrase into text, hyperlink and text. The
        /// phrase must occur in the note: if IndexOf returns -1, Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateTb_NoteCheck()
        {
            string[] text = new string[3];
            Tb_NoteCheck.Text = LanguageHelper.GetInstance().GetString("PageUpSuc_NoteCheek");
            string key = LanguageHelper.GetInstance().GetString("PageUpSuc_OneClickDown");
            // Example: note "abcXYZdef" with key "XYZ" gives IndexOf 3, so text[0] is "abc",
            // text[1] is "XYZ" and text[2] starts at 6, giving "def".
            text[0] = Tb_NoteCheck.Text.Substring(0, Tb_NoteCheck.Text.IndexOf(key));
            text[1] = key;
            text[2] = Tb_NoteCheck.Text.Substring(Tb_NoteCheck.Text.IndexOf(key) + key.Length);
            Run r1 = new Run(text[0]);
            Run r2 = new Run(text[1]);
            Run r3 = new Run(text[2]);
            Hyperlink h1 = new Hyperlink(r2);
            // A new Hyperlink is created on each rebuild, and the old inlines are cleared, so the
            // click handler is never attached twice to one link.
            h1.Click += Tb_NoteCheckLinkClicked;
            h1.Foreground = ColorsHelper.GetInstance().GetColorBrush("BlueBrushNormal");
            // Clearing TextDecorations removes the default hyperlink underline.
            h1.TextDecorations = null;
            // BeginInit and EndInit group the clear and three adds into a single update.
            Tb_NoteCheck.BeginInit();
            Tb_NoteCheck.Inlines.Clear();
            Tb_NoteCheck.Inlines.Add(r1);
            Tb_NoteCheck.Inlines.Add(h1);
            Tb_NoteCheck.Inlines.Add(r3);
            Tb_NoteCheck.EndInit();

            string currentLanguage = LanguageHelper.GetInstance().CurrentLanguageName;
            // Uses the DataTemplate whose resource key is the current language name;
            // TryFindResource returns null when no such key exists, which leaves the control with
            // no template.
            DataTemplate template = (DataTemplate)tb_other_2.TryFindResource(currentLanguage);
            tb_other_2.ContentTemplate = template;
            DataTemplate template1 = (DataTemplate)tb_7_2.TryFindResource(currentLanguage);
            tb_7_2.ContentTemplate = template1;
        }

        private void ButtonTryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as ReDowngrade_Click: the flag is set first, then the restore starts or
            // the recovery instructions are shown.
            IsReRestore = true;
            if (DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Recovery ||
                DeviceManager.GetInstance().CurrentDevice.State == DeviceState.Unknown
                )
            { 
                ButtonBack.IsEnabled = false;
                   EnterRecoveryMode.Visibility = System.Windows.Visibility.Visible;
            }
            
            else
                _ViewModel.DoRestore();
        }

        /// <summary>
        /// Swaps the recovery instructions for the DFU instructions; the device-mode handler treats
        /// either panel as showing instructions.
        /// </summary>
        private void hlink_dfu_Click(object sender, RoutedEventArgs e)
        {
            EnterRecoveryMode.Visibility = System.Windows.Visibility.Hidden;
            EnterDfuMode.Visibility = System.Windows.Visibility.Visible;
        }

        private void hlink_recovery_Click(object sender, RoutedEventArgs e)
        {
            // Swaps back from the DFU instructions to the recovery instructions.
            EnterRecoveryMode.Visibility = System.Windows.Visibility.Visible;
            EnterDfuMode.Visibility = System.Windows.Visibility.Hidden;
        }
    }

    /// <summary>
    /// Plain holder of an image source string and a name, with no behavior of its own.
    /// </summary>
    public class DeviceInfoComboBox
    {
        public string deviceImageSource { get; set; }
        public string deviceName { get; set; }
    }
}
