using System.Collections.Generic;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// The subtitle tracks of a video
    /// </summary>
    public class SubtitleParseResult : ParseResult
    {
        /// <summary>
        /// Gets the tracks, an empty list when the video has none
        /// </summary>
        public List<SubtitleTrack> Tracks { get; private set; }

        /// <summary>
        /// Gets the id of the video on its site
        /// </summary>
        public string UrlID { get; private set; }

        public SubtitleParseResult(List<SubtitleTrack> tracks, string urlID, string source, string title, AuthenticationNeededReason result, string url)
            : base(source, title, "", result, url)
        {
            Tracks = tracks;
            UrlID = urlID;
        }
    }
}
