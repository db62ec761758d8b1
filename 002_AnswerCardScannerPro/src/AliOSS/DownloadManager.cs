/*
 * Keeps one process-wide table of OSS download tasks keyed by their local task id, and moves it to
 * and from the database. Callers get the single instance through Instance, add and remove tasks in
 * memory, call SaveProgress to write every task in one batch, and call RetriveProgress to load
 * saved tasks back into the same table. Database errors in both directions are logged and
 * swallowed, so neither call reports failure to its caller.
 */
using AnswerCardScannerPro.Core.DAL;
using Aliyun.OSS;
using Quanevel.Common.Utility.Logger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AnswerCardScannerPro.AliOSS
{
    public class DownloadManager
    {
        private static object _object = new object();
        private static DownloadManager _instance = null;

        private DownloadManager()
        {
            AllDownloadingTask = new Dictionary<string, OssDownloadInfo>();
        }

        /// <summary>
        /// OSS文件同步单例
        /// </summary>
        public static DownloadManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops a
                // thread that waited on the lock from building a second instance.
                if (_instance == null)
                {
                    lock (_object)
                    {
                        if (_instance == null)
                        {
                            _instance = new DownloadManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 全部下载任务
        /// </summary>
        public Dictionary<string, OssDownloadInfo> AllDownloadingTask { get; private set; }

        /// <summary>
        /// 增加一个下载任务
        /// </summary>
        /// <param name="info"></param>
        public void AddTask(OssDownloadInfo info)
        {
            // Tasks without an id are ignored because the id is the dictionary key.
            if (info == null || String.IsNullOrEmpty(info.LocalTaskId))
                return;
            // Dictionary.Add throws ArgumentException if a task with the same id is already held.
            AllDownloadingTask.Add(info.LocalTaskId, info);
        }

        /// <summary>
        /// 删除一个下载任务
        /// </summary>
        /// <param name="info"></param>
        public void RemoveTask(OssDownloadInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.LocalTaskId))
                return;
            this.RemoveTask(info.LocalTaskId);
        }

        /// <summary>
        /// 根据任务ID删除下载任务
        /// </summary>
        /// <param name="taskId"></param>
        public void RemoveTask(string taskId)
        {
            if (string.IsNullOrEmpty(taskId))
                return;
            AllDownloadingTask.Remove(taskId);
        }

        /// <summary>
        /// 保存当前下载进度
        /// </summary>
        public void SaveProgress()
        {
            // An empty table writes nothing to the database.
            if (this.AllDownloadingTask == null || this.AllDownloadingTask.Count <= 0)
                return;

            AliOssDownloadInfoDal dal = new AliOssDownloadInfoDal();
            try
            {
                dal.AddBatch(this.AllDownloadingTask.Values.ToList());
            }
            catch (Exception e)
            {
                Log.Error(e, "", "1");
            }
        }

        /// <summary>
        /// 从数据库取出上次下载进度
        /// </summary>
        public void RetriveProgress()
        {
            //取出所有未下载完成的任务
            AliOssDownloadInfoDal infodal = new AliOssDownloadInfoDal();
            try
            {
                List<OssDownloadInfo> list = infodal.GetList("1=1", "1");
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // A saved row whose id is already in the table makes Add throw; the catch
                        // below logs it, and the rows after it are not loaded.
                        this.AllDownloadingTask.Add(item.LocalTaskId, item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }
    }
}
