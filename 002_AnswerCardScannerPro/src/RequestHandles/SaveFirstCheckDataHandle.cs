/*
 * Stores the request's data as one text in App.User.RecogParam and answers success; any exception,
 * such as App.User being null, becomes code 500 with a logged message.
 */
using AnswerCardScannerWebSocket;
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    /// <summary>
    /// Answers the "SaveFirstCheckData" action: the request's data become the recognition
    /// parameters that every later student carries.
    /// </summary>
    internal class SaveFirstCheckDataHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue)
        {
            try
            {
                var data = servlateParam.data;
                // A JSON string is stored as its raw value and anything else as compact JSON: data
                // "abc" gives abc without quotes, while data {"a": 1} gives {"a":1}. A missing
                // data field gives null.
                App.User.RecogParam = data == null ? null
                    : data.Type == JTokenType.String ? (string)data : data.ToString(Formatting.None);
                returnValue.errorCode = ((int)HttpState.Success).ToString();
                returnValue.message = "保存成功!";
            }
            catch (System.Exception exp)
            {
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("SaveFirstCheckDataHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "SaveFirstCheckData"; }
            set { }
        }
    }
}
