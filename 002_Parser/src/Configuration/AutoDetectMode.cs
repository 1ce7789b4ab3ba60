namespace Configuration
{
    /// <summary>
    /// What happens when the user copies a link that a parser supports
    /// </summary>
    public enum AutoDetectMode
    {
        /// <summary>
        /// Collect and download: the user is asked what to download (the default)
        /// </summary>
        AddToCommentCollectionAndDownload,

        /// <summary>
        /// Collect only: the user is asked what to download, the same way
        /// </summary>
        AddToCommentCollection,

        /// <summary>
        /// Copied links are not watched (the user chose not to be asked again)
        /// </summary>
        None,
        NO = None,
        Dismiss = None,

        /// <summary>
        /// A copied link is downloaded at once, as a single file
        /// </summary>
        DownloadImmediately,
        Single = DownloadImmediately,
        Off = DownloadImmediately,

        /// <summary>
        /// A copied link is downloaded at once, as a playlist when it is one
        /// </summary>
        DownloadSaveToMain,
        Playlist = DownloadSaveToMain
    }
}
