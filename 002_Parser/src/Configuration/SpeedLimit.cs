namespace Configuration
{
    /// <summary>
    /// The most that all downloads together may read in a second
    /// </summary>
    public enum SpeedLimit
    {
        Disabled,
        Fastest,
        Fast,
        Medium,
        Slow,
        Slowest
    }
}
