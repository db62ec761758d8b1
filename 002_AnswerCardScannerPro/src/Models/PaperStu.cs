using System;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// 一页答卷：PicPath stays empty until the page is uploaded.
    /// </summary>
    [Serializable]
    public class PaperStu
    {
        public int Page { get; set; }
        public string PicLocalPath { get; set; }
        public string PicName { get; set; }
        public string PicPath { get; set; }
    }
}
