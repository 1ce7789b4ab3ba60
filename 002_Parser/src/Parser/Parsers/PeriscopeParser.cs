/*
 * Rewrites a Periscope broadcast address to the public access API and parses the JSON it returns.
 * A running broadcast gives one live link; a finished one gives the replay's HLS links. The static
 * ExtractLinks and ExtractLink turn an HLS playlist into links made of absolute segment addresses
 * that are merged in order. Other parsers call ExtractLinks with their own fetch function. A
 * master playlist yields one link per distinct height, and each variant playlist is fetched
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Periscope broadcasts (pscp.tv/w/&lt;id&gt;, periscope.tv/&lt;user&gt;/&lt;id&gt;): the public access API gives the replay
    /// or live HLS playlist. Also reads HLS playlists for the other parsers.
    /// </summary>
    public class PeriscopeParser : ParserBase
    {
        /// <summary>
        /// The id is at least 13 letters or digits after /w/ or after a user name segment.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"(pscp|periscope)\.tv/(w|[^/?#]+)/(?<id>[0-9A-Za-z]{13,})");

        #region Constructor
        public PeriscopeParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.Periscope;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" on Periscope");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" on Periscope", "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // The API address replaces the page address, so PageContent becomes the API's JSON.
            parseConfig.Url = "https://api.periscope.tv/api/v2/accessVideoPublic?broadcast_id=" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject stream = JObject.Parse(parseConfig.PageContent);
            JToken broadcast = stream["broadcast"];
            List<VideoLink> links = new List<VideoLink>();
            int length = 0;
            // RUNNING means live: the link is the playlist address itself, with a fixed 720
            // quality and a length of 0.
            if ((string)broadcast["state"] == "RUNNING")
            {
                // a live media playlist: the download task keeps refreshing it
                links.Add(new VideoLink((string)stream["hls_url"], new FormatInfo("mp4", 720, 128, false, false)) { IsLive = true });
            }
            else
            {
                // replay_url is preferred; hls_url is used when it is absent.
                links = ExtractLinks((string)(stream["replay_url"] ?? stream["hls_url"]), url => RetrieveURL(url), 720, "mp4");
                // The length is end minus start in whole seconds, e.g. a start of 10:00:00 and an
                // end of 10:02:30 give 150.
                length = (int)((DateTime)broadcast["end"] - (DateTime)broadcast["start"]).TotalSeconds;
            }
            // status serves as the title text. The page address is rebuilt from the broadcast id.
            return new VideoParseResult(null, links, null, GetSource(), (string)broadcast["status"] ?? "Periscope Broadcast", length,
                                        (string)broadcast["image_url"], (string)(broadcast["user_display_name"] ?? broadcast["username"]),
                                        AuthenticationNeededReason.None, "https://www.pscp.tv/w/" + (string)broadcast["id"], "", "");
        }

        /// <summary>
        /// Builds one link from an HLS media playlist: its segments (after the EXT-X-MAP init segment, if any), resolved against the playlist's address
        /// </summary>
        public static VideoLink ExtractLink(string m3u8Url, string m3u8Content, int quality, string format)
        {
            Uri baseUri = new Uri(m3u8Url);
            List<string> segments = new List<string>();
            // The init segment is added first, so the merged output starts with it.
            Match map = Regex.Match(m3u8Content, "#EXT-X-MAP:URI=\"(?<uri>[^\"]+)\"");
            if (map.Success)
            {
                segments.Add(new Uri(baseUri, map.Groups["uri"].Value).AbsoluteUri);
            }
            foreach (string line in m3u8Content.Split('\n'))
            {
                string segment = line.Trim();
                if (segment.Length > 0 && !segment.StartsWith("#"))
                {
                    segments.Add(new Uri(baseUri, segment).AbsoluteUri);
                }
            }
            // BinaryMerge marks the segments to be joined in order into one file.
            return new VideoLink(segments, new FormatInfo(format, quality, 128, false, false)) { BinaryMerge = true };
        }

        /// <summary>
        /// The links of an HLS playlist: one per resolution of a master playlist, or the media playlist itself with the given quality
        /// </summary>
        internal static List<VideoLink> ExtractLinks(string m3u8Url, Func<string, string> retrieve, int quality, string format)
        {
            string content = retrieve(m3u8Url);
            List<VideoLink> links = new List<VideoLink>();
            // No EXT-X-STREAM-INF tag means a media playlist, which becomes the only link with the
            // caller's quality.
            if (!content.Contains("#EXT-X-STREAM-INF"))
            {
                links.Add(ExtractLink(m3u8Url, content, quality, format));
                return links;
            }
            // Each match pairs a tag's attributes with the next line that starts with neither #
            // nor whitespace: the variant's address.
            foreach (Match m in Regex.Matches(content, @"#EXT-X-STREAM-INF:(?<attributes>[^\r\n]*)\s+(?<uri>[^#\s][^\r\n]*)"))
            {
                Match resolution = Regex.Match(m.Groups["attributes"].Value, @"RESOLUTION=\d+x(?<height>\d+)");
                // RESOLUTION=1280x720 gives 720; a variant without RESOLUTION takes the given
                // quality.
                int height = resolution.Success ? int.Parse(resolution.Groups["height"].Value) : quality;
                // Only the first variant of each height is kept, so variants that differ only in
                // bitrate are fetched once.
                if (!links.Exists(link => link.FormatInfo.Height == height))
                {
                    string variantUrl = new Uri(new Uri(m3u8Url), m.Groups["uri"].Value.Trim()).AbsoluteUri;
                    links.Add(ExtractLink(variantUrl, retrieve(variantUrl), height, format));
                }
            }
            return links;
        }

        public override string GetSource()
        {
            return "Periscope";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
