/*
 * Shows the current device's name, model and OS version and enables upgrade and downgrade only for
 * a usable device state, refreshing on every device change and language change. Either button
 * records the restore type in RestoreHelper, writes a web-log entry and navigates the enclosing
 * mainFrame to the firmware choice page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DeviceService;
using iAnyGo.Helper;
using iAnyGo.Manager;
using Peldabex.UI.Controls;
using WebLogWrapper;

namespace iAnyGo.Pages
{
    /// <summary>
    /// The first page: the connected device and the choice between upgrade and downgrade.
    /// </summary>
    public partial class PageUpDown : UserControl
    {
        public PageUpDown()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceInfo();

            // Removing before adding keeps a single subscription when the page loads more than
            // once, so a handler does not run twice for one event.
            DeviceManager.GetInstance().DeviceModePropertyChanged -= Instance_DeviceModePropertyChanged;
            DeviceManager.GetInstance().DeviceModePropertyChanged += Instance_DeviceModePropertyChanged;
            LanguageHelper.GetInstance().ChangeLanguageEvent -= Instance_ChangeLanguageEvent;
            LanguageHelper.GetInstance().ChangeLanguageEvent += Instance_ChangeLanguageEvent;
        }

        private void UpdateDeviceInfo()
        {
            var device = DeviceManager.GetInstance().CurrentDevice;
            iPhoneName.Text = LanguageHelper.GetInstance().GetString("Device_Name") + " " + device.DeviceName;
            iPhoneModel.Text = LanguageHelper.GetInstance().GetString("Device_Model") + " " + device.DeviceType;
            iPhoneOsVersion.Text = LanguageHelper.GetInstance().GetString("Device_OS") + " " + device.OSVersion;

            // Upgrade and downgrade need a device that is connected and out of recovery.
            bool usable = device.State != DeviceState.Disconnected && device.State != DeviceState.Invalid &&
                          device.State != DeviceState.Unknown && device.State != DeviceState.Recovery;
            ButtonUpgrade.IsEnabled = usable;
            ButtonDowngrade.IsEnabled = usable;
        }

        private void GoToChooseFirmware(RestoreType type, UserOperations operation)
        {
            RestoreHelper.GetInstance().CurrentRestoreType = type;
            WebLogHelper.WriteWebLog(operation);
            // Looks up the frame by name from this control upward; when none is found, GoToPage
            // falls back to the main window's frame.
            PeldabexFrame parent = VisualTreeHelper.GetParentObject<PeldabexFrame>(this, "mainFrame");
            PagesManager.GoToPage("/Pages/PageChooseFirmware.xaml", parent);
        }

        private void ButtonUpgrade_Click(object sender, RoutedEventArgs e)
        {
            GoToChooseFirmware(RestoreType.RESTORE_TYPE_UPGRADE, UserOperations.GO_UPGRADE);
        }

        private void ButtonDowngrade_Click(object sender, RoutedEventArgs e)
        {
            GoToChooseFirmware(RestoreType.RESTORE_TYPE_DOWNGRADE, UserOperations.GO_DOWNGRADE);
        }

        private void Instance_DeviceModePropertyChanged(object sender, DeviceModeEventArg e)
        {
            // The update touches controls, so it goes through the UI dispatcher, which queues it
            // when the event comes from another thread.
            DispatcherHelper.CheckBeginInvokeOnUI(UpdateDeviceInfo);
        }

        private void Instance_ChangeLanguageEvent(object sender, EventArgs args)
        {
            // The labels are rebuilt from their keys, so a language change needs no UpdateText
            // pass.
            UpdateDeviceInfo();
        }
    }
}
