/*
 * Turns a Tudou video url into the Youku watch url with the same id and passes it to the Youku
 * parser given to the constructor, so nothing is fetched here. ParseUrl skips the base fetch by
 * calling ParserContent directly. ParserContent builds the Youku url and parses it one depth level
 * deeper. Title checks reuse the Tudou parser's suffix regex, while the empty result comes from
 * the Youku parser.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Tudou video that Youku serves (video.tudou.com/v/&lt;id&gt;.html): the same id on Youku, parsed by the Youku parser
    /// </summary>
    public class TudouInsideYouKuParser : ParserBase
    {
        /// <summary>
        /// The id may contain '=' as well as letters and digits: video.tudou.com/v/ab12=.html gives
        /// ab12=, which is used unchanged in id_ab12=.html.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"tudou\.com/v/(?<id>[0-9A-Za-z=]+)");
        private YouKuParser m_youkuParser;

        #region Constructor
        public TudouInsideYouKuParser(YouKuParser youkuParser, AuthenticatorBase authenticator)
            : base(authenticator)
        {
            m_youkuParser = youkuParser;
        }
        #endregion

        #region Validation
        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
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
        /// <summary>
        /// Goes straight to ParserContent, so the Tudou page is never downloaded and PageContent is
        /// left unused.
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string youkuUrl = "https://v.youku.com/v_show/id_" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value + ".html";
            return m_youkuParser.ParseUrl(new ParseConfig(youkuUrl, parseConfig.Config, parseConfig.Depth + 1));
        }

        public override string GetSource()
        {
            return "YouKu";
        }

        public override ParseResult EmptyParseResult()
        {
            return m_youkuParser.EmptyParseResult();
        }
        #endregion
    }
}
