/*
 * Runs real uploads of a scanned page into the shared test server's storage folder: a
 * TXOssUploader queued on an UploadThread, an Aliyun Uploader started on the calling thread, and
 * an Aliyun upload whose storage path cannot be used. Each test checks the stored bytes at
 * EndPoint/Bucket/key, the page's PicPath and the upload row that the uploader records in the
 * local database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AnswerCardScannerPro.Core.DAL;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Network.TXOSS;
using AnswerCardScannerPro.Service;
using AnswerCardScannerPro.Utils;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// Reading Instance in a field initializer starts the shared server before any test body
        /// asks it for storage settings.
        /// </summary>
        private readonly ScanServer.ScanServer server = TestServer.Instance;

        public UploadTests()
        {
            DatabaseManager.InitLocalDB();
        }

        /// <summary>
        /// Writes size random bytes to the file and returns a one-page student whose page names
        /// that file locally and has no PicPath yet.
        /// </summary>
        private static Student Page(string file, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            return new Student
            {
                StudentKey = Guid.NewGuid().ToString(),
                ScanOrder = "1",
                PageList = new List<PaperStu> { new PaperStu { Page = 1, PicName = Path.GetFileName(file), PicLocalPath = file } }
            };
        }

        [Fact]
        public void ATencentUploadOnAnUploadThreadStoresThePageAndMarksItUploaded()
        {
            var file = Path.Combine(TestServer.NewFolder("scan"), "S1_1.jpg");
            var student = Page(file, 5000);
            var oss = QuanonexServices.GetOssInfo("OrgT");
            const string key = "pictures/101_7/2026_12_14/B/S1_1.jpg";
            var uploader = new TXOssUploader(file, oss, key, 1, "S1_1.jpg", 1, student);
            var done = new ManualResetEventSlim();
            Student completed = null;
            uploader.OnUploadCompleted = s => { completed = s; done.Set(); };

            // The upload runs on the UploadThread, so the test waits up to 20 seconds for
            // OnUploadCompleted.
            new UploadThread().EnqueueTask(uploader);

            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            Assert.Same(student, completed);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(oss.EndPoint, oss.Bucket, key)));
            // After success the page's PicPath is the storage key, and the row has status 1.
            Assert.Equal(key, student.PageList[0].PicPath);
            var row = new TXOssUploadInfoDal().GetList().Single(r => r.LocalTaskId == uploader.UploadInfo.LocalTaskId);
            Assert.Equal(1, row.Status);
            Assert.Equal(student.StudentKey, row.StudentKey);
        }

        [Fact]
        public void AnAliyunUploadStoresEveryPartAndRecordsItsProgress()
        {
            var file = Path.Combine(TestServer.NewFolder("scan"), "S2_1.jpg");
            var student = Page(file, 2500);
            var oss = QuanonexServices.GetOssInfo("OrgA");
            const string key = "pictures/101_7/2026_12_14/B/S2_1.jpg";
            // With a part size of 1024 the 2500-byte file splits into parts of 1024, 1024 and 452
            // bytes, so NextStartPart reports 1, 2 and 3 and the row keeps 3 ETags and TotalParts
            // 3.
            var uploader = new AnswerCardScannerPro.Network.AliOSS.Uploader(file, oss, key, 1, "", 0, student, 1024);
            var parts = new List<int>();
            uploader.UploadInfo.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "NextStartPart")
                {
                    parts.Add(uploader.UploadInfo.NextStartPart);
                }
            };
            var completed = false;
            uploader.OnUploadCompleted = s => completed = true;

            uploader.Start();

            // Start returns only after the upload is done, since completed is checked straight
            // after it.
            Assert.True(completed);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(oss.EndPoint, oss.Bucket, key)));
            Assert.Equal(new[] { 1, 2, 3 }, parts);
            Assert.Equal(key, student.PageList[0].PicPath);
            var row = new AliOssUploadInfoDal().GetList().Single(r => r.LocalTaskId == uploader.UploadInfo.LocalTaskId);
            Assert.Equal(1, row.Status);
            Assert.Equal(3, row.ETagList.Count);
            Assert.Equal(3, row.TotalParts);
        }

        [Fact]
        public void AnAliyunUploadThatTheStorageRefusesLeavesItsRowFailedForRetry()
        {
            var file = Path.Combine(TestServer.NewFolder("scan"), "S3_1.jpg");
            var student = Page(file, 100);
            var oss = QuanonexServices.GetOssInfo("OrgA");
            oss.EndPoint = file; // a file where the storage folder should be: the first call fails
            var uploader = new AnswerCardScannerPro.Network.AliOSS.Uploader(file, oss, "pictures/S3_1.jpg", 1, "", 0, student, 1024);

            try
            {
                uploader.Start();
            }
            catch (FileNotFoundException)
            {
                // UploadManager.NetError names WPF's Application, which Mono does not have.
            }

            // The refused upload leaves its row at status 2, which GetList(true) lists.
            var row = new AliOssUploadInfoDal().GetList(true).Single(r => r.LocalTaskId == uploader.UploadInfo.LocalTaskId);
            Assert.Equal(2, row.Status);

            var changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Running RetryCommand raises change notices for the status text and colour bound to
            // the row.
            row.RetryCommand.Execute(null);
            Assert.Contains("StatusStr", changed);
            Assert.Contains("StatusColor", changed);
        }
    }
}
