// Stand-in for the vendor's web-service client: the operation log, feedback reports and the user id stay in
// files beside the program, and the licence server it stands in for refuses every check.
using System;
using System.Globalization;
using System.IO;

namespace WebLogWrapper
{
    public class CWebLogWrapper
    {
        private static readonly object _lock = new object();
        private static readonly object _logLock = new object();

        static CWebLogWrapper Instance = null;

        readonly string baseFolder = AppDomain.CurrentDomain.BaseDirectory;

        private CWebLogWrapper()
        {
        }

        public static CWebLogWrapper getInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new CWebLogWrapper();
                    }
                }
            }
            return Instance;
        }

        // The user's id stored in UserGuid.txt, or empty when none was stored.
        public string GetUserGuid()
        {
            string file = Path.Combine(baseFolder, "UserGuid.txt");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
        }

        // The feedback server: each report becomes a folder in Outbox holding the e-mail and text,
        // and a copy of the attached file when there is one. 0 when written.
        public int AddReport(int productId, string email, string content, FileReportWrapper.FileReportWrapper report)
        {
            try
            {
                string folder = Path.Combine(baseFolder, "Outbox", DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "report.txt"), string.Format("Product: {0}\r\nE-mail: {1}\r\n\r\n{2}\r\n", productId, email, content));
                if (report != null && File.Exists(report.FilePath))
                {
                    File.Copy(report.FilePath, Path.Combine(folder, report.FileName), true);
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // The operation log: one line per operation in WebLog.log. 0 when written.
        public int AddWebLog(int operation, string info, string result)
        {
            lock (_logLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(baseFolder, "WebLog.log"), string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, operation, info, result, Environment.NewLine));
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        // The licence server knows no sold licence here, so every check is refused.
        // 0: no activation left for the code (RegisterHelper reads MaxLimit).
        public int CheckReg(string code, int limit)
        {
            return 0;
        }

        // Non-zero: the name is not cleared (RegisterHelper reads InBlacklist).
        public int QueryChargeBack(int siteId, string name)
        {
            return 1;
        }

        // A term that began on the first possible day, so every time limit has run out (RegisterHelper reads TimeOut).
        public int QueryRegTime(int siteId, string name, ref string beginTime, ref int totalDays, ref string lastEmailTime)
        {
            beginTime = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            lastEmailTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return 0;
        }
    }
}
