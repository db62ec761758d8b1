using AnswerCardScannerPro.Core.ViewModel;
using Aliyun.OSS;

namespace AnswerCardScannerPro.AliOSS
{
    /// <summary>
    /// OSS下载任务信息
    /// </summary>
    public class OssDownloadInfo
    {
        /// <summary>
        /// 本地任务ID，用于区分任务
        /// </summary>
        public string LocalTaskId { get; set; }
        /// <summary>
        /// 本地存储文件名
        /// </summary>
        public string LocalFile { get; set; }

        /// <summary>
        /// 本地临时存储文件名
        /// </summary>
        public string LocalTempFile { get; set; }

        /// <summary>
        /// 文件MD5值
        /// </summary>
        public string FileMd5 { get; set; }

        /// <summary>
        /// Checksum string kept alongside FileMd5 for verifying the downloaded file.
        /// </summary>
        public string Crc64 { get; set; }

        /// <summary>
        /// 远程文件存储路径
        /// </summary>
        public string RemoteFile { get; set; }

        public string BucketName { get; set; }

        /// <summary>
        /// 下一个分块开始字节
        /// </summary>
        public long NextStartByte { get; set; }

        public long RemoteFileLength { get; set; }
    }
}
