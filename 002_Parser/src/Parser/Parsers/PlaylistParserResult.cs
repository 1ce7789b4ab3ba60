/*
 * Holds a playlist's videos and its premium flag on top of ParseResult's common fields, and saves
 * them to XML and restores them from it. GetData writes an OnlyInPremium value and a Videos
 * element with one Video child per entry and one attribute per field. The XML constructor reads
 * the same names back.
 */
using System.Collections.Generic;
using System.Xml;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A playlist found on a page: the videos the user chooses from
    /// </summary>
    public class PlaylistParserResult : ParseResult
    {
        List<PlaylistVideo> videos;
        bool onlyInPremium;

        public List<PlaylistVideo> Videos { get { return videos; } set { videos = value; } }

        /// <summary>
        /// Gets or sets whether the limited (trial) version may not download the playlist
        /// </summary>
        public bool OnlyInPremium { get { return onlyInPremium; } set { onlyInPremium = value; } }

        /// <summary>
        /// videos may be null; GetData then writes an empty Videos element.
        /// </summary>
        public PlaylistParserResult(List<PlaylistVideo> videos, string title, string source, string image, AuthenticationNeededReason result, string url,
            bool onlyInPremium = true, string artist = "", bool singleVideo = false, bool _adult = false)
            : base(source, title, image, result, url)
        {
            this.videos = videos;
            this.onlyInPremium = onlyInPremium;
        }

        public PlaylistParserResult(XmlElement e)
            : base(e)
        {
            // Any value but exactly False reads as true.
            onlyInPremium = Read(e, "OnlyInPremium") != bool.FalseString;
            videos = new List<PlaylistVideo>();
            XmlElement list = e["Videos"];
            if (list != null)
            {
                // Each child element becomes a video; an absent attribute reads as an empty
                // string.
                foreach (XmlElement v in list.ChildNodes)
                    videos.Add(new PlaylistVideo(v.GetAttribute("Title"), v.GetAttribute("Url"), v.GetAttribute("Time"), v.GetAttribute("Image"), v.GetAttribute("Author")));
            }
        }

        public override XmlElement GetData(XmlDocument doc)
        {
            XmlElement e = base.GetData(doc);
            Write(e, "OnlyInPremium", onlyInPremium.ToString());
            XmlElement list = doc.CreateElement("Videos");
            if (videos != null)
            {
                foreach (PlaylistVideo video in videos)
                {
                    XmlElement v = doc.CreateElement("Video");
                    // Null fields are written as empty strings, which the XML constructor reads
                    // back as empty rather than null.
                    v.SetAttribute("Title", video.Title ?? "");
                    v.SetAttribute("Url", video.VideoUrl ?? "");
                    v.SetAttribute("Time", video.Time ?? "");
                    v.SetAttribute("Image", video.Image ?? "");
                    v.SetAttribute("Author", video.Author ?? "");
                    list.AppendChild(v);
                }
            }
            e.AppendChild(list);
            return e;
        }
    }
}
