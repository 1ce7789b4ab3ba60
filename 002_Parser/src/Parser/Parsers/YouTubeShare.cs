using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// The other links of a YouTube video (youtu.be share links, embed, shorts and live links): parsed by the YouTubeParser as its watch page
    /// </summary>
    public class YouTubeShare : ParserBase
    {
        private YouTubeParser.YouTubeParser youtubeParser;

        public YouTubeShare(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youtubeParser) : base(authenticator)
        {
            this.youtubeParser = youtubeParser;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, "(youtu\\.be/|youtube(-nocookie)?\\.com/(embed|shorts|live|v)/)[\\w-]{11}", RegexOptions.IgnoreCase);
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return youtubeParser.EmptyParseResult();
        }

        /// <summary>
        /// Fetches nothing itself: the YouTubeParser parses the video's watch page
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            ParseConfig videoConfig = parseConfig.Clone();
            videoConfig.Url = "https://www.youtube.com/watch?v=" + YouTubeParser.YouTubeParser.FindVideoId(parseConfig.Url);
            return youtubeParser.ParseUrl(videoConfig);
        }
    }
}
