using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Twitter's short links (t.co): follows the link, then hands the target to the tweet parser, or to the default parser for other pages
    /// </summary>
    public class TwitterRedirectParser : MediaSiteParser
    {
        private readonly ParserBase twitterParser;
        private readonly ParserBase defaultParser;

        public TwitterRedirectParser(ParserBase twitterParser, ParserBase defaultParser, AuthenticatorBase authenticator) : base(authenticator)
        {
            this.twitterParser = twitterParser;
            this.defaultParser = defaultParser;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Url.Contains("://t.co/");
        }

        public override string GetSource()
        {
            return "Twitter";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // t.co answers browsers with a page that refreshes to the target, other clients with a redirect
            Match refresh = Regex.Match(parseConfig.PageContent, "<meta[^>]+http-equiv=\"refresh\"[^>]+URL=(?<url>[^\"]+)\"", RegexOptions.IgnoreCase);
            string target = refresh.Success ? HttpUtility.HtmlDecode(refresh.Groups["url"].Value) : parseConfig.ActualUrl;
            ParserBase parser = twitterParser.IsUrlSupported(target) ? twitterParser : defaultParser;
            return parser.ParseUrl(new ParseConfig(target, parseConfig.Config, parseConfig.Depth + 1));
        }
    }
}
