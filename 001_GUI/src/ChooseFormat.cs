namespace GUI
{
    /// <summary>
    /// What the user chose to download from a detected link
    /// </summary>
    public enum ChooseFormat
    {
        Canceled,
        Music,
        Video,
        PlayList
    }
}
