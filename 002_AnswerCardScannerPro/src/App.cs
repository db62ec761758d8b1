/*
 * Runs a single-instance WPF answer-card scanning app that uploads each scanned or imported
 * student's page images to object storage and then reports finished students to the server. Images
 * come from the TWAIN scanner (StartScan) or from a chosen folder (StartLocal, StartImage) and
 * become Student entries in the shared ScanStuList. GetScanImage queues one uploader per page,
 * either on one of five UploadThread queues or on the thread pool. UploadPicCompletedExecute
 * completes a student once every page has a PicPath: it calls QuanonexServices.SaveUploadComlete,
 * clears the stored upload rows and removes the student from ScanStuList. ReStartUploadFile,
 * ReStartAllupload and a 60-second timer rebuild students from stored rows and queue or report
 * them again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using AnswerCardScanner.Update.Download;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Network.TXOSS;
using AnswerCardScannerPro.Service;
using AnswerCardScannerPro.Utils;
using AnswerCardScannerUtils;
using NTwain.Data;
using Quanevel.Common.Utility.Logger;
using System.Threading;
using System.Net.Http;
using System.Windows.Threading;
using AnswerCardScannerPro.Core.DAL;
using AnswerCardScannerWebSocket;
using System.IO;
using AnswerCardScannerPro.ScannerPro;
using System.Net.Security;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application,IUpdateApp
    {
        /// <summary>
        /// Read once, when the class is first used; ConfigurationManager yields null when the
        /// appSettings key is absent.
        /// </summary>
        public static string FromLocal = ConfigurationManager.AppSettings["FromLocal"];
        private static User _user;

        /// <summary>
        /// Assigns only when the new value differs from the current one, and neither access takes a
        /// lock. Scanning, importing and restarting read User.ScanModelInfo, User.OssInfoModel and
        /// the exam and subject ids from it, so it has to be set before any of them start.
        /// </summary>
        public static User User {
            get { return _user; }
            set { if (_user != value) { _user = value; } }
        }

        private UpdateCfg _UpdateCfg;
        public static string CompuNum;
        public static string EndPoint;
        public static string AccessKeyId;
        public static string AccessKeySecret;
        public static string BucketName;
        public static double ScannerDataSize;
        public static double FreeDiskSpace;
        public static LocalModel MyLocalModel;
        public static string ScanName;
        public static string PackageId;
        /// <summary>
        /// Students whose pages are being uploaded or are waiting to be reported. ChangeScanStuList
        /// replaces the list instead of editing it, so code holding the old reference sees a stable
        /// list. UI-thread code also removes null entries from the current list in place before it
        /// sums pending pages.
        /// </summary>
        public static List<Student> ScanStuList;
        /// <summary>
        /// Serialises only the copy-and-swap in ChangeScanStuList; plain reads of ScanStuList take
        /// no lock.
        /// </summary>
        private static readonly object ScanStuListLock = new object();
        public static DateTime BeginScan;
        /// <summary>
        /// Next ScanOrder for imported students. It starts at 1, StartLocal resets it, and it rises
        /// by one for each Student that StartImage builds, so the first imported student gets "1".
        /// </summary>
        public static int StudentIndex = 1;
        /// <summary>
        /// One HttpClient shared by the whole process, with a 20-second timeout on each request.
        /// </summary>
        public static HttpClient HttpClient { get; } = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) };
        /// <summary>
        /// Built on first read from the versionType and GetCheckNewUrl appSettings and reused
        /// afterwards; the update service reaches it through the registration made in App_Startup.
        /// </summary>
        public UpdateCfg UpdateCfg
        {
            get
            {
                if (_UpdateCfg == null)
                {
                    _UpdateCfg = new UpdateCfg()
                    {
                        SoftType = ConfigurationManager.AppSettings["versionType"],
                        NewVersionUrl = ConfigurationManager.AppSettings["GetCheckNewUrl"]
                    };
                }
                return _UpdateCfg;
            }
        }
        /// <summary>
        /// Named mutex that stops a second copy of the program from running; the static field keeps
        /// it reachable for the life of the process.
        /// </summary>
        private static Mutex mutex;

        public string UserId
        {
            get
            {
                return string.Empty;
            }
        }

        string IUpdateApp.PlatformCode
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Kept as a field so the Tick handler can stop the timer while a report pass runs and
        /// start it again afterwards.
        /// </summary>
        DispatcherTimer dtimer;


        /// <summary>
        /// Part size, in bytes, for AliOSS uploads. A missing or non-numeric AliOssPartialSize
        /// setting falls back to 5242880, which is 5 × 1024 × 1024. Any numeric value, including
        /// zero or a negative number, is returned as written.
        /// </summary>
        public static int AliOssPartialSize
        {
            get
            {
                var config = ConfigurationManager.AppSettings["AliOssPartialSize"];
                int size = 5242880;
                int pSize = 0;
                if (!int.TryParse(config, out pSize))
                {
                    pSize = size;
                }
                return pSize;
            }
        }

        public static IntPtr MainWindowIntPtr { get; set; }
        /// <summary>
        /// Five upload queues, created in App_Startup. Most callers pick one by UploadingCount % 5:
        /// 1 gives UploadThread1 through 4 giving UploadThread4, and 0 gives UploadThread5.
        /// NetError picks by scanOrder % 5 instead.
        /// </summary>
        public static UploadThread UploadThread1 { get; set; }
        public static UploadThread UploadThread2 { get; set; }
        public static UploadThread UploadThread3 { get; set; }
        public static UploadThread UploadThread4 { get; set; }
        public static UploadThread UploadThread5 { get; set; }
        /// <summary>
        /// When true, StartScan enables the scanner with its own settings UI; otherwise the scanner
        /// runs with no UI.
        /// </summary>
        public static bool IsShowSetting = false;
        public App()
        {
            // Work waits for the Startup event, so the application object and
            // Application.Current.Dispatcher exist when App_Startup runs.
            Startup += App_Startup;
        }

        /// <summary>
        /// Installed in App_Startup as the process-wide ServicePointManager callback: a server
        /// certificate is accepted only when the SSL policy check reports no errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            // Set before any request is made, because the protocol list applies to connections
            // opened afterwards; TLS 1.0, 1.1 and 1.2 are allowed.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

            bool aIsOnlyRun;
            // The first instance creates the mutex already owned, so its WaitOne(0) below succeeds
            // at once. A later instance finds the mutex held by another process: WaitOne(0)
            // returns false without waiting, and that instance calls ProcessHelper.CheckRuning and
            // exits with code 1.
            mutex = new Mutex(true, "AnswerCardScannerPro.exe", out aIsOnlyRun);   //互斥体的初始设置
            if (!mutex.WaitOne(0, false)) //检查互斥体
            {
                ProcessHelper.CheckRuning();
                Environment.Exit(1);
            }
            else
            {
                // Configuration is initialised before anything below reads settings or starts
                // work.
                ConfigurationUtils.InitConfiguration();
                // The timer belongs to the UI dispatcher, so the Tick handler itself runs on the
                // UI thread; that handler moves the slow part onto a worker.
                dtimer = new DispatcherTimer(DispatcherPriority.Render, Application.Current.Dispatcher);
                // Every 60 s the tick reports saved students to the server on a worker thread, so
                // the window does not wait on the server; the timer counts again once that ends.
                dtimer.Tick += (s, ev) =>
                {
                    dtimer.Stop();
                    AsyncHelper.DoAsync(() => dtimer_Tick(s, ev), done => dtimer.Start());
                };
                dtimer.Interval = TimeSpan.FromSeconds(60);
                dtimer.Start();
                // The upload queues are created before the main window is shown because scanning,
                // importing and restarting all enqueue onto UploadThread1 to UploadThread5, and
                // each would fail on a null queue.
                UpdateService.RegisterApp(this);
                UploadThread1 = new UploadThread();
                UploadThread2 = new UploadThread();
                UploadThread3 = new UploadThread();
                UploadThread4 = new UploadThread();
                UploadThread5 = new UploadThread();
                var mainWindow = new MainWindow();
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();
            }
        }

        /// <summary>
        /// Changes a copy of ScanStuList that then replaces it, one change at a time, so the upload
        /// threads and the UI thread never read the list while it is being changed.
        /// </summary>
        public static void ChangeScanStuList(Action<List<Student>> change)
        {
            lock (ScanStuListLock)
            {
                // ScanStuList must be non-null here, since the List copy constructor throws
                // ArgumentNullException on null. If change throws, ScanStuList keeps its old list,
                // because the swap line is never reached.
                var students = new List<Student>(ScanStuList);
                change(students);
                ScanStuList = students;
            }
        }

        /// <summary>
        /// Rebuilds students from stored OssUploadInfo rows grouped by StudentKey and puts each one
        /// back into ScanStuList. Student fields come from the first row of the group, and each row
        /// becomes one page. Rows with Status 0 get an empty PicPath, which counts them as pending
        /// in UploadCount, and they are queued again through TXOssUploader. At the end the method
        /// queues a UI refresh of the pending page total.
        /// </summary>
        public static void ReStartUploadFile(List<OssUploadInfo> list)
        {
            try
            {
                // Each group holds every row of one student and always contains at least one row,
                // so FirstOrDefault returns the group's first row.
                foreach (var item in list.GroupBy(x => { return x.StudentKey; }))
                {
                    OssUploadInfo first = item.FirstOrDefault();
                    Student model = new Student()
                    {
                        UserId = first.UserId,
                        StudentKey = first.StudentKey,
                        MachineNo = first.machineNo,
                        BatchNo = first.batchNo,
                        SubjectId = first.SubjectId,
                        SubjectNumId = first.SubjectNumId.ToString(),
                        ExamId = first.ExamId,
                        ExamNumId = first.ExamNumId.ToString(),
                        ScanOrder = first.scanOrder.ToString(),
                        RecogParam = first.recogParam,
                        OrgaId = first.OrgaId,
                        OssInfoModel = new OssInfo() { AccessKey = first.AccessKeyId, Bucket = first.BucketName, Secret = first.AccessKeySecret, EndPoint = first.EndPoint },
                    };
                    List<PaperStu> PageList = new List<PaperStu>();
                    var rows = item.ToList();
                    bool HasPendingUpload = false;
                    int SuccessCount = 0;
                    foreach (var i in rows)
                    {
                        PaperStu pptemp = new PaperStu()
                        {
                            Page = i.page,
                            PicLocalPath = i.LocalFile,
                            PicName = i.picName,
                            PicPath = i.RemoteFile,
                        };
                        // Status 0 counts as not uploaded, so RemoteFile is kept out of PicPath
                        // and the page stays pending until its uploader completes.
                        if (i.Status == 0)
                        {
                            pptemp.PicPath = "";
                            HasPendingUpload = true;
                        }
                        else if (i.Status == 1)
                        {
                            SuccessCount++;
                        }
                        PageList.Add(pptemp);
                    }
                    model.PageList = PageList;
                    // The student joins ScanStuList before its uploaders are queued, because
                    // UploadPicCompletedExecute completes only a student that ScanStuList
                    // contains.
                    ChangeScanStuList(l => l.Add(model));
                    // HasPendingUpload is set when any row has Status 0. Only those rows are
                    // queued again, and each keeps its LocalTaskId so the existing record is
                    // reused.
                    if (HasPendingUpload)
                    {
                        foreach (var temp in rows)
                        {
                            if (temp.Status == 0)
                            {
                                TXOssUploader txOssUploader = new TXOssUploader(temp.LocalFile, model.OssInfoModel, temp.RemoteFile, 0, temp.picName, temp.page, model);
                                txOssUploader.UploadInfo.LocalTaskId = temp.LocalTaskId;
                                txOssUploader.OnUploadCompleted = UploadPicCompletedExecute;
                                // The queue comes from the current UploadingCount modulo 5. A
                                // count of 7 gives 2 and UploadThread2; a count of 10 gives 0 and
                                // UploadThread5.
                                if (UploadManager.Instance.UploadingCount % 5 == 1)
                                {
                                    UploadThread1.EnqueueTask(txOssUploader);
                                }
                                else if (UploadManager.Instance.UploadingCount % 5 == 2)
                                {
                                    UploadThread2.EnqueueTask(txOssUploader);
                                }
                                else if (UploadManager.Instance.UploadingCount % 5 == 3)
                                {
                                    UploadThread3.EnqueueTask(txOssUploader);
                                }
                                else if (UploadManager.Instance.UploadingCount % 5 == 4)
                                {
                                    UploadThread4.EnqueueTask(txOssUploader);
                                }
                                else if (UploadManager.Instance.UploadingCount % 5 == 0)
                                {
                                    UploadThread5.EnqueueTask(txOssUploader);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only when every row of the student is Status 1 is the student marked
                        // status 2. Rows with any other status neither set HasPendingUpload nor
                        // count here, so such a student is left untouched.
                        if (SuccessCount == rows.Count)
                        {
                            var dal = new TXOssUploadInfoDal();
                            dal.UpdateStatusByStudentkey(first.StudentKey, 2);
                        }
                    }
                }
                // Queued, not awaited: the UI thread later drops null entries and sets UploadCount
                // to the number of pages, across all students, whose PicPath is empty. Two
                // students with pages ["", "x/S1_2.jpg"] and ["", ""] give 3.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            var dataSource = mainWindow.DataContext as MainWindowViewModel;
                            if (dataSource != null)
                            {
                                ScanStuList.RemoveAll(x => { return x == null; });
                                dataSource.UploadCount = ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath)));
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        Log.Error(e1);
                    }
                }));
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Runs on a worker thread every 60 seconds, started by the Tick lambda in App_Startup.
        /// Rows from GetList(true) are grouped by StudentKey, and each group becomes a Student
        /// whose pages carry RemoteFile as PicPath; that Student is reported with
        /// SaveUploadComlete. Only a successful report deletes the rows and removes the student
        /// from ScanStuList. An exception ends the pass, and groups not yet reached wait for the
        /// next tick.
        /// </summary>
        private void dtimer_Tick(object sender, EventArgs e)
        {
            try
            {
                TXOssUploadInfoDal dal = new TXOssUploadInfoDal();
                var list = dal.GetList(true);
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list.GroupBy(x => { return x.StudentKey; }))
                    {
                        OssUploadInfo first = item.FirstOrDefault();
                        Student model = new Student()
                        {
                            UserId = first.UserId,
                            MachineNo = first.machineNo,
                            BatchNo = first.batchNo,
                            SubjectId = first.SubjectId,
                            SubjectNumId = first.SubjectNumId.ToString(),
                            ExamId = first.ExamId,
                            ExamNumId = first.ExamNumId.ToString(),
                            ScanOrder = first.scanOrder.ToString(),
                            RecogParam = first.recogParam,
                            OrgaId = first.OrgaId,
                            StudentKey = first.StudentKey,
                            OssInfoModel = new OssInfo() { AccessKey = first.AccessKeyId, Bucket = first.BucketName, Secret = first.AccessKeySecret, EndPoint = first.EndPoint },
                        };
                        List<PaperStu> PageList = new List<PaperStu>();
                        foreach (var i in item.ToList())
                        {
                            PaperStu pptemp = new PaperStu()
                            {
                                Page = i.page,
                                PicLocalPath = i.LocalFile,
                                PicName = i.picName,
                                PicPath = i.RemoteFile,
                            };
                            PageList.Add(pptemp);
                        }
                        model.PageList = PageList;
                        // A false result leaves the stored rows in place, so the next tick reports
                        // this student again.
                        if (QuanonexServices.SaveUploadComlete(model))
                        {
                            var dal2 = new TXOssUploadInfoDal();
                            dal2.DeleteStudent(model.StudentKey);
                            ChangeScanStuList(l => l.RemoveAll(x => { return x.StudentKey == model.StudentKey; }));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Checks that the folder of the first listed file holds the expected S{n}_{side}.jpg
        /// names; the list supplies only that folder and the file count. A null or empty list, a
        /// missing file or any exception shows a prompt and returns false.
        /// </summary>
        private static bool VerifyData(List<string> list)
        {
            bool result = false;
            try
            {
                if (list == null || list.Count == 0)
                {
                    Msg.ShowPrompt("所选择文件夹里面没有文件");
                    return result;
                }

                var rootPath = Path.GetDirectoryName(list[0]);
                if (User.ScanModelInfo.ScanMode == 1)
                {
                    // One image per student: for 3 listed files it requires S1_1.jpg, S2_1.jpg and
                    // S3_1.jpg.
                    if (User.ScanModelInfo.PageCount == 1)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            var jpgname = "S" + (i + 1) + "_1.jpg";
                            if (!File.Exists(Path.Combine(rootPath, jpgname)))
                            {
                                Msg.ShowPrompt("文件夹缺少" + jpgname);
                                return result;
                            }
                        }
                    }
                    else
                    {
                        // Two images per student. Integer division halves the count, so 5 files
                        // give 2 students and require S1_1, S1_2, S2_1 and S2_2 .jpg; the odd
                        // fifth file is not checked.
                        var count = list.Count / 2;
                        for (int i = 0; i < count; i++)
                        {
                            var jpgname = "S" + (i + 1) + "_1.jpg";
                            if (!File.Exists(Path.Combine(rootPath, jpgname)))
                            {
                                Msg.ShowPrompt("文件夹缺少" + jpgname);
                                return result;
                            }
                            var jpgname2 = "S" + (i + 1) + "_2.jpg";
                            if (!File.Exists(Path.Combine(rootPath, jpgname2)))
                            {
                                Msg.ShowPrompt("文件夹缺少" + jpgname2);
                                return result;
                            }
                        }
                    }

                }
                else
                {
                    // Any ScanMode other than 1 is checked as two images per student, whatever
                    // PageCount is.
                    var count = list.Count / 2;
                    for (int i = 0; i < count; i++)
                    {
                        var jpgname = "S" + (i + 1) + "_1.jpg";
                        if (!File.Exists(Path.Combine(rootPath, jpgname)))
                        {
                            Msg.ShowPrompt("文件夹缺少" + jpgname);
                            return result;
                        }
                        var jpgname2 = "S" + (i + 1) + "_2.jpg";
                        if (!File.Exists(Path.Combine(rootPath, jpgname2)))
                        {
                            Msg.ShowPrompt("文件夹缺少" + jpgname2);
                            return result;
                        }
                    }
                }
                return true;
            }
            catch (Exception e1)
            {
                Log.Error(e1);
                Msg.ShowPrompt("选择文件夹不符合命名要求");
            }
            return result;
        }

        /// <summary>
        /// Runs on a worker thread started from the folder dialog in StartLocal. Once VerifyData
        /// passes, it copies every file of the chosen folder into the PaperScanImagePath that
        /// StartLocal has just created. It then builds one Student per image or per image pair,
        /// grouped as in VerifyData, and hands each to GetScanImage for upload. Page paths point at
        /// the copies, not at the chosen folder.
        /// </summary>
        private static void StartImage(List<string> choosescannerVm)
        {
            var verified = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // VerifyData shows its prompts, so it runs on the UI thread, and the import waits
                // for its answer.
                verified = VerifyData(choosescannerVm);

            }));
            if (!verified)
            {
                return;
            }
            // Copies every file in the folder, not only the .jpg files that were counted;
            // File.Copy without overwrite throws if a name already exists in the target folder.
            foreach (var item in Directory.GetFiles(Path.GetDirectoryName(choosescannerVm[0])))
            {
                File.Copy(item, Path.Combine(ScannerManager.Instance.PaperScanImagePath, Path.GetFileName(item)));
            }

            var count = choosescannerVm.Count;
            if (User.ScanModelInfo.ScanMode == 1)
            {


                if (User.ScanModelInfo.PageCount == 1)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var jpgname = "S" + (i + 1) + "_1.jpg";
                        var savepath = Path.Combine(ScannerManager.Instance.PaperScanImagePath, jpgname);
                        // Fields come from the current User and MyLocalModel. PackageId, set by
                        // StartLocal, becomes the BatchNo, and StudentIndex gives the ScanOrder.
                        // PicPath is left unset, which marks the page as pending.
                        Student student = new Student()
                        {
                            BatchNo = PackageId,
                            StudentKey = Guid.NewGuid().ToString(),
                            ScanOrder = StudentIndex.ToString(),
                            OrgaId = User.OrgaId,
                            ExamId = User.ExamId,
                            ExamNumId = User.ExamNumId,
                            SubjectNumId = User.SubjectNumId,
                            SubjectId = User.SubjectId,
                            MachineNo = MyLocalModel.PcNum,
                            OssInfoModel = User.OssInfoModel,
                            UserId = User.Id
                        };
                        student.PageList = new List<PaperStu>();
                        student.PageList.Add(new PaperStu() { Page = 1, PicName = jpgname, PicLocalPath = savepath });
                        StudentIndex++;
                        // Added before GetScanImage queues the uploads, because
                        // UploadPicCompletedExecute completes only a student that is still in
                        // ScanStuList.
                        ChangeScanStuList(l => l.Add(student));
                        GetScanImage(student);

                    }
                }
                else
                {
                    var picount = count / 2;
                    for (int i = 0; i < picount; i++)
                    {
                        // jpgname holds the full local path of side 1 and jpgname2 its bare file
                        // name; savepath2 and jpgname3 are the same pair for side 2. Page 1 is
                        // therefore S{i+1}_1.jpg and page 2 is S{i+1}_2.jpg.
                        var jpgname = Path.Combine(ScannerManager.Instance.PaperScanImagePath, "S" + (i + 1) + "_1.jpg");
                        var jpgname2 = "S" + (i + 1) + "_1.jpg";
                        var savepath2 = Path.Combine(ScannerManager.Instance.PaperScanImagePath, "S" + (i + 1) + "_2.jpg");
                        var jpgname3 = "S" + (i + 1) + "_2.jpg";
                        Student student = new Student()
                        {
                            BatchNo = PackageId,
                            StudentKey = Guid.NewGuid().ToString(),
                            ScanOrder = StudentIndex.ToString(),
                            OrgaId = User.OrgaId,
                            ExamId = User.ExamId,
                            ExamNumId = User.ExamNumId,
                            SubjectNumId = User.SubjectNumId,
                            SubjectId = User.SubjectId,
                            MachineNo = MyLocalModel.PcNum,
                            OssInfoModel = User.OssInfoModel,
                            UserId = User.Id
                        };
                        student.PageList = new List<PaperStu>();
                        student.PageList.Add(new PaperStu() { Page = 1, PicName = jpgname2, PicLocalPath = jpgname });
                        student.PageList.Add(new PaperStu() { Page = 2, PicName = jpgname3, PicLocalPath = savepath2 });
                        StudentIndex++;
                        ChangeScanStuList(l => l.Add(student));
                        GetScanImage(student);

                    }
                }
            }
            else
            {
                // Same two-image grouping as the branch above, used for every ScanMode other than
                // 1.
                var picount = count / 2;
                for (int i = 0; i < picount; i++)
                {
                    var jpgname = Path.Combine(ScannerManager.Instance.PaperScanImagePath, "S" + (i + 1) + "_1.jpg");
                    var jpgname2 = "S" + (i + 1) + "_1.jpg";
                    var savepath2 = Path.Combine(ScannerManager.Instance.PaperScanImagePath, "S" + (i + 1) + "_2.jpg");
                    var jpgname3 = "S" + (i + 1) + "_2.jpg";
                    Student student = new Student()
                    {
                        BatchNo = PackageId,
                        StudentKey = Guid.NewGuid().ToString(),
                        ScanOrder = StudentIndex.ToString(),
                        OrgaId = User.OrgaId,
                        ExamId = User.ExamId,
                        ExamNumId = User.ExamNumId,
                        SubjectNumId = User.SubjectNumId,
                        SubjectId = User.SubjectId,
                        MachineNo = MyLocalModel.PcNum,
                        OssInfoModel = User.OssInfoModel,
                        UserId = User.Id
                    };
                    student.PageList = new List<PaperStu>();
                    student.PageList.Add(new PaperStu() { Page = 1, PicName = jpgname2, PicLocalPath = jpgname });
                    student.PageList.Add(new PaperStu() { Page = 2, PicName = jpgname3, PicLocalPath = savepath2 });
                    StudentIndex++;
                    ChangeScanStuList(l => l.Add(student));
                    GetScanImage(student);

                }
            }
        }

        /// <summary>
        /// Starts an import from a folder of images instead of the scanner. It resets StudentIndex,
        /// makes a new folder LocalDataPath/yyyy-MM-dd/{new GUID} for the copies, asks for a source
        /// folder on the UI thread and sets a fresh PackageId for the batch. The first scan or
        /// import also stamps MyLocalModel.StartScan.
        /// </summary>
        public static void StartLocal()
        {
            try
            {
                StudentIndex = 1;
                ScannerManager.Instance.PaperScanImagePath = Path.Combine(MyLocalModel.LocalDataPath, DateTime.Now.ToString("yyyy-MM-dd"), Guid.NewGuid().ToString());
                Directory.CreateDirectory(ScannerManager.Instance.PaperScanImagePath);
                ScannerManager.Instance.PageIndex = 1;

                List<string> ImageList = new List<string>();
                try
                {
                    // BeginInvoke queues the dialog and returns at once, so the code below does
                    // not wait for the user's choice; StartImage, which reads PackageId, runs only
                    // after a folder is chosen with OK. Cancelling leaves the new folder empty and
                    // does nothing else.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
                        folder.Description = "请选择文件路径";
                        if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            var folderName = folder.SelectedPath;
                            // Lists only .jpg files directly inside the chosen folder; subfolders
                            // are not searched.
                            ImageList = Directory.GetFiles(folderName, "*.jpg").ToList();
                            AsyncHelper.DoAsync(
                                       () =>
                                       {
                                           StartImage(ImageList);
                                       }, null);
                        }
                    }));
                }
                catch (Exception e1)
                {
                    Log.Error(e1);

                }
                PackageId = Guid.NewGuid().ToString();
                // Once stamped, StartScan stays set, so only the first scan or import records the
                // start time and shows it in the window as HH:mm.
                if (string.IsNullOrEmpty(MyLocalModel.StartScan))
                {
                    var datenow = DateTime.Now;
                    MyLocalModel.StartScan = datenow.ToJavaTimestamp();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            var dataSource = mainWindow.DataContext as MainWindowViewModel;
                            if (dataSource != null)
                            {
                                dataSource.StartScanTime = datenow.ToString("HH:mm");
                            }
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Opens the current scanner, applies the scan settings, prepares a new image folder and
        /// the callbacks, then enables scanning. Received images go to GetScanImage and the end of
        /// the run goes to OnScanCompleteExcute. Both handlers are assigned before Enable(true), so
        /// no image arrives without one. A failed Open shows a warning on the UI thread and
        /// returns.
        /// </summary>
        public static void StartScan()
        {
            try
            {
                if (ScannerManager.Instance.CurrentScanner.Open() == ReturnCode.Success)
                {
                    ScannerManager.Instance.CurrentScanner.ShowUI = NTwain.SourceEnableMode.NoUI;
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Msg.ShowWarning("提示", "扫描仪初始化失败！");
                    }));
                    return;
                }
                if (User.ScanModelInfo != null)
                {
                    // ScanMode 1 selects Duplex.OnePass and any other value TwoPass; Size 1
                    // selects A3 and any other value A4. Without ScanModelInfo the scanner uses
                    // TwoPass on A4.
                    ScannerManager.Instance.CurrentScanner.ScanMode = User.ScanModelInfo.ScanMode == 1 ? Duplex.OnePass : Duplex.TwoPass;
                    ScannerManager.Instance.CurrentScanner.SupportedPaperSize = User.ScanModelInfo.Size == 1 ? SupportedSize.A3 : SupportedSize.A4;
                }
                else
                {
                    ScannerManager.Instance.CurrentScanner.ScanMode = Duplex.TwoPass;
                    ScannerManager.Instance.CurrentScanner.SupportedPaperSize = SupportedSize.A4;
                }
                // Each scan run writes into its own new folder LocalDataPath/yyyy-MM-dd/{new
                // GUID}. The page, side and stream counters are reset so the run starts from the
                // first page.
                ScannerManager.Instance.PaperScanImagePath = Path.Combine(MyLocalModel.LocalDataPath, DateTime.Now.ToString("yyyy-MM-dd"), Guid.NewGuid().ToString());
                Directory.CreateDirectory(ScannerManager.Instance.PaperScanImagePath);
                ScannerManager.Instance.PageIndex = 1;
                ScannerManager.Instance.SideIndex = 1;
                ScannerManager.Instance.ImageStreamList.Clear();
                ScannerManager.Instance.CurrentScanner.SetXferMech(XferMech.Native);
                ScannerManager.Instance.CurrentScanner.OnReceivedImageFileForAnswerCard = GetScanImage;
                ScannerManager.Instance.CurrentScanner.ShowUI = IsShowSetting ? NTwain.SourceEnableMode.ShowUI : NTwain.SourceEnableMode.NoUI;
                ScannerManager.Instance.CurrentScanner.OnScanComplete = OnScanCompleteExcute;
                PackageId = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(MyLocalModel.StartScan))
                {
                    var datenow = DateTime.Now;
                    MyLocalModel.StartScan = datenow.ToJavaTimestamp();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            var dataSource = mainWindow.DataContext as MainWindowViewModel;
                            if (dataSource != null)
                            {
                                dataSource.StartScanTime = datenow.ToString("HH:mm");
                            }
                        }
                    }));
                }
                ScannerManager.Instance.CurrentScanner.Enable(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Adds the time since BeginScan to the running total in MyLocalModel.ScanTotalTime, which
        /// is kept as a tick count in a string. A stored "600000000" (60 s) plus a 30 s run gives
        /// "900000000". The totals are then shown in the window, and a ReturnResult with errorCode
        /// "300" and actionId "999" is sent through eachMessage on the WebSocket server instances.
        /// </summary>
        private static void OnScanCompleteExcute(Tuple<object, int> obj)
        {
            TimeSpan timeSpan = DateTime.Now - BeginScan;
            if (MyLocalModel != null && !string.IsNullOrEmpty(MyLocalModel.ScanTotalTime))
            {
                MyLocalModel.ScanTotalTime = (MyLocalModel.ScanTotalTime.ToTimeSpan() + timeSpan).Value.Ticks.ToString();
            }
            else
            {
                MyLocalModel.ScanTotalTime = timeSpan.Ticks.ToString();
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    var dataSource = mainWindow.DataContext as MainWindowViewModel;
                    if (dataSource != null)
                    {
                        dataSource.ScanTotalTime = Utils.Utils.GetScanTotalTime(MyLocalModel.ScanTotalTime.ToTimeSpan().Value);
                        if (MyLocalModel.ScanCount != null)
                            dataSource.ScanCount = MyLocalModel.ScanCount.Value;
                    }
                }

            }));
            ReturnResult result = new ReturnResult();
            result.errorCode = "300";
            result.message = "扫描完成!";
            result.actionId = "999";
            WebSocketServerFactory.GetInstances().eachMessage(result);
        }

        /// <summary>
        /// Queues unfinished uploads again. With netError set, it works from stored upload rows:
        /// TXOssUploadInfoDal when User.OssInfoModel.Platform is "6", and AliOssUploadInfoDal
        /// otherwise. Without netError, it works from the students already in ScanStuList: those
        /// with a pending page are queued again, and those whose pages all have a PicPath are
        /// reported.
        /// </summary>
        public static void ReStartAllupload(bool netError = false)
        {
            try
            {
                if (netError)
                {
                    if (User.OssInfoModel.Platform == "6") //tx
                    {
                        var dal = new TXOssUploadInfoDal();
                        var list = dal.GetList(true);
                        // The students rebuilt in this pass. The first row of each queues every
                        // page found beside its file.
                        var rebuilt = new List<string>();
                        if (list != null && list.Count > 0)
                        {
                            foreach (var item in list)
                            {
                                Student obj = ScanStuList.FirstOrDefault(x => { return x.StudentKey == item.StudentKey; });
                                bool NewStudent = false;
                                if (rebuilt.Contains(item.StudentKey))
                                {
                                    // Its page is already queued with the rest of the rebuilt
                                    // student, so only the old row goes, as the first one did.
                                    dal.DeleteOne(item.LocalTaskId);
                                    continue;
                                }
                                // The row's student is not in ScanStuList, so one is rebuilt from
                                // the row's file names and the current User. For LocalFile
                                // .../S12_1.jpg, ScanOrder is the text between the first character
                                // and the first '_', giving "12". For RemoteFile x/y/B7/S12_1.jpg,
                                // BatchNo is the last folder name, "B7".
                                if (obj == null)
                                {
                                    //说明是重启了,造一个student
                                    var PicName = Path.GetFileName(item.LocalFile);
                                    var ScanOrder = PicName.Substring(1, PicName.IndexOf('_') - 1);
                                    var BatchNo = item.RemoteFile.Substring(0, item.RemoteFile.LastIndexOf("/"));
                                    BatchNo = BatchNo.Substring(BatchNo.LastIndexOf("/") + 1);
                                    obj = new Student
                                    {
                                        BatchNo = BatchNo,
                                        StudentKey = item.StudentKey,
                                        ScanOrder = ScanOrder,
                                        ExamId = User.ExamId,
                                        OrgaId = User.OrgaId,
                                        ExamNumId = User.ExamNumId,
                                        SubjectNumId = User.SubjectNumId,
                                        SubjectId = User.SubjectId,
                                        MachineNo = MyLocalModel.PcNum,
                                        OssInfoModel = User.OssInfoModel,
                                        UserId = User.Id,
                                        RecogParam = User.RecogParam
                                    };
                                    obj.PageList = new List<PaperStu>();
                                    // Probes S{order}_1.jpg through S{order}_4.jpg beside the
                                    // row's file and stops at the first missing one. With S12_1
                                    // and S12_2 present and S12_3 absent, the student gets two
                                    // pages; at most four pages are found.
                                    for (int i = 1; i < 5; i++)
                                    {
                                        var jpgname = "S" + ScanOrder + "_" + i + ".jpg";
                                        var localfull = Path.Combine(Path.GetDirectoryName(item.LocalFile), jpgname);
                                        if (!File.Exists(localfull))
                                            break;
                                        obj.PageList.Add(new PaperStu() { Page = i, PicName = jpgname, PicLocalPath = localfull });
                                    }
                                    //删除文件系统重新add
                                    dal.DeleteOne(item.LocalTaskId);
                                    obj.BeginUpload = DateTime.Now;
                                    ChangeScanStuList(l => l.Add(obj));
                                    NewStudent = true;
                                    rebuilt.Add(item.StudentKey);
                                }
                                // Looked up again because ChangeScanStuList has swapped in a new
                                // list; the Student object found is the same one added above.
                                obj = ScanStuList.FirstOrDefault(y => { return y.StudentKey == item.StudentKey; });
                                // Nothing is queued for a row whose local file is gone. For a
                                // rebuilt student, every page found is queued at once. For a known
                                // student, the old row is deleted first and then only this row's
                                // page is queued.
                                if (File.Exists(item.LocalFile))
                                {
                                    obj.BeginUpload = DateTime.Now;
                                    if (NewStudent)
                                    {
                                        foreach (var tempitem in obj.PageList)
                                        {
                                            var temppicname = Path.GetFileName(tempitem.PicLocalPath);
                                            var filepath = User.ScanModelInfo.IsScanTemplate == 1 ? "modelSave" : "pictures";
                                            if (!string.IsNullOrEmpty(obj.OssInfoModel.FileRoot))
                                            {
                                                filepath = obj.OssInfoModel.FileRoot + "/" + filepath;
                                            }
                                            // Remote path is [FileRoot/]pictures (or modelSave
                                            // when IsScanTemplate is 1), then {ExamNumId or
                                            // ExamId}_{SubjectNumId or SubjectId}, then today's
                                            // {year}_{month}_{day} with no zero padding, then
                                            // BatchNo and the file name. The date is the day of
                                            // this call, not the day of the scan.
                                            // UploadPicCompletedExecute later branches on whether
                                            // the first page's PicPath contains "pictures".
                                            var TXOssSavePath = String.Format("{0}/{1}_{2}/{3}_{4}_{5}/{6}/{7}", filepath, obj.ExamNumId ?? obj.ExamId, obj.SubjectNumId ?? obj.SubjectId, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, obj.BatchNo, temppicname);
                                            TXOssUploader txOssUploader = new TXOssUploader(tempitem.PicLocalPath, obj.OssInfoModel, TXOssSavePath, 1, temppicname, tempitem.Page, obj);
                                            txOssUploader.OnUploadCompleted = UploadPicCompletedExecute;
                                            if (UploadManager.Instance.UploadingCount % 5 == 1)
                                            {
                                                UploadThread1.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 2)
                                            {
                                                UploadThread2.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 3)
                                            {
                                                UploadThread3.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 4)
                                            {
                                                UploadThread4.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 0)
                                            {
                                                UploadThread5.EnqueueTask(txOssUploader);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        var temppicname = Path.GetFileName(item.LocalFile);
                                        var filepath = User.ScanModelInfo.IsScanTemplate == 1 ? "modelSave" : "pictures";
                                        if (!string.IsNullOrEmpty(obj.OssInfoModel.FileRoot))
                                        {
                                            filepath = obj.OssInfoModel.FileRoot + "/" + filepath;
                                        }
                                        var TXOssSavePath = String.Format("{0}/{1}_{2}/{3}_{4}_{5}/{6}/{7}", filepath, obj.ExamNumId ?? obj.ExamId, obj.SubjectNumId ?? obj.SubjectId, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, obj.BatchNo, temppicname);
                                        var dal2 = new TXOssUploadInfoDal();
                                        dal2.DeleteOne(item.LocalTaskId);
                                        {
                                            TXOssUploader txOssUploader = new TXOssUploader(item.LocalFile, obj.OssInfoModel, TXOssSavePath, 1, temppicname, item.page, obj);
                                            txOssUploader.OnUploadCompleted = UploadPicCompletedExecute;
                                            if (UploadManager.Instance.UploadingCount % 5 == 1)
                                            {
                                                UploadThread1.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 2)
                                            {
                                                UploadThread2.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 3)
                                            {
                                                UploadThread3.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 4)
                                            {
                                                UploadThread4.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 0)
                                            {
                                                UploadThread5.EnqueueTask(txOssUploader);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        var dal = new AliOssUploadInfoDal();
                        var list = dal.GetList(true);
                        if (list != null && list.Count > 0)
                        {
                            foreach (var item in list)
                            {
                                // AliOSS rows are queued again only for students already in
                                // ScanStuList whose local file still exists. The old row is
                                // deleted first, and the uploader starts on a thread-pool thread
                                // with an empty name and page 0.
                                var obj = ScanStuList.FirstOrDefault(x => { return x.StudentKey == item.StudentKey; });
                                if (obj != null && File.Exists(item.LocalFile))
                                {
                                    var PicName = Path.GetFileName(item.LocalFile);

                                    var filepath = User.ScanModelInfo.IsScanTemplate == 1 ? "modelSave" : "pictures";
                                    if (!string.IsNullOrEmpty(obj.OssInfoModel.FileRoot))
                                    {
                                        filepath = obj.OssInfoModel.FileRoot + "/" + filepath;
                                    }
                                    var OssSavePath = String.Format("{0}/{1}_{2}/{3}_{4}_{5}/{6}/{7}", filepath, obj.ExamNumId ?? obj.ExamId, obj.SubjectNumId ?? obj.SubjectId, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, obj.BatchNo, PicName);
                                    dal.DeleteOne(item.LocalTaskId);
                                    var Aliuploader = Network.AliOSS.Uploader.CreateInstance(item.LocalFile, obj.OssInfoModel, OssSavePath, 1, "", 0, obj);
                                    Aliuploader.OnUploadCompleted = UploadPicCompletedExecute;
                                    ThreadPool.QueueUserWorkItem((o) =>
                                    {
                                        Aliuploader.Start();
                                    });
                                }
                            }
                        }

                    }
                }
                else
                {
                    if (ScanStuList.Count > 0)
                    {
                        // ToList takes a snapshot, so students removed through ChangeScanStuList
                        // during the loop do not disturb it.
                        foreach (var item in ScanStuList.ToList())
                        {
                            if (item.PageList != null && item.PageList.Count > 0)
                            {
                                item.BeginUpload = DateTime.Now;
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    var mainWindow = Application.Current.MainWindow as MainWindow;
                                    if (mainWindow != null)
                                    {
                                        var dataSource = mainWindow.DataContext as MainWindowViewModel;
                                        if (dataSource != null)
                                        {
                                            ScanStuList.RemoveAll(x => { return x == null; });
                                            dataSource.UploadCount = ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath)));
                                        }
                                    }

                                }));
                                // At least one page still lacks a PicPath. Every page of the
                                // student is queued again, including pages that already have one:
                                // through TXOssUploader when the student's Platform is "6", and
                                // through the AliOSS uploader otherwise.
                                if (item.PageList.Count(x => { return !String.IsNullOrEmpty(x.PicPath); }) != item.PageList.Count)
                                {
                                    foreach (var temp in item.PageList)
                                    {

                                        var filepath = User.ScanModelInfo.IsScanTemplate == 1 ? "modelSave" : "pictures";
                                        if (!string.IsNullOrEmpty(item.OssInfoModel.FileRoot))
                                        {
                                            filepath = item.OssInfoModel.FileRoot + "/" + filepath;
                                        }
                                        var TXOssSavePath = String.Format("{0}/{1}_{2}/{3}_{4}_{5}/{6}/{7}", filepath, item.ExamNumId ?? item.ExamId, item.SubjectNumId ?? item.SubjectId, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, item.BatchNo, temp.PicName);
                                        if (item.OssInfoModel.Platform == "6") //tx
                                        {
                                            TXOssUploader txOssUploader = new TXOssUploader(temp.PicLocalPath, item.OssInfoModel, TXOssSavePath, 1, temp.PicName, temp.Page, item);
                                            txOssUploader.OnUploadCompleted = UploadPicCompletedExecute;
                                            if (UploadManager.Instance.UploadingCount % 5 == 1)
                                            {
                                                UploadThread1.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 2)
                                            {
                                                UploadThread2.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 3)
                                            {
                                                UploadThread3.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 4)
                                            {
                                                UploadThread4.EnqueueTask(txOssUploader);
                                            }
                                            else if (UploadManager.Instance.UploadingCount % 5 == 0)
                                            {
                                                UploadThread5.EnqueueTask(txOssUploader);
                                            }
                                        }
                                        else
                                        {
                                            var Aliuploader = Network.AliOSS.Uploader.CreateInstance(temp.PicLocalPath, item.OssInfoModel, TXOssSavePath, 1, "", 0, item);
                                            Aliuploader.OnUploadCompleted = UploadPicCompletedExecute;
                                            ThreadPool.QueueUserWorkItem((o) =>
                                            {
                                                Aliuploader.Start();
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    // Every page has a PicPath, so the student is reported up to
                                    // three times, one second apart, and only a success removes it
                                    // from ScanStuList. After three failures it stays for a later
                                    // call. The sleeps block the calling thread for up to two
                                    // seconds per student.
                                    var ForTotalCount = 3;
                                    for (int i = 0; i < ForTotalCount; i++)
                                    {
                                        if (QuanonexServices.SaveUploadComlete(item))
                                        {
                                            ChangeScanStuList(l => l.Remove(item));
                                            break;
                                        }
                                        else if (i < ForTotalCount - 1)
                                        {
                                            Thread.Sleep(1000);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
               
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// 网络中断后
        /// </summary>
        /// <param name="tXOssUploader"></param>
        public static void NetError(TXOssUploader tXOssUploader)
        {
            try
            {
                // Chooses the queue by scanOrder % 5 instead of UploadingCount, so equal scanOrder
                // values always go to the same queue: scanOrder 7 gives UploadThread2 and
                // scanOrder 10 gives UploadThread5.
                if (tXOssUploader.UploadInfo.scanOrder % 5 == 1)
                {
                    UploadThread1.EnqueueTask(tXOssUploader);
                }
                else if (tXOssUploader.UploadInfo.scanOrder % 5 == 2)
                {
                    UploadThread2.EnqueueTask(tXOssUploader);
                }
                else if (tXOssUploader.UploadInfo.scanOrder % 5 == 3)
                {
                    UploadThread3.EnqueueTask(tXOssUploader);
                }
                else if (tXOssUploader.UploadInfo.scanOrder % 5 == 4)
                {
                    UploadThread4.EnqueueTask(tXOssUploader);
                }
                else if (tXOssUploader.UploadInfo.scanOrder % 5 == 0)
                {
                    UploadThread5.EnqueueTask(tXOssUploader);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Starts the upload of every page of one student. It stamps BeginUpload for the speed
        /// shown later, queues a UI refresh of the pending page total and creates one uploader per
        /// page, with UploadPicCompletedExecute as its completion callback. A student with a null
        /// or empty PageList is ignored. StartScan sets this as the scanner's image callback, and
        /// StartImage calls it.
        /// </summary>
        static void GetScanImage(Student obj)
        {
            try
            {
                if (obj.PageList != null && obj.PageList.Count > 0)
                {
                    obj.BeginUpload = DateTime.Now;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            var mainWindow = Application.Current.MainWindow as MainWindow;
                            if (mainWindow != null)
                            {
                                var dataSource = mainWindow.DataContext as MainWindowViewModel;
                                if (dataSource != null)
                                {
                                    ScanStuList.RemoveAll(x => { return x == null; });
                                    dataSource.UploadCount = ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath)));
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            Log.Error(e1);
                        }
                    }));

                    foreach (var item in obj.PageList)
                    {
                        // Same remote path layout as in ReStartAllupload: [FileRoot/]pictures or
                        // modelSave, exam_subject, today's year_month_day, BatchNo, file name.
                        var filepath = User.ScanModelInfo.IsScanTemplate == 1 ? "modelSave" : "pictures";
                        if (!string.IsNullOrEmpty(obj.OssInfoModel.FileRoot))
                        {
                            filepath = obj.OssInfoModel.FileRoot + "/" + filepath;
                        }
                        var TXOssSavePath = String.Format("{0}/{1}_{2}/{3}_{4}_{5}/{6}/{7}", filepath, obj.ExamNumId ?? obj.ExamId, obj.SubjectNumId ?? obj.SubjectId, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, obj.BatchNo, item.PicName);

                        // Platform "6" pages go through TXOssUploader on one of the five queues,
                        // picked by UploadingCount % 5; any other platform gets an AliOSS uploader
                        // started on the thread pool.
                        if (obj.OssInfoModel.Platform == "6") //tx
                        {
                            TXOssUploader txOssUploader = new TXOssUploader(item.PicLocalPath, obj.OssInfoModel, TXOssSavePath, 1, item.PicName, item.Page, obj);
                            txOssUploader.OnUploadCompleted = UploadPicCompletedExecute;
                            if (UploadManager.Instance.UploadingCount % 5 == 1)
                            {
                                UploadThread1.EnqueueTask(txOssUploader);
                            }
                            else if (UploadManager.Instance.UploadingCount % 5 == 2)
                            {
                                UploadThread2.EnqueueTask(txOssUploader);
                            }
                            else if (UploadManager.Instance.UploadingCount % 5 == 3)
                            {
                                UploadThread3.EnqueueTask(txOssUploader);
                            }
                            else if (UploadManager.Instance.UploadingCount % 5 == 4)
                            {
                                UploadThread4.EnqueueTask(txOssUploader);
                            }
                            else if (UploadManager.Instance.UploadingCount % 5 == 0)
                            {
                                UploadThread5.EnqueueTask(txOssUploader);
                            }
                        }
                        else
                        {
                            var Aliuploader = Network.AliOSS.Uploader.CreateInstance(item.PicLocalPath, obj.OssInfoModel, TXOssSavePath, 1, "", 0, obj);
                            Aliuploader.OnUploadCompleted = UploadPicCompletedExecute;
                            ThreadPool.QueueUserWorkItem((o) =>
                            {
                                Aliuploader.Start();
                            });
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// An uploader calls this each time one page finishes, on the uploader's thread. It queues
        /// a UI update of speed and pending count, then reports or closes the student if that was
        /// its last pending page.
        /// </summary>
        private static void UploadPicCompletedExecute(Student obj)
        {
            try
            {
                // Queued with BeginInvoke, so the uploader's thread does not wait for the UI.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            var dataSource = mainWindow.DataContext as MainWindowViewModel;
                            if (dataSource != null)
                            {
                                ScanStuList.RemoveAll(x => { return x == null; });
                                // Speed in pages per minute: pages × 60000 divided by the
                                // milliseconds since BeginUpload, so 2 pages after 30000 ms show
                                // 4. The count covers all of the student's pages, not only those
                                // finished so far.
                                if (obj.BeginUpload != null)
                                    dataSource.UploadSpeed = Convert.ToInt32((obj.PageList.Count * 60000) / (DateTime.Now - (DateTime)obj.BeginUpload).TotalMilliseconds);

                                dataSource.UploadCount = ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath)));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }));

                // Runs once per finished page, but completes the student only when every page has
                // a non-empty PicPath. An empty PicPath is the marker for "not uploaded yet" that
                // all UploadCount sums rely on. Pages finish on several upload threads: the lock
                // lets one of them complete the student, and a completed student has left
                // ScanStuList.
                lock (obj)
                if (obj.PageList.FindAll(x => { return !String.IsNullOrEmpty(x.PicPath); }).Count == obj.PageList.Count && ScanStuList.Contains(obj))
                {
                    #region 上传完成

                    // When the first page's PicPath contains "pictures", or is the literal text
                    // "null", the student is reported up to three times, one second apart. Success
                    // sends a ReturnResult with errorCode "400" and actionId "999" and drops the
                    // stored rows and the student. After three failures the rows get status 2, the
                    // same value ReStartUploadFile sets when every row is Status 1, and the
                    // student stays in ScanStuList.
                    if (obj.PageList[0].PicPath.Contains("pictures") || obj.PageList[0].PicPath == "null")
                    {
                        bool Success = false;
                        var ForTotalCount = 3;
                        for (int i = 0; i < ForTotalCount; i++)
                        {
                            if (QuanonexServices.SaveUploadComlete(obj))
                            {
                                ReturnResult result = new ReturnResult();
                                result.errorCode = "400";
                                result.message = "上传完成!";
                                result.actionId = "999";
                                WebSocketServerFactory.GetInstances().eachMessage(result);
                                var dal = new TXOssUploadInfoDal();
                                dal.DeleteStudent(obj.StudentKey);
                                ChangeScanStuList(l => l.Remove(obj));
                                Success = true;
                                break;
                            }
                            else if (i < ForTotalCount - 1)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                        if (!Success)
                        {
                            var dal = new TXOssUploadInfoDal();
                            dal.UpdateStatusByStudentkey(obj.StudentKey, 2);
                        }
                    }
                    else
                    {
                        // Any other first-page path, such as a modelSave one, skips
                        // SaveUploadComlete. The stored rows and the student are dropped, and the
                        // page list is sent over the WebSocket with errorCode "401" and actionId
                        // "9".
                        var dal = new TXOssUploadInfoDal();
                        dal.DeleteStudent(obj.StudentKey);
                        ChangeScanStuList(l => l.Remove(obj));
                        ReturnResult result = new ReturnResult();
                        result.data = obj.PageList;
                        result.errorCode = "401";
                        result.message = "模板上传完成!";
                        result.actionId = "9";
                        WebSocketServerFactory.GetInstances().eachMessage(result);

                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
