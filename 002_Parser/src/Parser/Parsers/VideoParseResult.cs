using System.Collections.Generic;
using System.Xml;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A video found on a page, with a link for each of its formats
    /// </summary>
    public class VideoParseResult : ParseResult
    {
        List<VideoLink> videoLinks;
        int length;
        string artist;
        string relatedPlaylist;
        List<Recommendation> recommendations;

        /// <summary>
        /// Gets the links of the video, one for each format
        /// </summary>
        public List<VideoLink> VideoLinks { get { return videoLinks; } }

        /// <summary>
        /// Gets the length in seconds
        /// </summary>
        public int Length { get { return length; } }

        public string Artist { get { return artist; } }

        public bool IsVevo { get; set; }

        /// <summary>
        /// Gets the videos the site recommends beside this one; null when it names none
        /// </summary>
        public List<Recommendation> Recommendations { get { return recommendations; } }

        /// <summary>
        /// Gets or sets the address of the playlist the video was opened from (or of its channel); null when there is none
        /// </summary>
        public string RelatedPlaylist { get { return relatedPlaylist; } set { relatedPlaylist = value; } }

        public VideoParseResult(List<Recommendation> recommendations, List<VideoLink> videoLinks, List<PlaylistVideo> relatedVideos, string source, string title, int length,
            string image, string artist, AuthenticationNeededReason result, string url, string relatedPlaylist, string description)
            : base(source, title, image, result, url)
        {
            this.recommendations = recommendations;
            this.videoLinks = videoLinks;
            this.length = length;
            this.artist = artist;
            this.relatedPlaylist = string.IsNullOrEmpty(relatedPlaylist) ? null : relatedPlaylist;
        }

        public VideoParseResult(XmlElement e)
            : base(e)
        {
            length = Utils.ParseInt(Read(e, "Length"));
            artist = Read(e, "Artist");
            string related = Read(e, "RelatedPlaylist");
            relatedPlaylist = string.IsNullOrEmpty(related) ? null : related;
            IsVevo = Read(e, "IsVevo") == bool.TrueString;
        }

        public override XmlElement GetData(XmlDocument doc)
        {
            XmlElement e = base.GetData(doc);
            Write(e, "Length", length.ToString());
            Write(e, "Artist", artist);
            Write(e, "RelatedPlaylist", relatedPlaylist);
            Write(e, "IsVevo", IsVevo.ToString());
            return e;
        }

        /// <summary>
        /// The name of the song: the title without the artist before it
        /// </summary>
        public string GetSongName()
        {
            string title = Title ?? "";
            int dash = title.IndexOf(" - ");
            if (dash > 0)
                return title.Substring(dash + 3).Trim();
            return title;
        }
    }
}
