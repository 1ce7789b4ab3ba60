/*
 * Lists the items of a Tudou album, and through the protected constructor other Tudou lists of the
 * same shape. Each instance holds a URL pattern with an id group, a tvp API path, a kind name and
 * a page path. ParseUrl swaps the page address for the API address, and ParserContent reads the
 * code back from after the "=" and hands the page to TudouParser.ReadItems.
 */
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
        private Regex m_UrlRegex;
        private ParserId m_ParserId;
        private string m_Api;
        private string m_Kind;
        private string m_PagePath;

        #region Constructor
        public TudouAlbumParser(AuthenticatorBase authenticator)
            : this(authenticator, ParserId.TudouAlbum, @"tudou\.com/album(cover|play)/(?<id>[\w-]{11})", "alist.action?acode=", "album", "albumcover/")
        {
        }

        /// <summary>
        /// A list of Tudou items of another kind: its page urls, the tvp API that lists it, and its page address
        /// </summary>
        protected TudouAlbumParser(AuthenticatorBase authenticator, ParserId parserId, string urlPattern, string api, string kind, string pagePath)
            : base(authenticator)
        {
            m_ParserId = parserId;
            m_UrlRegex = new Regex(urlPattern);
            m_Api = api;
            m_Kind = kind;
            m_PagePath = pagePath;
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return m_ParserId;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && m_UrlRegex.IsMatch(Url);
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
            // The API path must end in a query parameter such as "acode=", because ParserContent
            // takes the code from after the first "=".
            parseConfig.Url = "http://www.tudou.com/tvp/" + m_Api + m_UrlRegex.Match(parseConfig.Url).Groups["id"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string code = parseConfig.Url.Substring(parseConfig.Url.IndexOf('=') + 1);
            // The title joins kind and code, as in "Tudou album abc-DEF_123", and the returned
            // address is the page path, the code and ".html" under the site root.
            return new PlaylistParserResult(TudouParser.ReadItems(parseConfig.PageContent), "Tudou " + m_Kind + " " + code, GetSource(), "", AuthenticationNeededReason.None,
                                            "http://www.tudou.com/" + m_PagePath + code + ".html", true, "", false);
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
