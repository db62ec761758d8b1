using System;
using System.Collections.Generic;

namespace AnswerCardScannerPro.Models
{
    /// <summary>
    /// 一名学生的答卷：its pages and where they are stored. Ids are kept as text.
    /// </summary>
    [Serializable]
    public class Student
    {
        public string UserId { get; set; }
        public string StudentKey { get; set; }
        public string MachineNo { get; set; }
        public string BatchNo { get; set; }
        public string SubjectId { get; set; }
        public string SubjectNumId { get; set; }
        public string ExamId { get; set; }
        public string ExamNumId { get; set; }
        public string ScanOrder { get; set; }
        public string RecogParam { get; set; }
        public string OrgaId { get; set; }
        public OssInfo OssInfoModel { get; set; }
        public List<PaperStu> PageList { get; set; }
        /// <summary>
        /// When the pages were queued, for the upload speed.
        /// </summary>
        public DateTime? BeginUpload { get; set; }
    }
}
