/*
 * Parses a Rutube video in two requests. ParseUrl rewrites a matching video, embed or shorts
 * address into the video API's JSON address before the base class handles it, and ParserContent
 * treats PageContent as that JSON. ParserContent then fetches the play options for the same id to
 * get the balancer playlist, whose variants become the links. Without a playlist the result keeps
 * the video's details, has no links and reports Forbidden.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Rutube video (rutube.ru/video/&lt;id&gt;/): the video API gives its details, the play options API its HLS balancer playlist
    /// </summary>
    public class RutubeParser : ParserBase
    {
        /// <summary>
        /// The id must be exactly 32 lowercase hex digits; an upper-case or shorter id does not
        /// match, so IsUrlSupported rejects the URL.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"rutube\.ru/(video|play/embed|shorts)/(?<id>[0-9a-f]{32})");

        #region Constructor
        public RutubeParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.Rutube;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" — смотреть");
        }

        public override string FixTitle(string title)
        {
            // Relies on IsTitleSupported having found the marker: without it IndexOf gives -1 and
            // Substring throws.
            return title.Substring(0, title.IndexOf(" — смотреть"));
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // Relies on IsUrlSupported having passed: on a URL that does not match, the id group
            // is empty and the request goes to the API's bare path.
            parseConfig.Url = "https://rutube.ru/api/video/" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value + "/?format=json";
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject video = JObject.Parse(parseConfig.PageContent);
            // The options request is named by the id in the API response, not by the id taken from
            // the URL.
            JObject options = JObject.Parse(RetrieveURL("https://rutube.ru/api/play/options/" + video["id"] + "/?format=json"));
            string playlist = (string)options["video_balancer"]?["m3u8"];
            List<VideoLink> links = null;
            AuthenticationNeededReason result = AuthenticationNeededReason.None;
            if (playlist == null)
            {
                // options["detail"] says why: blocked in the country, private, or removed
                result = AuthenticationNeededReason.Forbidden;
            }
            else
            {
                // The callback lets ExtractLinks fetch further addresses through this parser's
                // RetrieveURL.
                links = PeriscopeParser.ExtractLinks(playlist, url => RetrieveURL(url), 360, "mp4");
            }
            // The duration must be present and integral or the cast throws; a missing author gives
            // an empty name.
            return new VideoParseResult(null, links, null, GetSource(), (string)video["title"], (int)video["duration"], (string)video["thumbnail_url"],
                                        (string)video["author"]?["name"] ?? "", result, (string)video["video_url"], "", "");
        }

        public override string GetSource()
        {
            return "Rutube";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
