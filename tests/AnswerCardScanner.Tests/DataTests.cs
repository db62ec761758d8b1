/*
 * Exercises local persistence against the real local database: upload rows through
 * TXOssUploadInfoDal, download and upload progress through the DownloadManager and UploadManager
 * singletons, and the terminal settings file through LocalIntiData. Each test keys its rows by a
 * fresh GUID student key or task id and filters by it, because the database and the singletons are
 * shared with every other test in the run and may already hold rows.
 */
using System;
using System.IO;
using System.Linq;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Core.DAL;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Service;
using AnswerCardScannerPro.Utils;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the local database is initialised before
        /// every test body touches a DAL or manager.
        /// </summary>
        public DataTests()
        {
            DatabaseManager.InitLocalDB();
        }

        /// <summary>
        /// Every row gets a new GUID LocalTaskId, so adds never clash with rows left by earlier
        /// runs; callers vary only the student key, status and task type.
        /// </summary>
        private static OssUploadInfo Row(string studentKey, int status, int taskType = 0)
        {
            var info = new OssUploadInfo
            {
                LocalTaskId = Guid.NewGuid().ToString(),
                LocalFile = "/data/S1_1.jpg",
                RemoteFile = "pictures/101_7/B/S1_1.jpg",
                StudentKey = studentKey,
                TaskType = taskType
            };
            info.Status = status;
            return info;
        }

        [Fact]
        public void UploadRecordsAreWrittenListedChangedAndDeleted()
        {
            var dal = new TXOssUploadInfoDal();
            var student = Guid.NewGuid().ToString();
            var first = Row(student, 0);
            var second = Row(student, 0);
            dal.Add(first);
            dal.Add(second);
            // Adding first again with the same LocalTaskId must replace its row, not add a third:
            // the count stays 2 and the stored RemoteFile is the new one.
            first.RemoteFile = "pictures/again.jpg";
            dal.Add(first);

            var saved = dal.GetList().Where(r => r.StudentKey == student).ToList();
            Assert.Equal(2, saved.Count);
            Assert.Equal("pictures/again.jpg", saved.Single(r => r.LocalTaskId == first.LocalTaskId).RemoteFile);

            // GetList(true) leaves out the status-0 rows; once both rows are set to 2 (the call
            // reports 2 rows changed), both appear in it.
            Assert.DoesNotContain(dal.GetList(true), r => r.StudentKey == student);
            Assert.Equal(2, dal.UpdateStatusByStudentkey(student, 2));
            Assert.Equal(2, dal.GetList(true).Count(r => r.StudentKey == student));

            Assert.Equal(1, dal.DeleteOne(second.LocalTaskId));
            // DeleteOne already removed second, so DeleteStudent removes only the one remaining
            // row of this student.
            Assert.Equal(1, dal.DeleteStudent(student));
            Assert.DoesNotContain(dal.GetList(), r => r.StudentKey == student);
        }

        [Fact]
        public void DownloadProgressIsSavedAndRestored()
        {
            var manager = DownloadManager.Instance;
            var id = Guid.NewGuid().ToString();
            manager.AddTask(new OssDownloadInfo { LocalTaskId = id, LocalFile = "a.zip", BucketName = "b", NextStartByte = 4096, RemoteFileLength = 9000 });
            manager.SaveProgress();
            // Emptying the in-memory dictionary forces RetriveProgress to rebuild the task from
            // what SaveProgress stored, keyed by LocalTaskId.
            manager.AllDownloadingTask.Clear();

            manager.RetriveProgress();

            Assert.Equal(4096, manager.AllDownloadingTask[id].NextStartByte);
            Assert.Equal("a.zip", manager.AllDownloadingTask[id].LocalFile);
        }

        [Fact]
        public void UploadManagerSavesRestoresAndChangesStatus()
        {
            var manager = UploadManager.Instance;
            var student = Guid.NewGuid().ToString();
            var inProgress = Row(student, 0, 1);
            var failed = Row(student, 2, 1);
            var otherType = Row(student, 1, 2);
            foreach (var row in new[] { inProgress, failed, otherType })
            {
                manager.AddTask(row);
            }
            // The last task added sits at index 0, so AddTask puts new tasks at the front of the
            // list.
            Assert.Same(otherType, manager.AllUploadingTask[0]);

            manager.SaveProgress();
            // This change comes after SaveProgress, so the restored value 2 shows that
            // UpdateProgress wrote it to storage by itself.
            inProgress.NextStartPart = 2;
            manager.UpdateProgress(inProgress);
            manager.AllUploadingTask.Clear();
            manager.RetriveProgress();

            var restored = manager.AllUploadingTask.Where(r => r.StudentKey == student).ToList();
            // Of this student's three rows only the status-0 one is restored; the status-2 row and
            // the status-1 row of task type 2 are not.
            Assert.Equal(new[] { inProgress.LocalTaskId }, restored.Select(r => r.LocalTaskId));
            Assert.Equal(2, restored[0].NextStartPart);

            Assert.True(manager.UpdateStatusComplete(inProgress.LocalTaskId));
            Assert.True(manager.UpdateStatusError(otherType.LocalTaskId));
            Assert.True(manager.Delete(failed.LocalTaskId));
            Assert.False(manager.UpdateStatusComplete("no-such-task"));
            var rows = new AliOssUploadInfoDal().GetList().Where(r => r.StudentKey == student).ToDictionary(r => r.LocalTaskId, r => r.Status);
            Assert.Equal(1, rows[inProgress.LocalTaskId]);
            Assert.Equal(2, rows[otherType.LocalTaskId]);
            // Delete keeps the row with status -1 rather than removing it, while complete and
            // error set 1 and 2.
            Assert.Equal(-1, rows[failed.LocalTaskId]);
        }

        [Fact]
        public void LocalDataFileKeepsTheTerminalSettings()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Student");
            File.Delete(file);
            Assert.Empty(LocalIntiData.GetUser());

            LocalIntiData.SavePCData(new LocalModel { LocalDataPath = "/scan" });
            // Settings without a PcNum are not written: the file still does not exist.
            Assert.False(File.Exists(file));

            LocalIntiData.SavePCData(new LocalModel { PcNum = "17", LocalDataPath = "/scan", ScanCount = 40, Expire = "1800000000000" });
            var read = LocalIntiData.IntiPCData();

            Assert.Equal("17", read.PcNum);
            Assert.Equal("/scan", read.LocalDataPath);
            Assert.Equal(40, read.ScanCount);
            Assert.Empty(LocalIntiData.GetUser());
        }
    }
}
