/*
 * Static helpers for the message-center UI. Several related jobs live here. File-type icons come
 * from the shell's jumbo image list and are cached per extension under a lock. Per-user settings
 * are read and written in the registry, either directly or through CommonTools. The UI language is
 * switched by replacing the application's merged resource dictionaries. Display-mode and audio
 * choices are posted over IPC. Tools and the native snipper are launched, each followed by a data
 * report. FormattedText objects are built for measuring text, and TextBlocks are filled with
 * styled runs and hyperlinks parsed from simple HTML markup.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Interop;
using System.Threading;
using System.IO;
using System.Management;
using MessageCenterUI.Ipc;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Windows.Shell;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;

namespace MessageCenterUI.Common
{
    public class UICommonTools
    {
        /// <summary>
        /// GetIconImageByFileName makes at most this many attempts to get an icon handle before it
        /// gives up and returns the default image.
        /// </summary>
        const int GET_ICON_RETRY_TIMES = 3;
        /// <summary>
        /// These are logical sizes that get scaled by the primary screen factors. At a scale of 1.5
        /// the bitmap becomes Math.Round(56 * 1.5) = 84 pixels square.
        /// </summary>
        const int ICON_WIDTH = 56; 
        const int ICON_HEIGHT = 56;
        /// <summary>
        /// Returned when the file name is empty, when parsing its extension throws, or when no
        /// shell icon could be obtained.
        /// </summary>
        private const string DEFAULT_FILE_IMAGE = "pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_msg_Document.png";

        /// <summary>
        /// These integers are stored as the registry "mode" value and posted over IPC.
        /// GetExtendType casts stored integers straight back to this type.
        /// </summary>
        public enum MODE_TYPE
        {
            //duplicate_mod:复制模式，extend_mod:扩展模式，base_mod:先进模式, disconnect :断开连接
            DUPLICATE_MOD = 0, EXTEND_MOD = 1, BASE_MOD = 2, DISCONNECT = 3
        };
        public enum SNIPPER_TYPE
        {
            /// <summary>
            /// Passed to the native OpenSnipper. It is also reported as its integer value, for
            /// example "2" for SNIPPER_TYPE_SCREEN.
            /// </summary>
            SNIPPER_TYPE_RECT = 0, SNIPPER_TYPE_WND = 1, SNIPPER_TYPE_SCREEN = 2, SNIPPER_TYPE_ARBITARY = 3
        }
        public enum AUDIO_PLAY_DEVICE
        {
            /// <summary>
            /// QUERY is never stored. GetAudioPlayDevice posts it to ask for the current device.
            /// </summary>
            QUERY = -2, MUTE = -1, PC_PLAY = 0, PAD_PLAY = 1, AUTO_PLAY = 2
        };
        [DllImport("MessageCenterUITrans.dll")]
        private static extern void OpenSnipper(SNIPPER_TYPE snipper_type);

        /// <summary>
        /// SHGFI_USEFILEATTRIBUTES makes the shell answer from the name alone, so a pattern such as
        /// "*.pdf" works even though no such file exists. The returned value is an index into the
        /// system image list. If the call fills nothing, it stays at the struct's default.
        /// </summary>
        static private int GetIconIndex(string pszFile)
        {
            SHFILEINFO sfi = new SHFILEINFO();
            Shell32.SHGetFileInfo(pszFile, 0, ref sfi,
                (uint)Marshal.SizeOf(sfi),
                (uint)(SHGFI.SHGFI_SYSICONINDEX | SHGFI.SHGFI_USEFILEATTRIBUTES));
            return sfi.iIcon;
        }

        /// <summary>
        /// Fetches the jumbo-size system image list and extracts the icon at iImage. The result is
        /// IntPtr.Zero when the list could not be obtained. A non-zero handle belongs to the
        /// caller, which destroys it once it has been converted.
        /// </summary>
        static private IntPtr GetJumboIcon(int iImage)
        {
            // Get the System IImageList object from the Shell:
            IImageList iml = null;
            var guid = new Guid("192B9D83-50FC-457B-90A0-2B82A8B5DAE1");
            Shell32.SHGetImageList((int)SHIL.SHIL_JUMBO, ref guid, ref iml);
            IntPtr hIcon = IntPtr.Zero;
            // Get the icon we need from the list. Note that the HIMAGELIST we retrieved
            // earlier needs to be casted to the IImageList interface before calling GetIcon:
            if (iml != null)
            {
                iml.GetIcon(iImage, (int)(ILD.ILD_TRANSPARENT | ILD.ILD_IMAGE), ref hIcon);
            }

            return hIcon;
        }
        /// <summary>
        /// Keyed by "*" plus the lower-cased extension. The cache is shared by all callers, only
        /// successful lookups are stored, and nothing is ever removed.
        /// </summary>
        static Dictionary<string, BitmapSource> dictionary_icon = new Dictionary<string, BitmapSource>();//Icon的Cache
        static Object icon_locker = new object();
        /// <summary>
        /// Returns a cached or newly built icon bitmap for the file's extension, or the default
        /// document image when that fails. Failures are not cached, so a later call for the same
        /// extension tries the shell again.
        /// </summary>
        static public BitmapSource GetIconImageByFileName(string fileName)
        {
            if(string.IsNullOrEmpty(fileName))
            {
                LogTools.LOGGER_DEBUG("filename is null or empty");
                return new BitmapImage(new Uri(DEFAULT_FILE_IMAGE));
            }
            // Example: "Report.DOCX" gives the key "*.docx". A name with no extension gives the
            // key "*", so all such names share one cache entry.
            string fileExtension = "*";
            // Any exception from extension parsing is logged to an attached debugger only, and the
            // default image is returned.
            try
            {
               fileExtension += Path.GetExtension(fileName)?.ToLower();
            }
            catch(Exception)
            {
                Debugger.Log(0, "EXCEPTION", "invalid file name:" + fileName);
                return new BitmapImage(new Uri(DEFAULT_FILE_IMAGE));
            }            
            BitmapSource img = null;
            // The lock covers the lookup, the shell calls and the insertion, so the dictionary is
            // never read and written at the same time from different threads.
            lock (icon_locker)
            {
                if (dictionary_icon.ContainsKey(fileExtension))//是否在缓存中含有该Ext
                {
                    return dictionary_icon[fileExtension];
                }
                //ICON没有缓存，需要重新获取。
                int retry = 0;
                IntPtr hIcon = IntPtr.Zero;
                // Each attempt repeats both shell calls. Every failed attempt is logged with the
                // running retry count, so a total failure leaves three debug lines.
                do
                {
                    hIcon = GetJumboIcon(GetIconIndex(fileExtension));
                    if (hIcon != IntPtr.Zero)
                        break;
                    ++retry;
                    LogTools.LOGGER_DEBUG("GetIconByFileName icon is null file_extension is" + fileExtension + " and retry is " + retry);
                } while (retry < GET_ICON_RETRY_TIMES);
                if (hIcon == IntPtr.Zero)
                    img = null;
                else
                {
                    // The bitmap is created from the handle before DestroyIcon releases it.
                    // Reversing the two steps would convert a handle that has already been freed.
                    Icon icon = Icon.FromHandle(hIcon);
                    img = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        new Int32Rect(0, 0, icon.Width, icon.Height),
                        BitmapSizeOptions.FromWidthAndHeight((int)Math.Round(ICON_WIDTH * PrimaryScreen.ScaleX), (int)Math.Round(ICON_HEIGHT * PrimaryScreen.ScaleY)));
                    Shell32.DestroyIcon(icon.Handle);
                }
                if (img != null)//ICON获取成功，配置到Cache中
                {
                    dictionary_icon[fileExtension] = img;
                    return img;
                }
                else
                {
                    // A fresh default BitmapImage is created on every failed call and is not put
                    // in the cache.
                    return new BitmapImage(new Uri(DEFAULT_FILE_IMAGE));
                }
            }
        }


        /// <summary>
        /// 查询系统用户当前设置语言
        /// </summary>
        /// <returns></returns>
        public static string GetLanguage()
        {
            // Returns an empty string when the International key is missing. Otherwise it returns
            // the stored LocaleName text, for example "zh-CN", which FormatLanguage then
            // normalises.
            string local = string.Empty;

            RegistryKey currentUserKey = Registry.CurrentUser;
            RegistryKey subKey = currentUserKey.OpenSubKey("Control Panel\\International", true);
            if (subKey != null)
            {
                local = Convert.ToString(subKey.GetValue("LocaleName"));

                subKey.Close();
            }
            currentUserKey.Close();
            return local;
        }

        /// <summary>
        /// The value is read as text and parsed as an unsigned integer. A missing key, a missing
        /// value or text that is not a number all leave 0, which gives false.
        /// </summary>
        public static bool DevicePairedIsAuthorized()
        {
            uint bIsAuthorized = 0;
            RegistryKey currentUserKey = Registry.CurrentUser;
            RegistryKey subKey = currentUserKey.OpenSubKey("Software\\Galvorio\\PCManager\\HiShare\\PairPhone2", true);
            if (subKey != null)
            {
                UInt32.TryParse(Convert.ToString(subKey.GetValue("PairedIsAuthorized")), out bIsAuthorized);
                subKey.Close();
            }
            currentUserKey.Close();

            return bIsAuthorized != 0;
        }

        /// <summary>
        /// Returns the stored number as it is. It returns 0 when the key or value is missing or the
        /// text is not an integer.
        /// </summary>
        public static int SameAccountQuery()
        {
            int bIsSameAccount = 0;
            RegistryKey current_user_key = Registry.CurrentUser;
            RegistryKey subKey = current_user_key.OpenSubKey("Software\\Galvorio\\PCManager\\HiShare\\PairPhone2", true);
            if (subKey != null)
            {
                int.TryParse(Convert.ToString(subKey.GetValue("PairDeviceAccountInfo")), out bIsSameAccount);
                subKey.Close();
            }
            current_user_key.Close();

            return bIsSameAccount;
        }

        //语言需要转换为小写+大写的格式
        public static string FormatLanguage(string language)
        {
            // Example: "zh-cn" becomes "ZH_CN", the separator is found at 2, and the result is
            // "zh" + "_CN" = "zh_CN". A value with no separator, such as "en", comes back fully
            // upper-cased as "EN". A null argument throws here.
            string strLanguage = language.Replace('-', '_').ToUpper();
            int pos = strLanguage.IndexOf('_');
            if (pos < 0)
            {
                return strLanguage;
            }
            string first = strLanguage.Substring(0, pos).ToLower();
            string second = strLanguage.Substring(pos);
            strLanguage = first + second;

            /*传过来的语言值是ar可以显示阿拉伯语，
             * 如果传入ar_SA比较语言，就会找不到资源文件，本地化资源文件依赖于当前语言名*/
            if (strLanguage.StartsWith("ar_"))
            {
                strLanguage = "ar_SA";
            }

            return strLanguage;
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        /// <param name="language"></param>
        public static void SetLanguage(string language)
        {
            // 语言格式化为正则表达式要求的格式
            string strLanguage = FormatLanguage(language);

            // The language must match a case exactly. Anything unknown, including the upper-case
            // single-part form that FormatLanguage returns, falls back to en_US.
            if (!IsSupportLanguage(strLanguage))
            {
                strLanguage = "en_US";
            }
            // Stored with a hyphen, for example "zh-CN", while the resource file name keeps the
            // underscore.
            App.currentLang = strLanguage.Replace('_', '-');

            // 加载指定语言集
            ResourceDictionary thisResourceDic = Application.LoadComponent(new Uri(strLanguage + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing first leaves exactly one language dictionary merged. Any other merged
            // dictionaries are removed too.
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(thisResourceDic);

    }

        /// <summary>
        /// A case-sensitive whitelist of underscore-form names. Every Arabic variant reaches this
        /// check as "ar_SA" because of FormatLanguage.
        /// </summary>
        public static bool IsSupportLanguage(string language)
        {
            switch (language)
            {
                case "de_DE":
                case "es_ES":
                case "es_MX":
                case "fr_CA":
                case "fr_FR":
                case "it_IT":
                case "ko_KR":
                case "pt_PT":
                case "ja_JP":
                case "tr_TR":
                case "el_GR":
                case "cs_CZ":
                case "fi_FI":
                case "ru_RU":
                case "sv_SE":
                case "da_DK":
                case "nb_NO":
                case "nl_NL":
                case "pl_PL":
                case "th_TH":
                case "ar_SA":
                case "zz_ZX":
                case "en_GB":
                case "en_US": return true;
                case "zh_CN": return true;
                default: return false;
            }
        }
        /// <summary>
        /// Looks the key up in the current application resources. On a miss, it loads en_US.xaml
        /// again on every call and returns that entry, or "" if that entry is also missing.
        /// </summary>
        public static object GetResourceValue(object resourceKey)
        {
            if (Application.Current.TryFindResource(resourceKey) == null)
            {
                ResourceDictionary thisResourceDic = Application.LoadComponent(new Uri("en_US" + ".xaml", UriKind.Relative)) as ResourceDictionary;
                if (thisResourceDic == null || thisResourceDic[resourceKey] == null)
                {
                    return "";
                }
                return thisResourceDic[resourceKey];
            }

            return Application.Current.TryFindResource(resourceKey);
        }


        /// <summary>
        /// 查询recentdoc的value值
        /// </summary>
        /// <returns></returns>
        public static bool GetRecDocRequireRegValue()
        {
            // The default is enabled. The result is true when the read fails or the stored value
            // is 1, so a stored 0 gives false and a missing value gives true.
            int enable = 1;
            bool reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.RECENT_DOC_KEY, ref enable);
            return !reg_result || enable == 1;
        }

        /// <summary>
        /// 设置recentdoc的value值
        /// </summary>
        /// <param name="value"></param>
        public static void SetRecDocRequireRegValue(int value)
        {
            // The value is written as given. Readers treat only 1 as enabled.
            CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.RECENT_DOC_KEY, value);
        }
        /// <summary>
        /// Writes HWSHARE_KEY. SetHwshareSwitchValue and GetCurrentHwshareRegValue use the separate
        /// CURRENT_HWSHARE_SWITCH_KEY.
        /// </summary>
        public static void SetHwshareRegValue(int value)
        {
            CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.HWSHARE_KEY, value);
        }

        public static void SetHwshareSwitchValue(int value)
        {
            CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.CURRENT_HWSHARE_SWITCH_KEY, value);
        }

        public static void GetCurrentHwshareRegValue(ref int value)
        {
            // The success flag is discarded, so the caller cannot tell a failed read from a stored
            // value.
            CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.CURRENT_HWSHARE_SWITCH_KEY, ref value);
        }


        /// <summary>
        /// 查询clipboard的value值
        /// </summary>
        /// <returns></returns>
        public static bool GetRecClipboardRequireRegValue()
        {
            // Same rule as the recent-doc flag: a failed read or a stored 1 gives true.
            int enable = 1;
            bool reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.RECENT_CLIPBOARD_KEY, ref enable);
            return !reg_result || enable == 1;
        }

        /// <summary>
        /// 设置clipboard的value值
        /// </summary>
        /// <param name="value"></param>
        public static void SetRecClipboardRequireRegValue(int value)
        {
            CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", ConstDefine.RECENT_CLIPBOARD_KEY, value);
        }

        /// <summary>
        /// 查询recorddoc的value值
        /// </summary>
        /// <returns></returns>
        public static bool GetAutoRecordDocValue()
        {
            int enable = 1;
            // The read's result is ignored. The answer depends only on what enable holds after the
            // call, starting from 1.
            CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "recorddocs", ref enable);
            return enable == 1;
        }

        /// <summary>
        /// 查询recordclipboard的value值
        /// </summary>
        /// <returns></returns>
        public static bool GetAutoRecordClipboardValue()
        {
            int enable = 1;
            // Same pattern as GetAutoRecordDocValue, but for the "recordclipboards" value.
            CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "recordclipboards", ref enable);
            return enable == 1;
        }

        public static bool IsShowPhoneConnectUI()
        {
            int reg_result = 1;
            int devType = -1;
            CommonTools.GetCurUserRegistInt("\\SOFTWARE\\Galvorio\\PCManager\\HiShare\\PairPhone2", "PairedDeviceReconnectPermit", ref reg_result);
            CommonTools.GetCurUserRegistInt("\\SOFTWARE\\Galvorio\\PCManager\\HiShare\\PairPhone2", "DevType", ref devType);
            // Both values must be readable in the expected way. If DevType keeps its starting
            // value of -1, the result is false whatever the permit value is.
            return reg_result != 0 && devType == 0;
        }

        public static string GetPhoneName()
        {
            // A single space is returned when the key is missing. An empty string is returned when
            // the key exists but DevName does not, because Convert.ToString(null) yields "".
            string phone_name = " ";
            RegistryKey curUserKey = Registry.CurrentUser;
            RegistryKey subKey = curUserKey.OpenSubKey("SOFTWARE\\Galvorio\\PCManager\\HiShare\\PairPhone2", true);
            if (subKey != null)
            {
                phone_name = Convert.ToString(subKey.GetValue("DevName"));
                subKey.Close();
            }

            curUserKey.Close();
            return phone_name;

        }

        /// <summary>
        /// 查询HiVoiceAssistant的注册表
        /// </summary>
        /// <returns></returns>
        public static bool IsSmartAudioDriverSupport()
        {
            RegistryKey local_machine_key = Registry.LocalMachine;
            // Opened read-only from the local-machine hive. The method returns false when the key
            // or the value is absent.
            RegistryKey subKey = local_machine_key.OpenSubKey("SOFTWARE\\HWAudio\\HiVoiceAssistant", false);
            if (subKey == null)
            {
                LogTools.LOGGER_WARN("SmartAudio reg HiVoiceAssistant is not exist");
                return false;
            }
            if (subKey.GetValue("isSmartAudioAppValid") == null)
            {
                LogTools.LOGGER_WARN("SmartAudio reg value isSmartAudioAppValid is not exist");
                subKey.Close();
                return false;
            }
            bool res = false;
            int value = 0;
            // The text is parsed as hexadecimal, so "1" gives 1 but "10" gives 16. Only a
            // successful parse that equals exactly 1 counts as valid.
            res = Int32.TryParse(subKey.GetValue("isSmartAudioAppValid").ToString(), System.Globalization.NumberStyles.AllowHexSpecifier, null, out value);
            //HiVoiceAssistant情感助手是否安装 注册表结果 0 没有安装  1 已安装
            LogTools.LOGGER_WARN("SmartAudio reg value is : " + value);
            subKey.Close();
            return res && value == 1;
        }

        /// <summary>
        /// 获取是FE1还是D2000的注册表
        /// </summary>
        /// <returns></returns>
        public static int GetDeviceType()
        {
            int deviceType = -1;
            // Returns the stored DevType, or -1 when the read fails.
            bool reg_result = CommonTools.GetCurUserRegistInt("\\SOFTWARE\\Galvorio\\PCManager\\HiShare\\PairPhone2", "DevType", ref deviceType);
            if (reg_result == true)
            {
                return deviceType;
            }
            else
            {
                return -1;
            }
        }

        public static int GetDeviceTypeFromHwExScreen()
        {
            int deviceType = -1;
            // Same as GetDeviceType, but reads the DevType value under the HwExScreen subkey.
            bool reg_result = CommonTools.GetCurUserRegistInt("\\SOFTWARE\\Galvorio\\PCManager\\HwExScreen", "DevType", ref deviceType);
            if (reg_result == true)
            {
                return deviceType;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 获取截图方式
        /// </summary>
        /// <returns></returns>
        public static SNIPPER_TYPE GetSnipperType()
        {
            byte[] szValue = new byte[256];
            bool reg_result = CommonTools.GetCurUserRegistValue("\\Software\\PCManager\\MessageTips", "SniperType", szValue, 256);
            if (reg_result == true)
            {
                // The 256-byte buffer is decoded as UTF-16 and cut at the first NUL. For example,
                // "2" followed by zeros parses to 2, which is SNIPPER_TYPE_SCREEN.
                string result_str = Encoding.Unicode.GetString(szValue);
                result_str = result_str.Substring(0, result_str.IndexOf('\0'));
                int result_int = 0;
                if (Int32.TryParse(result_str, out result_int))
                {
                    // Unparsable text and a failed read both fall back to SNIPPER_TYPE_RECT.
                    return (SNIPPER_TYPE)result_int;
                }
                else
                {
                    return SNIPPER_TYPE.SNIPPER_TYPE_RECT;
                }
            }
            else
            {
                return SNIPPER_TYPE.SNIPPER_TYPE_RECT;
            }
        }

        /// <summary>
        /// 获取扩屏模式
        /// </summary>
        /// <returns></returns>
        public static MODE_TYPE GetExtendType(int devType)
        {
            int result_value = 0;
            bool reg_result = false;
            //直接投屏目前值需要读取Screen注册表
            if (devType == (int)MsgCenterDeviceType.DEVICE_DIRECT_TYPE ||
                devType == (int)MsgCenterDeviceType.DEVICE_DIRECT_TYPE_WIRELESS)
            {
                // The two direct device types keep their mode under the Screen\setting subkey. All
                // other types use the general setting subkey.
                reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\Screen\\setting", "mode", ref result_value);
            }
            else
            {
                reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "mode", ref result_value);
            }

            if (reg_result == true)
            {
                return (MODE_TYPE)result_value;
            }
            else
            {
                // When the value cannot be read, extend mode is assumed.
                return MODE_TYPE.EXTEND_MOD;
            }
        }

        public static bool IsAllowExScreenReport()
        {
            // Returns true when the key or the reportTick value is missing.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Galvorio\\PCManager\\HwExScreen"))
            {
                if (regKey != null)
                {
                    var value = regKey.GetValue("reportTick");
                    var report_tick = value?.ToString();
                    if (report_tick == null)
                    {
                        return true;
                    }
                    // reportTick holds whole seconds since the Unix epoch, and the current time is
                    // measured in UTC against the same epoch.
                    long report_seconds = long.Parse(report_tick);
                    System.TimeSpan since_epoch = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
                    // 518400 seconds is six days. Example: a tick of 1,000,000 with now at
                    // 1,400,000 gives 400,000, which is below the limit, so the result is true.
                    if (since_epoch.TotalSeconds - report_seconds < 518400)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static void SetExtendType(MODE_TYPE mode, int devType)
        {
            int enum_value = (int)mode;
            bool reg_result = false;
            // Only the two direct types and EXTEND_SCREEN_TYPE write the registry. Any other
            // devType skips the write.
            if (devType == (int)MsgCenterDeviceType.DEVICE_DIRECT_TYPE ||
                devType == (int)MsgCenterDeviceType.DEVICE_DIRECT_TYPE_WIRELESS)
            {
                reg_result = CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\Screen\\setting", "mode", enum_value);
            }
            else if (devType == (int)MsgCenterDeviceType.EXTEND_SCREEN_TYPE)
            {
                reg_result = CommonTools.SetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "mode", enum_value);
            }

            // The mode is posted over IPC in every case, including when nothing was written.
            CommonTools.PostModeIPCMessage(enum_value);
        }

        /// <summary>
        /// 查询CurUser的isSupportAudioSwitch的value值
        /// 目前FE1没有地方设置该值为true，所以直接FE1会返回false，等其他产品更新有该值才会为true
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportAutoAudioPlay()
        {
            int isSupportAudioSwitch = 0;
            bool reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "supportAutoAudio", ref isSupportAudioSwitch);
            // The default is off. Unlike the recent-doc flags, a failed read gives false, and only
            // a stored 1 gives true.
            return reg_result && isSupportAudioSwitch == 1;
        }

        /// <summary>
        /// 查询CurUser的supportAudioSwitch的value值
        /// FE1存在该值，设置为0，当前查询FE1总是返回false
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportAudioSwitch()
        {
            int supportAudioSwitch = 0;
            bool reg_result = CommonTools.GetCurUserRegistInt("\\Software\\Galvorio\\PCManager\\setting", "supportAudioSwitch", ref supportAudioSwitch);
            // Same rule: true only when the read succeeds and the value is exactly 1.
            return reg_result && supportAudioSwitch == 1;
        }

        /// <summary>
        /// 设置音频播放设备
        /// </summary>
        /// <returns></returns>
        public static void SetAudioPlayDevice(AUDIO_PLAY_DEVICE device)
        {
            int enum_value = (int)device;
            // Only posts the integer over IPC. Nothing is written to the registry here.
            CommonTools.PostAudioIPCMessage(enum_value);
        }

        /// <summary>
        /// 获取音频播放设备, 此接口只发IPC消息，不写po
        /// </summary>
        /// <returns></returns>
        public static void GetAudioPlayDevice()
        {
            int enum_value = (int)AUDIO_PLAY_DEVICE.QUERY;
            // Posts QUERY (-2). Any answer arrives through IPC, not as a return value.
            CommonTools.PostAudioIPCMessage(enum_value);
        }

        public static string FilepathToImageFullPath(string filepath)
        {
            string filename = filepath;
            int pos = filepath.IndexOf("file='");
            if (pos != -1)
            {
                // Both indexes are taken from the quote of the "file='" marker. Example:
                // "file='a.png'" gives "a.png". Input without "file='" is appended whole.
                int second_pos = filepath.Substring(filepath.IndexOf("'", pos) + 1).IndexOf("'");
                if (second_pos != -1)
                {
                    filename = filepath.Substring(filepath.IndexOf("'", pos) + 1, second_pos);
                }
            }

            // The extracted or unchanged name is appended to the application base directory under
            // skin/MBAMessageCenter/.
            return AppDomain.CurrentDomain.BaseDirectory + "skin/MBAMessageCenter/" + filename;
        }

        /// <summary>
        /// 打开计算器
        /// </summary>
        public static void OpenCalc()
        {
            // The name is resolved by the shell. If Start throws, the exception propagates and no
            // report is sent.
            Process.Start("calc");
            CommonTools.DataReport(ConstDefine.DATA_REPORT_OPEN_CALC, "");
        }

        /// <summary>
        /// 打开记事本
        /// </summary>
        public static void OpenNotepad()
        {
            Process.Start("notepad");
            CommonTools.DataReport(ConstDefine.DATA_REPORT_OPEN_NOTEPAD, "");
        }

        public static void Snipper(SNIPPER_TYPE snipper_type)
        {
            OpenSnipper(snipper_type);
            // The native snipper is opened first. The report then carries the numeric type, for
            // example "0" for a rectangle.
            CommonTools.DataReport(ConstDefine.DATA_REPORT_SNIPPER, ((int)snipper_type).ToString());
        }


        /// <summary>
        /// 获取不包含特殊html语言的字符宽度和高度
        /// </summary>
        /// <param name="content"></param>
        /// <param name="limit_width"></param>
        /// <param name="textblock"></param>
        /// <returns></returns>
        public static FormattedText GetNormalStringSize(string content, TextBlock textblock, double limit_width)
        {
            // Uses the TextBlock's font settings, the current thread culture and left-to-right
            // flow. MaxTextWidth makes the returned text wrap, so its Height reflects the wrapped
            // lines.
            Typeface typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
            FormattedText formatted_text = new FormattedText(content, Thread.CurrentThread.CurrentCulture,
            System.Windows.FlowDirection.LeftToRight, typeface, textblock.FontSize, Brushes.Black);
            formatted_text.MaxTextWidth = limit_width;
            return formatted_text;
        }

        public static FormattedText GetNormalStringWidth(string content, TextBlock textblock, double limitHeight)
        {
            Typeface typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
            FormattedText formatted_text = new FormattedText(content, Thread.CurrentThread.CurrentCulture,
            System.Windows.FlowDirection.LeftToRight, typeface, textblock.FontSize, Brushes.Black);
            // The same construction as GetNormalStringSize, except that the limit is set on height
            // instead of width.
            formatted_text.MaxTextHeight = limitHeight;
            return formatted_text;
        }

        public static void RunAsAdmin(string exeName, string para)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            startInfo.FileName = exeName;
            startInfo.Arguments = para;
            // The "runas" verb with UseShellExecute requests elevation. Any failure, including a
            // declined prompt, is swallowed, so the caller gets no indication.
            startInfo.Verb = "runas";

            try
            {
                Process.Start(startInfo);
            }
            catch
            {

            }
        }


        //-->获取包html语言文本的字符宽度和高度
        public static void SetHTMLLanguage(TextBlock textblock, string content, RoutedEventHandler click_event, double limit_width, out FormattedText formatted_text)
        {
            // Parses the markup into styled segments. It measures their joined plain text, applies
            // each segment's style to the matching range of formatted_text, and rebuilds the
            // TextBlock's inlines one segment at a time. Any exception, including an empty parse,
            // leads to the raw-text fallback in the catch block.
            try
            {
                Typeface typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);

                //-->获取相关文本的显示结构体
                List<HTML_FONT_STYLE> list_font_style = HTMLLanguageConvert.GetHTMLFromString(content);
                if (list_font_style.Count == 0)
                {
                    // An empty segment list is treated as a failure, so the TextBlock shows the
                    // raw content instead of nothing.
                    throw new Exception("invalid hyperlink.");
                }
                StringBuilder compose_content = new StringBuilder();
                //-->将html格式的语言文本转转化成正常语言
                for (int i = 0; i < list_font_style.Count; i++)
                {
                    compose_content.Append(list_font_style[i].content);
                }

                //-->获取段富文本长度
                formatted_text = new FormattedText(compose_content.ToString(), Thread.CurrentThread.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, typeface, textblock.FontSize, Brushes.Black);
                formatted_text.MaxTextWidth = limit_width;

                // This is a running character offset into the joined text. Example: segments "Hi "
                // (3) and "link" (4) style the ranges 0–3 and 3–7.
                int set_string_start_position = 0;
                //-->设置html相关属性
                textblock.Inlines.Clear();

                for (int i = 0; i < list_font_style.Count; i++)
                {
                    if (0 == list_font_style[i].font)
                    {
                        // A zero size is replaced with 14 in the segment itself, so both the
                        // measurement and the inline use 14.
                        list_font_style[i].font = 14;
                    }
                    formatted_text.SetFontSize(list_font_style[i].font,
                        set_string_start_position, list_font_style[i].content.Length);
                    // The colour is read as 0xRRGGBB, so 0x336699 gives R 0x33, G 0x66, B 0x99.
                    SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(
                        (byte)((list_font_style[i].color & 0xFF0000) >> 16),
                        (byte)((list_font_style[i].color & 0x00FF00) >> 8),
                        (byte)((list_font_style[i].color & 0x0000FF))));
                    formatted_text.SetForegroundBrush(brush, set_string_start_position, list_font_style[i].content.Length);

                    if (list_font_style[i].bold)
                    {
                        formatted_text.SetFontWeight(FontWeights.Bold, set_string_start_position, list_font_style[i].content.Length);
                    }
                    if (list_font_style[i].italic)
                    {
                        formatted_text.SetFontStyle(FontStyles.Italic, set_string_start_position, list_font_style[i].content.Length);
                    }
                    if (list_font_style[i].underline)
                    {
                        formatted_text.SetTextDecorations(TextDecorations.Underline, set_string_start_position, list_font_style[i].content.Length);
                    }
                    // The offset is advanced here, after all range setters for this segment and
                    // before the inline is built, since the rest of the loop uses only the
                    // segment's own content.
                    set_string_start_position += list_font_style[i].content.Length;
                    Inline setControl;
                    if (list_font_style[i].hyperlink)
                    {
                        setControl = new Hyperlink();
                        (setControl as Hyperlink).TextDecorations = null; //去掉系统自带下划线
                        // The click handler receives the Hyperlink as the sender and can read this
                        // index from Tag to tell links apart.
                        setControl.Tag = list_font_style[i].hyperlink_index;
                        if (click_event != null)
                        {
                            (setControl as Hyperlink).Click += click_event;
                        }
                    }
                    else
                    {
                        setControl = new Run();
                    }

                    setControl.Foreground = brush;
                    setControl.FontSize = list_font_style[i].font;
                    if (list_font_style[i].bold)
                    {
                        setControl.FontWeight = FontWeights.Bold;
                    }
                    if (list_font_style[i].italic)
                    {
                        setControl.FontStyle = FontStyles.Italic;
                    }
                    if (list_font_style[i].underline)
                    {
                        setControl.TextDecorations = TextDecorations.Underline;
                    }
                    if (list_font_style[i].hyperlink)
                    {
                        // Hyperlink inlines get a fixed colour instead of the parsed one, while
                        // formatted_text keeps the parsed colour. Colour does not affect the
                        // measured size.
                        setControl.Foreground = new SolidColorBrush(Color.FromArgb(255, 10, 89, 247));
                        (setControl as Hyperlink).Inlines.Add(list_font_style[i].content);
                    }
                    else
                    {
                        (setControl as Run).Text = list_font_style[i].content;
                    }

                    // Inlines are appended in segment order, so the displayed text matches the
                    // joined string that was measured.
                    textblock.Inlines.Add(setControl);
                }
            }
            catch(Exception e)
            {
                // The fallback measures the raw content, markup included, with the TextBlock's own
                // font settings.
                Typeface typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                formatted_text = new FormattedText(content, Thread.CurrentThread.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, typeface, textblock.FontSize, Brushes.Black);
                formatted_text.MaxTextWidth = limit_width;

                textblock.Inlines.Clear();
                // The inlines are cleared first so that no partly built runs from the failed
                // attempt remain beside the plain text.
                textblock.Text = content;
                LogTools.LOGGER_WARN("SetHTMLLanguage error, content is " + content);
                LogTools.LOGGER_WARN("SetHTMLLanguage error ex is " + e.ToString());
            }
        }//-->获取包hmtl格式的富文本长度
    }
}
