/*
 * Resolves a Tudou program into its video parts in two stages. First, ParseUrl swaps the page url
 * for the tvp item info API, and the base fetch passes the JSON to ParserContent. There, items
 * with a vcode go to a new Youku parser, and items without itemSegs give a Forbidden result.
 * Otherwise, each quality listed in Heights asks the v2 server once per part for that part's
 * address. ReadItems turns album and list JSON into entries that point back at program pages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Tudou program (tudou.com/programs/view/&lt;code&gt;/, or an item of an album or list): the tvp item API gives the parts
    /// of each quality, and the v2 server the address of each part; items that moved to Youku go to a Youku parser.
    /// Also reads the item lists of the album and list parsers.
    /// </summary>
    public class TudouParser : ParserBase
    {
        /// <summary>
        /// Matches program and wlplay views, and items inside a listplay or albumplay whose
        /// 11-character list code comes first; the id group is always the item's own code.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"tudou\.com/((programs|wlplay)/view|(listplay|albumplay)/[\w-]{11})/(?<id>[\w-]{11})");
        internal static readonly Regex TitleSuffix = new Regex("_(在线视频观看_)?土豆.*$");
        /// <summary>
        /// Maps the quality keys of itemSegs to heights; ParserContent skips any key not listed
        /// here.
        /// </summary>
        private static readonly Dictionary<string, int> Heights = new Dictionary<string, int> { { "2", 240 }, { "3", 360 }, { "4", 480 }, { "5", 720 }, { "99", 1080 } };

        #region Constructor
        public TudouParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.Tudou;
        }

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
            return TitleSuffix.Replace(title, "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // Only the item code is kept: tudou.com/programs/view/abcdefghijk/ becomes
            // getItemInfo.action?ic=abcdefghijk before the base class fetches it.
            parseConfig.Url = "http://www.tudou.com/tvp/getItemInfo.action?ic=" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject item = JObject.Parse(parseConfig.PageContent);
            // Rebuilds the program page url from the ic parameter that ParseUrl put into the API
            // url.
            string url = "http://www.tudou.com/programs/view/" + FindStringBetween(parseConfig.Url, "ic=", "&") + "/";
            if (!string.IsNullOrEmpty((string)item["vcode"]))
            {
                return new YouKuParser(new CookieAdder()).ParseUrl(new ParseConfig("https://v.youku.com/v_show/id_" + item["vcode"] + ".html", parseConfig.Config, parseConfig.Depth + 1));
            }
            if (item["itemSegs"] == null)
            {
                // Tudou gives no parts outside China
                return new VideoParseResult(null, null, null, GetSource(), HttpUtility.HtmlDecode((string)item["kw"]), 0, "", "", AuthenticationNeededReason.Forbidden, url, "", "");
            }
            List<VideoLink> links = new List<VideoLink>();
            int length = 0;
            // itemSegs is itself a JSON string, so it is parsed a second time into one property
            // per quality, each an array of parts carrying k and seconds.
            foreach (JProperty quality in JObject.Parse((string)item["itemSegs"]).Properties().Where(quality => Heights.ContainsKey(quality.Name)))
            {
                // Sends one v2 request per part and takes the text of the XML reply as that part's
                // address.
                List<string> parts = quality.Value.Select(part => XElement.Parse(RetrieveURL("http://v2.tudou.com/f?id=" + part["k"] + "&hd=" + quality.Name)).Value).ToList();
                // The extension of the first part's path, without its query, names the format: an
                // address ending in .mp4?x=1 gives mp4.
                links.Add(new VideoLink(parts, new FormatInfo(parts[0].Split('?')[0].Split('.').Last(), Heights[quality.Name], 128, false, false)));
                // Each kept quality overwrites length, so the last one wins; its part seconds are
                // summed and divided by 1000, so 125000 gives 125.
                length = (int)(quality.Value.Sum(part => (long)part["seconds"]) / 1000);
            }
            return new VideoParseResult(null, links, null, GetSource(), HttpUtility.HtmlDecode((string)item["kw"]), length, (string)item["pic"], "",
                                        AuthenticationNeededReason.None, url, "", "");
        }

        /// <summary>
        /// The program pages of the items of a tvp album or list
        /// </summary>
        internal static List<PlaylistVideo> ReadItems(string json)
        {
            return JObject.Parse(json)["items"].Select(item => new PlaylistVideo(HttpUtility.HtmlDecode((string)item["kw"]), "http://www.tudou.com/programs/view/" + item["icode"] + "/",
                                                                               "", (string)item["pic"], "")).ToList();
        }

        public override string GetSource()
        {
            return "Tudou";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
