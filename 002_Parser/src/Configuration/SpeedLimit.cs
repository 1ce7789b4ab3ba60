namespace Configuration
{
    /// <summary>
    /// The most that all downloads together may read in a second
    /// </summary>
    public enum SpeedLimit
    {
        Disabled,
        Normal = Disabled,
        Fastest,
        Demo = Fastest,
        Fast,
        Medium,
        Average = Medium,
        Slow,
        Low = Slow,
        Slowest,
        Free = Slowest
    }
}
