/*
 * Keeps the process-wide lists of OSS upload tasks and relays their progress and status to the
 * database through AliOssUploadInfoDal. AddTask puts a new task in both lists, while
 * RetriveProgress only refills AllUploadingTask from saved rows, so restored tasks are not counted
 * by UploadingCount and are not written again by SaveProgress. Every database call logs and
 * swallows exceptions. NetError starts a 30-second UI-thread timer that keeps restarting uploads
 * and, once nothing is pending and every scanned page has a picture path, re-sends the completion
 * call for each remaining student and then stops itself.
 */
using Aliyun.OSS;
using AnswerCardScannerPro.Core.DAL;
using Quanevel.Common.Utility.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NTwain.Data;
using NTwain;
using AnswerCardScannerPro.Models;
using AnswerCardScannerWebSocket;
using AnswerCardScannerPro.Service;

namespace AnswerCardScannerPro.AliOSS
{
    public class UploadManager
    {
        private static object _object = new object();
        private static UploadManager _instance = null;
        /// <summary>
        /// Tasks added through AddTask, in the order added; SaveProgress writes this list, not
        /// AllUploadingTask.
        /// </summary>
        public List<OssUploadInfo> UploadingTask;

        private UploadManager()
        {
            AllUploadingTask = new List<OssUploadInfo>();
            UploadingTask = new List<OssUploadInfo>();
        }

        /// <summary>
        /// OSS文件同步单例
        /// </summary>
        public static UploadManager Instance
        {
            get
            {
                // The outer check skips locking once the manager is built; the inner one stops a
                // waiting thread from building a second manager.
                if (_instance == null)
                {
                    lock (_object)
                    {
                        if (_instance == null)
                        {
                            _instance = new UploadManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The tasks added so far; App picks an upload thread from it so the five take turns.
        /// </summary>
        public int UploadingCount
        {
            get { return UploadingTask.Count; }
        }

        /// <summary>
        /// 全部上传任务
        /// </summary>
        public List<OssUploadInfo> AllUploadingTask { get; private set; }

        /// <summary>
        /// 增加一个上传任务
        /// </summary>
        /// <param name="info"></param>
        public void AddTask(OssUploadInfo info)
        {
            if (info == null || String.IsNullOrEmpty(info.LocalTaskId))
                return;
            // New tasks go to the front of the full list, so it runs newest first, but to the end
            // of UploadingTask.
            AllUploadingTask.Insert(0,info);
            UploadingTask.Add(info);
        }
        /// <summary>
        /// 保存当前上传进度
        /// </summary>
        public void SaveProgress()
        {
            if (this.UploadingTask == null || this.UploadingTask.Count <= 0)
                return;

            AliOssUploadInfoDal dal = new AliOssUploadInfoDal();
            try
            {
                // The whole list goes in one batch call; a failure is logged and nothing is
                // reported to the caller.
                dal.AddBatch(this.UploadingTask);
            }
            catch (Exception e)
            {
                Log.Error(e, "", "1");
            }
        }

        /// <summary>
        /// 保存单个上传信息
        /// </summary>
        /// <param name="model"></param>
        public void AddProgress(OssUploadInfo model)
        {
            AliOssUploadInfoDal dal = new AliOssUploadInfoDal();
            try
            {
                dal.Add(model);
            }
            catch (Exception e)
            {
                Log.Error(e, "", "1");
            }
        }
        /// <summary>
        /// 从数据库取出上次上传进度
        /// </summary>
        public void RetriveProgress()
        {
            //取出所有上传中或已完成的保存试卷更新任务
            AliOssUploadInfoDal infodal = new AliOssUploadInfoDal();
            try
            {
                // Only task type 1 rows with Status 0 or 1 come back; rows with status 2 or -1
                // stay out. If GetList throws, the catch logs it and nothing is added.
                var list = infodal.GetList(false).FindAll(c => c.TaskType == 1 && (c.Status == 0 || c.Status == 1));
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        this.AllUploadingTask.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }
        /// <summary>
        /// 更新上传进度
        /// </summary>
        /// <param name="info"></param>
        public void UpdateProgress(OssUploadInfo info)
        {
            AliOssUploadInfoDal dal = new AliOssUploadInfoDal();
            try
            {
                dal.UpdateProgress(info);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }

        /// <summary>
        /// 更新状态为上传失败
        /// </summary>
        /// <returns></returns>
        public bool UpdateStatusError(string taskID)
        {
            return UpdateStatus(taskID, 2);
        }

        /// <summary>
        /// 更新状态为上传完成
        /// </summary>
        /// <returns></returns>
        public bool UpdateStatusComplete(string taskID)
        {
            return UpdateStatus(taskID, 1);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public bool Delete(string taskID)
        {
            return UpdateStatus(taskID, -1);
        }

        /// <summary>
        /// 更新任务状态
        /// </summary>
        /// <returns></returns>
        private bool UpdateStatus(string taskID, int status)
        {
            AliOssUploadInfoDal dal = new AliOssUploadInfoDal();
            try
            {
                // True only when the DAL reports at least one affected row; an exception is logged
                // and gives false. Delete goes through this same call with status -1.
                return dal.UpdateStatus(taskID, status) > 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
            return false;
        }

        /// <summary>
        /// Created by NetError and dropped again when a tick finds nothing left to do.
        /// </summary>
        DispatcherTimer dtimer;

        public void NetError()
        {
            // IsRunTimer makes repeat calls while the timer runs do nothing, so only one timer
            // ticks at a time.
            if (!IsRunTimer)
            {
                IsRunTimer = true;
                // Tied to the application dispatcher, so each tick runs on the UI thread at Render
                // priority.
                dtimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render, Application.Current.Dispatcher);
                dtimer.Tick += dtimer_Tick;
                dtimer.Interval = TimeSpan.FromSeconds(30);
                dtimer.Start();
            }
        }

        /// <summary>
        /// 重新发送消息
        /// </summary>
        private void ReSendData()
        {
            try
            {
                // Iterates a copy because matched students are removed from App.ScanStuList inside
                // the loop.
                List<Student> studentList = new List<Student>(App.ScanStuList);
                foreach (var item in studentList)
                {
                    // Each student whose completion call returns true is passed on through the
                    // WebSocket server's eachMessage and removed; a false result leaves the
                    // student for the next tick.
                    if (QuanonexServices.SaveUploadComlete(item))
                    {
                        ReturnResult result = new ReturnResult();
                        result.errorCode = "400";
                        result.message = "上传完成!";
                        result.actionId = "999";
                        WebSocketServerFactory.GetInstances().eachMessage(result);
                        App.ChangeScanStuList(l => l.Remove(item));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the pass and leaves the remaining students in the list.
                Log.Error(ex, "", "1");
            }
        }

        private bool IsRunTimer = false;

        private void dtimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Uploads are restarted on every tick, before the checks below.
                App.ReStartAllupload(true);
                // The platform setting picks which DAL's pending list is checked; the two branches
                // are otherwise the same.
                if (App.User.OssInfoModel.Platform == "6")
                {
                    TXOssUploadInfoDal TxDal = new TXOssUploadInfoDal();
                    var listTx = TxDal.GetList(true);
                    if (listTx == null || listTx.Count == 0)
                    {
                        // Continues only when no page of any scanned student lacks a PicPath;
                        // otherwise the timer keeps ticking.
                        if (App.ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath))) == 0)
                        {
                            if (App.ScanStuList.Count > 0)
                            {
                                ReSendData();
                            }
                            else
                            {
                                // With nothing pending and no students left, the timer is stopped
                                // and the flag cleared so a later NetError can start a new one.
                                dtimer.Stop();
                                IsRunTimer = false;
                                dtimer = null;
                            }
                        }
                    }
                }
                else
                {
                    AliOssUploadInfoDal AliDal = new AliOssUploadInfoDal();
                    var list = AliDal.GetList(true);
                    if (list == null || list.Count == 0)
                    {
                        if (App.ScanStuList.Sum(x => x.PageList.Count(y => String.IsNullOrEmpty(y.PicPath))) == 0)
                        {
                            if (App.ScanStuList.Count > 0)
                            {
                                ReSendData();
                            }
                            else
                            {
                                dtimer.Stop();
                                IsRunTimer = false;
                                dtimer = null;
                            }
                        }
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
