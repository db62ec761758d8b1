/*
 * Wraps one NTwain data source and holds the scan settings to push to it. Defaults are A4 paper,
 * gray pixels, auto-crop on, TwoPass duplex and 150 DPI. Open rebuilds Caps from the capabilities
 * the source reports. Most setting helpers look up a capability in Caps by its upper-cased name
 * and skip silently when it is absent, so Open has to succeed before Enable for those settings to
 * reach the device. Enable then applies the settings in a fixed order, adds maker-specific
 * adjustments chosen from the lowered manufacturer and name, and enables the source under the main
 * window. The callback properties are raised from outside; AddImageFile is the one that raises
 * OnReceivedImageFileForAnswerCard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NTwain;
using NTwain.Data;
using AnswerCardScannerPro.Models;
using System.Windows;
using AnswerCardScannerWebSocket;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.ScannerPro
{
    public class Scanner
    {
        #region 属性

        /// <summary>
        /// 纸张类型
        /// </summary>
        public NTwain.Data.SupportedSize SupportedPaperSize { get { return supportedPaperSize; } set { supportedPaperSize = value; } }

        /// <summary>
        /// 图片色彩
        /// </summary>
        public NTwain.Data.PixelType PType { get { return pType; } set { pType = value; } }

        /// <summary>
        /// 只扫一面
        /// </summary>
        public bool IsSingleSweep { get; set; }

        /// <summary>
        /// 自动裁边
        /// </summary>
        public NTwain.Data.BoolType AutoCut { get { return autoCut; } set { autoCut = value; } }

        /// <summary>
        /// 双面扫描
        /// </summary>
        public NTwain.Data.Duplex ScanMode { get { return scanMode; } set { scanMode = value; } }

        /// <summary>
        /// DPI
        /// </summary>
        public int Dpi { get { return dpi; } set { dpi = value; } }

        /// <summary>
        /// 扫描类型
        /// </summary>
        public PaperType ScanType { get { return scanType; } set { scanType = value; } }

        /// <summary>
        /// 显示扫描仪设置界面
        /// </summary>
        public NTwain.SourceEnableMode ShowUI { get { return showUI; } set { showUI = value; } }

        /// <summary>
        /// Name, Manufacturer, Version and Protocol are read from the data source each time, not
        /// cached.
        /// </summary>
        public string Name { get { return _ds.Name; } }

        public string Manufacturer { get { return _ds.Manufacturer; } }

        public string Version { get { return _ds.Version.Info; } }

        public string Protocol { get { return _ds.ProtocolVersion.ToString(); } }

        /// <summary>
        /// This flag is separate from _ds.IsOpen. Enable sets it just before enabling the source,
        /// the manager clears it when the source is disabled, and Dispose reads it.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Filled only by Open. Each helper finds its entry with a case-insensitive name match,
        /// such as "ICAPPIXELTYPE".
        /// </summary>
        public System.Collections.Generic.List<Cap> Caps { get; private set; }

        public String PaperName { get; set; }

        public string Title { get; set; }

        public Action<List<Tuple<string, string,string,string>>> OnReceivedImageFileForTemplate { get; set; }

        public Action<AnswerCardScannerPro.Models.Student> OnReceivedImageFileForAnswerCard { get; set; }


        /// <summary>
        /// The manager raises this with the sender and the page count it works out as PageIndex -
        /// Index - 1.
        /// </summary>
        public Action<Tuple<object, int>> OnScanComplete { get; set; }

        /// <summary>
        /// Raised by the manager after a transfer error has been broadcast to WebSocket clients.
        /// </summary>
        public Action OnScanError { get; set; }

        /// <summary>
        /// Raised by the manager when the session reports that a transfer is ready.
        /// </summary>
        public Action OnScanReady { get; set; }

        NTwain.Data.SupportedSize supportedPaperSize = NTwain.Data.SupportedSize.A4;

        NTwain.Data.PixelType pType = NTwain.Data.PixelType.Gray;

        NTwain.Data.BoolType autoCut = NTwain.Data.BoolType.True;

        /// <summary>
        /// TwoPass counts as two-sided in SetDuplex and gives a transfer count of 2 in SetScanMode.
        /// </summary>
        NTwain.Data.Duplex scanMode = NTwain.Data.Duplex.TwoPass;

        /// <summary>
        /// Used by SetDpi only when the user's scan model has no DPI, that is, when its DPI is 0.
        /// </summary>
        int dpi = 150;

        /// <summary>
        /// Both fields keep their enum's zero value until they are assigned.
        /// </summary>
        PaperType scanType;
        /// <summary>
        ///显示扫描仪设置界面
        /// </summary>
        NTwain.SourceEnableMode showUI;

        #endregion //属性

        private NTwain.DataSource _ds;

        /// <summary>
        /// Caps starts empty and stays empty until Open succeeds. The source is not opened here.
        /// </summary>
        public Scanner(NTwain.DataSource ds)
        {
            this.Caps = new List<Cap>();
            this._ds = ds;
            this.Title = "twain-test";
        }

        /// <summary>
        /// Rebuilds Caps from the capabilities the source reports as supported. A source that is
        /// already open is not reopened. A thrown exception is logged, and the method then returns
        /// Failure.
        /// </summary>
        public NTwain.Data.ReturnCode Open()
        {
            // Starts as Success, so an already open source goes straight to filling Caps.
            NTwain.Data.ReturnCode rtc = NTwain.Data.ReturnCode.Success;
            try
            {
                // Clearing first means repeated calls do not pile up duplicate Cap entries.
                Caps.Clear();
                if (!_ds.IsOpen)
                {
                    rtc = _ds.Open();
                }
                if (rtc == NTwain.Data.ReturnCode.Success)
                {
                    // Each capability id the source reports as supported becomes a Cap bound to
                    // this data source.
                    foreach (Cap cap in _ds.Capabilities.CapSupportedCaps.GetValues().Select(o => new Cap(_ds, o)))
                    {
                        Caps.Add(cap);
                    }
                    return rtc;
                }
                else
                {
                    // When opening fails, the source's return code is passed back and Caps is left
                    // empty.
                    return rtc;
                }
            }
            catch (Exception exp)
            {
                Log.Error("打开扫描仪出错", exp);
                rtc = NTwain.Data.ReturnCode.Failure;
            }
            return rtc;
        }

        public void SetXferMech(NTwain.Data.XferMech type)
        {
            try
            {
                // Does nothing while the source is closed. Any exception is logged and not
                // rethrown.
                if (_ds.IsOpen)
                {
                    // The source is first set to Native directly. The requested type is then
                    // written through the ICAPXFERMECH wrapper, if one exists, so that write comes
                    // last.
                    _ds.Capabilities.ICapXferMech.SetValue(NTwain.Data.XferMech.Native);
                    Cap c = Caps.FirstOrDefault(i => i.Name.ToUpper().Equals("ICAPXFERMECH"));
                    if (c != default(Cap))
                    {
                        c.Set(type);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Error("设置传输机制出错", exp);
            }
        }

        /// <summary>
        /// 获取设备支持的纸张类型
        /// </summary>        
        /// <returns></returns>
        public List<NTwain.Data.SupportedSize> GetSupportedPaperSize()
        {
            // Returns null when the source is closed or a call throws. Returns an empty list when
            // the capability is missing or its Supports value is below 1.
            if (!_ds.IsOpen) return null;
            List<NTwain.Data.SupportedSize> list = new List<NTwain.Data.SupportedSize>();

            try
            {
                string supportedSizeCapId = "ICAPSUPPORTEDSIZES";
                Cap supportSizeCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(supportedSizeCapId));
                if (supportSizeCap != null)
                {
                    if ((int)supportSizeCap.Supports >= 1)
                    {
                        // Each value returned by the capability is cast to SupportedSize. A value
                        // that cannot be cast throws, and the catch block then returns null.
                        foreach (var i in supportSizeCap.Get())
                        {
                            list.Add((SupportedSize)i);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                list = null;
                Log.Error(exp);
            }
            return list;
        }

        /// <summary>
        /// 获取设备支持的扫描模式
        /// </summary>
        /// <returns></returns>
        public List<NTwain.Data.Duplex> GetSupportedScanMode()
        {
            // Returns null when closed or on an exception, and empty when CAPDUPLEX is absent or
            // not supported. Otherwise it returns the values cast to Duplex.
            if (!_ds.IsOpen) return null;
            List<NTwain.Data.Duplex> list = new List<Duplex>();

            try
            {
                string scanModeCapId = "CAPDUPLEX";
                Cap scanModeCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(scanModeCapId));
                if (scanModeCap != null)
                {
                    if ((int)scanModeCap.Supports >= 1)
                    {
                        foreach (var i in scanModeCap.Get())
                        {
                            list.Add((Duplex)i);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                list = null;
                Log.Error(exp);
            }
            return list;
        }

        /// <summary>
        /// 设置纸张类型
        /// </summary>
        public void SetPaperSize()
        {
            // Pushes SupportedPaperSize through the ICAPSUPPORTEDSIZES capability. Nothing happens
            // while the source is closed or the capability is absent.
            if (!_ds.IsOpen) return;

            try
            {
                string supportedSizeCapId = "ICAPSUPPORTEDSIZES";
                Cap supportSizeCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(supportedSizeCapId));
                if (supportSizeCap != null)
                {
                    supportSizeCap.Set(SupportedPaperSize);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置扫描模式
        /// </summary>
        void SetDuplex()
        {
            try
            {
                // Does not check whether the source is open; it depends on Enable having checked.
                // OnePass and None turn duplex off, and every other ScanMode value turns it on.
                string setDoubleScanCapId = "CAPDUPLEXENABLED";
                Cap scanDoubleCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(setDoubleScanCapId));
                if (scanDoubleCap != null)
                {
                    if (this.ScanMode == Duplex.OnePass || this.ScanMode == Duplex.None)
                    {
                        scanDoubleCap.Set(NTwain.Data.BoolType.False);
                    }
                    else
                    {
                        scanDoubleCap.Set(NTwain.Data.BoolType.True);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置自动裁边
        /// </summary>
        void SetAutoCrop()
        {
            try
            {
                // Writes the AutoCut property, which defaults to True, to automatic border
                // detection.
                string SetAutoCropCapId = "ICAPAUTOMATICBORDERDETECTION";
                Cap autoCutCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(SetAutoCropCapId));
                if (autoCutCap != null)
                {
                    autoCutCap.Set(AutoCut);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置纠偏
        /// </summary>
        void SetAutoRotate()
        {
            try
            {
                // Sets ICAPAUTOMATICDESKEW to True no matter what the properties hold. Enable sets
                // deskew on again directly later.
                string SetAutoRotateCapId = "ICAPAUTOMATICDESKEW";
                Cap autoRotateCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(SetAutoRotateCapId));
                if (autoRotateCap != null)
                {
                    autoRotateCap.Set(NTwain.Data.BoolType.True);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置像素类型
        /// </summary>
        void SetPixelType()
        {
            try
            {
                // When the user's scan model has RedCard set, RGB replaces PType. Any missing link
                // in App.User or ScanModelInfo falls back to PType.
                string SetPixelTypeCapId = "ICAPPIXELTYPE";
                Cap pixelTypeCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(SetPixelTypeCapId));
                if (pixelTypeCap != null)
                {
                    if (App.User != null && App.User.ScanModelInfo != null && App.User.ScanModelInfo.RedCard)
                    {
                        pixelTypeCap.Set(NTwain.Data.PixelType.RGB);
                    }
                    else
                    {
                        pixelTypeCap.Set(PType);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置DPI
        /// </summary>
        void SetDpi()
        {
            try
            {
                // First tries to write Dpi to the X resolution directly. If the source refuses, it
                // picks the supported value closest to Dpi. For example, with Dpi 150 and
                // supported values 100, 200 and 300, both 100 and 200 are 50 away, and the stable
                // OrderBy keeps 100 because it comes first in the list.
                if (this._ds.Capabilities.ICapXResolution.SetValue((NTwain.Data.TWFix32)Dpi) != NTwain.Data.ReturnCode.Success)
                {
                    var supports = this._ds.Capabilities.ICapXResolution.GetValues();
                    if (supports != null && supports.Any())
                    {
                        int target = Dpi;
                        var closest = supports
                            .OrderBy(r => Math.Abs((float)r - target))
                            .First();
                        _ds.Capabilities.ICapXResolution.SetValue(closest);
                    }

                    // On the fallback path, Y is still set to the exact Dpi and not to the closest
                    // X value.
                    _ds.Capabilities.ICapYResolution.SetValue((NTwain.Data.TWFix32)Dpi);
                }

                string SetDpiXCapId = "ICAPXRESOLUTION";
                string SetDpiYCapId = "ICAPYRESOLUTION";
                Cap setDpiXCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(SetDpiXCapId));
                Cap setDpiYCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(SetDpiYCapId));

                // The DPI from the user's scan model takes precedence over the Dpi property, and 0
                // means not set. The number is the Whole part of the TWFix32, with no Fraction.
                NTwain.Data.TWFix32 fix32 = default(NTwain.Data.TWFix32);
                // The cast to short keeps only the low 16 bits, so a DPI has to stay within 1 to
                // 32767 to reach the device unchanged. These Cap writes come after the direct
                // writes above, so when they succeed their value is the one that stays.
                if (App.User != null && App.User.ScanModelInfo != null && App.User.ScanModelInfo.Dpi != 0)
                {
                    fix32.Whole = (short)App.User.ScanModelInfo.Dpi;
                    fix32.Fraction = 0;
                }
                else
                {
                    fix32.Whole = (short)Dpi;
                    fix32.Fraction = 0;
                }
                if (setDpiXCap != null)
                {
                    setDpiXCap.Set(fix32);
                }
                if (setDpiYCap != null)
                {
                    setDpiYCap.Set(fix32);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置扫描模式
        /// </summary>
        /// <param name="MultiScan"></param>
        void SetScanMode(bool MultiScan = true)
        {
            try
            {
                // When MultiScan is true, the transfer count is set to -1, which in TWAIN means
                // keep transferring while pages remain. Otherwise OnePass gives 1 and any other
                // ScanMode gives 2.
                string CAPXFERCOUNT = "CAPXFERCOUNT";
                Cap xferCountCap = Caps.FirstOrDefault(c => c.Name.ToUpper().Equals(CAPXFERCOUNT));
                if (xferCountCap != null)
                {
                    int xferCount = this.ScanMode == Duplex.OnePass ? 1 : 2;
                    xferCountCap.Set(MultiScan ? (-1) : xferCount);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
        }

        /// <summary>
        /// 设置Canon扫描仪特定设置
        /// </summary>
        void SetCanonSpecificSettings()
        {
            // Turns the colour filter off and sets gamma to 1.0. A failure goes to the console,
            // not the log, and does not stop Enable.
            try
            {
                // 关闭颜色滤镜
                _ds.Capabilities.ICapFilter.SetValue(NTwain.Data.FilterType.None);

                // 伽马值
                _ds.Capabilities.ICapGamma.SetValue((NTwain.Data.TWFix32)1.0);


            }
            catch (Exception ex)
            {
                Console.WriteLine("Canon specific settings: " + ex.Message);
            }
        }

        /// <summary>
        /// 启用扫描仪
        /// </summary>
        /// <param name="MultiScan"></param>
        public void Enable(bool MultiScan = true)
        {
            // Does nothing when the source is null or closed. It goes on only if the source
            // reports the feeder as loaded.
            if (_ds != null)
            {
                if (_ds.IsOpen == true)
                {
                    if (this._ds.Capabilities.CapFeederLoaded.GetCurrent() == NTwain.Data.BoolType.True)
                    {
                        // Manufacturer and name are lowered and joined with no separator. For
                        // example, "Canon" and "DR-G2090" give "canondr-g2090", which contains
                        // "canon" and "dr", so the Canon settings apply, and it also matches the
                        // "dr-g2090" branch below.
                        string scannerName = (_ds.Manufacturer.ToLower() + _ds.Name.ToLower());

                        // The helpers run in this order, so a later write to the same capability
                        // wins. SetAutoRotate sets the same deskew capability that is set again
                        // directly below.
                        SetDuplex();
                        SetPaperSize();
                        SetAutoCrop();
                        SetAutoRotate();
                        SetPixelType();
                        SetDpi();
                        SetScanMode(MultiScan);

                        // Canon特定设置
                        if (scannerName.Contains("canon") && scannerName.Contains("dr"))
                        {
                            SetCanonSpecificSettings();
                        }

                        // Sources that are neither Kodak nor Canon get contrast and brightness 0
                        // and auto brightness off. Canon sources get values by model, and Kodak
                        // sources are left as they are.
                        if (!scannerName.Contains("kodak") && !scannerName.Contains("canon"))
                        {
                            _ds.Capabilities.ICapContrast.SetValue((NTwain.Data.TWFix32)0F);
                            _ds.Capabilities.ICapBrightness.SetValue((NTwain.Data.TWFix32)0F);
                            _ds.Capabilities.ICapAutoBright.SetValue(NTwain.Data.BoolType.False);
                        }
                        else if (!scannerName.Contains("kodak"))
                        {
                            if (scannerName.Contains("canon") && scannerName.Contains("dr-g2090"))
                            {
                                _ds.Capabilities.ICapContrast.SetValue((NTwain.Data.TWFix32)333.333);
                                _ds.Capabilities.ICapBrightness.SetValue((NTwain.Data.TWFix32)(-142.268));
                            }
                            else
                            {
                                _ds.Capabilities.ICapContrast.SetValue((NTwain.Data.TWFix32)1F);
                                _ds.Capabilities.ICapBrightness.SetValue((NTwain.Data.TWFix32)1F);
                            }
                        }

                        // These direct writes are not in a try block, so an exception here leaves
                        // Enable without enabling the source.
                        _ds.Capabilities.ICapAutomaticDeskew.SetValue(NTwain.Data.BoolType.True);
                        _ds.Capabilities.ICapAutomaticRotate.SetValue(NTwain.Data.BoolType.False);
                        // This has its own try block, so a source that rejects the blank-page
                        // setting is still enabled.
                        try
                        {
                            if (!scannerName.Contains("kodak"))
                            {
                                _ds.Capabilities.ICapAutoDiscardBlankPages.SetValue(NTwain.Data.BlankPage.Disable);
                            }
                        }
                        catch (Exception exp)
                        {
                            Log.Error(exp);
                        }

                        // For a template scan, the transfer count becomes the model's PageCount,
                        // which replaces the value SetScanMode wrote.
                        if (App.User.ScanModelInfo.IsScanTemplate != 0)
                        {
                            _ds.Capabilities.CapXferCount.SetValue(App.User.ScanModelInfo.PageCount);
                        }
                        // IsOpen is set before enabling, so the manager's SourceDisabled handler
                        // can find it true when it clears it.
                        IsOpen = true;
                        // Enables the source in ShowUI mode, not modal, with the main window
                        // handle as its parent.
                        _ds.Enable(ShowUI, false, App.MainWindowIntPtr);

                        // The manager subtracts this start time from the current time to work out
                        // scan speed.
                        App.BeginScan = DateTime.Now;
                    }
                    else
                    {
                        // With no paper detected, a 501 message with actionId "999" goes to every
                        // WebSocket client and the source is not enabled.
                        var errorMessage = new ReturnResult();
                        errorMessage.errorCode = "501";
                        errorMessage.message = "未检测到纸张!";
                        errorMessage.actionId = "999";
                        WebSocketServerFactory.GetInstances().eachMessage(errorMessage);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Closes the source only while IsOpen is true, and that depends on Enable and the
            // manager, not on Open.
            if (IsOpen)
                _ds.Close();
        }

        /// <summary>
        /// Forwards the finished student to the answer-card callback when one is assigned. The
        /// manager calls it on the UI dispatcher.
        /// </summary>
        public void AddImageFile(Student student)
        {
            if (OnReceivedImageFileForAnswerCard != null)
            {
                OnReceivedImageFileForAnswerCard(student);
            }
        }
    }
}
