namespace AnswerCardScanner.Update.Download.Download
{
    /// <summary>
    /// 下载信息：what to fetch and where to keep it.
    /// </summary>
    public class DownloadInfo
    {
        public string Url { get; set; }

        public string FileName { get; set; }

        public string SavePath { get; set; }

        public string Id { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Keeps the download out of the user's own download records.
        /// </summary>
        public bool IsHideMyRecord { get; set; }

        public DownloadInfo Create(string url, string fileName, string savePath, string id, string userId)
        {
            Url = url;
            FileName = fileName;
            SavePath = savePath;
            Id = id;
            UserId = userId;
            return this;
        }

        public INetTask CreateTask()
        {
            return new Downloader(this);
        }
    }
}
