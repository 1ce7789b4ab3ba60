/*
 * Recognises Zapkolik video and embed urls and their page titles, and leaves the reading of the
 * fetched page to ParseMediaPage of its MediaSiteParser base.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Zapkolik videos and players (zapkolik.com/video/name-id, zapkolik.com/embed/id): the mp4 the page names
    /// </summary>
    public class ZapkolikParser : MediaSiteParser
    {
        public ZapkolikParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // Either path may appear anywhere in the url, once the base check passes.
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"zapkolik\.com/(video|embed)/");
        }

        public override ParserId GetParserId()
        {
            return ParserId.Zapkolik;
        }

        public override string GetSource()
        {
            return "Zapkolik";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - Zapkolik");
        }

        public override string FixTitle(string title)
        {
            // Removes the suffix wherever it occurs, not only at the end where IsTitleSupported
            // looks for it.
            return title.Replace(" - Zapkolik", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            return ParseMediaPage(parseConfig);
        }
    }
}
