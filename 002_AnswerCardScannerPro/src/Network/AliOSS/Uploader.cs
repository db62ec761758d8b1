using System;
using System.Collections.Generic;
using System.IO;
using Aliyun.OSS;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Network.TXOSS;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Network.AliOSS
{
    /// <summary>
    /// 阿里云分片上传：uploads one page in parts, recording its progress after each part.
    /// </summary>
    public class Uploader
    {
        private readonly OssInfo ossInfo;
        private readonly Student student;
        private readonly long partSize;

        public Uploader(string localFile, OssInfo ossInfo, string remotePath, int taskType, string picName, int page, Student student, long partSize)
        {
            this.ossInfo = ossInfo;
            this.student = student;
            this.partSize = partSize;
            UploadInfo = TXOssUploader.NewUploadInfo(localFile, ossInfo, remotePath, taskType, picName, page, student);
        }

        /// <summary>
        /// An uploader whose part size is the program's AliOssPartialSize setting.
        /// </summary>
        public static Uploader CreateInstance(string localFile, OssInfo ossInfo, string remotePath, int taskType, string picName, int page, Student student)
        {
            return new Uploader(localFile, ossInfo, remotePath, taskType, picName, page, student, App.AliOssPartialSize);
        }

        public OssUploadInfo UploadInfo { get; private set; }

        public Action<Student> OnUploadCompleted { get; set; }

        public void Start()
        {
            var info = UploadInfo;
            var manager = UploadManager.Instance;
            try
            {
                var client = new OssClient(ossInfo.EndPoint, ossInfo.AccessKey, ossInfo.Secret);
                info.LocalFileLength = new FileInfo(info.LocalFile).Length;
                info.PartSize = partSize;
                info.TotalParts = (int)Math.Max(1, (info.LocalFileLength + partSize - 1) / partSize);
                info.ETagList = new List<PartETag>();
                manager.AddTask(info);
                manager.AddProgress(info);
                info.UploadId = client.InitiateMultipartUpload(info.BucketName, info.RemoteFile);
                using (var file = File.OpenRead(info.LocalFile))
                {
                    for (int part = 1; part <= info.TotalParts; part++)
                    {
                        var bytes = new byte[Math.Min(partSize, info.LocalFileLength - file.Position)];
                        file.Read(bytes, 0, bytes.Length);
                        info.ETagList.Add(client.UploadPart(info.BucketName, info.RemoteFile, info.UploadId, part, new MemoryStream(bytes)));
                        info.NextStartPart = part;
                        manager.UpdateProgress(info);
                    }
                }
                client.CompleteMultipartUpload(info.BucketName, info.RemoteFile, info.UploadId, info.ETagList);
                info.Status = 1;
                manager.UpdateStatusComplete(info.LocalTaskId);
                TXOssUploader.SetPicPath(student, info);
            }
            catch (Exception ex)
            {
                Log.Error("上传失败:" + info.LocalFile, ex);
                info.Status = 2;
                manager.UpdateStatusError(info.LocalTaskId);
                manager.NetError();
                return;
            }
            OnUploadCompleted?.Invoke(student);
        }
    }
}
