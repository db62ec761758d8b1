/*
 * Answers the "CheckHeartbeat" WebSocket action by writing a fixed code and message into the
 * shared ReturnResult. If anything throws, it reports code "500" and logs the exception.
 */
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    internal class CheckHeartbeatHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam,
            IWebSocketConnection request, ReturnResult returnValue)
        {
            // 心跳
            try
            {
                // Codes are stored as strings, so 119 is converted to "119" before it is assigned.
                returnValue.errorCode = 119.ToString();
                returnValue.message = "连接正常!";
            }
            catch (System.Exception exp)
            {
                // The catch block overwrites both fields, so a client gets the error reply and
                // never a half-filled normal one.
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("CheckHeartbeatHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "CheckHeartbeat"; }
            set { }
        }
    }
}
