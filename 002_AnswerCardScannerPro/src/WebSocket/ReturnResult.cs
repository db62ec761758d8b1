namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// 返回结果：what the service sends back, as JSON. actionId is the request's own.
    /// </summary>
    public class ReturnResult
    {
        public string errorCode { get; set; }

        public string message { get; set; }

        public string actionId { get; set; }

        public object data { get; set; }
    }
}
