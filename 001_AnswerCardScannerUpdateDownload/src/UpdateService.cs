/*
 * Keeps process-wide update state in static members: the registered app, the version read from the
 * app settings, and a cached newest-version result. RegisterApp must run before GetNewVersion or
 * CheckAndShowUpdateWindow, because both read UpdateApp and Version. CheckAndShowUpdateWindow runs
 * the query on a pool task. When it finds a version, it uses the UI dispatcher to open the
 * download window as a dialog owned by the main window. CleanVersion clears the cache and the
 * check flag so the next call queries again.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AnswerCardScanner.Update.Download
{
    public sealed class UpdateService
    {
        private static bool HasChecked;
        private static readonly object CheckLock = new object();

        public static IUpdateApp UpdateApp { get; private set; }
        public static NewVersionJson newVersion { get; private set; }

        public static string Version { get; private set; }

        public static string VersionText
        {
            get { return GetVersionText(Version); }
        }

        public static string GetVersionText(string version)
        {
            try
            {
                var parts = version.Split('.');
                if (parts.Count() == 4)
                {
                    string str = "";
                    for (int i = 0; i < 3; i++)
                    {
                        str += parts[i] + ".";
                    }
                    // The loop appends a dot after each of the three parts, so the last dot is
                    // trimmed off.
                    return str.TrimEnd('.');
                }
            }
            catch
            {

            }
            return version;
        }

        private UpdateService()
        {

        }

        public static void RegisterApp(IUpdateApp app)
        {
            UpdateApp = app;
            // A missing Version setting becomes an empty string, which splits into one part, so
            // GetVersionText returns it unchanged.
            Version = ConfigurationManager.AppSettings["Version"] ?? string.Empty;
        }

        /// <summary>
        /// 显示下载界面
        /// </summary>
        /// <param name="installEvent">是否安装</param>
        public static void ShowDownloadWindow(Func<bool> installEvent, UpdateType updateType, Window owner = null)
        {
            UpdateManager.ShowUpdateDownload(installEvent, updateType, owner);
        }

        /// <summary>
        /// 获取最新版本信息
        /// </summary>
        public static NewVersionJson GetNewVersion()
        {
            if (newVersion == null)
            {
                // Only a non-null answer stays cached. A null answer leaves newVersion null, so
                // the next call queries the server again.
                newVersion = UpdateManager.GetNewVersion(UpdateApp.UserId, UpdateApp.UpdateCfg.SoftType, Version, UpdateApp.PlatformCode);

                if (newVersion == null)
                {
                    return null;
                }
            }
            return newVersion;
        }

        /// <summary>
        /// 清空版本缓存
        /// </summary>
        public static void CleanVersion()
        {
            HasChecked = false;
            newVersion = null;
        }

        /// <summary>
        /// 检查是否有新版并提示
        /// </summary>
        public static void CheckAndShowUpdateWindow()
        {
            var query = false;
            // The query runs on the default scheduler, so the calling thread does not wait for the
            // network call.
            Task.Factory.StartNew(() =>
            {
                // A cached result skips the lock and goes straight to the continuation, which
                // opens the download window again.
                if (newVersion != null)
                {
                    return newVersion;
                }

                // HasChecked keeps a second check from querying while the first one is still
                // pending; the lock makes its test and set one step.
                lock (CheckLock)
                {
                    query = !HasChecked;
                    HasChecked = true;
                }
                if (query)
                {
                    return GetNewVersion();
                }
                return null;
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(e =>
            {
                // A faulted task leaves HasChecked set, so later calls do not query until
                // CleanVersion resets it.
                if (e.Exception == null)
                {
                    if (e.Result != null)
                    {
                        HasChecked = true;
                        // The continuation may run off the UI thread, so the window is opened
                        // through the application dispatcher.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // With ShowDialog, the window installs after the download completes,
                            // and this callback always approves the install.
                            UpdateService.ShowDownloadWindow(() =>
                            {
                                return true;
                            }, UpdateType.ShowDialog, System.Windows.Application.Current.MainWindow);
                        }));
                    }
                    else if (query)
                    {
                        // No newer version resets the flag so a later check may ask again. A check
                        // that did not query leaves the flag to the one still pending.
                        HasChecked = false;
                    }
                }
            });
        }
    }
}
