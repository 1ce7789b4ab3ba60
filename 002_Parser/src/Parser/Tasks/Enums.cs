/*
 * Status, error and progress codes for tasks, where many members are aliases sharing one numeric
 * value, so the old and new names compare equal.
 */
namespace Parser.Tasks
{
    /// <summary>
    /// A member placed after an alias continues from the alias's value: Downloading is 1 because
    /// TASK_INIT equals Parsing (0). Adding a member shifts every non-alias value after it.
    /// </summary>
    public enum TaskStatus
    {
        Parsing,
        InProcess = Parsing,
        TASK_INIT = Parsing,
        Downloading,
        TASK_DOWNLOADING = Downloading,
        Converting,
        TASK_CONVERTING = Converting,
        Complete,
        Completed = Complete,
        TASK_COMPLETE = Complete,
        Failed,
        TASK_ERROR = Failed,
        Deleted
    }

    public enum TaskErrors
    {
        ParseError,
        PARSE_ERROR = ParseError,
        /// <summary>
        /// DownloadError shares ParseError's value, so the two cannot be told apart at run time.
        /// </summary>
        DownloadError = ParseError,
        ConversionError,
        ConvertError = ConversionError,
        LoginRequiered,
        LOGIN_REQUIRED = LoginRequiered,
        LoginNotCalled = LoginRequiered,
        AccessDenied,
        BadDest = AccessDenied,
        FileSavingFailure = AccessDenied,
        PartOfPlaylist,
        PlaylistFailed = PartOfPlaylist,
        PrivateVideo,
        PRIVATE_VIDEO = PrivateVideo,
        Aborted,
        UserExit = Aborted,
        /// <summary>
        /// NoError comes last with value 7, not 0, so a default-initialized TaskErrors reads as
        /// ParseError.
        /// </summary>
        NoError
    }

    public enum ProgressState
    {
        Reconnecting,
        RECONNECTING = Reconnecting,
        Downloading,
        DOWNLOADING = Downloading,
        Converting,
        CONVERTING = Converting,
        /// <summary>
        /// Post is an alias of Converting, not a separate state.
        /// </summary>
        Post = Converting,
        Pause,
        Paused = Pause,
        PAUSED = Pause,
        Error,
        Complete,
        Success = Complete,
        Waiting
    }
}
