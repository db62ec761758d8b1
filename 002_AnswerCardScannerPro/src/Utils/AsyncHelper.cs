using System;
using System.ComponentModel;

namespace AnswerCardScannerPro.Utils
{
    /// <summary>
    /// Runs work on a BackgroundWorker; completed, when given, runs on the caller's context after it.
    /// </summary>
    public static class AsyncHelper
    {
        public static void DoAsync(Action work, Action<RunWorkerCompletedEventArgs> completed)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => work();
            if (completed != null)
            {
                worker.RunWorkerCompleted += (s, e) => completed(e);
            }
            worker.RunWorkerAsync();
        }
    }
}
