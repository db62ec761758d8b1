/*
 * Locates the SQLite file from the SqliteAddr setting, opens connections to it and runs single
 * parameterised statements. It also creates the upload and download tables. InitLocalDB has to run
 * before the DAL statements touch the tables, since it is what creates the folder and the tables.
 * Each Execute opens and closes its own connection.
 */
using System;
using System.Configuration;
using System.IO;
using Microsoft.Data.Sqlite;

namespace AnswerCardScannerPro.Utils
{
    /// <summary>
    /// The local SQLite file named by the SqliteAddr setting, under the program folder.
    /// </summary>
    public static class DatabaseManager
    {
        /// <summary>
        /// Shared by TXOssUploadInfo and AliOssUploadInfo, so both tables get the same columns.
        /// LocalTaskId is the primary key, so inserting a second row with the same id fails.
        /// </summary>
        private const string UploadColumns = @"(
            LocalTaskId TEXT PRIMARY KEY, LocalFile TEXT, LocalTempFile TEXT, UploadId TEXT, RemoteFile TEXT,
            BucketName TEXT, IsPause INTEGER, LocalFileLength INTEGER, PartSize INTEGER, NextStartPart INTEGER,
            TotalParts INTEGER, ETag TEXT, SavePapersPara TEXT, TaskType INTEGER, PackName TEXT, PaperCount INTEGER,
            ExamId TEXT, SubjectId TEXT, EndPoint TEXT, AccessKeyId TEXT, StudentKey TEXT, AccessKeySecret TEXT,
            Status INTEGER, ExamName TEXT, SubjectName TEXT, UserId TEXT, MachineNo TEXT, BatchNo TEXT,
            SubjectNumId TEXT, ExamNumId TEXT, ScanOrder INTEGER, RecogParam TEXT, OrgaId TEXT, Page INTEGER,
            PicName TEXT)";

        public static string DbPath
        {
            // A relative SqliteAddr is resolved against the program folder; an absolute one is
            // used as it is, because Path.Combine keeps the second path when it is rooted. A
            // missing setting makes Path.Combine throw.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SqliteAddr"]); }
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose.
        /// </summary>
        public static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + DbPath);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs one statement whose values are the parameters @p0, @p1, ... in order; null is NULL.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named by position: Execute("UPDATE TXOssUploadInfo SET Status
                    // = @p0 WHERE LocalTaskId = @p1", 2, id) binds 2 to @p0 and id to @p1. A C#
                    // null is mapped to DBNull.Value so the column receives NULL.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                // Returns the number of rows the statement changed.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 初始化本地数据库：creates the file and the tables the DALs use when absent.
        /// </summary>
        public static void InitLocalDB()
        {
            // SQLite creates a missing database file but not a missing folder, so the folder is
            // created first; this does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                // IF NOT EXISTS makes the call repeatable. An existing table is left as it is, so
                // a table created with fewer columns than UploadColumns keeps its fewer columns.
                command.CommandText =
                    "CREATE TABLE IF NOT EXISTS TXOssUploadInfo " + UploadColumns + ";" +
                    "CREATE TABLE IF NOT EXISTS AliOssUploadInfo " + UploadColumns + ";" +
                    @"CREATE TABLE IF NOT EXISTS OssDownloadInfo (LocalTaskId TEXT PRIMARY KEY, LocalFile TEXT,
                        LocalTempFile TEXT, FileMd5 TEXT, Crc64 TEXT, RemoteFile TEXT, BucketName TEXT,
                        NextStartByte INTEGER, RemoteFileLength INTEGER);";
                command.ExecuteNonQuery();
            }
        }
    }
}
