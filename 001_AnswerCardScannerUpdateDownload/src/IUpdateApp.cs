namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// The program that registers with UpdateService: who asks and where to ask.
    /// </summary>
    public interface IUpdateApp
    {
        string UserId { get; }

        UpdateCfg UpdateCfg { get; }

        string PlatformCode { get; }
    }
}
