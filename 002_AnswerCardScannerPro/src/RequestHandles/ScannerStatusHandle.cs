/*
 * Reports the scanner's state by testing, in order, whether WMI lists any imaging device, whether
 * App.FreeDiskSpace is below 1, and whether App.ScannerDataSize exceeds the DataSpace setting. The
 * first test that holds picks the code, so a missing device hides a full disk. Only when no test
 * holds is the scanner reported connected.
 */
using System;
using System.Configuration;
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    /// <summary>
    /// Answers the "ScannerStatus" action with the state codes MainWindowViewModel sends: no
    /// device, disk full, too much data, connected.
    /// </summary>
    internal class ScannerStatusHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue)
        {
            try
            {
                // GetPnPEntityInfos also returns an empty list when the WMI query itself fails, so
                // that case is answered as not connected.
                if (Utils.Utils.GetPnPEntityInfos().Count == 0)
                {
                    returnValue.errorCode = ((int)HttpState.ScannerNotConnect).ToString();
                    returnValue.message = "扫描仪未连接!";
                }
                else if (App.FreeDiskSpace < 1)
                {
                    returnValue.errorCode = ((int)HttpState.ScannerDiskFull).ToString();
                    returnValue.message = "磁盘空间不足!";
                }
                else if (App.ScannerDataSize > Int32.Parse(ConfigurationManager.AppSettings["DataSpace"]))
                {
                    returnValue.errorCode = ((int)HttpState.ScannerDataSpaceMax).ToString();
                    returnValue.message = "扫描数据太大请及时清理!";
                }
                else
                {
                    returnValue.errorCode = ((int)HttpState.ScannerConnectSuccess).ToString();
                    returnValue.message = "扫描仪已连接!";
                }
            }
            catch (Exception exp)
            {
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("ScannerStatusHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "ScannerStatus"; }
            set { }
        }
    }
}
