/*
 * Fills the About window with the version, a date and a home link, and lets the user open that
 * link or close the window. Everything shown is read in OnApplyTemplate: the version from the
 * executable's file version info, the date from the assembly file's last write time formatted for
 * the app language, and the link from the version manager's "home" entry. The hyperlink opens
 * whatever text the link shows, so it depends on OnApplyTemplate having run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Peldabex.UI.Controls;
using iAnyGo.Helper;
using iAnyGo.Manager;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : MetroWindow
    {

        public AboutDialog()
        {
            InitializeComponent();
            //更新显示后
            VersionManager.GetInstance().UpdateVersionInfoEvent += () =>
            {
                var linkURl = VersionManager.GetInstance().GetCurrentVersionLinkInfo("home").ToString();
            };
        }

        public override void OnApplyTemplate()
        {
            // The relative file name is resolved against the process's current directory, not the
            // assembly's folder.
            var info = FileVersionInfo.GetVersionInfo("iAnyGo.exe");
            this.tb_Version.Text = info.FileVersion;

            // This is the file's modification time on disk, so copying or reinstalling the file
            // can change the shown date.
            DateTime modifyTime = File.GetLastWriteTime(this.GetType().Assembly.Location);
            // Uses the app language's short pattern, separators and names, not the thread
            // culture's; e.g. "dd.MM.yyyy" builds "{0:dd.MM.yyyy}".
            this.tb_Date.Text = string.Format(LanguageHelper.GetInstance().CurrentLanguage.LanguageCulture, "{0:" + LanguageHelper.GetInstance().CurrentLanguage.LanguageCulture.DateTimeFormat.ShortDatePattern + "}", modifyTime);

            // This text is also the target Hyperlink_Click opens.
            this.link_Home.Text = VersionManager.GetInstance().GetCurrentVersionLinkInfo("home").ToString();

            base.OnApplyTemplate();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens exactly the displayed text, so changing link_Home.Text changes where the click
            // goes.
            Process.Start(link_Home.Text);
        }

    }
}
