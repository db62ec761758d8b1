using System;
using System.Collections.Generic;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Utils;

namespace AnswerCardScannerPro.Core.DAL
{
    /// <summary>
    /// 阿里云下载进度记录
    /// </summary>
    public class AliOssDownloadInfoDal
    {
        public void AddBatch(List<OssDownloadInfo> list)
        {
            foreach (var info in list)
            {
                DatabaseManager.Execute(@"INSERT OR REPLACE INTO OssDownloadInfo (LocalTaskId, LocalFile, LocalTempFile,
                    FileMd5, Crc64, RemoteFile, BucketName, NextStartByte, RemoteFileLength)
                    VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    info.LocalTaskId, info.LocalFile, info.LocalTempFile, info.FileMd5, info.Crc64,
                    info.RemoteFile, info.BucketName, info.NextStartByte, info.RemoteFileLength);
            }
        }

        /// <summary>
        /// The rows that match the caller's where text, in the caller's order.
        /// </summary>
        public List<OssDownloadInfo> GetList(string strWhere, string filedOrder)
        {
            var list = new List<OssDownloadInfo>();
            using (var connection = DatabaseManager.Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT LocalTaskId, LocalFile, LocalTempFile, FileMd5, Crc64, RemoteFile, BucketName, NextStartByte, RemoteFileLength FROM OssDownloadInfo WHERE " + strWhere + " ORDER BY " + filedOrder;
                using (var r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(new OssDownloadInfo
                        {
                            LocalTaskId = r.GetString(0),
                            LocalFile = r.IsDBNull(1) ? null : r.GetString(1),
                            LocalTempFile = r.IsDBNull(2) ? null : r.GetString(2),
                            FileMd5 = r.IsDBNull(3) ? null : r.GetString(3),
                            Crc64 = r.IsDBNull(4) ? null : r.GetString(4),
                            RemoteFile = r.IsDBNull(5) ? null : r.GetString(5),
                            BucketName = r.IsDBNull(6) ? null : r.GetString(6),
                            NextStartByte = r.GetInt64(7),
                            RemoteFileLength = r.GetInt64(8)
                        });
                    }
                }
            }
            return list;
        }
    }
}
