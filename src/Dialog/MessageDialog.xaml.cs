/*
 * Shows a modal message box and returns which button closed it. Show builds a new dialog and sets
 * its kind, which picks the content template, and its text. It dims the owner while the dialog
 * blocks in ShowDialog, then restores the owner and returns the recorded result. Each command or
 * click handler stores its own result value and then closes the window. Closing without any of
 * them, for example from the title bar, leaves the result at None.
 */
using iAnyGo.Language;
using iAnyGo.Manager;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Peldabex.UI.Command;
using Peldabex.UI.Controls;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : MetroWindow
    {


        /// <summary>
        /// Replaced on every call to Show; it points at the most recent dialog.
        /// </summary>
        private static MessageDialog s_MessageBox;

        /// <summary>
        /// Stays None unless a command or click handler sets it before closing.
        /// </summary>
        private MessageDialogResult messageBoxResult = MessageDialogResult.None;

        private MessageDialogType messageBoxType = MessageDialogType.None;

        private string text = string.Empty;

        public MessageDialog()
        {
            InitializeComponent();
            // The ContentPresenter passes this window to the template, so the Text and command
            // bindings resolve here.
            this.DataContext = this;
        }


        public MessageDialogResult MessageBoxResult
        {
            get { return messageBoxResult; }
        }

        public MessageDialogType MessageBoxType
        {
            get { return messageBoxType; }
            // Shows the template keyed by the kind's name, or the general one for a kind without its own.
            set { messageBoxType = value; message_presenter.ContentTemplate = (TryFindResource(value.ToString()) ?? FindResource("MessageTemplate")) as DataTemplate; }
        }

        /// <summary>
        /// Has no change notification, so it must be set before the dialog is shown for the
        /// template bindings to pick it up.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }



        /// <summary>
        /// Blocks until the dialog closes. For example, with owner null the dialog centres on the
        /// screen, nothing is dimmed, and the result is None if the user closes it from the title
        /// bar.
        /// </summary>
        public static MessageDialogResult Show(Window owner, MessageDialogType dialogType, string text)
        {

            s_MessageBox = new MessageDialog();
            // The kind's setter uses message_presenter, which the constructor has already created
            // through InitializeComponent.
            s_MessageBox.MessageBoxType = dialogType;
            s_MessageBox.Text = text;

            if (owner != null)
            {
                s_MessageBox.Owner = owner;
                // Dims the owner to 40% opacity while the modal dialog is up.
                owner.Opacity = 0.4;
            }

            // Checked after the assignment so that only a dialog with an owner centres on it.
            if (s_MessageBox.Owner != null)
            {
                s_MessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                s_MessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Control stays here until a handler or the user closes the window.
            s_MessageBox.ShowDialog();
            if (owner != null)
            {
                // Always restores the owner to full opacity, whatever it was before; an owner at
                // 0.8 ends at 1.
                owner.Opacity = 1;
            }
            // The dialog is closed by now, so this reads the value its last handler stored.
            return s_MessageBox.MessageBoxResult;

        }

        #region ICommand
        /// <summary>
        /// Every getter in this region builds a new RelayCommand on each read, passing null as the
        /// second argument. Each one stores its own result and then closes the dialog.
        /// </summary>
        public RelayCommand StopDownloadCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Stop;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Cancel;
                    this.Close();
                }, null);
            }
        }


        public RelayCommand OKCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.OK;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand YesCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Yes;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand NoCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.No;
                    this.Close();
                }, null);
            }
        }


        public RelayCommand RepairCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Repair;
                    this.Close();
                }, null);
            }
        }


        public RelayCommand ShareCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Share;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand CheckForBackupCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.CheckForBackup;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand RestoreCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.Restore;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand BackupCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.BackUp;
                    this.Close();
                }, null);
            }
        }

        public RelayCommand TryAgainCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    messageBoxResult = MessageDialogResult.TryAgain;
                    this.Close();
                }, null);
            }
        }

        #endregion


        /// <summary>
        /// Opens the address the version manager returns, without closing the dialog or setting a
        /// result.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(VersionManager.GetInstance().GetiTunesURL());
        }

        /// <summary>
        /// This and the next handler are wired as click events rather than commands, but like the
        /// commands they record a result and close.
        /// </summary>
        private void Button_ReImport_Click(object sender, RoutedEventArgs e)
        {
            messageBoxResult = MessageDialogResult.ReImport;
            this.Close();
        }

        private void Button_ReDownload_Click(object sender, RoutedEventArgs e)
        {
            messageBoxResult = MessageDialogResult.ReDownload;
            this.Close();
        }
    }
}
