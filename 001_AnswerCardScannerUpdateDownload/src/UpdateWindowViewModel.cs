using AnswerCardScanner;
using AnswerCardScanner.Update.Download;
using AnswerCardScanner.Update.Download.Download;
using Quanevel.Common.Utility.Logger;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AnswerCardScanner.Update.Download
{
    public class UpdateWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The commands close or hide this window, and InstallUpdate closes it before shutting the
        /// application down.
        /// </summary>
        IUpdateWin Window = null;
        /// <summary>
        /// Its id names the task, the zip and the marker file, and its package address, name,
        /// version code and update text feed the download and the updater arguments.
        /// </summary>
        public NewVersionJson NewVersion { get; private set; }
        /// <summary>
        /// 下载工具。
        /// </summary>
        private INetTask downloader;
        /// <summary>
        /// 基础目录。
        /// </summary>
        private string basePath = string.Empty;
        /// <summary>
        /// 保存Zip文件的路径。
        /// </summary>
        private string zipSavePath = string.Empty;
        /// <summary>
        /// 解压缩的路径。
        /// </summary>
        private string unZipPath = string.Empty;
        /// <summary>
        /// 下载任务ID。
        /// </summary>
        private string downId = string.Empty;
        /// <summary>
        /// Optional callback run on the dispatcher right after UpdateState becomes ReadyInstall,
        /// whether that happens during construction, after extraction, or after a reused task
        /// finishes.
        /// </summary>
        public Action DownComleted = null;
        /// <summary>
        /// 解压txt路径
        /// </summary>
        private string unZipTxtPath = string.Empty;
        /// <summary>
        /// 标记更新文件已经解压成功。
        /// </summary>
        private bool unZipOk;

        /// <summary>
        /// Order matters: TotalSize is set last, so any Progress value assigned before it gives
        /// DownSize 0 until Progress is set again.
        /// </summary>
        public UpdateWindowViewModel(IUpdateWin win, NewVersionJson newVersion)
        {
            UpdateContent = newVersion.updateContent;
            Window = win;
            NewVersion = newVersion;
            Version = UpdateService.GetVersionText(NewVersion.versionCode);
            InitCommands();
            InitDownLoad();
            // Reads the size from UpdateService.newVersion rather than the newVersion argument and
            // divides it by 1024 twice, rounded to two decimals: "5242880" gives 5.0. A
            // non-numeric size makes double.Parse throw out of the constructor.
            TotalSize = Math.Round(double.Parse(UpdateService.newVersion.fileSize) / 1024 / 1024, 2);
        }

        /// <summary>
        /// Chooses one of four cases from the disk and the shared task list and sets unZipOk and
        /// downloader to match. It also runs again after a failed extraction, so each handler is
        /// removed before it is added, which keeps subscriptions from doubling.
        /// </summary>
        private void InitDownLoad()
        {
            // Combining user id and package id keeps each user's download of a version as its own
            // task.
            this.downId = UpdateService.UpdateApp.UserId + "_" + NewVersion.id;
            var zipName = NewVersion.id + ".zip";

            this.basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download");
            // The zip goes to download\Zip\<user id>\<package id>.zip under the application
            // folder, and the marker text sits in the same folder.
            this.zipSavePath = Path.Combine(this.basePath, "Zip", UpdateService.UpdateApp.UserId, zipName);
            this.unZipPath = Path.Combine(this.basePath, "update");
            unZipTxtPath = Path.Combine(this.basePath, "Zip", UpdateService.UpdateApp.UserId, "UnZipOK" + NewVersion.id + ".txt");
            // 查看任务列表中是否存在当前版本下载的任务
            try
            {
                TransportManager<Downloader, DownloadManager>.Instance.ClearEnded();// 清理完成任务
            }
            catch (Exception exc)
            {
                Log.Error("清理下载完成任务异常", exc);
            }
            // If several tasks share this id, the newest is taken; null means no task exists for
            // this user and version.
            var downTask = TransportManager<Downloader, DownloadManager>.Instance.TaskList
                                .OrderByDescending(r => r.CreatedDateTime)
                                .FirstOrDefault(r => r.Id == this.downId);
            var unZipCompleteTxt = File.Exists(unZipTxtPath);
            var unZipCompleteFile = Directory.Exists(this.unZipPath);
            // Extraction counts as done only when both the marker and the update folder exist;
            // either one alone counts as not done.
            var unZipComplete = unZipCompleteTxt && unZipCompleteFile;
            // A zip with no task and no finished extraction is deleted so it is fetched again. If
            // the delete fails, the zip stays and the last branch below hands it to extraction.
            if (downTask == null && File.Exists(this.zipSavePath) && !unZipComplete)
            {
                try
                {
                    File.Delete(this.zipSavePath);
                }
                catch (Exception exc)
                {
                    Log.Error("删除旧更新包异常。", exc);
                }
            }
            // Already extracted: nothing is downloaded and the window can go straight to
            // installing.
            if (unZipComplete)
            {
                unZipOk = true;
                onCompleteNotifitUI();
            }
            else // 如果没有下载完成，或者下载任务已存在
            if (!File.Exists(this.zipSavePath) || downTask != null)
            {
                unZipOk = true;
                // Inside this branch an existing zip means a task also exists, so both are reused
                // rather than starting over.
                if (File.Exists(this.zipSavePath))// 重用  (临时下载包已存在)
                {
                    this.downloader = downTask;
                    this.downloader.Completed -= downloader_Completed;
                    this.downloader.StateChanged -= downloader_StateChanged;
                    this.downloader.ProgressChanged -= downloader_ProgressChanged;
                    this.downloader.Completed += downloader_Completed;
                    this.downloader.StateChanged += downloader_StateChanged;
                    this.downloader.ProgressChanged += downloader_ProgressChanged;
                    // For a task that has already ended, the completion handler is called directly
                    // so extraction still happens.
                    if (this.downloader.State == TaskState.Ended)
                    {
                        this.downloader_Completed(null);
                    }
                    return;
                }
                // 删除临时下载的所有文件，并创建相关的文件夹。
                try
                {
                    // No zip yet: the whole download folder is wiped and recreated, including old
                    // extraction output and marker files. A failure is logged and setup goes on.
                    if (Directory.Exists(this.basePath))
                    {
                        Directory.Delete(this.basePath, true);
                    }
                    Directory.CreateDirectory(this.basePath);
                }
                catch (Exception exc)
                {
                    Log.Error("删除旧文件夹异常。", exc);
                }
                // A task without its zip is removed so a new one with the same id can be added.
                if (downTask != null)  // 删除任务
                {
                    TransportManager<Downloader, DownloadManager>.Instance.RemoveTask(this.downId);
                }
                var di = new DownloadInfo().Create(NewVersion.upgradePackage, zipName, this.zipSavePath, this.downId, UpdateService.UpdateApp.UserId);
                di.IsHideMyRecord = true;
                var downLoad = di.CreateTask() as Downloader;
                this.downloader = TransportManager<Downloader, DownloadManager>.Instance.Add(downLoad, false);
                this.downloader.Completed -= downloader_Completed;
                this.downloader.StateChanged -= downloader_StateChanged;
                this.downloader.ProgressChanged -= downloader_ProgressChanged;
                this.downloader.Completed += downloader_Completed;
                this.downloader.StateChanged += downloader_StateChanged;
                this.downloader.ProgressChanged += downloader_ProgressChanged;
            }
            else// 有zip包，不存在任务，解压缩错误，重新下载
            {
                unZipOk = false;
            }
        }
        /// <summary>
        /// Acts only when InitDownLoad left a zip to extract. It shows Downloading at progress 0
        /// while UnZip runs on a background task.
        /// </summary>
        public void Loaded()
        {
            // 如果Zip包没有解压缩成功，则提示进度，否则直接进入安装界面。
            if (!unZipOk)
            {
                Progress = 0;
                UpdateState = UpdateStateEnum.Downloading;
                Task.Factory.StartNew(() =>
                {
                    return UnZip(this.zipSavePath, this.unZipPath);
                }).ContinueWith((e) =>
                {
                    // Only a task that finished without a fault is handled. True reports
                    // readiness; false re-runs InitDownLoad off the UI thread and then shows the
                    // error state.
                    if (e.Exception == null)
                    {
                        if (e.Result)
                        {
                            onCompleteNotifitUI();
                        }
                        else
                        {
                            // 删除本地文件
                            InitDownLoad();
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                UpdateState = UpdateStateEnum.DownloadErro;
                            }));
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Called off the UI thread, so the value is posted to the dispatcher; the Progress setter
        /// treats it as a percentage.
        /// </summary>
        void downloader_ProgressChanged(INetTask arg1, double arg2)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Progress = arg2;
            }));
        }
        /// <summary>
        /// Only the Error state reaches the UI; every other state change is ignored here.
        /// </summary>
        void downloader_StateChanged(INetTask arg1, TaskState arg2)
        {
            if (arg2 == TaskState.Error)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateState = UpdateStateEnum.DownloadErro;
                }));
            }
        }
        /// <summary>
        /// Runs from the Completed event and also from InitDownLoad with a null argument, which is
        /// never read. Progress is set to 100 synchronously on the dispatcher before extraction
        /// begins.
        /// </summary>
        void downloader_Completed(INetTask obj)
        {
            Task.Factory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Progress = 100.0;
                }));
                return UnZip(this.zipSavePath, this.unZipPath);
            }).ContinueWith((ee) =>
            {
                // A false result and a faulted task both re-run InitDownLoad. Once UnZip has moved
                // the zip away, that finds no zip and sets up a new download before the error
                // state is shown.
                if (ee.Exception == null)
                {
                    if (ee.Result)
                    {
                        onCompleteNotifitUI();
                    }
                    else
                    {
                        InitDownLoad();
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            UpdateState = UpdateStateEnum.DownloadErro;
                        }));
                    }

                }
                else
                {
                    // 删除临时文件
                    InitDownLoad();
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        UpdateState = UpdateStateEnum.DownloadErro;
                    }));
                }
            });
        }
        /// <summary>
        /// 下载结束后,可用进入更新程序.
        /// </summary>
        private void onCompleteNotifitUI()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Progress = 100.0;
                UpdateState = UpdateStateEnum.ReadyInstall;
                if (DownComleted != null)
                {
                    DownComleted();
                }
            }));
        }
        /// <summary>
        /// 当前的下载进度值。
        /// </summary>
        double _Progress = 0;
        /// <summary>
        /// Also recomputes DownSize in megabytes: Progress 40 with TotalSize 5.0 gives 40 * 5.0 *
        /// 0.01 = 2.0.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                DownSize = Math.Round(_Progress * TotalSize * 0.01, 2);
                Notify("Progress");
            }
        }

        private double _TotalSize = 0;
        public double TotalSize
        {
            get { return _TotalSize; }
            set
            {
                _TotalSize = value;
                Notify("TotalSize");
            }
        }

        private double _DownSize = 0;
        public double DownSize
        {
            get { return _DownSize; }
            set
            {
                _DownSize = value;
                Notify("DownSize");
            }
        }
        /// <summary>
        /// Raises no change notification, so only the value set in the constructor reaches a
        /// binding.
        /// </summary>
        public string Version { get; set; }

        string _updateContent;
        public string UpdateContent
        {
            get { return _updateContent; }
            set { _updateContent = value; Notify("UpdateContent"); }
        }
        /// <summary>
        /// Cleared when an install begins and set again only when the updater is missing or a step
        /// throws.
        /// </summary>
        bool _btnIsEnable = true;
        /// <summary>
        /// 是否允许点击按钮。
        /// </summary>
        public bool BtnIsEnable
        {
            get { return _btnIsEnable; }
            set { _btnIsEnable = value; Notify("BtnIsEnable"); }
        }
        UpdateStateEnum _UpdateState = UpdateStateEnum.Default;
        /// <summary>
        /// Raises UpdateStateChanged instead of PropertyChanged, so listeners must use that event
        /// to follow state changes.
        /// </summary>
        public UpdateStateEnum UpdateState
        {
            get { return _UpdateState; }
            set { _UpdateState = value; if (UpdateStateChanged != null) { UpdateStateChanged(value); } } 
        }
        /// <summary>
        /// Virtual, so a subclass can replace the commands. It runs from the constructor before
        /// InitDownLoad. Cancelling a download needs OK in a prompt and then pauses through Stop;
        /// cancelling an install only hides the window.
        /// </summary>
        protected virtual void InitCommands()
        {
            this.CancelCommand = new DelegateCommand(() =>
            {
                Window.Close();
            });
            this.DownloadCommand = new DelegateCommand(this.ToDownload);
            this.CancelDownloadCommand = new DelegateCommand(() =>
            {
                if (MessageBox.Show("是否取消下载更新?", "提示信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Stop();
                }
            });
            this.InstallCommand = new DelegateCommand(() =>
            {
                InstallUpdate();
            });
            this.CancelInstallCommand = new DelegateCommand(() =>
            {
                Window.Hide();
            });
        }
        public DelegateCommand CancelCommand { get; protected set; }
        public DelegateCommand DownloadCommand { get; protected set; }
        public DelegateCommand CancelDownloadCommand { get; protected set; }
        public DelegateCommand InstallCommand { get; protected set; }
        public DelegateCommand CancelInstallCommand { get; protected set; }
        /// <summary>
        /// Null, or a true return, lets the install go on. A false return stops it and leaves
        /// BtnIsEnable false.
        /// </summary>
        public Func<bool> InstallEvent = null;

        /// <summary>
        /// Copies the updater from the application folder to the temp folder, starts that copy with
        /// GetArgs, then closes the window and shuts the application down.
        /// </summary>
        public void InstallUpdate()
        {
            BtnIsEnable = false;
            if (InstallEvent == null || (InstallEvent != null && InstallEvent()))
            {
                try
                {
                    var appPath = AppDomain.CurrentDomain.BaseDirectory;
                    var tempDir = Path.GetTempPath();
                    var updatePath = Path.Combine(appPath, "AnswerCardScanner.Update.exe");
                    if (File.Exists(updatePath))
                    {
                        // Running updaters are killed first, because a running temp copy would
                        // block the overwrite. If killing throws, the catch below logs it and
                        // enables the button again.
                        StopProcess("AnswerCardScanner.Update");
                        File.Copy(updatePath, Path.Combine(tempDir, "AnswerCardScanner.Update.exe"), true);
                        var updateProgram = Path.Combine(tempDir, "AnswerCardScanner.Update.exe");
                        var args = GetArgs();
                        Log.Info("更新参数:" + args);
                        var process = new ProcessStartInfo(updateProgram, args);
                        // When the Windows major version is below 6, the updater starts without
                        // the shell; otherwise the default shell start is used.
                        if (Environment.OSVersion.Version.Major < 6)
                        {

                            process.UseShellExecute = false;
                            process.CreateNoWindow = false;
                        }
                        Process.Start(process);
                        Window.Close();
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        BtnIsEnable = true;
                    }
                }
                catch (Exception exc)
                {
                    BtnIsEnable = true;
                    Log.Error(exc.Message);
                }
            }
        }
        /// <summary>
        /// Takes a process name without the .exe extension. The first failed kill is logged and
        /// rethrown, and any later matching processes stay running.
        /// </summary>
        public static void StopProcess(string processName)
        {
            try
            {
                foreach (Process myProc in Process.GetProcessesByName(processName))
                {
                    myProc.Kill();
                }
            }
            catch (Exception exc)
            {
                Log.Error("关闭覆盖程序失败", exc.Message);
                throw exc;
            }
        }
        public void Stop()
        {
            if (downloader != null)
            {
                downloader.Pause();
                UpdateState = UpdateStateEnum.Default;
            }
        }

        #region 文件操作
        /// <summary>
        /// 获取参数。
        /// </summary>
        /// <returns></returns>
        private String GetArgs()
        {
            // Command line order: quoted product name, quoted version code, quoted path of the
            // running executable, the two list file names joined by a colon, and the update text.
            // The list files are written to the temp folder but passed by name only.
            var arg0 = "\"" + NewVersion.softName + "\"";
            var arg1 = "\"" + NewVersion.versionCode + "\"";
            var arg2 = "\"" + Assembly.GetEntryAssembly().Location + "\"";
            var arg3 = Path.Combine(Path.GetTempPath(), "AnswerCardScannerAddFile.text");

            // The add list holds each extracted file's path relative to the update folder, one per
            // line, and replaces any earlier list.
            var list = GetFileInfoList(this.unZipPath);
            using (StreamWriter write = new StreamWriter(arg3, false))
            {
                foreach (var item in list)
                {
                    write.WriteLine(item);
                }
            }
            // 删除文件一律作为空处理
            using (StreamWriter write = new StreamWriter(Path.Combine(Path.GetTempPath(), "AnswerCardScannerDeleteFile.text"), false))
            {
            }
            // The delete list written just above is always empty.
            var arg4 = "AnswerCardScannerAddFile.text:AnswerCardScannerDeleteFile.text";
            // Spaces become '^' so the text goes as one unquoted argument: "fix scan" becomes
            // "fix^scan".
            var arg5 = NewVersion.updateContent.Replace(' ', '^');
            return arg0 + " " + arg1 + " " + arg2 + " " + arg4 + " " + arg5;

        }

        /// <summary>
        /// 递归缉查指定文件夹下的所有文件名。
        /// </summary>
        /// <param name="filePath">文件夹路径。</param>
        /// <returns></returns>
        public List<String> GetFileInfoList(string filePath)
        {
            var infos = Directory.GetFiles(filePath, "*.*", System.IO.SearchOption.AllDirectories);
            var result = new List<String>();
            foreach (var item in infos)
            {
                result.Add(item.Replace(filePath, "").TrimStart(@"/".ToCharArray()).TrimStart(@"\".ToCharArray()));
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 开始下载更新文件。
        /// </summary>
        public void ToDownload()
        {
            try
            {
                // With a task, progress resets and the task starts. Without one, Loaded runs; it
                // extracts a leftover zip when unZipOk is false and otherwise does nothing.
                if (this.downloader != null)
                {
                    Log.Info("准备下载:共{0}个文件1");
                    Progress = 0;
                    UpdateState = UpdateStateEnum.Downloading;
                    this.downloader.Start();
                }
                else
                {
                    Loaded();
                }
            }
            catch (Exception ex)
            {
                // An exception from starting is logged and the window is closed, both on the
                // dispatcher.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Log.Error(ex, "下载更新中遇到错误!");
                    Window.Close();
                }));
            }
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {

        }

        /// <summary>
        /// 开始解压缩。
        /// </summary>
        /// <param name="fileToUpZip">要解压的文件。</param>
        /// <param name="savePath">保存到的地方。</param>
        /// <param name="Password">密码。</param>
        /// <returns></returns>
        public bool UnZip(string fileToUpZip, string savePath, string Password = null)
        {

            // Declared before the try so both catch blocks can delete the moved zip. It is still
            // empty if the failure comes before the move, and then the original zip is left where
            // it was.
            string tempZip = "";
            try
            {
                // A missing zip returns false, which the callers treat as a failed extraction.
                if (!File.Exists(fileToUpZip))
                {
                    return false;
                }
                // The target is emptied and recreated so no files from an earlier package remain.
                if (Directory.Exists(savePath))
                {
                    // 为防止错误，删除原有文件
                    Directory.Delete(savePath, true);

                }
                Directory.CreateDirectory(savePath);
                var rootPath = Path.GetFullPath(savePath);
                if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !rootPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    rootPath += Path.DirectorySeparatorChar;
                }
                // 移动当前Zip到临时文件
                var tempName = Guid.NewGuid().ToString();
                // The zip is moved to a random name under download\Zip. After this the original
                // path is empty, so a later InitDownLoad sets up a fresh download. On success the
                // moved file stays, and its name goes into the marker.
                tempZip = AppDomain.CurrentDomain.BaseDirectory + Path.Combine(@"download\Zip", tempName + ".zip");
                File.Move(fileToUpZip, tempZip);
                ZipEntry theEntry = null;
                using (FileStream fs = new FileStream(tempZip, FileMode.Open))
                {
                    using (ZipInputStream zipStream = new ZipInputStream(fs))
                    {
                        if (!String.IsNullOrEmpty(Password))
                        {
                            zipStream.Password = Password;
                        }

                        while ((theEntry = zipStream.GetNextEntry()) != null)
                        {
                            if (theEntry.Name != string.Empty)
                            {
                                var fullName = Path.Combine(savePath, theEntry.Name);
                                if (!Path.GetFullPath(fullName).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new ZipException("Entry is outside the target directory: " + theEntry.Name);
                                }
                                // A name ending in a slash or backslash is a folder entry. Any
                                // other entry is a file, and its parent folders are created as
                                // needed.
                                if (fullName.EndsWith("/") || fullName.EndsWith("\\"))
                                {
                                    Directory.CreateDirectory(fullName);
                                }
                                else
                                {
                                    DirectoryInfo directory = Directory.GetParent(fullName);
                                    if (!directory.Exists)
                                    {
                                        directory.Create();
                                    }

                                    using (FileStream fileStream = new FileStream(fullName, FileMode.Create))
                                    {
                                        int size = 2048;
                                        byte[] data = new byte[size];
                                        // Copies the current entry in chunks of up to 2048 bytes
                                        // until Read returns 0 at the entry's end.
                                        while (true)
                                        {
                                            size = zipStream.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                fileStream.Write(data, 0, size);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                theEntry = null;
                // Written only after every entry succeeds: the random zip name on the first line
                // and the extracted file count on the second. InitDownLoad checks only that the
                // file exists.
                using (StreamWriter writer = new StreamWriter(unZipTxtPath, false))
                {
                    writer.WriteLine(tempName);
                    writer.WriteLine(GetFilesCount(new DirectoryInfo(savePath)));
                }
                GC.Collect();
                GC.Collect(1);
                GC.Collect(2);
                GC.WaitForPendingFinalizers();
                return true;
            }
            catch (ZipException)
            {
                // Archive errors, including a failed path check, are not logged. The moved zip is
                // deleted and false is returned.
                GC.Collect();
                GC.Collect(1);
                GC.Collect(2);
                GC.WaitForPendingFinalizers();
                try
                {
                    if (!string.IsNullOrEmpty(tempZip))
                    {
                        File.Delete(tempZip);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("增量升级删除压缩包失败" + exc.Message);
                }
                return false;
            }
            catch (Exception exc)
            {
                // Any other error is logged by its message and handled the same way; a failed
                // delete is itself only logged.
                GC.Collect();
                GC.Collect(1);
                GC.Collect(2);
                GC.WaitForPendingFinalizers();
                Log.Error(exc.Message);
                try
                {
                    if (!string.IsNullOrEmpty(tempZip))
                    {
                        File.Delete(tempZip);
                    }
                }
                catch (Exception exc2)
                {
                    Log.Error("增量升级删除压缩包失败" + exc2.Message);

                }
                return false;
            }
        }

        /// <summary>
        /// 获取文件夹下文件的个数
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        public int GetFilesCount(DirectoryInfo dirInfo)
        {

            // Counts files in all subfolders but not the folders themselves: 3 files at the top
            // plus 2 in one subfolder gives 5.
            int count = 0;

            count += dirInfo.GetFiles().Length;

            DirectoryInfo[] subDic = dirInfo.GetDirectories();
            foreach (DirectoryInfo temp in subDic)
            {
                count += GetFilesCount(temp);
            }

            return count;
        }
        public event Action<UpdateStateEnum> UpdateStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property name exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected void Notify(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
