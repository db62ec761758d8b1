/*
 * Holds one OSS upload task: where the local file goes, how far the multipart upload has got, the
 * exam and scan data it carries, and a status that the view binds to. The setters raise change
 * notifications for the derived text properties, so Progress, StatusStr and StatusColor are
 * recomputed from NextStartPart, TotalProgress, Status and IsPause when those change. Uploaded
 * parts are kept as PartETag objects, flattened into a string by GetETagString and rebuilt by
 * SetETagListFromString.
 */
using AnswerCardScannerPro.Core.ViewModel;
using Aliyun.OSS;
using AnswerCardScanner.Update.Download;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;

namespace AnswerCardScannerPro.AliOSS
{
    /// <summary>
    /// OSS上传任务信息
    /// </summary>
    public class OssUploadInfo : ViewModel
    {
        /// <summary>
        /// 本地任务ID，用于区分任务
        /// </summary>
        public string LocalTaskId { get; set; }
        /// <summary>
        /// 本地文件名
        /// </summary>
        public string LocalFile { get; set; }

        /// <summary>
        /// 本地临时存储文件名
        /// </summary>
        public string LocalTempFile { get; set; }

        /// <summary>
        /// Upload的ID
        /// </summary>
        public string UploadId { get; set; }

        /// <summary>
        /// 远程文件存储路径
        /// </summary>
        public string RemoteFile { get; set; }

        /// <summary>
        /// Backing field for IsPause; a true value overrides Status in both the status text and the
        /// colour.
        /// </summary>
        private bool isPause;

        /// <summary>
        /// 上传配置对象名称
        /// </summary>
        public string BucketName { get; set; }

        /// <summary>
        /// 上传Part异常处理
        /// </summary>
        public bool IsPause
        {
            get { return isPause; }
            set 
            {
                isPause = value;
                this.RaisePropertyChanged("IsPause");
                // The status text and colour read the pause flag.
                this.RaisePropertyChanged("StatusStr");
                this.RaisePropertyChanged("StatusColor");
            }
        }


        /// <summary>
        /// 总文件大小
        /// </summary>
        public long LocalFileLength { get; set; }
        /// <summary>
        /// 分片Part大小
        /// </summary>
        public long PartSize { get; set; }

        private int nextStartPart;
        /// <summary>
        /// 下一个分片开始编号（当前上传进度）
        /// </summary>
        public int NextStartPart
        {
            get
            {
                // A completed task reports full progress: while Status is 1 the backing field is
                // overwritten with TotalProgress on every read, whatever value was last set.
                if (this.Status == 1)
                {
                    nextStartPart = this.TotalProgress;
                }
                return nextStartPart;
            }
            set
            {
                nextStartPart = value;
                this.RaisePropertyChanged("NextStartPart");
                this.RaisePropertyChanged("Progress");
                this.RaisePropertyChanged("Status");//用户重试，会改变状态
                this.RaisePropertyChanged("StatusStr");//用户重试，会改变状态
            }
        }

        /// <summary>
        /// 总分片数
        /// </summary>
        public int TotalParts { get; set; }

        /// <summary>
        /// 已上传的分片列表
        /// </summary>
        public List<PartETag> ETagList { get; set; }
        
        /// <summary>
        /// Separators for the ETag string: each part becomes number, colon, tag, semicolon, so
        /// parts 1 and 2 give "1:abc;2:def;".
        /// </summary>
        const char ETagStringSeparator = ';';
        const char ETagStringInnerSeparator = ':';

        /// <summary>
        /// 从跳转保存试卷参数
        /// </summary>
        public string SavePapersPara { get; set; }

        /// <summary>
        /// 1.保存试卷更新  2.保存试卷 3.图片裁剪
        /// </summary>
        public int TaskType { get; set; }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string PackName { get; set; }

        /// <summary>
        /// 试卷数量
        /// </summary>
        public int PaperCount { get; set; }

        /// <summary>
        /// 考试id
        /// </summary>
        public string ExamId { get; set; }

        /// <summary>
        /// 科目id
        /// </summary>
        public string SubjectId { get; set; }

        /// <summary>
        /// The student this page belongs to, as App rebuilds it from the saved rows.
        /// </summary>
        public string UserId { get; set; }
        public string machineNo { get; set; }
        public string batchNo { get; set; }
        public string SubjectNumId { get; set; }
        public string ExamNumId { get; set; }
        public int scanOrder { get; set; }
        public string recogParam { get; set; }
        public string OrgaId { get; set; }
        public int page { get; set; }
        public string picName { get; set; }

        public string EndPoint;

        public string AccessKeyId;
        public string StudentKey;
        public string AccessKeySecret;

        /// <summary>
        /// Status values 0, 1 and 2 are listed in the summary below; only 1 changes what
        /// NextStartPart, StatusStr and StatusColor return.
        /// </summary>
        private int _status;
        /// <summary>
        /// 试卷状态 0:上传中 1:上传完成  2:上传失败
        /// </summary>
        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                this.RaisePropertyChanged("StatusStr");
                this.RaisePropertyChanged("StatusColor");
            }
        }

        /// <summary>
        /// 试卷批号名称 
        /// </summary>
        public string ExamName { get; set; }

        /// <summary>
        /// 试卷科目名称 
        /// </summary>
        public string SubjectName { get; set; }

        /// <summary>
        /// 获取分块上传完成ETag合集字符串
        /// </summary>
        /// <returns></returns>
        public string GetETagString()
        {
            // No parts gives an empty string, which SetETagListFromString turns back into an empty
            // list.
            if (ETagList == null || ETagList.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (var item in ETagList)
            {
                // Every entry, the last included, ends with the separator; the parser drops the
                // resulting empty piece.
                sb.Append(item.PartNumber).Append(ETagStringInnerSeparator).Append(item.ETag).Append(ETagStringSeparator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 从字符串中获取分块上传完成ETag合集
        /// </summary>
        /// <param name="eTagString"></param>
        public void SetETagListFromString(string eTagString)
        {
            // The list is replaced before any check, so empty or unparsable input leaves an empty
            // list rather than the previous one.
            ETagList = new List<PartETag>();
            // The literal text "null" in any letter case is treated like an empty string.
            if (String.IsNullOrEmpty(eTagString) || eTagString.ToLower() == "null")
                return;

            string[] eTags = eTagString.Split(new char[] { ETagStringSeparator }, StringSplitOptions.RemoveEmptyEntries);

            if (eTags == null || eTags.Length == 0)
                return;
            foreach (var eTag in eTags)
            {
                string[] kv = eTag.Split(ETagStringInnerSeparator);
                // Pieces without exactly one colon, or whose number does not parse as an int, are
                // skipped silently; a tag that itself contains a colon is therefore dropped.
                if (kv.Length == 2)
                {
                    int partNumeber = -1;
                    if (int.TryParse(kv[0], out partNumeber))
                    {
                        PartETag p = new PartETag(partNumeber, kv[1]);
                        ETagList.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// 上传进度文本信息
        /// </summary>
        public string Progress
        {
            get
            {
                // This branch also covers a TotalProgress of 0 whenever NextStartPart is not
                // negative, so the division below does not see zero in that case.
                if (this.NextStartPart >= this.TotalProgress)
                {
                    return "100%";
                }
                else
                {
                    // Integer arithmetic truncates: with TotalParts 7 and TaskType 1,
                    // TotalProgress is 8, and NextStartPart 3 gives 300 / 8 = 37, shown as "37%".
                    return (this.NextStartPart * 100 / this.TotalProgress).ToString("f0") + "%";
                }

            }
        }

        /// <summary>
        /// 状态文本信息
        /// </summary>
        public string StatusStr
        {
            get
            {
                // Pause is checked first, so a paused task reads as failed whatever its Status.
                if (this.IsPause)
                    return "上传失败";
                else
                {
                    // Any Status other than 1, including 2, is shown as still uploading unless
                    // IsPause is set.
                    if (Status != 1)
                        return "正在上传";
                    else
                        return "上传成功";
                }
            }
        }

        /// <summary>
        /// 状态文本前景色
        /// </summary>
        public Brush StatusColor
        {
            get
            {
                // Same order as StatusStr: paused gives RGB ff,66,66, unfinished gives 0e,9b,ff,
                // finished gives 4c,4c,4c; a new brush is created on every read.
                if (!this.IsPause)
                {
                    if (Status != 1)
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x0e, 0x9b, 0xff));
                    else
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x4c, 0x4c, 0x4c));
                }
                else
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0x66, 0x66));
            }
        }

        /// <summary>
        /// 总进度
        /// </summary>
        public int TotalProgress
        {
            get
            {
                // Task type 1 counts one step more than its parts, so with 5 parts the progress
                // reaches 100% only when NextStartPart is 6; other types count parts only.
                if (this.TaskType != 1)
                    return this.TotalParts;
                return this.TotalParts + 1;
            }
        }
        /// <summary>
        /// 重试
        /// </summary>
        public DelegateCommand RetryCommand { get; set; }

        /// <summary>
        /// 构造函数，初始化重试事件
        /// </summary>
        public OssUploadInfo()
        {
            // Each instance gets its own command bound to its own RetryCommandExcuted.
            this.RetryCommand = new DelegateCommand(RetryCommandExcuted);
        }

        /// <summary>
        /// 执行重试
        /// </summary>
        private void RetryCommandExcuted()
        {
            // Only the pause flag is cleared; Status and NextStartPart stay as they are, and the
            // IsPause setter refreshes the status text and colour.
            this.IsPause = false;
        }
    }
}
