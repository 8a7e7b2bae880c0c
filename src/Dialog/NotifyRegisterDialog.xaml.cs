using System.Diagnostics;
using System.Windows;
using Peldabex.UI.Controls;
using iAnyGo.Helper;
using iAnyGo.Manager;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// Tells that a downgrade needs registration; closing it counts as Cancel.
    /// </summary>
    public partial class NotifyRegisterDialog : MetroWindow
    {
        public NotifyRegisterResult Result { get; private set; } = NotifyRegisterResult.NotifyRegisterResult_Cancel;

        public NotifyRegisterDialog()
        {
            InitializeComponent();
            tb_Notify.Text = LanguageHelper.GetInstance().GetString("NotifyRegister_Text");
        }

        private void Button_Register_Click(object sender, RoutedEventArgs e)
        {
            Result = NotifyRegisterResult.NotifyRegisterResult_Register;
            this.Close();
        }

        private void Button_BuyNow_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the purchase page in the browser; nothing is unlocked here.
            Process.Start(VersionManager.GetInstance().GetCurrentVersionLinkInfo("buy"));
            Result = NotifyRegisterResult.NotifyRegisterResult_BuyNow;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
