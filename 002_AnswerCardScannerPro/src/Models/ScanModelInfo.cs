using System;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// 扫描模式：ScanMode 1 is one-pass, Size 1 is A3, IsScanTemplate 1 scans a template.
    /// </summary>
    [Serializable]
    public class ScanModelInfo
    {
        public int ScanMode { get; set; }
        public int PageCount { get; set; }
        public int Size { get; set; }
        public int IsScanTemplate { get; set; }
        public int Dpi { get; set; }
        public bool RedCard { get; set; }
    }
}
