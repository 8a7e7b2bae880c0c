using DeviceService;

namespace iAnyGo.ViewModel
{
    public class InstallComponentViewModel
    {
        // None when the device library's driver service is ready.
        public IsNeedInstallType IsNeedInstall()
        {
            return DeviceMonitor.GetInstance().IsServiceRunning() ? IsNeedInstallType.None : IsNeedInstallType.NotStartService;
        }
    }
}
