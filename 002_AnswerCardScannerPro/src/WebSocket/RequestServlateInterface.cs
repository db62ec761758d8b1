using Fleck;

namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// 请求处理：the handler of one action fills the result that is sent back.
    /// </summary>
    public interface RequestServlateInterface
    {
        string action { get; set; }

        void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue);
    }
}
