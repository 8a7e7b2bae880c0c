// Stand-in for the vendor's FileReportWrapper: the description of a file attached to a feedback report.
namespace FileReportWrapper
{
    public class FileReportWrapper
    {
        public string FilePath { get; set; }
        public string FileDesc { get; set; }
        public string FileMD5 { get; set; }
        public string FileName { get; set; }
        public string LangCode { get; set; }
        public string Version { get; set; }
        public string ReportType { get; set; }
    }
}
