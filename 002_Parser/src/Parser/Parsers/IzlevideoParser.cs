/*
 * Supports izlevideo.net video pages and reads them with the shared ParseMediaPage. The title
 * comes from og:title or the title tag, cut by FixTitle. The links come from the page's source,
 * video and meta tags and its JSON src and contentUrl values.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Izlevideo videos (izlevideo.net/video/...): the mp4 the page names
    /// </summary>
    public class IzlevideoParser : MediaSiteParser
    {
        public IzlevideoParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // At least one character must follow "video/", so the bare izlevideo.net/video/ is
            // rejected.
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"izlevideo\.net/video/.");
        }

        public override ParserId GetParserId()
        {
            // The enum member is spelled Izelvideo.
            return ParserId.Izelvideo;
        }

        public override string GetSource()
        {
            return "Izlevideo";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - izlevideo.net");
        }

        public override string FixTitle(string title)
        {
            // Removes every occurrence of the suffix, not only a trailing one.
            return title.Replace(" - izlevideo.net", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // Links ending in .m3u8 are expanded into their HLS qualities, and other files get a
            // height taken from the tag or default to 360.
            return ParseMediaPage(parseConfig);
        }
    }
}
