/*
 * Runs queued uploaders one at a time, in the order they were enqueued, on a single background
 * thread that the constructor starts. EnqueueTask can be called from any thread and returns at
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Network.TXOSS
{
    /// <summary>
    /// 上传线程：a background thread that runs its queued uploads one after another.
    /// </summary>
    public class UploadThread
    {
        private readonly BlockingCollection<TXOssUploader> queue = new BlockingCollection<TXOssUploader>();

        public UploadThread()
        {
            new Thread(Run) { IsBackground = true, Name = "UploadThread" }.Start();
        }

        public void EnqueueTask(TXOssUploader uploader)
        {
            queue.Add(uploader);
        }

        private void Run()
        {
            // Blocks while the queue is empty and, since nothing completes adding, runs for the
            // life of the process. An exception from one upload is logged and the next upload
            // still runs.
            foreach (var uploader in queue.GetConsumingEnumerable())
            {
                try
                {
                    uploader.Start();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                }
            }
        }
    }
}
