using System.ComponentModel;
using System.Windows;

namespace iAnyGo.ViewModel
{
    /// <summary>
    /// One firmware row of PageChooseFirmware's grid. The shown members notify, so the grid
    /// follows the download progress and the selection.
    /// </summary>
    public class DataGridRowInfo : INotifyPropertyChanged
    {
        private bool isChecked;
        private Visibility showImageHot = Visibility.Hidden;
        private string state;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        public Visibility ShowImageHot
        {
            get { return showImageHot; }
            set { showImageHot = value; OnPropertyChanged("ShowImageHot"); }
        }

        /// <summary>
        /// The row's shown text: a language string, or the download progress.
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; OnPropertyChanged("State"); }
        }

        public string FirmwareURL { get; set; }

        /// <summary>
        /// Full path of the .ipsw in the download folder, once it is downloaded.
        /// </summary>
        public string FirmwareSavePath { get; set; }

        public double Size { get; set; }

        public string FirmwareVersion { get; set; }

        public string FirmwareSHA1 { get; set; }

        public DownloadStatus DownloadState { get; set; }

        /// <summary>
        /// Starts at None: VerifyStatus's default value would be Verifying.
        /// </summary>
        public VerifyStatus VerifyState { get; set; } = VerifyStatus.None;

        public bool HaveBeenVarified { get; set; }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
