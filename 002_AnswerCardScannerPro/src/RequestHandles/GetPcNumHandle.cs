/*
 * Fills the reply with the terminal number from App.MyLocalModel and a success code, or with code
 * 500 and a logged message when reading that number throws.
 */
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    /// <summary>
    /// Answers the "GetPcNum" action with the terminal number.
    /// </summary>
    internal class GetPcNumHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue)
        {
            try
            {
                // Throws, and so lands in the 500 branch, when App.MyLocalModel is null.
                returnValue.data = App.MyLocalModel.PcNum;
                returnValue.errorCode = ((int)HttpState.Success).ToString();
                returnValue.message = "获取成功!";
            }
            catch (System.Exception exp)
            {
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("GetPcNumHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "GetPcNum"; }
            // The setter ignores its value, so the action name that Dispatch matches on stays
            // fixed.
            set { }
        }
    }
}
