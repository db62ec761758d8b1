using System;
using System.IO;
using System.Linq;
using System.Threading;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Core.DAL;
using AnswerCardScannerPro.Models;
using COSXML;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Network.TXOSS
{
    /// <summary>
    /// 腾讯云上传：puts one page to COS, keeping its row in the TX upload records.
    /// </summary>
    public class TXOssUploader
    {
        /// <summary>
        /// How long a failed upload waits before it queues itself again.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        private readonly OssInfo ossInfo;
        private readonly Student student;

        public TXOssUploader(string localFile, OssInfo ossInfo, string remotePath, int taskType, string picName, int page, Student student)
        {
            this.ossInfo = ossInfo;
            this.student = student;
            UploadInfo = NewUploadInfo(localFile, ossInfo, remotePath, taskType, picName, page, student);
            UploadManager.Instance.AddTask(UploadInfo);
        }

        public OssUploadInfo UploadInfo { get; private set; }

        public Action<Student> OnUploadCompleted { get; set; }

        /// <summary>
        /// The record of one page: a new task id, the storage settings and the student's fields.
        /// </summary>
        internal static OssUploadInfo NewUploadInfo(string localFile, OssInfo ossInfo, string remotePath, int taskType, string picName, int page, Student student)
        {
            int scanOrder;
            int.TryParse(student.ScanOrder, out scanOrder);
            return new OssUploadInfo
            {
                LocalTaskId = Guid.NewGuid().ToString(),
                LocalFile = localFile,
                RemoteFile = remotePath,
                TaskType = taskType,
                BucketName = ossInfo.Bucket,
                EndPoint = ossInfo.EndPoint,
                AccessKeyId = ossInfo.AccessKey,
                AccessKeySecret = ossInfo.Secret,
                StudentKey = student.StudentKey,
                UserId = student.UserId,
                machineNo = student.MachineNo,
                batchNo = student.BatchNo,
                ExamId = student.ExamId,
                ExamNumId = student.ExamNumId,
                SubjectId = student.SubjectId,
                SubjectNumId = student.SubjectNumId,
                scanOrder = scanOrder,
                recogParam = student.RecogParam,
                OrgaId = student.OrgaId,
                page = page,
                picName = picName
            };
        }

        /// <summary>
        /// Marks the student's page that holds this file as uploaded to remotePath.
        /// </summary>
        internal static void SetPicPath(Student student, OssUploadInfo info)
        {
            var paper = student.PageList == null ? null : student.PageList.FirstOrDefault(p => p.PicLocalPath == info.LocalFile);
            if (paper != null)
            {
                paper.PicPath = info.RemoteFile;
            }
        }

        public void Start()
        {
            var dal = new TXOssUploadInfoDal();
            try
            {
                UploadInfo.Status = 0;
                dal.Add(UploadInfo);
                UploadInfo.LocalFileLength = new FileInfo(UploadInfo.LocalFile).Length;
                new CosXmlServer(ossInfo.EndPoint, ossInfo.AccessKey, ossInfo.Secret)
                    .PutObject(new PutObjectRequest(ossInfo.Bucket, UploadInfo.RemoteFile, UploadInfo.LocalFile));
                UploadInfo.Status = 1;
                dal.UpdateStatus(UploadInfo.LocalTaskId, 1);
                SetPicPath(student, UploadInfo);
            }
            catch (Exception ex)
            {
                // The row stays at 0 (uploading), so a restart queues the page again; a page whose
                // file is gone is not retried.
                Log.Error("上传失败:" + UploadInfo.LocalFile, ex);
                if (File.Exists(UploadInfo.LocalFile))
                {
                    Thread.Sleep(RetryDelay);
                    RetryLater();
                }
                return;
            }
            OnUploadCompleted?.Invoke(student);
        }

        /// <summary>
        /// 网络异常：hands the upload back to App, which queues it again.
        /// </summary>
        private void RetryLater()
        {
            App.NetError(this);
        }
    }
}
