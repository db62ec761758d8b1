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
            using (var connection = DatabaseManager.Open())
            {
                foreach (var info in list)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"INSERT OR REPLACE INTO OssDownloadInfo (LocalTaskId, LocalFile, LocalTempFile,
                            FileMd5, Crc64, RemoteFile, BucketName, NextStartByte, RemoteFileLength)
                            VALUES (@id, @file, @temp, @md5, @crc, @remote, @bucket, @next, @length)";
                        command.Parameters.AddWithValue("@id", info.LocalTaskId);
                        command.Parameters.AddWithValue("@file", (object)info.LocalFile ?? DBNull.Value);
                        command.Parameters.AddWithValue("@temp", (object)info.LocalTempFile ?? DBNull.Value);
                        command.Parameters.AddWithValue("@md5", (object)info.FileMd5 ?? DBNull.Value);
                        command.Parameters.AddWithValue("@crc", (object)info.Crc64 ?? DBNull.Value);
                        command.Parameters.AddWithValue("@remote", (object)info.RemoteFile ?? DBNull.Value);
                        command.Parameters.AddWithValue("@bucket", (object)info.BucketName ?? DBNull.Value);
                        command.Parameters.AddWithValue("@next", info.NextStartByte);
                        command.Parameters.AddWithValue("@length", info.RemoteFileLength);
                        command.ExecuteNonQuery();
                    }
                }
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
