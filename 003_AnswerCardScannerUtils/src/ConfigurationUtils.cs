/*
 * Resolves settings by checking a static per-machine dictionary first and falling back to the
 * application's AppSettings. InitConfiguration rebuilds the entry list, and parseConfiguration
 * copies enabled entries into the dictionary. Entries copied this way override AppSettings in
 * GetConfig, GetIntConfig and GetBoolConfig. The dictionary is never cleared, so the first value
 * stored for a key stays for the life of the process.
 */
namespace AnswerCardScannerUtils
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using Quanevel.Common.Utility.Logger;


    public class ConfigurationUtils
    {
        /// <summary>
        /// 获取Bool类型的配置。
        /// 如果没有（无该配置、为空等异常情况）则返回工具默认值。
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Bool类型配置</returns>
        public static bool GetBoolConfig(string key)
        {
            // A null AppSettings value makes Convert.ToBoolean return false, but text such as "1"
            // or "yes" throws FormatException instead of returning a default.
            if (scanToolConfigDic != null && scanToolConfigDic.ContainsKey(key))
            {
                return Convert.ToBoolean(scanToolConfigDic[key]);
            }
            return Convert.ToBoolean(ConfigurationManager.AppSettings[key]);
        }

        /// <summary>
        /// 获取配置。
        /// 如果没有（无该配置、为空等异常情况）则返回工具默认值。
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>配置</returns>
        public static string GetConfig(string key)
        {
            // Returns null when neither source has the key.
            if (scanToolConfigDic != null && scanToolConfigDic.ContainsKey(key))
            {
                return scanToolConfigDic[key];
            }
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// 获取Int类型的配置。
        /// 如果没有（无该配置、为空等异常情况）则返回工具默认值。
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Int类型配置</returns>
        public static int GetIntConfig(string key)
        {
            // A missing key gives 0 because Convert.ToInt32 turns a null string into 0;
            // non-numeric text such as "10s" throws FormatException.
            if (scanToolConfigDic != null && scanToolConfigDic.ContainsKey(key))
            {
                return Convert.ToInt32(scanToolConfigDic[key]);
            }
            return Convert.ToInt32(ConfigurationManager.AppSettings[key]);
        }

        /// <summary>
        /// Replaces the list instead of appending, so it throws away entries added earlier. It sets
        /// only key and value, leaving enable at 0 and type and config null.
        /// </summary>
        public static void InitConfiguration()
        {
            ConfigList = new List<ConfigurationInfo>();
            ConfigList.Add(new ConfigurationInfo
            {
                key = ConfigurationName.portpool,
                value = ConfigurationManager.AppSettings[ConfigurationName.portpool]
            });

            ConfigList.Add(new ConfigurationInfo
            {
                key = ConfigurationName.virtualDirectory,
                value = ConfigurationManager.AppSettings[ConfigurationName.virtualDirectory]
            });
        }

        /// <summary>
        /// Keeps the first value seen for a key, so earlier list entries and earlier calls win. For
        /// example, with config "PC01,PC02" and pcId "PC01", the entry is added. The match is by
        /// substring, so pcId "PC0" would match it too.
        /// </summary>
        public static void parseConfiguration(string pcId)
        {
            if (ConfigList != null && ConfigList.Count > 0)
            {
                try
                {
                    foreach (ConfigurationInfo info in ConfigList)
                    {
                        // Any entry whose enable is not 1 is skipped, including entries built by
                        // InitConfiguration unless enable is set.
                        if (info.enable == 1)
                        {
                            if (info.type == "all")
                            {
                                if (!scanToolConfigDic.ContainsKey(info.key))
                                {
                                    scanToolConfigDic.Add(info.key, info.value);
                                }
                            }
                            else if (pcId != null && pcId != string.Empty)
                            {
                                // A null config throws here; the catch logs it and stops the loop,
                                // but keeps entries already added.
                                if (info.config.Contains(pcId) && !scanToolConfigDic.ContainsKey(info.key))
                                {
                                    scanToolConfigDic.Add(info.key, info.value);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("parseConfiguration Error:{0}, StackTrace:{1}", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Holds the list that parseConfiguration reads.
        /// </summary>
        private static List<ConfigurationInfo> ConfigList = new List<ConfigurationInfo>();

        /// <summary>
        /// Uses the default case-sensitive comparer and is consulted before AppSettings.
        /// </summary>
        private static Dictionary<string, string> scanToolConfigDic = new Dictionary<string, string>();


    }
}
