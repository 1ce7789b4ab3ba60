/*
 * Parses a TikTok video from the JSON in the page's rehydration script. ParserContent checks the
 * video-detail status first and returns an empty result marked Private or Forbidden when it is
 * nonzero. Otherwise it builds one mp4 link from the play address, or the download address when
 * that is empty, with the video's height and the site as referer. The page request carries the
 * same referer along with browser-like headers.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A TikTok video (tiktok.com/@&lt;user&gt;/video/&lt;id&gt;, or a vm.tiktok.com short link that leads there): the page's rehydration
    /// data gives the video's play address, which wants the page's cookies (kept by the authenticator) and the site as referer
    /// </summary>
    public class TiktokParser : ParserBase
    {
        private const string Referer = "https://www.tiktok.com/";
        /// <summary>
        /// Accepts full video addresses and short links on vm, vt or /t/; short links carry no id,
        /// so the result's address is rebuilt from the page's data.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"tiktok\.com/@[^/?#]+/video/\d+|(vm|vt)\.tiktok\.com/\w+|tiktok\.com/t/\w+");

        #region Constructor
        public TiktokParser(AuthenticatorBase authenticator)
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
            return title.EndsWith(" | TikTok");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | TikTok", "");
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string data = FindStringBetween(parseConfig.PageContent, "<script id=\"__UNIVERSAL_DATA_FOR_REHYDRATION__\" type=\"application/json\">", "</script>");
            // The whole path into the JSON must exist; a missing key makes the indexers throw
            // rather than give a failure result.
            JToken detail = JObject.Parse(data)["__DEFAULT_SCOPE__"]["webapp.video-detail"];
            int status = (int)detail["statusCode"];
            if (status != 0)
            {
                // 10216: a private video; others: removed or missing
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                            status == 10216 ? AuthenticationNeededReason.Private : AuthenticationNeededReason.Forbidden, parseConfig.Url, "", "");
            }
            JToken item = detail["itemInfo"]["itemStruct"];
            JToken video = item["video"];
            string address = (string)video["playAddr"];
            // The referer is attached to the link itself, since the play address is requested with
            // the site as referer.
            List<VideoLink> links = new List<VideoLink>
            {
                new VideoLink(string.IsNullOrEmpty(address) ? (string)video["downloadAddr"] : address, new FormatInfo("mp4", (int)video["height"], 128, false, false), 0, Referer)
            };
            string author = (string)item["author"]["uniqueId"];
            // An empty description gives a title from the id, such as "TikTok video 7123".
            string title = string.IsNullOrEmpty((string)item["desc"]) ? "TikTok video " + item["id"] : (string)item["desc"];
            // The nickname is preferred, with the unique id as fallback; the address is rebuilt
            // from the unique id and item id, so a short link yields the full form.
            return new VideoParseResult(null, links, null, GetSource(), title, (int)video["duration"], (string)video["cover"], (string)item["author"]["nickname"] ?? author,
                                        AuthenticationNeededReason.None, "https://www.tiktok.com/@" + author + "/video/" + item["id"], "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.Referer = Referer;
        }

        public override string GetSource()
        {
            return "TikTok";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
