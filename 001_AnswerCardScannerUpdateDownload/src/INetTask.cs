using System;

namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// One transfer. ProgressChanged carries the percent done, 0 to 100.
    /// </summary>
    public interface INetTask
    {
        string Id { get; }

        DateTime CreatedDateTime { get; }

        TaskState State { get; }

        void Start();

        void Pause();

        event Action<INetTask> Completed;

        event Action<INetTask, TaskState> StateChanged;

        event Action<INetTask, double> ProgressChanged;
    }
}
