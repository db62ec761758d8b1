/*
 * Keeps one lazily created TWAIN session and handles its transfer events. Each transferred image
 * is written as a JPEG under the "Scan" folder of the application base directory. Getfilename
 * names each file and advances the shared PageIndex and SideIndex counters. File entries collect
 * in ImageStreamList until the scan model's PageCount is reached. A copy of the batch then goes to
 * SaveImageAsync, which builds a Student with one page per file, records it, reports answer-card
 * scans to the service, and hands it to CurrentScanner on the UI thread. When the source is
 * disabled, any remaining answer-card files are flushed, the template page count is checked, and
 * OnScanComplete is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using AnswerCardScannerPro.Models;
using NTwain;
using NTwain.Data;
using System.Windows.Media.Imaging;
using System.Runtime.ExceptionServices;
using System.Reflection;
using AnswerCardScannerPro.Utils;
using AnswerCardScannerPro.Service;
using AnswerCardScannerWebSocket;
using AnswerCardScannerUtils;
using Quanevel.Common.Utility.Logger;


namespace AnswerCardScannerPro.ScannerPro
{
    /// <summary>
    /// 扫描仪管理器  单例模式
    /// </summary>
    public class ScannerManager
    {
        private static ScannerManager _instance;

        /// <summary>
        /// Subtracted from PageIndex when OnScanComplete computes its page count.
        /// </summary>
        public int Index;

        public TwainSession Session { get; private set; }

        public Scanner CurrentScanner { get; set; }

        public bool IsLastInitSucceed { get; private set; }

        public string PaperScanImagePath = "";

        /// <summary>
        /// Starts at 1. Getfilename advances it once per template image, once per single-sided
        /// one-page sheet, or after side 2 otherwise.
        /// </summary>
        public int PageIndex = 1;

        /// <summary>
        /// 主要修复多图问题
        /// </summary>
        public List<Tuple<Stream, Tuple<string, string, string, string>>> ImageStreamList = new List<Tuple<Stream, Tuple<string, string, string, string>>>();

        /// <summary>
        /// Holds 1 or 2, the side of the current sheet. Getfilename moves it 1 to 2, then back to 1
        /// while PageIndex advances.
        /// </summary>
        public int SideIndex = 1;

        ScannerManager()
        {
            PaperScanImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scan");
        }

        public static ScannerManager Instance
        {
            get
            {
                // The first access creates the instance and tries to open the session. If that
                // fails, the instance is still kept and IsLastInitSucceed stays false.
                if (_instance == null)
                {
                    _instance = new ScannerManager();
                    _instance.InitTwainSession();
                }
                return _instance;
            }
        }

        /// <summary>
        /// On .NET Framework, this attribute lets the catch block below receive corrupted-state
        /// exceptions raised by the native TWAIN layer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public bool InitTwainSession()
        {
            bool result = true;
            try
            {
                var appid = TWIdentity.CreateFromAssembly(DataGroups.Image, Assembly.GetExecutingAssembly());
                Session = new TwainSession(appid);
                // Handlers are attached before Open, so no session event fires without one.
                Session.TransferReady += Session_TransferReady;
                Session.DataTransferred += Session_DataTransferred;
                Session.TransferError += Session_TransferError;
                Session.SourceDisabled += Session_SourceDisabled;
                Session.Open();
            }
            catch (Exception exp)
            {
                result = false;
                Log.Error(exp);
            }
            IsLastInitSucceed = result;
            return result;
        }


        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="name"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        string GetUniqueName(string dir, string name, string ext)
        {
            // Appends " (n)" until the path is free. For example, if "S3_1.jpg" exists, the next
            // try is "S3 (1)_1.jpg", because the extension argument here is "_1.jpg".
            var path = Path.Combine(dir, name + ext);
            int count = 1;
            while (File.Exists(path))
            {
                path = Path.Combine(dir, String.Format("{0} ({1}){2}", name, count++, ext));
            }
            return path;
        }

        void Session_SourceDisabled(object sender, EventArgs e)
        {
            if (CurrentScanner != null && CurrentScanner.OnScanComplete != null)
            {
                // For an answer-card scan, images left over when the source stops are saved as one
                // partial student and counted.
                if (App.User.ScanModelInfo.IsScanTemplate == 0 && ImageStreamList.Count > 0)//答题卡的情况
                {
                    var needtime = DateTime.Now - App.BeginScan;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var mw = System.Windows.Application.Current.MainWindow as MainWindow;
                        if (mw != null)
                        {
                            var dc = mw.DataContext as MainWindowViewModel;
                            if (dc != null)
                            {
                                dc.ScanCount = dc.ScanCount + 1;//修复多扫问题
                                // Speed is scanned students per minute since Enable started. For
                                // example, 30 in 2 minutes gives 15.
                                dc.ScanSpeed = Convert.ToInt32(Convert.ToDouble(dc.ScanCount) / needtime.TotalMinutes);
                                App.MyLocalModel.ScanCount = dc.ScanCount;
                            }
                        }
                    }), null);
                    // A copy is passed because the list is cleared right away while the save runs
                    // in the background.
                    SaveImageAsync(this.ImageStreamList.ToList());
                    this.ImageStreamList.Clear();
                }

                // In template mode, PageIndex starts at 1 and grows once per image, so 3 pages
                // leave it at 4 and pageIndex at 3.
                int pageIndex = PageIndex - 1;


                // When the template page count differs from the model's PageCount, code 402 with
                // the actual count is broadcast.
                if (App.User.ScanModelInfo.IsScanTemplate == 1 && pageIndex != App.User.ScanModelInfo.PageCount)//模板扫描并且数量不相等
                {
                    var rValue = new ReturnResult();
                    rValue.data = pageIndex;
                    rValue.errorCode = "402";
                    rValue.message = "模板扫描数量不匹配!";
                    rValue.actionId = "9";
                    WebSocketServerFactory.GetInstances().eachMessage(rValue);
                }

                // IsOpen is cleared so Scanner.Dispose no longer closes the source.
                CurrentScanner.IsOpen = false;
                CurrentScanner.OnScanComplete(new Tuple<object, int>(sender, PageIndex - Index - 1));
            }
        }

        void Session_TransferReady(object sender, TransferReadyEventArgs e)
        {
            if (CurrentScanner != null && CurrentScanner.OnScanReady != null)
            {
                CurrentScanner.OnScanReady();
            }
        }

        void Session_TransferError(object sender, TransferErrorEventArgs e)
        {
            // Broadcasts code 500 with the error text to every WebSocket client, then raises the
            // scanner's error callback when one is set.
            Log.Error(e);
            var errorMessage = new ReturnResult();
            errorMessage.errorCode = "500";
            errorMessage.message = e.ConvertToString();
            errorMessage.actionId = "999";
            WebSocketServerFactory.GetInstances().eachMessage(errorMessage);
            if (CurrentScanner != null && CurrentScanner.OnScanError != null)
            {
                CurrentScanner.OnScanError();
            }
        }

        /// <summary>
        /// 接受扫描仪中图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Session_DataTransferred(object sender, DataTransferredEventArgs e)
        {
            // write the dib to a file
            var name = Getfilename();
            // The file name is taken before decoding, so the counters advance and the entry below
            // is added even when writing the JPEG fails.
            try
            {
                using (var imageStream = e.GetNativeImageStream())
                {
                    var encoder = new JpegBitmapEncoder();
                // The native image stream is decoded with its pixel format kept, then written as
                // JPEG to the generated path.
                encoder.Frames.Add(BitmapFrame.Create(imageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None));
                    using (FileStream pagefile = new FileStream(name.Item1, FileMode.Create))
                    {
                        encoder.Save(pagefile);
                    }
                }
            }
            catch (Exception exp)
            { Log.Error(exp); 
            }

            // Only the name tuple is used later. The stream slot is always null here.
            ImageStreamList.Add(new Tuple<Stream, Tuple<string, string, string, string>>(null,name) );


            // Waits until a full student's worth of pages has arrived. For example, with PageCount
            // 2, the first image returns here and the second triggers the save.
            if (ImageStreamList.Count < App.User.ScanModelInfo.PageCount)
            {
                return;
            }
            var needtime = DateTime.Now - App.BeginScan;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var mw = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (mw != null)
                    {
                        var dc = mw.DataContext as MainWindowViewModel;
                        if (dc != null)
                        {
                            dc.ScanCount = dc.ScanCount + 1;//修复多扫问题
                            dc.ScanSpeed = Convert.ToInt32(Convert.ToDouble(dc.ScanCount) / needtime.TotalMinutes);
                            App.MyLocalModel.ScanCount = dc.ScanCount;
                        }
                    }
                }
                catch (Exception expce)
                {
                    Log.Error(expce);
                }
            }), null);

            SaveImageAsync(this.ImageStreamList.ToList());
            this.ImageStreamList.Clear();
    }

    /// <summary>
    /// 异步保存
    /// </summary>
    /// <param name="imageInfo"></param>
    void SaveImageAsync(List<Tuple<Stream, Tuple<string, string,string,string>>> imageInfo)
        {
            // Runs in the background. The batch must hold at least one entry, and the first file
            // name must contain an underscore after its first character.
            AsyncHelper.DoAsync(() =>
            {
                string fileName = Path.GetFileName(imageInfo[0].Item2.Item1);
                // The scan order is the text between the first character and the first underscore.
                // For example, "S12_1.jpg" gives "12".
                var index = fileName.Substring(1, fileName.IndexOf('_') - 1);
                int page = 1;
                var stu = new Student()
                {
                    BatchNo = App.PackageId,
                    StudentKey = Guid.NewGuid().ToString(),
                    ScanOrder = index,
                    ExamId = App.User.ExamId,
                    ExamNumId = App.User.ExamNumId,
                    SubjectNumId = App.User.SubjectNumId,
                    SubjectId = App.User.SubjectId,
                    MachineNo = App.MyLocalModel.PcNum,
                    OssInfoModel = App.User.OssInfoModel,
                    UserId = App.User.Id,
                    RecogParam = App.User.RecogParam,
                    OrgaId = App.User.OrgaId,
                };
                stu.PageList = new List<PaperStu>();
                // Pages are numbered 1, 2 and so on in arrival order, not by the side recorded in
                // the name tuple.
                foreach (var tup in imageInfo)
                {
                  stu.PageList.Add(new PaperStu()
                   {
                        Page = page,
                        PicName = Path.GetFileName(tup.Item2.Item1),
                        PicLocalPath = tup.Item2.Item1
                    });
                    page++;
                }

                App.ChangeScanStuList(l => l.Add(stu));//修复多图问题，面板扫描会添加多次
                // Only answer-card scans are reported to the service. Template scans are only
                // added to the local list.
                if (App.User.ScanModelInfo.IsScanTemplate==0)
                {
                    QuanonexServices.SaveScanComlete(stu);
                }                

                // CurrentScanner is read when the dispatcher runs the callback, not when the batch
                // was saved.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (CurrentScanner != null)
                    {
                        CurrentScanner.AddImageFile(stu);//加载显示到页面
                    }
                }), null);
                // A full collection and finalizer wait run after every saved batch.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                imageInfo.Clear();
            }, null);
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <returns></returns>
        Tuple<string, string,string,string> Getfilename()
        {
            //模板扫描
            if (App.User.ScanModelInfo.IsScanTemplate == 1)
            {
                // Returns the path, side, group and page number. A template name uses the
                // zero-based page, so the first image becomes "model_0.jpg" with side "1" and
                // group "1".
                string SN_templa = (PageIndex - 1).ToString();
                Tuple<string,string, string, string> filename =  new Tuple<string, string, string, string>(GetUniqueName(PaperScanImagePath, "model_" + SN_templa, ".jpg"), "1","1",PageIndex.ToString());
                PageIndex++;
                return filename;
            }

            //单面扫描
            if (App.User.ScanModelInfo.ScanMode==1)
            {
                // When a sheet has one page, the suffix "_1" goes in the extension argument.
                // PageIndex 5 gives "S5_1.jpg" and group "S5", and PageIndex advances every image.
                if (App.User.ScanModelInfo.PageCount==1)
                {
                    var SN = string.Format("S{0}", PageIndex);
                    Tuple<string, string, string,string> filename = new Tuple<string, string, string, string>(GetUniqueName(PaperScanImagePath, SN, "_1.jpg"), "1", SN,PageIndex.ToString());
                    PageIndex++;
                    return filename;
                }
                else
                {
                    // Sides alternate within a sheet. PageIndex 5 gives "S5_1.jpg" and then
                    // "S5_2.jpg", and only after side 2 does PageIndex move to 6.
                    var SN_ = string.Format("S{0}_{1}", PageIndex, SideIndex);
                    var SN_group = string.Format("S{0}", PageIndex);
                    Tuple<string, string, string, string> filename = new Tuple<string, string, string, string>(GetUniqueName(PaperScanImagePath, SN_, ".jpg"), SideIndex.ToString(), SN_group, PageIndex.ToString());
                    if (SideIndex == 2)
                    {
                        SideIndex = 1;
                        PageIndex++;
                        return filename;
                    }
                    SideIndex++;
                    return filename;
                }


            }
            //双面扫描
            else
            {
                // Two-sided scanning uses the same S{page}_{side} naming and alternation as the
                // multi-page single-sided branch.
                var SN_ = string.Format("S{0}_{1}", PageIndex, SideIndex);
                var SN_group = string.Format("S{0}", PageIndex);
                Tuple<string, string, string, string> filename = new Tuple<string, string, string, string>(GetUniqueName(PaperScanImagePath, SN_, ".jpg"), SideIndex.ToString(), SN_group, PageIndex.ToString());
                if (SideIndex == 2)
                {
                    SideIndex = 1;
                    PageIndex++;
                    return filename;
                }
                SideIndex++;
                return filename;
            }
        }

        public List<Scanner> GetScanners()
        {
            List<Scanner> list = new List<Scanner>();
            // Sources with an empty ProductFamily or one containing "WIA" are skipped. The Scanner
            // objects returned are not opened.
            foreach (var item in this.Session.ToList())
            {
                string type = item.ProductFamily;
                if (!string.IsNullOrEmpty(type) && !type.Contains("WIA"))
                {
                        list.Add(new Scanner(item));
                }
            }
            return list;
        }

        public void CloseSession()
        {
            try
            {
                if (Session == null)
                {
                    return;
                }
                // In TWAIN, state 4 or higher means a source is open, so the current source is
                // closed before the session.
                if (this.Session.State >= 4)
                {
                    if (this.Session.CurrentSource != null)
                    {
                        this.Session.CurrentSource.Close();
                    }
                }
                this.Session.Close();
            }
            catch (Exception exp)
            {
                Log.Error("关闭session出错", exp);
            }
        }
    }
}
