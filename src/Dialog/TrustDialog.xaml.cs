using Peldabex.UI.Controls;
using iAnyGo.Helper;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// Asks the user to unlock the device and trust this computer; the page closes it once trusted.
    /// </summary>
    public partial class TrustDialog : MetroWindow
    {
        public TrustDialog()
        {
            InitializeComponent();
            tb_Trust.Text = LanguageHelper.GetInstance().GetString("TrustDialog_Text");
        }
    }
}
