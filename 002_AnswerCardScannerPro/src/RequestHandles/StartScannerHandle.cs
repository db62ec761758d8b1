/*
 * Refuses with 606 until a user with an Id is set. After that it starts a folder import when
 * App.FromLocal is "1", whether or not a scanner is present, or a scan when ScannerManager has a
 * current scanner, and otherwise answers 600.
 */
using AnswerCardScannerPro.ScannerPro;
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    /// <summary>
    /// Answers the "StartScanner" action: imports a folder when FromLocal is "1", else scans.
    /// </summary>
    internal class StartScannerHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue)
        {
            try
            {
                if (App.User == null || string.IsNullOrEmpty(App.User.Id))
                {
                    returnValue.errorCode = ((int)HttpState.NotSignedIn).ToString();
                    returnValue.message = "请先登录!";
                    // These early returns keep the success code further down from overwriting the
                    // refusal.
                    return;
                }
                if (App.FromLocal == "1")
                {
                    // The import branch is checked before the scanner, so it succeeds with no
                    // device attached.
                    App.StartLocal();
                }
                else if (ScannerManager.Instance.CurrentScanner == null)
                {
                    returnValue.errorCode = ((int)HttpState.ScannerNotConnect).ToString();
                    returnValue.message = "扫描仪未连接!";
                    return;
                }
                else
                {
                    App.StartScan();
                }
                // Success is set once StartLocal or StartScan returns without throwing; an
                // exception from either one gives 500 instead.
                returnValue.errorCode = ((int)HttpState.Success).ToString();
                returnValue.message = "开始扫描!";
            }
            catch (System.Exception exp)
            {
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("StartScannerHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "StartScanner"; }
            set { }
        }
    }
}
