using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Management;
using NTwain;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Utils
{
    /// <summary>
    /// 通用扩展：timestamps, tick texts, the certificate payload and the imaging devices.
    /// </summary>
    public static class Utils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds since 1970 UTC, as text.
        /// </summary>
        public static string ToJavaTimestamp(this DateTime time)
        {
            return ((long)(time.ToUniversalTime() - Epoch).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The local time of a millisecond timestamp or of a date text; null when it is neither.
        /// </summary>
        public static DateTime? ToDateTime(this string text)
        {
            long milliseconds;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out milliseconds))
            {
                return Epoch.AddMilliseconds(milliseconds).ToLocalTime();
            }
            DateTime time;
            if (DateTime.TryParse(text, out time))
            {
                return time;
            }
            return null;
        }

        /// <summary>
        /// A TimeSpan from its ticks as text; null when the text is not a number.
        /// </summary>
        public static TimeSpan? ToTimeSpan(this string ticks)
        {
            long value;
            if (long.TryParse(ticks, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return TimeSpan.FromTicks(value);
            }
            return null;
        }

        /// <summary>
        /// 扫描总时长，如 "2小时5分钟"
        /// </summary>
        public static string GetScanTotalTime(this TimeSpan time)
        {
            return string.Format("{0}小时{1}分钟", (int)time.TotalHours, time.Minutes);
        }

        public static string ConvertToString(this TransferErrorEventArgs e)
        {
            return e.Exception != null ? e.Exception.Message : "扫描传输错误:" + e.ReturnCode;
        }

        /// <summary>
        /// The plain text of the Base64 AES/ECB/PKCS7 payload the certificate service sends. The
        /// key is 16 bytes written as 32 hex characters.
        /// </summary>
        public static string AESEncrypt(string key, string text)
        {
            return text.ToBase64Bytes().ToAESDecryptECB_PKCS7(key.HexStringToBytes()).ToUTF8String();
        }

        /// <summary>
        /// 获取图像设备：the imaging devices WMI reports; empty where WMI is absent.
        /// </summary>
        public static ObservableCollection<PnPEntityInfo> GetPnPEntityInfos()
        {
            var list = new ObservableCollection<PnPEntityInfo>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Image'"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        list.Add(new PnPEntityInfo { Manufacturer = item["Manufacturer"] as string });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
            return list;
        }
    }

    /// <summary>
    /// 即插即用设备信息
    /// </summary>
    public class PnPEntityInfo
    {
        public string Manufacturer { get; set; }
    }
}
