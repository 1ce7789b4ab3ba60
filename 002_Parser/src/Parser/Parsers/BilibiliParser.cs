/*
 * Turns a bilibili video page into a downloadable result. A URL is accepted only if the base check
 * and the video-address pattern both pass. ParserContent reads two JSON blobs embedded in the
 * page's scripts. From the play data it pairs every AVC video stream with the single best audio
 * stream, and from the initial state it takes the title, duration, thumbnail and uploader. Every
 * request and stream link carries the site as referer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A bilibili video (bilibili.com/video/BV&lt;id&gt; or av&lt;id&gt;, ?p=&lt;part&gt;): the page's __INITIAL_STATE__ gives the details,
    /// its __playinfo__ the DASH streams: each AVC video with the best audio, both fetched with the site as referer
    /// </summary>
    public class BilibiliParser : ParserBase
    {
        private const string Referer = "https://www.bilibili.com/";
        /// <summary>
        /// Matches BV plus exactly ten letters or digits, or av plus digits, in any letter case.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"bilibili\.com/video/(BV[0-9A-Za-z]{10}|av\d+)", RegexOptions.IgnoreCase);

        #region Constructor
        public BilibiliParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("_哔哩哔哩");
        }

        public override string FixTitle(string title)
        {
            // Cuts everything from the first site suffix to the end of the title.
            return Regex.Replace(title, "_哔哩哔哩.*$", "");
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken dash = JObject.Parse(FindStringBetween(parseConfig.PageContent, "window.__playinfo__=", "</script>"))["data"]["dash"];
            JToken videoData = JObject.Parse(FindStringBetween(parseConfig.PageContent, "window.__INITIAL_STATE__=", ";(function"))["videoData"];
            // The audio stream with the highest bandwidth wins; with no audio streams this is
            // null.
            JToken audio = dash["audio"].OrderByDescending(stream => (int)stream["bandwidth"]).FirstOrDefault();
            List<VideoLink> links = new List<VideoLink>();
            // Only streams whose codecs start with avc are kept; other codecs are skipped.
            foreach (JToken video in dash["video"].Where(stream => ((string)stream["codecs"]).StartsWith("avc")))
            {
                VideoLink link = new VideoLink((string)video["baseUrl"], new FormatInfo("mp4", (int)video["height"], 128, false, false), 0, Referer);
                if (audio != null)
                {
                    // The same best audio stream is attached to every video link.
                    link.Audio = new VideoLink((string)audio["baseUrl"], new FormatInfo("m4a", 0, 128, false, false), 0, Referer);
                }
                links.Add(link);
            }
            string title = (string)videoData["title"];
            JArray pages = (JArray)videoData["pages"];
            // The part number is 1-based. For example, ?p=3 on a five-part video appends the name
            // of pages[2].
            int part = Utils.ParseInt(Regex.Match(parseConfig.Url, @"[?&]p=(\d+)").Groups[1].Value);
            // Only multi-part videos with a part number between 1 and the page count get a suffix.
            if (pages != null && pages.Count > 1 && part >= 1 && part <= pages.Count)
            {
                title += " - " + pages[part - 1]["part"];
            }
            return new VideoParseResult(null, links, null, GetSource(), title, (int)videoData["duration"], ((string)videoData["pic"]).Replace("http://", "https://"),
                                        (string)videoData["owner"]["name"], AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Responses are decompressed from gzip or deflate automatically.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Referer = Referer;
        }

        public override string GetSource()
        {
            return "bilibili";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
