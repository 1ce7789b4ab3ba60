using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Parses a Vevo video page (vevo.com/watch/artist/title/ISRC): like a Break page, its video is a YouTube video; the result is marked as Vevo's
    /// </summary>
    public class VevoParser : BreakParser
    {
        public VevoParser(YouTubeParser.YouTubeParser youtubeParser, AuthenticatorBase authenticator) : base(youtubeParser, authenticator)
        {
        }

        protected override string GetPagePath()
        {
            return "vevo.com/watch/";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Vevo;
        }

        public override string GetSource()
        {
            return "Vevo";
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            ParseResult result = base.ParserContent(parseConfig);
            if (result is VideoParseResult)
            {
                ((VideoParseResult)result).IsVevo = true;
            }
            return result;
        }
    }
}
