namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// ShowDialog installs as soon as the package is ready; Show only shows the window.
    /// </summary>
    public enum UpdateType
    {
        ShowDialog,
        Show
    }

    public enum UpdateStateEnum
    {
        Default,
        Downloading,
        ReadyInstall,
        DownloadErro
    }

    /// <summary>
    /// The states a transfer passes through.
    /// </summary>
    public enum TaskState
    {
        Waiting,
        Running,
        Paused,
        Error,
        Ended
    }
}
