using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Tudou album (tudou.com/albumcover/&lt;code&gt;.html, albumplay/&lt;code&gt;.html): its items from the tvp album API
    /// </summary>
    public class TudouAlbumParser : ParserBase
    {
        private static readonly Regex UrlRegex = new Regex(@"tudou\.com/album(cover|play)/(?<id>[\w-]{11})");

        #region Constructor
        public TudouAlbumParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.TudouAlbum;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("土豆");
        }

        public override string FixTitle(string title)
        {
            return TudouParser.TitleSuffix.Replace(title, "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            parseConfig.Url = "http://www.tudou.com/tvp/alist.action?acode=" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string code = parseConfig.Url.Substring(parseConfig.Url.IndexOf('=') + 1);
            return new PlaylistParserResult(TudouParser.ReadItems(parseConfig.PageContent), "Tudou album " + code, GetSource(), "", AuthenticationNeededReason.None,
                                            "http://www.tudou.com/albumcover/" + code + ".html", true, "", false);
        }

        public override string GetSource()
        {
            return "Tudou";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
        #endregion
    }
}
