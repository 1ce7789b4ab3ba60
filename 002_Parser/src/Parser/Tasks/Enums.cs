namespace Parser.Tasks
{
    public enum TaskStatus
    {
        Parsing,
        InProcess = Parsing,
        Downloading,
        Converting,
        Complete,
        Failed,
        Deleted
    }

    public enum TaskErrors
    {
        ParseError,
        ConversionError,
        LoginRequiered,
        AccessDenied,
        PartOfPlaylist,
        PrivateVideo
    }

    public enum ProgressState
    {
        Reconnecting,
        Downloading,
        Converting,
        Pause,
        Error,
        Complete
    }
}
