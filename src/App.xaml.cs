/*
 * Prepares the app at startup in a fixed order: the UI dispatcher first, then the English texts,
 * then the version info, whose SiteID the three licence registrations need, then the local
 * registration state. Creating the DeviceManager starts device monitoring before the start is
 * web-logged.
 */
using System;
using System.IO;
using System.Windows;
using iAnyGo.Helper;
using iAnyGo.Manager;
using WebLogWrapper;

namespace iAnyGo
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Startup runs on the UI thread, so this captures the UI dispatcher.
            DispatcherHelper.Initialize();
            LanguageHelper.GetInstance().LoadLanguageFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language\\English.json"));
            VersionManager.GetInstance().LoadVersionInfo();

            // Licence types: limit time in years, limit number of devices.
            string siteId = VersionManager.GetInstance().CurrentVersion.SiteID.ToString();
            RegisterHelper.GetInstance().InitRegistrationInfo(siteId, "1Year", 1, 1);
            RegisterHelper.GetInstance().InitRegistrationInfo(siteId, "Lifetime", 0, 1);
            RegisterHelper.GetInstance().InitRegistrationInfo(siteId, "Unlimited", 0, 0);
            RegisterHelper.GetInstance().GetLocalRegistrationState();

            DeviceManager.GetInstance();
            WebLogHelper.WriteWebLog(UserOperations.START);
        }
    }
}
