namespace Configuration
{
    /// <summary>
    /// The audio quality the user chooses; in the order of AudioBitrate
    /// </summary>
    public enum AudioQuality
    {
        Low,
        Standard,
        High
    }

    /// <summary>
    /// The largest video height the user wants, named by a letter and the height
    /// </summary>
    public enum VideoQuality
    {
        p240,
        p360,
        p400,
        p480,
        p720,
        p1080,
        p2160
    }
}

namespace Configuration
{
    /// <summary>
    /// Which of the qualities the playlist screen takes: the normal one, the best one or the user's own
    /// </summary>
    public enum Quality
    {
        Normal,
        Best,
        Custom
    }

    /// <summary>
    /// The audio formats the user can choose, named by an underscore and the file extension
    /// </summary>
    public enum AudioFormat
    {
        _mp3,
        _m4a,
        _aac,
        _wav
    }

    /// <summary>
    /// The video formats the user can choose, named by an underscore and the file extension
    /// </summary>
    public enum VideoFormat
    {
        _mp4,
        _avi,
        _wmv,
        _flv,
        _3gp,
        _webm
    }

    /// <summary>
    /// What a live stream is downloaded as
    /// </summary>
    public enum LiveVideoMode
    {
        Video,
        Audio
    }
}
