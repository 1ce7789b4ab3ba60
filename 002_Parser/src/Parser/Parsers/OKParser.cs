/*
 * Reads an OK.ru video page's player data-options attribute. Its flashvars hold a second JSON
 * document stored as a string. The named quality entries in that document become mp4 links, with
 * heights taken from a fixed table. When no entry name is recognized, it falls back to reading the
 * HLS manifest through PeriscopeParser.ExtractLinks. Requests for this parser accept gzip or
 * deflate and send the default user agent.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// An OK.ru video (ok.ru/video/&lt;id&gt;): the player's data-options hold the flashvars metadata, with an mp4 address for
    /// each named quality, or else an HLS manifest
    /// </summary>
    public class OKParser : ParserBase
    {
        private static readonly Regex UrlRegex = new Regex(@"(ok|odnoklassniki)\.ru/(video|videoembed|live)/(?<id>\d+)");
        /// <summary>
        /// Maps quality names to heights, e.g. an entry named hd becomes a 720 link. Entries whose
        /// name is not a key here are ignored.
        /// </summary>
        private static readonly Dictionary<string, int> Heights = new Dictionary<string, int>
        {
            { "mobile", 144 }, { "lowest", 240 }, { "low", 360 }, { "sd", 480 }, { "hd", 720 }, { "full", 1080 }, { "quad", 1440 }, { "ultra", 2160 }
        };

        #region Constructor
        public OKParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.OK;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | OK.RU") || title.EndsWith(" | Одноклассники");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | OK.RU", "").Replace(" | Одноклассники", "");
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject options = JObject.Parse(HttpUtility.HtmlDecode(FindStringBetween(parseConfig.PageContent, "data-options=\"", "\"")));
            // metadata is a JSON string inside the options JSON, so it is parsed a second time.
            JObject metadata = JObject.Parse((string)options["flashvars"]["metadata"]);
            List<VideoLink> links = new List<VideoLink>();
            foreach (JToken video in metadata["videos"] ?? new JArray())
            {
                string name = (string)video["name"];
                if (Heights.ContainsKey(name))
                {
                    links.Add(new VideoLink((string)video["url"], new FormatInfo("mp4", Heights[name], 128, false, false)));
                }
            }
            // The manifest is only read when no named quality matched; if it is also missing, the
            // list stays empty.
            if (links.Count == 0 && metadata["hlsManifestUrl"] != null)
            {
                // 480 is the quality used when the playlist has no variants or a variant states no
                // RESOLUTION.
                links = PeriscopeParser.ExtractLinks((string)metadata["hlsManifestUrl"], url => RetrieveURL(url), 480, "mp4");
            }
            JToken movie = metadata["movie"];
            // The author is optional; ?. and ?? turn its absence into an empty artist. The
            // duration string is converted through Utils.ParseInt.
            return new VideoParseResult(null, links, null, GetSource(), (string)movie["title"], Utils.ParseInt((string)movie["duration"]), (string)movie["poster"],
                                        (string)metadata["author"]?["name"] ?? "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
        }

        public override string GetSource()
        {
            return "OK";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
