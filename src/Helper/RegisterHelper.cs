/*
 * Keeps the product registration state. It checks a name and code against an MD5-based code
 * derived for each registration type, stores the accepted pair in an AES-encrypted,
 * binary-serialized file next to the executable, and reports each state change through
 * RegistrationStateChangeEvent. InitRegistrationInfo must fill the type list before any check,
 * because verification, file loading and the current-entry lookup all search that list. At startup
 * GetLocalRegistrationState restores the file, falling back to a path stored in the registry, then
 * decrypts it and re-verifies the code; if the network is up, it also confirms the code remotely
 * on a background task. Register verifies a new code, may check it online, and saves it on
 * success.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Peldabex.Util;
using NetUtils = Peldabex.Util.NetUtils;
using iAnyGo.Manager;
using WebLogWrapper;
using System.Threading.Tasks;
using System.Reflection;

namespace iAnyGo.Helper
{
    public class RegisterHelper
    {
        /// <summary>
        /// The registration file sits in the application base directory; SerializeRegistration
        /// overwrites it and RemoveRegistrationFile deletes it.
        /// </summary>
        readonly string registrationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iAnyGo.DAT");

        //注册信息
        List<RegistrationInfo> registrationInfoList;


        /// <summary>
        /// Guards only the creation of the single instance in GetInstance.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Last state passed to RaiseStateChangeEvent; it stays None until a check or registration
        /// runs.
        /// </summary>
        RegistrationState currentState = RegistrationState.None;

        //判断是否注册成功
        public bool IsRegistered() 
        {
            if (CurrentState == RegistrationState.Success)
                return true;
            else
                return false;
        }

        static RegisterHelper Instance = null;

        //状态改变
        public event RegistrationStateChangeEventHandle RegistrationStateChangeEvent;

        /// <summary>
        /// Read-only view of the last raised state; only RaiseStateChangeEvent changes it.
        /// </summary>
        public RegistrationState CurrentState
        {
            get
            {
                return currentState;
            }
        }

        private RegisterHelper()
        {
            registrationInfoList = new List<RegistrationInfo>();
        }

        /// <summary>
        /// Adds one registration type to the list; call it once per type before any verification.
        /// Each type's character set starts with the assembly name, "Win" and the type, so
        /// different types yield different codes for the same name. Type lookups take the first
        /// match, so a second entry with the same type is never found by them.
        /// </summary>
        public void InitRegistrationInfo(string sitType, string registionType, int time, int count) 
        {
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            //不同的注册码类型
            registrationInfoList.Add(new RegistrationInfo() 
            {
                RegistrationType = registionType,
                RegistrationLimitTime = time,
                RegistrationLimitNumber = count,
                CharSet = appName+"Win"+registionType+"_abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*() _+-=<>,./?[]{}~:;`'|\"\\",
                IsCurrent = false,
                IsEffective = false
            });
        }

        /// <summary>
        /// Returns the name of the current entry, or an empty string when no entry is current, for
        /// example before any successful load or registration.
        /// </summary>
        public string GetRegisterName()
        {
            var info = registrationInfoList.Find((p) => p.IsCurrent);
            if (info != null)
            {
                return info.RegistrationName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both passed the outer test from each creating an
        /// instance.
        /// </summary>
        public static RegisterHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new RegisterHelper();
                    }
                }
            }
            return Instance;
        }

        /// <summary>
        /// Startup check that returns the local result at once and raises the matching event with
        /// isRegister false. A Success result may later be replaced by the background remote check.
        /// </summary>
        public RegistrationState GetLocalRegistrationState() 
        {
            // When the file is missing, the registry may hold the path of an earlier copy.
            if (!File.Exists(registrationFile))
            {
                string regFile = RegistryHelper.GetRegistryData(Registry.LocalMachine,
                                                                iAnyGoRegistryHelper.registryPath,
                                                                iAnyGoRegistryHelper.regFile);
                if (File.Exists(regFile))
                {
                    // Copies that file here and points the registry at the new location, so later
                    // runs find it directly.
                    File.Copy(regFile, registrationFile, true);
                    RegistryHelper.SetRegistryData(Registry.LocalMachine, iAnyGoRegistryHelper.registryPath, iAnyGoRegistryHelper.regFile, registrationFile);
                }
                else 
                {
                    // A registry value pointing to a missing file is removed; an empty value means
                    // nothing was stored.
                    if (!string.IsNullOrEmpty(regFile))
                        RegistryHelper.DeleteRegistKey(Registry.LocalMachine, iAnyGoRegistryHelper.registryPath, iAnyGoRegistryHelper.regFile);
                    RaiseStateChangeEvent(RegistrationState.None, false);
                    return RegistrationState.None;
                }
            }

            // Deserialization also marks the stored entry as current, which the lookups below
            // depend on. A corrupt file, a foreign file or a file with an unknown type returns
            // false and is deleted.
            if (!DeserializeRegistration()) 
            {
                RaiseStateChangeEvent(RegistrationState.None, false);
                RemoveRegistrationFile();
                return RegistrationState.None;
            }

            // The stored pair is re-verified against the type list, so a file whose name and code
            // don't match counts as Failed and is deleted.
            if (string.Empty == VerifyRegistrationCode(GetCurrentRegistration().RegistrationName, GetCurrentRegistration().RegistrationCode))
            {
                RaiseStateChangeEvent(RegistrationState.Failed, false);
                RemoveRegistrationFile();
                return RegistrationState.Failed;
            }

            RaiseStateChangeEvent(RegistrationState.Success, false);

            // The remote check runs only with network access and does not delay the return value.
            if (NetUtils.NetworkStatus.IsAvailable)
            {
                GetRemoteRegistrationState();
            }
            return RegistrationState.Success;
        }

        void GetRemoteRegistrationState() 
        {
            // Runs on a thread-pool task, so event handlers may be called from a background
            // thread. Any result other than Success deletes the file and replaces the Success
            // state.
            Task.Factory.StartNew(() => 
            {
                CheckNetworkRegState(GetCurrentRegistration().RegistrationName,
                                    GetCurrentRegistration().RegistrationCode,
                                    (p) => 
                                    {
                                        if (p != RegistrationState.Success)
                                        {
                                            RemoveRegistrationFile();
                                        }
                                        RaiseStateChangeEvent(p, false);
                                    }, true);
            });
        }

        /// <summary>
        /// Returns -1 only when the code matches no type; every other path returns 0, and the
        /// actual outcome arrives through callback and the state event. With the network up and a
        /// type other than "Unlimited", the online check runs synchronously on the calling thread
        /// before anything is saved; otherwise the pair is saved at once.
        /// </summary>
        public int Register(string name, string code, Action<RegistrationState> callback, bool useNetCheck = true)
        {
            string regType = VerifyRegistrationCode(name, code);
            if (string.IsNullOrEmpty(regType)) 
            {
                callback(RegistrationState.Failed);
                return -1;
            }

            var regInfo = registrationInfoList.Find((p) => p.RegistrationType.Equals(regType));
            if (regInfo != null)
            {
                // Marking the entry as current before the online check lets CheckNetworkRegState
                // read its limits through GetCurrentRegistration.
                regInfo.IsCurrent = true;
                if (NetUtils.NetworkStatus.IsAvailable && regType != "Unlimited")
                {
                    CheckNetworkRegState(name, code, (p) =>
                    {
                        // The event and the callback fire before the file is written.
                        RaiseStateChangeEvent(p, true);
                        callback(p);
                        if (p == RegistrationState.Success)
                        {
                            regInfo.RegistrationName = name;
                            regInfo.RegistrationCode = code;
                            // Only a confirmed Success is saved; other results leave any existing
                            // file untouched.
                            SerializeRegistration(name, code, false);
                        }

                    }, useNetCheck);
                }
                else 
                {
                    regInfo.RegistrationName = name;
                    regInfo.RegistrationCode = code;
                    SerializeRegistration(name, code, false);
                    callback(RegistrationState.Success);
                    RaiseStateChangeEvent(RegistrationState.Success, true);
                }
            }
            else 
            {
                callback(RegistrationState.NotFind);
                RaiseStateChangeEvent(RegistrationState.NotFind, true);
            }
            return 0;
            
        }

        void RemoveRegistrationFile()
        {
            if (File.Exists(registrationFile))
            {
                File.Delete(registrationFile);
            }
        }

        /// <summary>
        /// Updates currentState before notifying, so handlers reading CurrentState see the new
        /// value. The entry passed to handlers is null when no entry is current.
        /// </summary>
        void RaiseStateChangeEvent(RegistrationState state, bool isRegister) 
        {
            currentState = state;
            if (RegistrationStateChangeEvent != null) 
            {
                RegistrationStateChangeEvent(GetCurrentRegistration(), isRegister, new RegistrationStateChangeEventArgs() { State = state });
            }
        }

        /// <summary>
        /// Calls callback once and returns 0 for Success or -1 for a rejected state. A CheckReg
        /// result of 0 means MaxLimit, 1 moves on to the blacklist and time checks, and any other
        /// value is retried, up to three attempts. Network trouble never blocks registration: no
        /// web-log instance, exhausted retries or unparsable dates all report Success.
        /// </summary>
        int CheckNetworkRegState(string name, string code, Action<RegistrationState> callback, bool useNetCheck = true)
        {
            // With useNetCheck false, every online check is skipped and Success is reported.
            if (!useNetCheck)
            {
                callback(RegistrationState.Success);
                return 0;
            }

            if (CWebLogWrapper.getInstance() != null)
            {
                WebLogHelper.WriteWebLogWithResult(UserOperations.REGISTER, name, null);

                // i counts down 3, 2, 1, so the value logged on a failed attempt is the number of
                // attempts left, counting the current one.
                for (int i = 3; i > 0; i--)
                {
                    int nLimitRes = CWebLogWrapper.getInstance().CheckReg(code, GetCurrentRegistration().RegistrationLimitNumber);
                    LogHelper.WriteLog(string.Format("limit Res: {0}", nLimitRes.ToString()));

                    if (nLimitRes == 0)
                    {
                        callback(RegistrationState.MaxLimit);
                        return -1;
                    }
                    else if (nLimitRes == 1)
                    {
                        // Only a zero result from QueryChargeBack lets the check continue; any
                        // other result reports InBlacklist.
                        if (CWebLogWrapper.getInstance().QueryChargeBack(VersionManager.GetInstance().CurrentVersion.SiteID, name) == 0)
                        {
                            // A limit time of zero or less means there is no expiry check.
                            if (GetCurrentRegistration().RegistrationLimitTime > 0)
                            {
                                LogHelper.WriteLog("Check register limit time start...");

                                string beginTime = "";
                                int nTotalDays = 0;
                                string lastEmailTime = "";

                                // If QueryRegTime fails, or if the dates parse and lie within the
                                // limit, no callback is made and the loop makes another attempt;
                                // after the last attempt the code reports Success.
                                if (CWebLogWrapper.getInstance().QueryRegTime(VersionManager.GetInstance().CurrentVersion.SiteID, name,
                                    ref beginTime, ref nTotalDays, ref lastEmailTime) == 0)
                                {
                                    DateTime dtBeginTime = new DateTime();
                                    DateTime dtLastEmailTime = new DateTime();

                                    if (DateTime.TryParse(beginTime,out dtBeginTime) && DateTime.TryParse(lastEmailTime,out dtLastEmailTime))
                                    {
                                        // Limit time counts years of 365 days. With a limit of 1,
                                        // 366 days between begin time and last e-mail time gives
                                        // TimeOut, while exactly 365 days does not.
                                        if (((TimeSpan)(dtLastEmailTime - dtBeginTime)).Days > GetCurrentRegistration().RegistrationLimitTime * 365)
                                        {
                                            LogHelper.WriteLog("Check register limit time: REGISTER_RESULT_EXPIRES");
                                            callback(RegistrationState.TimeOut);
                                            return -1;
                                        }
                                    }
                                    else 
                                    {
                                        // If either date returned by the server cannot be parsed,
                                        // the result is Success.
                                        LogHelper.WriteLog("Check register limit time: REGISTER_RESULT_SUCCESS");
                                        callback(RegistrationState.Success);
                                        return 0;
                                    }
                                }
                            }
                            else
                            {
                                LogHelper.WriteLog("No need to check limit time REGISTER_RESULT_SUCCESS");
                                callback(RegistrationState.Success);
                                return 0;
                            }
                        }
                        else
                        {
                            LogHelper.WriteLog("The Email is on Black List: REGISTER_RESULT_OTHER");
                            callback(RegistrationState.InBlacklist);
                            return -1;
                        }
                    }
                    else
                    {
                        LogHelper.WriteLog(string.Format("check register failed times: {0}", i.ToString()));
                    }
                }

                //网络状态问题
                callback(RegistrationState.Success);
                return 0;
            }
     
            // Without a web-log instance nothing is checked remotely.
            callback(RegistrationState.Success);
            return 0;
        }

        /// <summary>
        /// Tries each registration type in list order and returns the first one whose expected code
        /// equals code, or an empty string if none matches or the list is empty. The expected code
        /// is the MD5 hash of the ASCII name, XORed byte by byte with the first 16 bytes of the
        /// type's character set and written as uppercase hex.
        /// </summary>
        string VerifyRegistrationCode(string name, string code) 
        {
            string res = string.Empty;
            if (registrationInfoList.Count > 0)
            {
                foreach (var regInfo in registrationInfoList) 
                {
                    // The 256-byte buffer holds the character set, but only its first 16 bytes are
                    // used. GetBytes throws if the set is longer than 256 characters.
                    byte[] pByte = new byte[256];
                    Encoding.ASCII.GetBytes(regInfo.CharSet, 0, regInfo.CharSet.Length, pByte, 0);
                    byte[] plainByte = Encoding.ASCII.GetBytes(name);
                    MD5 pMD5 = new MD5CryptoServiceProvider();
                    byte[] pHashValue = pMD5.ComputeHash(plainByte);
                    for (int j = 0; j < 16; j++)
                    {
                        pHashValue[j] = Convert.ToByte(pHashValue[j] ^ pByte[j]);
                    }
                    StringBuilder builder = new StringBuilder();
                    // Dashes follow the 3rd, 6th, 9th and 12th bytes, and m stops a fifth one
                    // after the 15th. The 32 hex digits therefore come out in groups of 6, 6, 6, 6
                    // and 8.
                    for (int i = 0, m = 0; i < 16; i++)
                    {
                        int num3 = pHashValue[i];
                        builder.Append(num3.ToString("x2"));
                        if ((((i + 1) % 3) == 0) && (m < 4) && (((i + 1) / 3) >= 1))
                        {
                            builder.Append("-");
                            m++;
                        }
                    }
                    // The built string is upper-cased but code is compared as given, so code must
                    // already be in upper case to match.
                    if (builder.ToString().ToUpper().CompareTo(code) == 0)
                    {
                        res = regInfo.RegistrationType;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the first entry marked as current, or null when the list is empty or no entry is
        /// current.
        /// </summary>
        RegistrationInfo GetCurrentRegistration()
        {
            if (registrationInfoList.Count > 0)
            {
                return registrationInfoList.Find((p) => p.IsCurrent);
            }
            return null;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. isCustomization is stored so that loading
        /// can add the entry back to the list.
        /// </summary>
        void SerializeRegistration(string name, string code, bool isCustomization) 
        {
            using (Stream stream = new FileStream(registrationFile, FileMode.Create, FileAccess.ReadWrite))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, ObjectEncryption(name, code, isCustomization));
            }
        }

        /// <summary>
        /// Any exception gives false: a missing or corrupt file, a rejected type, bad Base64 or
        /// padding, or a stored type with no matching list entry.
        /// </summary>
        bool DeserializeRegistration() 
        {
            try
            {
                using (Stream stream = new FileStream(registrationFile, FileMode.Open, FileAccess.ReadWrite))
                {
                    stream.Position = 0;
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The binder limits deserialization to RegistrationInfo, so the file cannot
                    // make the formatter create other types.
                    binaryFormatter.Binder = new RegistrationInfoBinder();
                    var info = binaryFormatter.Deserialize(stream) as RegistrationInfo;
                    ObjectDecryption(info);

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts only the RegistrationInfo type name and ignores the assembly name. Any other
        /// type throws, which DeserializeRegistration turns into false.
        /// </summary>
        sealed class RegistrationInfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(RegistrationInfo).FullName)
                {
                    return typeof(RegistrationInfo);
                }
                throw new SerializationException("Unexpected type in registration file.");
            }
        }

        /// <summary>
        /// Works on a clone of the current entry, so the list keeps plain text while the copy gets
        /// an encrypted name, code, type and character set, each keyed by the assembly name. It
        /// throws if no entry is current, which is why Register marks one first.
        /// </summary>
        RegistrationInfo ObjectEncryption(string name, string code, bool isCustomization)
        {
            RegistrationInfo info = (RegistrationInfo)registrationInfoList.Find((p) => p.IsCurrent).Clone();

            info.RegistrationCode = code;
            info.RegistrationName = name;
            info.IsCustomization = isCustomization;

            info.RegistrationCode = AESEncrypt(info.RegistrationCode, Assembly.GetExecutingAssembly().GetName().Name);

            info.RegistrationName = AESEncrypt(info.RegistrationName, Assembly.GetExecutingAssembly().GetName().Name);

            if (!string.IsNullOrEmpty(info.RegistrationType))
            {
                info.RegistrationType = AESEncrypt(info.RegistrationType, Assembly.GetExecutingAssembly().GetName().Name);
            }

            if (!string.IsNullOrEmpty(info.CharSet))
            {
                info.CharSet = AESEncrypt(info.CharSet, Assembly.GetExecutingAssembly().GetName().Name);
            }
            info.IsEffective = true;

            return info;
        }

        /// <summary>
        /// Decrypts the stored type, name and code, then applies the name and code to the list
        /// entry of that type and makes it current. An entry saved with IsCustomization is first
        /// added to the list, so its type is found even without InitRegistrationInfo. When no entry
        /// matches, local is null and the resulting exception fails the load.
        /// </summary>
        void ObjectDecryption(RegistrationInfo info)
        {
            RegistrationInfo temp = new RegistrationInfo();
            temp.RegistrationType = AESDecrypt(info.RegistrationType, Assembly.GetExecutingAssembly().GetName().Name);
            temp.IsCustomization = info.IsCustomization;
            temp.RegistrationCode = AESDecrypt(info.RegistrationCode, Assembly.GetExecutingAssembly().GetName().Name);
            temp.RegistrationName = AESDecrypt(info.RegistrationName, Assembly.GetExecutingAssembly().GetName().Name);

            if (!string.IsNullOrEmpty(temp.CharSet))
            {
                temp.CharSet = AESEncrypt(temp.CharSet, Assembly.GetExecutingAssembly().GetName().Name);
            }

            if (temp.IsCustomization)
            {
                registrationInfoList.Add(temp);
            }

            RegistrationInfo local = registrationInfoList.Find((p) => p.RegistrationType.Equals(temp.RegistrationType));
            local.RegistrationCode = AESDecrypt(info.RegistrationCode, Assembly.GetExecutingAssembly().GetName().Name);
            local.RegistrationName = AESDecrypt(info.RegistrationName, Assembly.GetExecutingAssembly().GetName().Name);
            local.IsCurrent = true;
            local.IsEffective = info.IsEffective;
        }

        /// <summary>
        /// Encrypts UTF-8 text with AES in ECB mode with PKCS7 padding and returns Base64. The key
        /// string is padded with spaces to 32 characters and its first 32 UTF-8 bytes are used, so
        /// a 6-character key becomes those 6 bytes followed by 26 space bytes.
        /// </summary>
        string AESEncrypt(string Data, string Key)
        {
            MemoryStream mStream = new MemoryStream();
            RijndaelManaged aes = new RijndaelManaged();

            byte[] plainBytes = Encoding.UTF8.GetBytes(Data);
            byte[] bKey = new byte[32];
            Array.Copy(Encoding.UTF8.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);

            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 128;
            aes.Key = bKey;
            CryptoStream cryptoStream = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            try
            {
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());

            }
            finally
            {
                cryptoStream.Close();
                mStream.Close();
                aes.Clear();
            }

        }

        /// <summary>
        /// Reverses AESEncrypt with the same key derivation; it throws on invalid Base64 or on a
        /// wrong key.
        /// </summary>
        string AESDecrypt(string Data, string Key)
        {
            Byte[] encryptedBytes = Convert.FromBase64String(Data);
            Byte[] bKey = new Byte[32];
            Array.Copy(Encoding.UTF8.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);

            MemoryStream mStream = new MemoryStream(encryptedBytes);
            RijndaelManaged aes = new RijndaelManaged();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 128;
            aes.Key = bKey;
            CryptoStream cryptoStream = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Read);
            try
            {
                // Decrypted text is never longer than its ciphertext, so the buffer is the
                // ciphertext length plus 32 bytes. It is filled by one Read call and trimmed to
                // the count that call returns.
                byte[] tmp = new Byte[ encryptedBytes .Length + 32];
                int len = cryptoStream.Read( tmp, 0, encryptedBytes .Length + 32);
                byte[] ret = new Byte[len];
                Array.Copy( tmp, 0, ret, 0, len);
                return Encoding.UTF8.GetString(ret);
            }
            finally
            {
                cryptoStream.Close();
                mStream.Close();
                aes.Clear();
            }
        }
    }
}
