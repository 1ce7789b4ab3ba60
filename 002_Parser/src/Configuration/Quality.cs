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
