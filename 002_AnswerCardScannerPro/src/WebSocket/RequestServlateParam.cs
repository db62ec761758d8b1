using Newtonsoft.Json.Linq;

namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// 请求参数：a message from the page, {"action": ..., "actionId": ..., "data": ...}.
    /// </summary>
    public class RequestServlateParam
    {
        public string action { get; set; }

        public string actionId { get; set; }

        public JToken data { get; set; }
    }
}
