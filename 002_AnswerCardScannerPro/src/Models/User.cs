using System;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// The signed-in user the browser sends, with the exam and subject being scanned.
    /// </summary>
    [Serializable]
    public class User
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public string OrgaId { get; set; }
        public string ExamId { get; set; }
        public string ExamNumId { get; set; }
        public string SubjectId { get; set; }
        public string SubjectNumId { get; set; }
        public string RecogParam { get; set; }
        public OssInfo OssInfoModel { get; set; }
        public ScanModelInfo ScanModelInfo { get; set; }
    }
}
