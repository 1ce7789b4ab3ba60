/*
 * Recognizes MyVideo watch addresses and cuts the site suffix from page titles, then hands the
 * fetched page to the shared media-page parsing of MediaSiteParser. MyVideoParser2 keeps all of
 * that and changes only the address pattern and the parser id, which works because IsUrlSupported
 * calls the virtual GetUrlPattern.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// MyVideo watch pages (myvideo.de/watch/id/name): the video the page names in its og:video or video tags
    /// </summary>
    public class MyVideoParser : MediaSiteParser
    {
        public MyVideoParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // Both checks must pass: the base check first, then the pattern from GetUrlPattern,
            // which subclasses override. The match is unanchored, so the pattern may sit anywhere
            // in the address.
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, GetUrlPattern());
        }

        protected virtual string GetUrlPattern()
        {
            return @"myvideo\.(de|at|ch)/watch/\d+";
        }

        public override ParserId GetParserId()
        {
            return ParserId.MyVideo;
        }

        public override string GetSource()
        {
            return "MyVideo";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - MyVideo");
        }

        public override string FixTitle(string title)
        {
            // Removes every occurrence of the suffix, not only a trailing one.
            return title.Replace(" - MyVideo", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            return ParseMediaPage(parseConfig);
        }
    }

    /// <summary>
    /// MyVideo's later pages (myvideo.de/.../name-m-id, the films, shows and music of the relaunched site)
    /// </summary>
    public class MyVideoParser2 : MyVideoParser
    {
        public MyVideoParser2(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        protected override string GetUrlPattern()
        {
            // Matches any path with -m- followed by digits, e.g. myvideo.de/filme/name-m-12345.
            return @"myvideo\.(de|at|ch)/.+-m-\d+";
        }

        public override ParserId GetParserId()
        {
            return ParserId.MyVideo2;
        }
    }
}
