/*
 * Downloads a JSON firmware list keyed by product version, caches it in the Config folder and
 * parses it into the Hashtable ResDict. From the entries for the current device's product version
 * it builds FirmwareInfo records and sets CurrentVersion from the entry whose ios_version contains
 * the device's build. GetFirmwareVersionInfo rebuilds this shared state on each call under _lock.
 * GetDetailVersion, GetUpgradeFirmwareVersionInfo and GetDowngradeFirmwareVersionInfo call it
 * first and then read the result. The upgrade and downgrade lists compare each entry with
 * CurrentVersion through CompareFirmwareVersion, or fall back to comparing build strings when no
 * entry matched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows;
using Newtonsoft.Json.Converters;
namespace iAnyGo.Helper
{
    public static class UpgradeVersionHelper
    {
        /// <summary>
        /// The lock is taken again inside GetFirmwareVersionInfo while its callers already hold it;
        /// Monitor locks are reentrant on the same thread, so this nesting does not block.
        /// </summary>
        private static readonly object _lock = new object();
        private static String versionTempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\firmware_list_test.json.tmp");
        private static String versionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\firmware_list_test.json");
        private static String DownloadUrl = @"https://www.vendor-downloads.example/downloads/extra/firmware_list_test.json";

        /// <summary>
        /// Empty until LoadVersion succeeds, and an empty table is what triggers loading. Json.NET
        /// stores the nested arrays as JArray values, which is why GetFirmwareVersionInfo casts to
        /// JArray.
        /// </summary>
        private static Hashtable ResDict = new Hashtable();   //获得总的版本列表
        private static List<FirmwareInfo> CurrentDeviceFirmwareInfoList = new List<FirmwareInfo>();     //保存当前device的版本列表
        private static List<FirmwareInfo> UpgradeFirmwareInfoList = new List<FirmwareInfo>();          //保存比当前版本高的版本列表
        private static List<FirmwareInfo> DowngradeFirmwareInfoList = new List<FirmwareInfo>();    //保存比当前版本低的版本列表
        /// <summary>
        /// Empty when no entry matches the device build. GetFirmwareVersionInfo resets it only
        /// after loading succeeds, so a failed load leaves the previous value in place.
        /// </summary>
        public static String CurrentVersion = string.Empty;
        /// <summary>
        /// Holds the entries for the current product version. It is empty when the product version
        /// is null or not in the list.
        /// </summary>
        private static JArray ResDictList = new JArray();
        /// <summary>
        /// Becomes false only after a downloaded file has been moved into place. After that,
        /// LoadVersion rereads the existing file instead of downloading again.
        /// </summary>
        private static bool bNeedDownloadFile = true;


        /// <summary>
        /// 返回一个详细的版本号字符串（工程版系统这里要返回一个大致的版本号，如14.7可能会返回14.7.1）
        /// </summary>
        public static String GetDetailVersion()
        {
            // Its bool result is ignored; an empty CurrentVersion, whether from no match or from a
            // failed first load, falls back to the device's own OS version.
            GetFirmwareVersionInfo();
            if (String.IsNullOrEmpty(CurrentVersion)) return Manager.DeviceManager.GetInstance().CurrentDevice.OSVersion;
            return CurrentVersion;
        }

        /// <summary>
        /// 将固件信息解析至 ResDIct 中
        /// </summary>
        /// <returns></returns>
        public static bool LoadVersion()
        {
            // DownloadFile also returns true when it fails but an older file exists, so parsing
            // then reads that older file.
            if (ResDict.Count == 0 && bNeedDownloadFile)
            {
                if (!DownloadFile(DownloadUrl)) return false;
            }

            LogHelper.WriteLog("Analyze version file start...");

            // Opening is outside the try, so a missing file throws to the caller instead of
            // returning false. GetFirmwareVersionInfo catches that. FileShare.ReadWrite allows
            // other handles to the file to stay open.
            using (FileStream localFile = new FileStream(versionPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(localFile, Encoding.Default))
                {
                    try
                    {
                        JsonSerializer ser = new JsonSerializer();
                        JsonReader reader = new JsonTextReader(sr);

                        // Replaces the whole table. A file whose root is not a JSON object throws
                        // here and returns false, leaving ResDict as it was.
                        ResDict = ser.Deserialize<Hashtable>(reader);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(String.Format("Language files parse failed, file name is {0}. message is {1}", versionPath, ex.Message));
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 下载文件，并保存至 versionPath 处
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static bool DownloadFile(String url)
        {
            LogHelper.WriteLog("Download file start...");
            try
            {
                //将临时文件关掉
                if (File.Exists(versionTempPath)) File.Delete(versionTempPath);

                GC.Collect();

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.KeepAlive = false;
                req.AllowWriteStreamBuffering = false;
                // This setting is process-wide and affects service points created later, not just
                // this request.
                ServicePointManager.DefaultConnectionLimit = 200;
                // 6 seconds to get the response, and the ReadTimeout below allows 6 seconds for
                // each read of the body.
                req.Timeout = 6000;

                WebResponse resp = req.GetResponse();
                using (Stream stream = resp.GetResponseStream())
                {
                    stream.ReadTimeout = 6000;
                    lock (_lock)
                    {
                        using (FileStream localFile = new FileStream(versionTempPath, FileMode.CreateNew, FileAccess.ReadWrite))
                        {
                            try
                            {
                                stream.CopyTo(localFile);
                            }
                            catch (Exception ex)
                            {
                                localFile.Flush();
                                localFile.Close();
                                resp.Close();

                                LogHelper.WriteLog(ex, "");
                                // A failed copy still counts as success when an earlier file
                                // exists, so that file is used. bNeedDownloadFile stays true, so a
                                // later load with an empty table tries again.
                                if (File.Exists(versionPath)) return true;
                                return false;
                            }
                        }
                        // File.Move throws if the destination exists, so the old file is deleted
                        // first; between the delete and the move there is no file at versionPath.
                        if (File.Exists(versionPath)) File.Delete(versionPath);

                        File.Move(versionTempPath, versionPath);
                        bNeedDownloadFile = false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "");
                //下载失败，判断版本文件是否存在，存在说明是之前下载的，那么就可以继续用
                if(File.Exists(versionPath)) return true;
                return false;
            }

        }

        /// <summary>
        /// 获得本机下固件信息的 List
        /// </summary>
        /// <returns></returns>
        private static bool GetFirmwareVersionInfo()
        {
            try
            {
                lock (_lock)
                {
                    // Parses only when the table is empty; once it is filled, every call rebuilds
                    // the lists from memory without touching the file.
                    if (ResDict.Count == 0)
                    {
                        if (!LoadVersion()) return false;
                    }

                    LogHelper.WriteLog("Get current device version list start...");
                    // The lists and CurrentVersion are rebuilt on each call, so they reflect the
                    // device that is current at that moment. The upgrade and downgrade fields are
                    // only cleared here.
                    CurrentDeviceFirmwareInfoList.Clear();
                    UpgradeFirmwareInfoList.Clear();
                    DowngradeFirmwareInfoList.Clear();
                    CurrentVersion = String.Empty;

                    // A missing product version or key leaves ResDictList empty, so no entries of
                    // an earlier device are offered.
                    if (Manager.DeviceManager.GetInstance().CurrentDevice.ProductVersion != null && ResDict.Contains(Manager.DeviceManager.GetInstance().CurrentDevice.ProductVersion))
                        ResDictList = (JArray)ResDict[Manager.DeviceManager.GetInstance().CurrentDevice.ProductVersion];
                    else
                    {
                        // The cast above throws if the value is not an array; the catch then
                        // returns false, and the lists cleared above stay empty.
                        ResDictList = new JArray();
                        LogHelper.WriteLog("Current device product version is null.");
                    }

                    foreach (var token in ResDictList)
                    {
                        FirmwareInfo firmwareInfo = new FirmwareInfo();

                        firmwareInfo.FirmwareURL = (String)token["url"];
                        firmwareInfo.FirmwareSize = Convert.ToDouble((string)token["bytesize"]);
                        firmwareInfo.FirmwareVersion = (String)token["version"];
                        firmwareInfo.FirmwareSHA1 = (String)token["sha1"];
                        firmwareInfo.FirmwareBuildVersion = (String)token["ios_version"];

                        CurrentDeviceFirmwareInfoList.Add(firmwareInfo);

                        LogHelper.WriteLog(firmwareInfo.FirmwareBuildVersion);

                        // Matches when ios_version contains the device build, e.g. device build
                        // "18G69" against "14.7 (18G69)". A later match overwrites an earlier one,
                        // so the last matching entry wins. A null ios_version throws and ends the
                        // call with false.
                        if (!String.IsNullOrEmpty(Manager.DeviceManager.GetInstance().CurrentDevice.BuildVersion) && firmwareInfo.FirmwareBuildVersion.IndexOf(Manager.DeviceManager.GetInstance().CurrentDevice.BuildVersion) != -1)
                        {
                            CurrentVersion = firmwareInfo.FirmwareVersion;
                        }
                    }

                    LogHelper.WriteLog("GetFirmwareVersionInfo Success.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "");
                return false;
            }
        }


        /// <summary>
        /// 通过读取本机下固件信息，判断应该更高的固件版本列表，以供用户选择升级
        /// </summary>
        /// <returns></returns>
        public static List<FirmwareInfo> GetUpgradeFirmwareVersionInfo()
        {
            // Returns null when the information cannot be loaded, and an empty list when nothing
            // is higher.
            List<FirmwareInfo> upList = new List<FirmwareInfo>();

            // The lock keeps another call from clearing the shared list while it is read.
            lock (_lock)
            {
                //首先获得该device所需信息
                if (!GetFirmwareVersionInfo()) return null;

                LogHelper.WriteLog("Compare firmwares to get upgrade firmware version list start...");

                foreach (var firmware in CurrentDeviceFirmwareInfoList)
                {
                    // With no matched version, this compares the build inside the parentheses of
                    // ios_version with the device build, their numbers as numbers.
                    if (String.IsNullOrEmpty(CurrentVersion))
                    {
                        // An entry whose ios_version lacks either parenthesis is left out in this
                        // fallback. Example: "14.7 (18G69)" gives "18G69"; as ordering keys,
                        // against device build "18G5", it compares higher and is offered.
                        int index_1 = firmware.FirmwareBuildVersion.IndexOf("(");
                        int index_2 = firmware.FirmwareBuildVersion.IndexOf(")");
                        if (index_1 != -1 && index_2 != -1)
                        {
                            String build = firmware.FirmwareBuildVersion.Substring(index_1+1, index_2 - index_1-1);
                            if (String.Compare(NumericOrderKey(build), NumericOrderKey(Manager.DeviceManager.GetInstance().CurrentDevice.BuildVersion)) > 0)
                            {
                                upList.Add(firmware);
                            }
                        }


                    }
                    else
                    {
                        // Low means the current version is below this entry, so the entry is an
                        // upgrade. A comparison that throws also returns Low, so such an entry is
                        // added here too.
                        if (CompareFirmwareVersion(CurrentVersion, firmware.FirmwareVersion) == CompareResult.CompareResult_Low)
                            upList.Add(firmware);
                    }


                }
            }

            return upList;
        }

        /// <summary>
        /// 通过读取本机下固件信息，判断应该更低的固件版本列表，以供用户选择降级
        /// </summary>
        /// <returns></returns>
        public static List<FirmwareInfo> GetDowngradeFirmwareVersionInfo()
        {
            // Returns null when the information cannot be loaded.
            List<FirmwareInfo> downList = new List<FirmwareInfo>();

            lock (_lock)
            {
                if (!GetFirmwareVersionInfo()) return null;

                LogHelper.WriteLog("Compare firmwares to get downgrade firmware version list start...");

                FirmwareInfo currentFirmwareInfo = null;
                foreach (var firmware in CurrentDeviceFirmwareInfoList)
                {
                    if (String.IsNullOrEmpty(CurrentVersion))
                    {
                        int index_1 = firmware.FirmwareBuildVersion.IndexOf("(");
                        int index_2 = firmware.FirmwareBuildVersion.IndexOf(")");
                        if (index_1 != -1 && index_2 != -1)
                        {
                            String build = firmware.FirmwareBuildVersion.Substring(index_1 + 1, index_2 - index_1 - 1);
                            // The same build extraction as the upgrade list, with the comparison
                            // reversed: entries whose build ranks below the device build are
                            // offered.
                            if (String.Compare(NumericOrderKey(build), NumericOrderKey(Manager.DeviceManager.GetInstance().CurrentDevice.BuildVersion)) < 0)
                                downList.Add(firmware);
                        }

                    }
                    else
                    {
                        // Height means the current version is above this entry, so the entry is a
                        // downgrade.
                        if (CompareFirmwareVersion(CurrentVersion, firmware.FirmwareVersion) == CompareResult.CompareResult_Height)
                            downList.Add(firmware);

                        // Remembers an entry equal to the current version, but only when the
                        // current version does not contain lowercase "beta"; a later equal entry
                        // replaces an earlier one.
                        if (CompareFirmwareVersion(CurrentVersion, firmware.FirmwareVersion) == CompareResult.CompareResult_Equal && CurrentVersion.IndexOf("beta") == -1)
                            currentFirmwareInfo = firmware;
                    }


                    LogHelper.WriteLog(firmware.FirmwareVersion);
                }

                // When nothing is lower, the current release itself is offered, e.g. a device on
                // the lowest listed release gets a one-entry list with its own version. This
                // happens only when CurrentVersion was matched.
                if (downList.Count == 0 && currentFirmwareInfo != null)
                {
                    downList.Add(currentFirmwareInfo);
                }
            }

            LogHelper.WriteLog("end!");

            return downList;
        }

     

        /// <summary>
        /// 判断版本号的高低
        /// </summary>
        /// <param name="version1"> 版本1 </param>
        /// <param name="version2"> 版本2 </param>
        /// <returns></returns>
        public static CompareResult CompareFirmwareVersion(String version1, String version2)
        {
            // The result describes version1 relative to version2. The leading parts are compared
            // part by part as numbers (a missing part counts as 0), so "9.3" ranks below "14.7".
            // For the same leading part, a beta ranks below GM, which ranks below a release; e.g.
            // "14.7beta2" against "14.7GM" gives Low.
            try
            {
                List<String> list1 = AnalyzeVersionString(version1);
                List<String> list2 = AnalyzeVersionString(version2);

                //判断字符串是否正常处理
                if (list1 == null || list2 == null) return CompareResult.CompareResult_None;

                //判断是否存在beta版本
                bool Beta_Version_1 = version1.Contains("beta");
                bool Beta_Version_2 = version2.Contains("beta");
                // GM is found in any letter case, while the beta flags above match only lowercase
                // "beta".
                bool GM_Version_1 = version1.ToLower().Contains("gm");
                bool GM_Version_2 = version2.ToLower().Contains("gm");

                // Each dot-separated part must parse as an integer; e.g. "14.7" gives [14, 7]. A
                // part such as the empty one in "14.7." throws, and the catch returns Low.
                int[] parts1 = list1.First().Split('.').Select(int.Parse).ToArray();
                int[] parts2 = list2.First().Split('.').Select(int.Parse).ToArray();
                // The first unequal part decides; when all parts are equal, FirstOrDefault gives
                // 0, so "14.7" and "14.7.0" tie here.
                int leading = Enumerable.Range(0, Math.Max(parts1.Length, parts2.Length)).Select(i => (i < parts1.Length ? parts1[i] : 0).CompareTo(i < parts2.Length ? parts2[i] : 0)).FirstOrDefault(c => c != 0);

                //接下来的处理有几种状况
                //一、 装有beta版本的设备
                if (leading > 0)
                {
                    return CompareResult.CompareResult_Height;
                }

                if (leading < 0)
                {
                    return CompareResult.CompareResult_Low;
                }

                if (Beta_Version_1 && Beta_Version_2)
                {
                    // Two betas with the same leading part compare by suffix, e.g. "2" against "3"
                    // or "10" gives Low.
                    if (String.Compare(NumericOrderKey(list1.Last()), NumericOrderKey(list2.Last())) > 0)
                    {
                        return CompareResult.CompareResult_Height;
                    }

                    if (String.Compare(NumericOrderKey(list1.Last()), NumericOrderKey(list2.Last())) < 0)
                    {
                        return CompareResult.CompareResult_Low;
                    }

                    return CompareResult.CompareResult_Equal;
                }

                // Two GM builds with the same leading part count as equal, because the GM entry of
                // AnalyzeVersionString keeps no suffix.
                if (GM_Version_1 && GM_Version_2)
                    return CompareResult.CompareResult_Equal;

                // Reached only when the leading parts tie and at most one side is a beta. For
                // example, "14.7GM" against "14.7" gives Low, and "14.7" against "14.7beta3" gives
                // Height.
                if (Beta_Version_1) return CompareResult.CompareResult_Low;
                if (Beta_Version_2) return CompareResult.CompareResult_Height;
                if (GM_Version_1) return CompareResult.CompareResult_Low;
                if (GM_Version_2) return CompareResult.CompareResult_Height;
                else return CompareResult.CompareResult_Equal;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "");
                // Any exception, such as a part that is not a number, is logged and reported as
                // Low.
                return CompareResult.CompareResult_Low;
            }

        }

        /// <summary>
        /// Pads each run of digits to ten places, so texts compare by their numbers: build "18G69"
        /// ranks below "18G100". Null counts as empty.
        /// </summary>
        private static String NumericOrderKey(String text)
        {
            // Example: "18G69" becomes "0000000018G0000000069", and it compares below
            // "0000000018G0000000100". Runs longer than ten digits are left as they are.
            return Regex.Replace(text ?? String.Empty, @"\d+", digits => digits.Value.PadLeft(10, '0'));
        }

        /// <summary>
        /// 将版本号 version 分成两段，提取出前边数字和 beta 或 gm 的字段
        /// </summary>
        /// <param name="VersionStr">待分析的字符串</param>
        /// <returns></returns>
        private static List<String> AnalyzeVersionString(String VersionStr)
        {
            // Null or empty is the only input that returns null; CompareFirmwareVersion treats
            // that as None.
            if (String.IsNullOrEmpty(VersionStr)) return null;

            List<String> Version = new List<string>();

            try
            {
                // The search is lowercased, so "Beta" and "BETA" split too. Example: "14.7beta2"
                // gives ["14.7", "2"], and "14.7GM" gives ["14.7"]. The suffix is skipped by the +
                // 4 for the length of "beta".
                if (VersionStr.ToLower().IndexOf("beta") != -1)
                {
                    int betaIndex = VersionStr.ToLower().IndexOf("beta");
                    Version.Add(VersionStr.Substring(0, betaIndex));
                    Version.Add(VersionStr.Substring(betaIndex + 4));
                }
                else if (VersionStr.ToLower().IndexOf("gm") != -1)
                {
                    int gmIndex = VersionStr.ToLower().IndexOf("gm");
                    Version.Add(VersionStr.Substring(0, gmIndex));
                }
                else
                {
                    // A plain release keeps the whole string as its only entry, so its First and
                    // Last are the same.
                    Version.Add(VersionStr);
                }

                return Version;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "");
                return Version;
            }
        }
    }
}
