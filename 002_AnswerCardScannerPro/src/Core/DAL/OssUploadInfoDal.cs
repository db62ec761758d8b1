using System;
using System.Collections.Generic;
using System.Linq;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Utils;
using Microsoft.Data.Sqlite;

namespace AnswerCardScannerPro.Core.DAL
{
    /// <summary>
    /// Upload records (OssUploadInfo rows) in one table of the local database. Status: 0 uploading,
    /// 1 uploaded, 2 failed (upload or completion report), -1 deleted.
    /// </summary>
    public class OssUploadInfoDal
    {
        private static readonly string[] Columns =
        {
            "LocalTaskId", "LocalFile", "LocalTempFile", "UploadId", "RemoteFile", "BucketName", "IsPause",
            "LocalFileLength", "PartSize", "NextStartPart", "TotalParts", "ETag", "SavePapersPara", "TaskType",
            "PackName", "PaperCount", "ExamId", "SubjectId", "EndPoint", "AccessKeyId", "StudentKey",
            "AccessKeySecret", "Status", "ExamName", "SubjectName", "UserId", "MachineNo", "BatchNo",
            "SubjectNumId", "ExamNumId", "ScanOrder", "RecogParam", "OrgaId", "Page", "PicName"
        };

        private readonly string table;

        protected OssUploadInfoDal(string table)
        {
            this.table = table;
        }

        private static object[] Values(OssUploadInfo i)
        {
            return new object[]
            {
                i.LocalTaskId, i.LocalFile, i.LocalTempFile, i.UploadId, i.RemoteFile, i.BucketName, i.IsPause ? 1 : 0,
                i.LocalFileLength, i.PartSize, i.NextStartPart, i.TotalParts, i.GetETagString(), i.SavePapersPara, i.TaskType,
                i.PackName, i.PaperCount, i.ExamId, i.SubjectId, i.EndPoint, i.AccessKeyId, i.StudentKey,
                i.AccessKeySecret, i.Status, i.ExamName, i.SubjectName, i.UserId, i.machineNo, i.batchNo,
                i.SubjectNumId, i.ExamNumId, i.scanOrder, i.recogParam, i.OrgaId, i.page, i.picName
            };
        }

        private static OssUploadInfo Read(SqliteDataReader r)
        {
            Func<string, string> text = c => r.IsDBNull(r.GetOrdinal(c)) ? null : r.GetString(r.GetOrdinal(c));
            Func<string, long> number = c => r.IsDBNull(r.GetOrdinal(c)) ? 0 : r.GetInt64(r.GetOrdinal(c));
            var info = new OssUploadInfo
            {
                LocalTaskId = text("LocalTaskId"), LocalFile = text("LocalFile"), LocalTempFile = text("LocalTempFile"),
                UploadId = text("UploadId"), RemoteFile = text("RemoteFile"), BucketName = text("BucketName"),
                IsPause = number("IsPause") == 1, LocalFileLength = number("LocalFileLength"), PartSize = number("PartSize"),
                TotalParts = (int)number("TotalParts"), SavePapersPara = text("SavePapersPara"), TaskType = (int)number("TaskType"),
                PackName = text("PackName"), PaperCount = (int)number("PaperCount"), ExamId = text("ExamId"),
                SubjectId = text("SubjectId"), EndPoint = text("EndPoint"), AccessKeyId = text("AccessKeyId"),
                StudentKey = text("StudentKey"), AccessKeySecret = text("AccessKeySecret"), Status = (int)number("Status"),
                ExamName = text("ExamName"), SubjectName = text("SubjectName"), UserId = text("UserId"),
                machineNo = text("MachineNo"), batchNo = text("BatchNo"), SubjectNumId = text("SubjectNumId") ?? text("SubjectId"),
                ExamNumId = text("ExamNumId") ?? text("ExamId"), scanOrder = (int)number("ScanOrder"), recogParam = text("RecogParam"),
                OrgaId = text("OrgaId"), page = (int)number("Page"), picName = text("PicName")
            };
            info.NextStartPart = (int)number("NextStartPart");
            info.SetETagListFromString(text("ETag"));
            return info;
        }

        /// <summary>
        /// All rows, or with onlyFailed the status 2 rows: the ones to retry or report again.
        /// </summary>
        public List<OssUploadInfo> GetList(bool onlyFailed = false)
        {
            var list = new List<OssUploadInfo>();
            using (var connection = DatabaseManager.Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + table + (onlyFailed ? " WHERE Status = 2" : "");
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(Read(reader));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts the row, or replaces the one with the same LocalTaskId.
        /// </summary>
        public int Add(OssUploadInfo info)
        {
            var sql = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", table,
                string.Join(",", Columns), string.Join(",", Columns.Select((c, i) => "@p" + i)));
            return DatabaseManager.Execute(sql, Values(info));
        }

        public void AddBatch(List<OssUploadInfo> list)
        {
            foreach (var info in list)
            {
                Add(info);
            }
        }

        public int UpdateProgress(OssUploadInfo info)
        {
            return DatabaseManager.Execute("UPDATE " + table + " SET NextStartPart = @p0, UploadId = @p1, ETag = @p2 WHERE LocalTaskId = @p3",
                info.NextStartPart, info.UploadId, info.GetETagString(), info.LocalTaskId);
        }

        public int UpdateStatus(string taskId, int status)
        {
            return DatabaseManager.Execute("UPDATE " + table + " SET Status = @p0 WHERE LocalTaskId = @p1", status, taskId);
        }

        public int UpdateStatusByStudentkey(string studentKey, int status)
        {
            return DatabaseManager.Execute("UPDATE " + table + " SET Status = @p0 WHERE StudentKey = @p1", status, studentKey);
        }

        public int DeleteStudent(string studentKey)
        {
            return DatabaseManager.Execute("DELETE FROM " + table + " WHERE StudentKey = @p0", studentKey);
        }

        public int DeleteOne(string taskId)
        {
            return DatabaseManager.Execute("DELETE FROM " + table + " WHERE LocalTaskId = @p0", taskId);
        }
    }

    /// <summary>
    /// 腾讯云上传记录
    /// </summary>
    public class TXOssUploadInfoDal : OssUploadInfoDal
    {
        public TXOssUploadInfoDal() : base("TXOssUploadInfo")
        {
        }
    }

    /// <summary>
    /// 阿里云上传记录
    /// </summary>
    public class AliOssUploadInfoDal : OssUploadInfoDal
    {
        public AliOssUploadInfoDal() : base("AliOssUploadInfo")
        {
        }
    }
}
