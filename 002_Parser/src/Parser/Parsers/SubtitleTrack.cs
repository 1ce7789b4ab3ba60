namespace Parser.Parsers
{
    /// <summary>
    /// A subtitle track of a video: its language and where to download it
    /// </summary>
    public class SubtitleTrack
    {
        /// <summary>
        /// Gets the address of the subtitle
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Gets the name of the language as the site shows it
        /// </summary>
        public string LangOriginal { get; private set; }

        public SubtitleTrack(string url, string langOriginal)
        {
            Url = url;
            LangOriginal = langOriginal;
        }
    }
}
