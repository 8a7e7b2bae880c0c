/*
 * Gets a firmware version plist, caches it in the Config folder and parses it into the static root
 * node, which device lookups then query. GetFirmwareInfo and GetFirmwareInfoList each take the
 * _object lock, install the process-wide certificate check and call LoadVersion. LoadVersion
 * reuses the node once it is parsed, reads the cached file otherwise, and downloads only when no
 * file is there. Downloads are written to a temp file and then moved into place. Results are
 * reported through callbacks that run synchronously on the calling thread, while the _object lock
 * is still held. RefushFirmversionInfo deletes both files so that the next load downloads again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using iAnyGo.Manager;
using Peldabex.Util.PListNet;
using Peldabex.Util.PListNet.Nodes;

namespace iAnyGo.Helper
{
    public static class SoftwareVersionsHelper
    {
        /// <summary>
        /// Null until the first successful parse. After that it is kept for the life of the
        /// process; deleting the files does not clear it, so later calls skip both the disk and the
        /// network.
        /// </summary>
        private static DictionaryNode node = null;

        /// <summary>
        /// _object serializes the two public lookups. _lock is taken inside them, around the
        /// temp-file write and move, so the two are always taken in the same order.
        /// </summary>
        private static object _object = new object();
        private static object _lock = new object();
        /// <summary>
        /// The download goes here first, so an interrupted copy never sits at versionPath, which is
        /// what LoadVersion checks for.
        /// </summary>
        private static String versionTempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\FirmwareVersion.plist.tmp");
        private static String versionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\FirmwareVersion.plist");

        /// <summary>
        /// Loads the cached plist if it exists, otherwise downloads it. The callback gets (true,
        /// null) on success or (false, message) on an exception. If the cached file fails to parse,
        /// both files are deleted and the callback gets (false, message), so the next call
        /// finds no file and downloads again.
        /// </summary>
        private static void LoadVersion(Action<bool, string> result)
        {
            try
            {
                if(node == null)
                {
                    if(File.Exists(versionPath))
                    {
                        using (FileStream localFile = new FileStream(versionPath, FileMode.Open, FileAccess.ReadWrite))
                        {
                            try
                            {
                                //按格式加载plist文件
                                node = (DictionaryNode)PList.Load(localFile);
                                result(true, null);
                            }
                            catch (Exception ex)
                            {
                                // The stream is closed before the delete so its own handle does
                                // not block File.Delete; the using block disposing an already
                                // closed stream afterwards does nothing.
                                localFile.Flush();
                                localFile.Close();

                                //加载失败，巡量更新下
                                RefushFirmversionInfo();
                                result(false, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // The download reports through the same callback, so this branch adds no
                        // call of its own.
                        DownloadFirmwareVersionInfo(result);
                    }
                }
                else
                {
                    result(true, null);
                }
            }
            catch (Exception ex)
            {
                result(false, ex.Message);
            }
        }

        /// <summary>
        /// 重写验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when there is no SSL policy error. It is installed
            // on ServicePointManager, so it applies to every HttpWebRequest in the process, not
            // just this one.
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 下载固件版本信息
        /// </summary>
        private static int DownloadFirmwareVersionInfo(Action<bool, string> result)
        {
            try
            {
                GC.Collect();

                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create("https://itunes.apple.com/WebObjects/MZStore.woa/wa/com.apple.jingle.appserver.client.MZITunesClientCheck/version");
                // This 20-second limit covers getting the response; the 5-second ReadTimeout below
                // applies to each read from the body.
                wReq.Timeout = 20 * 1000;
                wReq.AllowWriteStreamBuffering = false;

                WebResponse wResp = wReq.GetResponse();
                using (Stream stream = wResp.GetResponseStream())
                {
                    try
                    {
                        stream.ReadTimeout = 5 * 1000;

                        // Clears any earlier files first, because FileMode.CreateNew throws if the
                        // temp file exists and File.Move throws if the destination exists.
                        RefushFirmversionInfo();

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
                                    // If the copy fails partway, the file and response are closed
                                    // so the partial temp file can be deleted, and no versionPath
                                    // is left behind.
                                    localFile.Flush();
                                    localFile.Close();
                                    wResp.Close();

                                    //中断时，删除之前没下载完的版本文件
                                    RefushFirmversionInfo();

                                    result(false, ex.Message);

                                    return -1;
                                }
                            }

                            // Runs after the using block has closed the temp file, because a file
                            // that is still open cannot be moved.
                            File.Move(versionTempPath, versionPath);
                        }

                        //加载版本
                        using (FileStream localFile = new FileStream(versionPath, FileMode.Open, FileAccess.ReadWrite))
                        {
                            //按格式加载plist文件
                            node = (DictionaryNode)PList.Load(localFile);
                        }

                        // By this point node holds the freshly downloaded tree, so the lookup
                        // callbacks can query it right away.
                        result(true, null);

                        return 0;
                    }
                    catch (Exception ex)
                    {
                        // Any failure after the response arrives, including a parse error of the
                        // new file, ends here. The moved file stays on disk and is reused on the
                        // next call.
                        wResp.Close();

                        result(false, ex.Message);

                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                result(false, ex.Message);

                return -1;
            }
        }

        /// <summary>
        /// 获取某设备固件版本信息
        /// </summary>
        /// <param name="deviceType">设备类型，如 iPhone4,1</param>
        /// <returns></returns>
        public static void GetFirmwareInfo(string deviceType, Action<bool, FirmwareInfo, string> result)
        {
            // The lock is held through the download, the parse and the caller's callback, so
            // concurrent lookups wait instead of downloading twice.
            lock (_object)
            {
                // Reassigned on every call, replacing whatever callback was installed before it.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                LoadVersion((suc, msg) =>
                {
                     if (suc)
                     {
                         // Only the MobileDeviceSoftwareVersionsByVersion branch of the root is
                         // read. ReadRestores flattens it into candidates for the device type, and
                         // MaxFilter with a VersionFilter reduces them to one entry.
                         FirmwareInfo info = node.Where(root => root.Key.Equals("MobileDeviceSoftwareVersionsByVersion")).
                                            SelectMany(firmware => ReadRestores(firmware.Value, deviceType)).
                            MaxFilter(new VersionFilter( deviceType));
                         result(true, info, null);

                     }
                     else
                     {
                         result(false, null, msg);
                     }
                   
                     
                });

            }
        }

        public static void GetFirmwareInfoList(string deviceType, Action<bool, List<FirmwareInfo>, string> result)
        {
            lock(_object)
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                LoadVersion((suc, msg) =>
                {
                    if (suc)
                    {
                        // Distinct uses FirmwareInfo's own equality, so duplicates are removed
                        // only as far as that type defines them.
                        List<FirmwareInfo> info = node.Where(root => root.Key.Equals("MobileDeviceSoftwareVersionsByVersion")).
                                                 SelectMany(firmware => ReadRestores(firmware.Value, deviceType)).Distinct().ToList();



                        result(true, info, null);
                    }
                    else
                    {
                        result(false, null, msg);
                    }
                });
            }
           
        }

        /// <summary>
        /// The Restore entries of deviceType under MobileDeviceSoftwareVersionsByVersion: each
        /// entry's MobileDeviceSoftwareVersions, then the device type, then each build. The plist
        /// has no size, so it stays 0.
        /// </summary>
        private static IEnumerable<FirmwareInfo> ReadRestores(PNode versions, string deviceType)
        {
            // child returns null instead of throwing when the node is not a dictionary or lacks
            // the key, so nested lookups can be chained. text also gives null when the value is
            // not a string.
            Func<PNode, string, PNode> child = (dict, key) => dict is DictionaryNode && ((DictionaryNode)dict).ContainsKey(key) ? ((DictionaryNode)dict)[key] : null;
            Func<PNode, string, string> text = (dict, key) => (child(dict, key) as StringNode)?.Value;
            // A versions node that is not a dictionary yields no entries. Entries without this
            // device type, and builds without a Restore dictionary, are skipped. For example,
            // ProductVersion "14.7" with BuildVersion "18G69" gives the build text "14.7 (18G69)";
            // a missing part becomes empty, as in "14.7 ()".
            return (versions as DictionaryNode ?? Enumerable.Empty<KeyValuePair<string, PNode>>()).
                Select(entry => child(child(entry.Value, "MobileDeviceSoftwareVersions"), deviceType) as DictionaryNode).
                Where(builds => builds != null).
                SelectMany(builds => builds.Select(build => child(build.Value, "Restore")).Where(restore => restore != null)).
                Select(restore => new FirmwareInfo { FirmwareURL = text(restore, "FirmwareURL"), FirmwareSize = 0, FirmwareVersion = text(restore, "ProductVersion"), FirmwareSHA1 = text(restore, "FirmwareSHA1"), FirmwareBuildVersion = text(restore, "ProductVersion") + " (" + text(restore, "BuildVersion") + ")" });
        }

        /// <summary>
        /// Errors are only written to the console, so a file that cannot be deleted stays in place
        /// and the caller is not told. The parsed node is left as it is.
        /// </summary>
        public static void RefushFirmversionInfo()
        {
            try
            {
                if(File.Exists(versionPath))
                {
                    File.Delete(versionPath);
                }

                if(File.Exists(versionTempPath))
                {
                    File.Delete(versionTempPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
