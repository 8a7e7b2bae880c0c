using System;
using System.IO;

namespace iAnyGo.Helper
{
    /// <summary>
    /// Appends lines to restore.log beside the program, the file FeedbackDialog attaches.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();
        private static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restore.log");

        public static void WriteLog(string message)
        {
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }

        public static void WriteLog(Exception ex)
        {
            WriteLog(ex, string.Empty);
        }

        public static void WriteLog(Exception ex, string message)
        {
            WriteLog(message + " " + ex);
        }
    }
}
