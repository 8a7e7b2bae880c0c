namespace iAnyGo.ViewModel
{
    /// <summary>
    /// None until a download starts. Paused and Failed keep the partial file, so the download
    /// can continue from where it stopped; Finished means the file has its save name.
    /// </summary>
    public enum DownloadStatus
    {
        None,
        Downloading,
        Paused,
        Failed,
        Finished
    }
}
