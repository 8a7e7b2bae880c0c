using System;
using System.Windows;
using System.Windows.Controls;

namespace iAnyGo.Manager
{
    public static class PagesManager
    {
        private static Frame MainFrame
        {
            get { return ((MainWindow)Application.Current.MainWindow).mainFrame; }
        }

        /// <summary>
        /// Navigates the frame, or the main window's mainFrame when it is null.
        /// </summary>
        public static void GoToPage(string uri, Frame frame)
        {
            (frame ?? MainFrame).Navigate(new Uri(uri, UriKind.Relative));
        }

        /// <summary>
        /// The uri of the page shown, such as "/Pages/PageBackup.xaml". The frame gives it relative
        /// to the application's base, without the leading slash.
        /// </summary>
        public static string GetCurrentPage()
        {
            Uri source = MainFrame.CurrentSource;
            return source == null ? null : "/" + source.OriginalString.TrimStart('/');
        }
    }
}
