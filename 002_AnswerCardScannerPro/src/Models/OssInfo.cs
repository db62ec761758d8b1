using System;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// An org's object storage settings. Platform "6" is Tencent COS, anything else Aliyun OSS.
    /// </summary>
    [Serializable]
    public class OssInfo
    {
        public string AccessKey { get; set; }
        public string Secret { get; set; }
        public string Bucket { get; set; }
        public string EndPoint { get; set; }
        public string FileRoot { get; set; }
        public string Platform { get; set; }
    }
}
