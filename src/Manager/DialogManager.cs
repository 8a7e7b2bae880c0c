/*
 * Maps a DialogType to its dialog, shows it modally over the main window and returns the Result
 * the dialog set before it closed, cast to int. A type not listed returns -1 and shows nothing.
 */
using System.Windows;
using iAnyGo.Dialog;

namespace iAnyGo.Manager
{
    public static class DialogManager
    {
        /// <summary>
        /// Opens the dialog of that kind and returns its result as an int (0 for dialogs without one).
        /// </summary>
        public static int ShowDialog(DialogType type)
        {
            switch (type)
            {
                case DialogType.DialogType_About:
                    ShowOwned(new AboutDialog());
                    return 0;
                case DialogType.DialogType_Feedback:
                    FeedbackDialog.ShowFeedbackDialog();
                    return 0;
                case DialogType.DialogType_NotifyRegister:
                    NotifyRegisterDialog notifyDialog = new NotifyRegisterDialog();
                    ShowOwned(notifyDialog);
                    // This is read after ShowOwned returns, when the dialog has closed; a dialog
                    // closed without a button keeps its default result, Cancel.
                    return (int)notifyDialog.Result;
                case DialogType.DialogType_Register:
                    RegisterDialog registerDialog = new RegisterDialog();
                    ShowOwned(registerDialog);
                    return (int)registerDialog.Result;
                default:
                    return -1;
            }
        }

        private static void ShowOwned(Window dialog)
        {
            // With an Owner, the dialog is centred over the main window and stays above it.
            dialog.Owner = Application.Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }
    }
}
