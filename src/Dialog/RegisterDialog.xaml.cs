/*
 * Hands the trimmed e-mail and code to RegisterHelper.Register and turns the state its callback
 * reports into a localized green or red message and a web-log entry. The OK button starts hidden
 * and is shown only on Success, when Register and Free Trial are hidden, and this is how the OK
 * result is tied to a successful registration.
 */
using System.Windows;
using System.Windows.Media;
using Peldabex.UI.Controls;
using iAnyGo.Helper;
using WebLogWrapper;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// Takes the licensed e-mail and the code to RegisterHelper. Only after RegisterHelper accepted
    /// them does OK return RegisterDialogResult_OK; Free Trial or closing returns FreeTrial.
    /// </summary>
    public partial class RegisterDialog : MetroWindow
    {
        /// <summary>
        /// The default also covers closing by the title bar, since only the OK button changes it.
        /// </summary>
        public RegisterDialogResult Result { get; private set; } = RegisterDialogResult.RegisterDialogResult_FreeTrial;

        public RegisterDialog()
        {
            InitializeComponent();
            tb_EmailLabel.Text = LanguageHelper.GetInstance().GetString("Register_Email");
            tb_CodeLabel.Text = LanguageHelper.GetInstance().GetString("Register_Code");
        }

        private void Button_Register_Click(object sender, RoutedEventArgs e)
        {
            // Kept in a local so the callback logs the same trimmed e-mail that was registered.
            string name = tb_Email.Text.Trim();
            RegisterHelper.GetInstance().Register(name, tb_Code.Text.Trim(), (state) =>
            {
                WebLogHelper.WriteWebLog(state == RegistrationState.Success ? UserOperations.REGISTER_SUCCESSFULLY : UserOperations.REGISTER_UNSUCCESSFULLY, name);
                // The text says why a registration failed, e.g. "Register_MaxLimit".
                tb_Result.Text = LanguageHelper.GetInstance().GetString("Register_" + state);
                tb_Result.Foreground = state == RegistrationState.Success ? Brushes.Green : Brushes.Red;
                if (state == RegistrationState.Success)
                {
                    btn_Register.Visibility = Visibility.Collapsed;
                    btn_FreeTrial.Visibility = Visibility.Collapsed;
                    btn_OK.Visibility = Visibility.Visible;
                }
            });
        }

        private void Button_FreeTrial_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Result = RegisterDialogResult.RegisterDialogResult_OK;
            this.Close();
        }
    }
}
