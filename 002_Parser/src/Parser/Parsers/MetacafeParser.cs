/*
 * Supports Metacafe watch pages and reads them with the shared ParseMediaPage. An m3u8 source is
 * expanded into its HLS qualities, and mp4 sources are linked directly.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Metacafe videos (metacafe.com/watch/id/name/): the mp4 or HLS stream of the page's player sources ("src":"...m3u8")
    /// </summary>
    public class MetacafeParser : MediaSiteParser
    {
        public MetacafeParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // Needs a numeric id right after "watch/".
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"metacafe\.com/watch/\d+");
        }

        public override ParserId GetParserId()
        {
            return ParserId.Metacafe;
        }

        public override string GetSource()
        {
            // The source name is written "MetaCafe", unlike the title suffix.
            return "MetaCafe";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - Metacafe");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - Metacafe", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The JSON "src" values found on the page are taken by ParseMediaPage's link search.
            return ParseMediaPage(parseConfig);
        }
    }
}
