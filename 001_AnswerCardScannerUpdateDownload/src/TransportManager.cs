using System.Collections.Generic;
using System.Linq;

namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// The transfers of one kind; each manager type has one Instance.
    /// </summary>
    public class TransportManager<TTask, TManager>
        where TTask : class, INetTask
        where TManager : TransportManager<TTask, TManager>, new()
    {
        public static TManager Instance { get; } = new TManager();

        private readonly List<TTask> tasks = new List<TTask>();

        /// <summary>
        /// A copy, so callers may enumerate it while transfers are added or removed.
        /// </summary>
        public List<TTask> TaskList
        {
            get { lock (tasks) { return tasks.ToList(); } }
        }

        public TTask Add(TTask task, bool start)
        {
            lock (tasks)
            {
                tasks.Add(task);
            }
            if (start)
            {
                task.Start();
            }
            return task;
        }

        /// <summary>
        /// Drops the tasks with this id and stops any that still run.
        /// </summary>
        public void RemoveTask(string id)
        {
            List<TTask> removed;
            lock (tasks)
            {
                removed = tasks.FindAll(t => t.Id == id);
                tasks.RemoveAll(t => t.Id == id);
            }
            foreach (var task in removed)
            {
                task.Pause();
            }
        }

        public void ClearEnded()
        {
            lock (tasks)
            {
                tasks.RemoveAll(t => t.State == TaskState.Ended);
            }
        }
    }
}
