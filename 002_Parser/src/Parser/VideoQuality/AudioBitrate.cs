namespace Parser.VideoQuality
{
    /// <summary>
    /// Audio bit rates, named by a letter and the kbps: AudioTask reads the number from the name
    /// </summary>
    public enum AudioBitrate
    {
        k128,
        k192,
        k320
    }
}
