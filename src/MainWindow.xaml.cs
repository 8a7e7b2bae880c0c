/*
 * Builds the language menu from the JSON files in the Language folder and opens the register,
 * feedback and about dialogs through DialogManager from the menu. Each handler writes its web-log
 * entry before the dialog opens.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using iAnyGo.Helper;
using iAnyGo.Manager;
using Peldabex.UI.Controls;
using WebLogWrapper;

namespace iAnyGo
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // One item per language file; choosing one loads it, and every page's ChangeLanguageEvent handler runs.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language"), "*.json"))
            {
                // The header is the file name without .json, so the file name is what the user
                // sees.
                MenuItem item = new MenuItem { Header = Path.GetFileNameWithoutExtension(file) };
                // A foreach variable is captured anew on each iteration, so each item loads its
                // own file.
                item.Click += (s, e) => LanguageHelper.GetInstance().LoadLanguageFile(file);
                MenuLanguage.Items.Add(item);
            }
        }

        private void MenuRegister_Click(object sender, RoutedEventArgs e)
        {
            WebLogHelper.WriteWebLog(UserOperations.SETTING_REGISTER);
            DialogManager.ShowDialog(DialogType.DialogType_Register);
        }

        private void MenuFeedback_Click(object sender, RoutedEventArgs e)
        {
            WebLogHelper.WriteWebLog(UserOperations.SETTING_FEEDBACK);
            DialogManager.ShowDialog(DialogType.DialogType_Feedback);
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            WebLogHelper.WriteWebLog(UserOperations.SETTING_ABOUT);
            DialogManager.ShowDialog(DialogType.DialogType_About);
        }
    }
}
