using System;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// 本机配置：the terminal number, data folder, today's scan figures and the certificate facts.
    /// </summary>
    [Serializable]
    public class LocalModel
    {
        public string PcNum { get; set; }
        public string LocalDataPath { get; set; }
        public string StartScan { get; set; }
        public string ScanTotalTime { get; set; }
        public string Expire { get; set; }
        public string Md5 { get; set; }
        public int? ScanCount { get; set; }
    }
}
