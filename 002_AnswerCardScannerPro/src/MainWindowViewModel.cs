/*
 * Backs the main window of the scanning client. The constructor starts a background read of the
 * scanner name, registers a USB watcher and launches IntiData on a worker. IntiData runs the
 * startup chain in order: update check, local settings, terminal number, certification, local
 * database and pending uploads, scanner detection, an external setup program, the disk-space check
 * and the WebSocket server; it then clears IsLoading. IntiScanData, rerun on each USB event, sends
 * a scanner status to WebSocket clients and picks the current scanner. State is shared through
 * static App fields and ScannerManager.Instance, and the bound properties raise PropertyChanged.
 */
using AnswerCardScanner;
using AnswerCardScanner.Update.Download;
using AnswerCardScannerPro.Core.ViewModel;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Network;
using AnswerCardScannerPro.ScannerPro;
using AnswerCardScannerPro.Service;
using AnswerCardScannerPro.Utils;
using AnswerCardScannerUtils;
using AnswerCardScannerWebSocket;
using NTwain.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro
{


    public class MainWindowViewModel : ViewModel
    {

        /// <summary>
        /// 本地程序目录
        /// </summary>
        public string APPPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        private bool _IsShowSetting;
        public bool IsShowSetting
        {
            get { return _IsShowSetting; }
            set
            {
                _IsShowSetting = value;
                App.IsShowSetting = value;
                this.RaisePropertyChanged("IsShowSetting");
            }
        }

        /// <summary>
        /// True when the drive holding the data folder has less than 1 GB free (App.FreeDiskSpace
        /// &lt; 1). It is recomputed at startup and after each clear.
        /// </summary>
        private bool _NoSpace;

        public bool NoSpace
        {
            get { return this._NoSpace; }
            set
            {
                this._NoSpace = value;
                RaisePropertyChanged("NoSpace");
            }
        }
        /// <summary>
        /// True when the data folder uses more GB than the integer DataSpace app setting.
        /// </summary>
        private bool _NeedClear;

        public bool NeedClear
        {
            get { return this._NeedClear; }
            set
            {
                this._NeedClear = value;
                RaisePropertyChanged("NeedClear");
            }
        }
        private bool _HelpIsOpen;

        public bool HelpIsOpen
        {
            get { return _HelpIsOpen; }
            set
            {
                _HelpIsOpen = value;
                RaisePropertyChanged("HelpIsOpen");
            }
        }
        /// <summary>
        /// Text shown with the loading state. It starts with the version-check message because
        /// IntiData begins with the update check, and ClearClickCmd replaces it.
        /// </summary>
        private string _ShowText = "正在检测版本信息，请稍候";

        public string ShowText
        {
            get { return _ShowText; }
            set
            {
                _ShowText = value;
                RaisePropertyChanged("ShowText");
            }
        }
        private string _ScanName;
        /// <summary>
        /// 扫描名称
        /// </summary>
        public string ScanName
        {
            get { return _ScanName; }
            set
            {
                _ScanName = value;
                RaisePropertyChanged("ScanName");
            }
        }
        private string _PCnum;
        /// <summary>
        /// 终端编号
        /// </summary>
        public string PCnum
        {
            get { return _PCnum; }
            set
            {
                _PCnum = value;
                RaisePropertyChanged("PCnum");
            }
        }
        private string _StartScanTime;

        public string StartScanTime
        {
            get { return _StartScanTime; }
            set
            {
                _StartScanTime = value;
                RaisePropertyChanged("StartScanTime");
            }
        }
        private string _ScanTotalTime;

        public string ScanTotalTime
        {
            get { return _ScanTotalTime; }
            set
            {
                _ScanTotalTime = value;
                RaisePropertyChanged("ScanTotalTime");
            }
        }
        private bool _IsSingleScan;
        /// <summary>
        /// 单扫描
        /// </summary>
        public bool IsSingleScan
        {
            get { return _IsSingleScan; }
            set
            {
                _IsSingleScan = value;
                RaisePropertyChanged("IsSingleScan");
            }
        }
        private int _ScanCount;

        public int ScanCount
        {
            get { return _ScanCount; }
            set
            {
                _ScanCount = value;
                RaisePropertyChanged("ScanCount");
            }
        }
        private int _ScanSpeed;
        /// <summary>
        /// 扫描速度
        /// </summary>
        public int ScanSpeed
        {
            get { return _ScanSpeed; }
            set
            {
                _ScanSpeed = value;
                RaisePropertyChanged("ScanSpeed");
            }
        }

        private int _UploadSpeed;
        public int UploadSpeed
        {
            get { return _UploadSpeed; }
            set
            {
                _UploadSpeed = value;
                RaisePropertyChanged("UploadSpeed");
            }
        }
        private int _UploadCount;

        public int UploadCount
        {
            get { return _UploadCount; }
            set
            {
                _UploadCount = value;
                RaisePropertyChanged("UploadCount");
            }
        }


        private string _DataPath;

        public string DataPath
        {
            get { return _DataPath; }
            set
            {
                _DataPath = value;
                // Writing the path also stores it in App.MyLocalModel.LocalDataPath, so
                // App.MyLocalModel must already exist. IntiData assigns it before its first write
                // to this property.
                App.MyLocalModel.LocalDataPath = value;
                RaisePropertyChanged("DataPath");
            }
        }

        public ICommand ChangeClickCmd { get; set; }



        /// <summary>
        /// Clears the scans from the data folder. It refuses while App.ScanStuList still holds students
        /// or while the current scanner is open. The delete runs off the UI thread, and the disk
        /// figures are recomputed afterwards.
        /// </summary>
        public ICommand ClearClickCmd
        {
            get
            {
                // A new DelegateCommand is built on every read of the property.
                return new DelegateCommand(() =>
                {
                    try
                    {
                        if (App.ScanStuList.Count > 0)
                        {
                            Msg.ShowInfo("提示", "数据正在上传中不能清理！", null);
                            return;
                        }
                        if (ScannerManager.Instance.CurrentScanner != null)
                        {
                            if (ScannerManager.Instance.CurrentScanner.IsOpen)
                            {
                                Msg.ShowInfo("提示", "正在扫描中不能清理！", null);
                                return;
                            }
                        }
                        ShowText = "正在清理中，请稍候！";
                        IsLoading = true;
                        // The first delegate does the delete off the UI thread. The second
                        // receives ee, whose Error decides between the success message and the
                        // error message.
                        AsyncHelper.DoAsync(() =>
                        {
                            // Only the scan folders are removed: each scan writes under a folder
                            // named by its date, yyyy-MM-dd. The data folder and anything else in
                            // it stay.
                            foreach (var dayFolder in Directory.GetDirectories(this.DataPath))
                            {
                                DateTime day;
                                if (DateTime.TryParseExact(Path.GetFileName(dayFolder), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out day))
                                {
                                    Directory.Delete(dayFolder, true);
                                }
                            }
                        },
                        ee =>
                        {
                            // The disk figures are refreshed before the delete's outcome is
                            // checked, so a delete that failed partway still shows up in the new
                            // sizes.
                            IsLoading = false;
                            try
                            {
                                ClientHardDiskInfo clientScanInfo = DiskInformationUtils.GetClientHardDiskInfo(this.DataPath);

                                App.ScannerDataSize = clientScanInfo.ClientDataSpaceGB;
                                App.FreeDiskSpace = clientScanInfo.DiskFreeSpaceGB;
                                this.DiskFree = clientScanInfo.DiskFreeSpace;
                                this.UserdataSpace = clientScanInfo.ClientDataSpace;
                                // The threshold is 1 GB of free space on the drive of the data
                                // folder.
                                if (App.FreeDiskSpace < 1)
                                {
                                    this.NoSpace = true;
                                }
                                else { this.NoSpace = false; }

                                // DataSpace is parsed from appSettings as an integer GB limit. A
                                // missing or non-numeric value throws; the surrounding catch logs
                                // it, and NeedClear keeps its old value while NoSpace has already
                                // been updated.
                                if (clientScanInfo.ClientDataSpaceGB > Int32.Parse(ConfigurationManager.AppSettings["DataSpace"]))
                                {
                                    this.NeedClear = true;
                                }
                                else { this.NeedClear = false; }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "", "1");
                            }
                            if (ee.Error == null)
                            {
                                Msg.ShowInfo("提示", "删除成功！", null);
                            }
                            else
                            {
                                Log.Error(ee.Error, "", "1");
                                Msg.ShowError("错误", ee.Error.Message, null);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "", "1");
                    }

                });

            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    HelpIsOpen = !HelpIsOpen;
                });
            }
        }
        private bool _ScanError;

        public bool ScanError
        {
            get { return _ScanError; }
            set
            {
                _ScanError = value;
                RaisePropertyChanged("ScanError");
            }
        }
        private string _ScanUsbStatus;

        public string ScanUsbStatus
        {
            get { return _ScanUsbStatus; }
            set
            {
                _ScanUsbStatus = value;
                RaisePropertyChanged("ScanUsbStatus");
            }
        }
        public MainWindowViewModel()
        {

            this.ChangeClickCmd = new DelegateCommand(this.ChangeClickCmdExcute);
            // GetScanName runs on a background thread, so it neither holds up the constructor nor
            // keeps the process alive at exit.
            Thread thread = new Thread(LocalIntiData.GetScanName)
            {
                IsBackground = true
            };
            thread.Start();
            // The same handler is given for both watcher callbacks, so either USB event leads to a
            // TWAIN reinit and a fresh scanner detection.
            USBWatcher.GetInstance().AddUSBEventWatcher(this.USBEventHandler, this.USBEventHandler, new TimeSpan(0, 0, 1));

            // IntiData returns after queuing its work. IsLoading stays true until the worker's
            // completion callback resets it.
            IntiData();



        }

        private void ChangeClickCmdExcute()
        {
            try
            {
                FolderBrowserDialog fd = new FolderBrowserDialog();
                fd.Description = "请选择文件路径";
                // Cancelling the dialog leaves DataPath as it was.
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    DataPath = fd.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }
        /// <summary>
        /// USB处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Runs off the UI thread: the TWAIN session is reinitialized, a fixed two-second wait
            // follows, then IntiScanData runs. Errors are only logged.
            AsyncHelper.DoAsync(() =>
            {
                ScannerManager.Instance.InitTwainSession();
                System.Threading.Thread.Sleep(2000);
                IntiScanData();
            },
            ee =>
            {
                if (ee.Error != null)
                {
                    Log.Error(ee.Error, "", "1");
                }
            });
        }
        private void IntiDB()
        {
            try
            {
                DatabaseManager.InitLocalDB();
                Core.DAL.TXOssUploadInfoDal txdal = new Core.DAL.TXOssUploadInfoDal();
                var txlist = txdal.GetList();
                // Each run replaces App.ScanStuList with an empty list and App.User with a new
                // User. ClearClickCmd reads App.ScanStuList, so this must run before a clear is
                // allowed.
                App.ScanStuList = new List<Student>();
                App.User = new User();
                // When the upload table holds records, the organization id comes from the first
                // record, and all records are passed to App.ReStartUploadFile.
                if (txlist != null && txlist.Count > 0)
                {
                    App.User.OrgaId = txlist.FirstOrDefault().OrgaId;
                    App.ReStartUploadFile(txlist);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }

        private bool CheckUpdate()
        {
            // Returns true only when UpdateService.GetNewVersion returns a value. Any exception is
            // logged and counts as no update.
            bool isAutoDownloadUpdatePackage = false;
            try
            {
                //清理下载包
                UpdateService.CleanVersion();
                //是否是可自动下载的版本（检查本地包和配置文件比较）
                if (UpdateService.GetNewVersion() != null)
                {
                    isAutoDownloadUpdatePackage = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
            return isAutoDownloadUpdatePackage;
        }

        private void Update()
        {

            if (this.CheckUpdate())
            {
                // The prompt is queued to the UI dispatcher with BeginInvoke, so the startup
                // worker continues without waiting for the user's answer.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckUpdate checkUpdate = new CheckUpdate();
                    checkUpdate.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    bool? b = checkUpdate.ShowDialog();
                    if (b.Value)
                    {
                        //打开新客户端
                        UpdateService.CheckAndShowUpdateWindow();
                    }
                }));
            }
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void IntiData()
        {
            IsLoading = true;
            // Written by the worker delegate and read by the completion delegate, which reports a
            // failed server start when it is false.
            bool isScanServices = false;
            AsyncHelper.DoAsync(() =>
            {
                // 检查更新
                Update();
                //检查本地数据
                App.MyLocalModel = LocalIntiData.IntiPCData();

                // A stored path that is empty or no longer exists falls back to a Scan folder
                // under the program directory.
                if (string.IsNullOrEmpty(App.MyLocalModel.LocalDataPath) || !Directory.Exists(App.MyLocalModel.LocalDataPath))
                {
                    this.DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scan");
                }
                else
                {
                    this.DataPath = App.MyLocalModel.LocalDataPath;
                }

                if (!String.IsNullOrEmpty(App.MyLocalModel.PcNum))
                {
                    this.PCnum = App.MyLocalModel.PcNum;
                    if (!string.IsNullOrEmpty(App.MyLocalModel.StartScan))
                    {
                        // The saved start is shown only when it lies after today's midnight, that
                        // is, the scan started today. A start at 08:30 today shows "08:30", while
                        // a start from an earlier day, or a null parse result, is cleared from
                        // App.MyLocalModel.
                        var startscan = App.MyLocalModel.StartScan.ToDateTime();
                        if (startscan > Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd")))
                        {
                            this.StartScanTime = startscan.Value.ToString("HH:mm");
                            if (!string.IsNullOrEmpty(App.MyLocalModel.ScanTotalTime))
                            {

                                // Total time and count are restored only together with a same-day
                                // start, and a saved total time requires a saved ScanCount, since
                                // .Value is read.
                                this.ScanTotalTime = App.MyLocalModel.ScanTotalTime.ToTimeSpan().Value.GetScanTotalTime();
                                this.ScanCount = App.MyLocalModel.ScanCount.Value;
                            }
                        }
                        else { App.MyLocalModel.StartScan = null; }
                    }
                }
                else
                {
                    // Without a stored terminal number, QuanonexServices.ManagePcNum is called and
                    // the number is then read back from App.MyLocalModel.
                    QuanonexServices.ManagePcNum();                    
                    this.PCnum = App.MyLocalModel.PcNum;
                }

                QuanonexServices.GetcertificationInfo();
                IntiDB();

                // IntiScanData reads App.FreeDiskSpace and App.ScannerDataSize, which the disk
                // check further down sets. Moving that check changes which figures this first
                // status message uses.
                IntiScanData();

                // 配置路径   
                try
                {
                    // The setup program runs hidden, with the drive root of the program directory
                    // as its working directory. WaitForExit blocks the worker, so the disk check
                    // and the WebSocket server wait until it ends. A missing executable is logged
                    // and startup continues.
                    string rootPath = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                    Process setupProcess = new Process();
                    setupProcess.StartInfo.WorkingDirectory = rootPath;
                    setupProcess.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"AnswerCardSetup.exe";
                    setupProcess.StartInfo.Arguments = "127.0.0.1  scan.answercard.example";
                    setupProcess.StartInfo.CreateNoWindow = true;
                    setupProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    setupProcess.Start();
                    setupProcess.WaitForExit();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                }



                try
                {
                    ClientHardDiskInfo clientScanInfo = DiskInformationUtils.GetClientHardDiskInfo(this.DataPath);

                    App.ScannerDataSize = clientScanInfo.ClientDataSpaceGB;
                    App.FreeDiskSpace = clientScanInfo.DiskFreeSpaceGB;
                    this.DiskFree = clientScanInfo.DiskFreeSpace;
                    this.UserdataSpace = clientScanInfo.ClientDataSpace;
                    if (App.FreeDiskSpace < 1)
                    {
                        this.NoSpace = true;
                        // Warnings are queued to the UI dispatcher because this code runs on the
                        // worker thread.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Msg.ShowWarning("温馨提示", "磁盘剩余空间不足1G，请更改目录或清理磁盘！", System.Windows.Application.Current.MainWindow, "我知道了");
                        }));
                    }
                    else { this.NoSpace = false; }
                    if (clientScanInfo.ClientDataSpaceGB > Int32.Parse(ConfigurationManager.AppSettings["DataSpace"]))
                    {
                        this.NeedClear = true;
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Msg.ShowWarning("温馨提示", "扫描数据大于30G，请及时清理！", System.Windows.Application.Current.MainWindow, "我知道了");
                        }));

                    }
                    else { this.NeedClear = false; }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                }

                try
                {
                    string virtualDirectory = ConfigurationUtils.GetConfig(ConfigurationName.virtualDirectory);
                    // portpool is split on commas without trimming: "8181,8182" becomes two
                    // entries, while "8181, 8182" keeps a leading space on the second.
                    string[] ports = ConfigurationUtils.GetConfig(ConfigurationName.portpool).Split(',');
                    List<RequestServlateInterface> requestServlates = new List<RequestServlateInterface>() {
                            new RequestHandles.StartScannerHandle(),
                            new RequestHandles.ScannerStatusHandle(),
                            new RequestHandles.SendOrgHandle(),
                            new RequestHandles.SaveFirstCheckDataHandle(),
                            new RequestHandles.AuthenticationHandle(),
                            new RequestHandles.CheckHeartbeatHandle(),
                            new RequestHandles.GetPcNumHandle()
                        };
                    // Both a false return and any exception leave isScanServices false, which
                    // makes the completion callback show the service-start error.
                    isScanServices = WebSocketServerFactory.GetInstances().StartWebSocketServer(virtualDirectory, new List<string>(ports), requestServlates);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                    isScanServices = false;
                }
            }, ee =>
             {
                 IsLoading = false;
                 if (!isScanServices)
                 {
                     Msg.ShowError("提示", "尝试启动服务失败! 请联系管理员进行处理!", null);
                 }
             });
        }
        private void IntiScanData()
        {
            ObservableCollection<PnPEntityInfo> UsbScan = Utils.Utils.GetPnPEntityInfos();
            ReturnResult retObject = new ReturnResult();
            // The status code is chosen in this order: no USB scanner device gives
            // ScannerNotConnect; otherwise free space under 1 GB gives ScannerDiskFull; otherwise
            // data over the DataSpace limit gives ScannerDataSpaceMax; otherwise
            // ScannerConnectSuccess. When both limits are exceeded, disk-full wins.
            if (UsbScan != null && UsbScan.Count > 0)
            {
                if (App.FreeDiskSpace < 1)
                {
                    retObject.errorCode = ((int)HttpState.ScannerDiskFull).ToString();
                    retObject.message = "磁盘空间不足!";
                }
                else if (App.ScannerDataSize > Int32.Parse(ConfigurationManager.AppSettings["DataSpace"]))
                {
                    retObject.errorCode = ((int)HttpState.ScannerDataSpaceMax).ToString();
                    retObject.message = "扫描数据太大请及时清理!";
                }
                else
                {
                    retObject.errorCode = ((int)HttpState.ScannerConnectSuccess).ToString();
                    retObject.message = "扫描仪重新连接!";
                }
            }
            else
            {
                retObject.errorCode = ((int)HttpState.ScannerNotConnect).ToString();
                retObject.message = "扫描仪未连接!";
            }
            // The status is handed to eachMessage with actionId "999" before any scanner is
            // selected, so it goes out even when the selection below finds no scanner.
            retObject.actionId = "999";
            WebSocketServerFactory.GetInstances().eachMessage(retObject);
            if (UsbScan == null || UsbScan.Count == 0)
            {
                this.ScanUsbStatus = "扫描仪连接异常，请检查扫描仪设备及驱动";
                this.ScanName = "--";
                IsSingleScan = true;
                ScanError = true;
                return;
            }
            else
            {
                ScannerList = ScannerManager.Instance.GetScanners();
                if (ScannerList.Count > 0)
                {
                    // Single-scanner mode needs exactly one USB device and exactly one TWAIN
                    // scanner whose manufacturer matches it, ignoring case. A device from "abc"
                    // with scanners from "ABC" and "XYZ" selects the "ABC" one. Two USB devices,
                    // or two matching scanners, go to the name-based choice below.
                    if (UsbScan.Count == 1 && ScannerList.Count(x => x.Manufacturer.ToLower() == UsbScan[0].Manufacturer.ToLower()) == 1)
                    {
                        ScannerPro.Scanner cscanner = ScannerList.FirstOrDefault(x => x.Manufacturer.ToLower() == UsbScan[0].Manufacturer.ToLower()) ?? ScannerList.FirstOrDefault();
                        // The CurrentScanner setter also copies the scanner to App.ScanName and
                        // ScannerManager.Instance.CurrentScanner.
                        ScannerManager.Instance.CurrentScanner = CurrentScanner = cscanner;
                        App.ScanName = CurrentScanner.Name;
                        this.ScanName = CurrentScanner.Name;
                        IsSingleScan = true;
                        this.ScanUsbStatus = "扫描仪已就位，请前往浏览器扫描答卷";
                        ScanError = false;
                        return;
                    }
                    // The scanner named by App.ScanName is reselected, so the earlier choice holds
                    // across reruns after USB events. If no name matches, the first scanner is
                    // used.
                    ScannerPro.Scanner cscanner2 = ScannerList.FirstOrDefault(x => x.Name == App.ScanName) ?? ScannerList.FirstOrDefault();
                    ScannerManager.Instance.CurrentScanner = CurrentScanner = cscanner2;
                    this.ScanName = CurrentScanner.Name;
                    this.ScanUsbStatus = "扫描仪已就位，请前往浏览器扫描答卷";
                    ScanError = false;
                    IsSingleScan = false;
                    return;
                }
                else
                {
                    // Devices were seen but TWAIN reports no scanner, so this is the same error
                    // state as having no USB device.
                    this.ScanUsbStatus = "扫描仪连接异常，请检查扫描仪设备及驱动";
                    this.ScanName = "--";
                    IsSingleScan = true;
                    ScanError = true;
                    return;
                }
            }
        }


        #region 属性

        /// <summary>
        /// Starts as an empty list, so bindings see a list before detection runs.
        /// </summary>
        private List<ScannerPro.Scanner> scannerList = new List<ScannerPro.Scanner>();

        public List<ScannerPro.Scanner> ScannerList
        {
            get { return scannerList; }
            set
            {
                this.scannerList = value;
                this.RaisePropertyChanged("ScannerList");
            }
        }
        /// <summary>
        /// Set while the startup work or a clear is running; each of their completion callbacks
        /// resets it.
        /// </summary>
        private bool _IsLoading;

        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private ScannerPro.Scanner currentScanner;

        public ScannerPro.Scanner CurrentScanner
        {
            get { return currentScanner; }
            set
            {
                currentScanner = value;
                // A null value changes only this property; App.ScanName and ScannerManager keep
                // the previous scanner.
                if (currentScanner != null)
                {
                    App.ScanName = currentScanner.Name;
                    ScannerManager.Instance.CurrentScanner = currentScanner;
                }
                this.RaisePropertyChanged("CurrentScanner");
            }
        }

        #endregion
        /// <summary>
        /// Text forms of the drive's free space and the data folder's size from ClientHardDiskInfo,
        /// refreshed at startup and after each clear.
        /// </summary>
        private string _DiskFree;

        public string DiskFree
        {
            get { return this._DiskFree; }
            set
            {
                this._DiskFree = value;
                RaisePropertyChanged("DiskFree");
            }
        }
        private string _UserdataSpace;

        public string UserdataSpace
        {
            get { return this._UserdataSpace; }
            set
            {
                this._UserdataSpace = value;
                RaisePropertyChanged("UserdataSpace");
            }
        }
    }
}
