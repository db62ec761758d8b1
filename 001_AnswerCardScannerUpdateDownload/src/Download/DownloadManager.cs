namespace AnswerCardScanner.Update.Download.Download
{
    /// <summary>
    /// 下载任务管理：the TransportManager of Downloaders.
    /// </summary>
    public class DownloadManager : TransportManager<Downloader, DownloadManager>
    {
    }
}
