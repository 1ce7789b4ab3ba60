/*
 * Handles Break video pages. The base fetches the page with the default browser user agent, and
 * ParserContent looks for a YouTube video id in it. It then hands a watch url for that id to the
 * shared YouTubeParser, one level deeper, and returns its result. If no id is found, the result is
 * empty.
 */
using System.Net;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Parses a Break video page (break.com/video/...): its video is a YouTube video, parsed by the YouTubeParser
    /// </summary>
    public class BreakParser : ParserBase
    {
        private YouTubeParser.YouTubeParser youtubeParser;

        public BreakParser(YouTubeParser.YouTubeParser youtubeParser, AuthenticatorBase authenticator) : base(authenticator)
        {
            this.youtubeParser = youtubeParser;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Lowercasing makes the match case-insensitive. A subclass can change the path it
            // accepts by overriding GetPagePath.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains(GetPagePath());
        }

        /// <summary>
        /// The part of the site's video page urls
        /// </summary>
        protected virtual string GetPagePath()
        {
            return "break.com/video/";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Break;
        }

        public override string GetSource()
        {
            return "Break";
        }

        public override bool IsTitleSupported(string title)
        {
            // Returns false, so no page title is matched to this parser.
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string id = YouTubeParser.YouTubeParser.FindVideoId(parseConfig.PageContent);
            if (id == null)
            {
                return EmptyParseResult();
            }
            // Depth + 1 counts this hop for the nested parse; the config itself is passed on as it
            // is.
            return youtubeParser.ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=" + id, parseConfig.Config, parseConfig.Depth + 1));
        }
    }
}
