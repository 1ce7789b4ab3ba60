/*
 * Supports LiveLeak view and embed pages and reads them with the shared ParseMediaPage. The page's
 * og: meta tags give the title, duration and image. The player's source tags give the mp4 links.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// LiveLeak videos (liveleak.com/view?t=id, ?i=id, ll_embed?f=id): the mp4 sources of the page's player
    /// </summary>
    public class LiveLeakParser : MediaSiteParser
    {
        public LiveLeakParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // The t, i or f parameter may sit anywhere in the query:
            // liveleak.com/view?a=1&t=abc123 matches.
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"liveleak\.com/(view|ll_embed)\?(.*&)?[tif]=\w+");
        }

        public override ParserId GetParserId()
        {
            return ParserId.LiveLeak;
        }

        public override string GetSource()
        {
            return "LiveLeak";
        }

        public override bool IsTitleSupported(string title)
        {
            // A prefix test, so FixTitle's Replace removes the leading "LiveLeak.com - ".
            return title.StartsWith("LiveLeak.com - ");
        }

        public override string FixTitle(string title)
        {
            return title.Replace("LiveLeak.com - ", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The page content was already fetched by the base ParseUrl, since no data URL is set.
            return ParseMediaPage(parseConfig);
        }
    }
}
