using System;
using System.Net;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// 更新管理：asks the scan service for a newer version and opens the download window.
    /// </summary>
    public static class UpdateManager
    {
        /// <summary>
        /// The reply's result, or null when there is nothing newer, the reply is not a success or
        /// the request fails.
        /// </summary>
        public static NewVersionJson GetNewVersion(string userId, string softType, string version, string platformCode)
        {
            var url = string.Format("{0}?userId={1}&softType={2}&version={3}&platformCode={4}",
                UpdateService.UpdateApp.UpdateCfg.NewVersionUrl, Uri.EscapeDataString(userId ?? ""),
                Uri.EscapeDataString(softType ?? ""), Uri.EscapeDataString(version ?? ""), Uri.EscapeDataString(platformCode ?? ""));
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8, Proxy = null })
                {
                    var reply = JObject.Parse(client.DownloadString(url));
                    var result = reply["result"];
                    if ((string)reply["retCode"] != "000000" || result == null || result.Type != JTokenType.Object)
                    {
                        Log.Info("没有新版本:" + reply.ToString());
                        return null;
                    }
                    return result.ToObject<NewVersionJson>();
                }
            }
            catch (Exception ex)
            {
                Log.Error("获取新版本失败:" + url, ex);
                return null;
            }
        }

        /// <summary>
        /// The window starts the download itself and shows itself when the package is ready.
        /// </summary>
        public static void ShowUpdateDownload(Func<bool> installEvent, UpdateType updateType, Window owner)
        {
            new UpdateWindow(UpdateService.newVersion, installEvent, updateType) { Owner = owner };
        }
    }
}
