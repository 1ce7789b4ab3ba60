/*
 * Lists a bilibili bangumi season or favourites folder. ParseUrl swaps the page url for an API
 * url, the base class fetches it, and ParserContent reads the JSON answer. A season answer carries
 * a result object, and its episodes become the list at once. A folder answer carries data, and its
 * medias are read page by page, each later page fetched by adding pn to the same API url, until
 * has_more is false. A nonzero code gives the empty playlist result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// bilibili lists: a bangumi season (bilibili.com/bangumi/play/ss&lt;id&gt;) from the pgc season API, or a favourites folder
    /// (space.bilibili.com/&lt;user&gt;/favlist?fid=&lt;id&gt;, bilibili.com/medialist/detail/ml&lt;id&gt;) from the fav API, page by page.
    /// Their entries are video pages, for the bilibili parser.
    /// </summary>
    public class BilibiliPlaylistParser : ParserBase
    {
        private static readonly Regex SeasonRegex = new Regex(@"bilibili\.com/bangumi/play/ss(?<id>\d+)");
        /// <summary>
        /// The fid may follow other query parameters, as (.*&amp;)? allows:
        /// space.bilibili.com/123/favlist?spm=x&amp;fid=456 gives 456.
        /// </summary>
        private static readonly Regex FavoritesRegex = new Regex(@"(space\.bilibili\.com/\d+/favlist\?(.*&)?fid=|bilibili\.com/medialist/detail/ml)(?<id>\d+)");

        #region Constructor
        public BilibiliPlaylistParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && (SeasonRegex.IsMatch(Url) || FavoritesRegex.IsMatch(Url));
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("_哔哩哔哩");
        }

        public override string FixTitle(string title)
        {
            // Cuts the suffix and everything after it: "Video_哔哩哔哩_abc" becomes "Video".
            return Regex.Replace(title, "_哔哩哔哩.*$", "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            Match season = SeasonRegex.Match(parseConfig.Url);
            // The season regex is tried first, and any other url is read as a folder; a url
            // IsUrlSupported accepts matches one of the two. ps=20 asks for 20 medias per page.
            parseConfig.Url = season.Success
                ? "https://api.bilibili.com/pgc/view/web/season?season_id=" + season.Groups["id"].Value
                : "https://api.bilibili.com/x/v3/fav/resource/list?ps=20&platform=web&media_id=" + FavoritesRegex.Match(parseConfig.Url).Groups["id"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject answer = JObject.Parse(parseConfig.PageContent);
            if ((int)answer["code"] != 0)
            {
                // a private folder (-403) or a missing list
                return EmptyParseResult();
            }
            // Only the season API answers with a result object; the folder API answers with data.
            if (answer["result"] != null)
            {
                JToken season = answer["result"];
                List<PlaylistVideo> episodes = season["episodes"].Select(episode => new PlaylistVideo((episode["title"] + " " + episode["long_title"]).Trim(),
                    "https://www.bilibili.com/video/" + episode["bvid"], Utils.SecondsToString((int)((long)episode["duration"] / 1000)), (string)episode["cover"], "")).ToList();
                return new PlaylistParserResult(episodes, (string)season["title"], GetSource(), (string)season["cover"], AuthenticationNeededReason.None,
                                                (string)season["link"], true, "", false);
            }
            JToken folder = answer["data"]["info"];
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            // page starts at 2 because the first page is the content the base already fetched.
            // After each page's medias are added, has_more decides whether pn=2, 3 and so on is
            // fetched into answer for the next pass.
            for (int page = 2; ; page++)
            {
                videos.AddRange(answer["data"]["medias"].Select(media => new PlaylistVideo((string)media["title"], "https://www.bilibili.com/video/" + media["bvid"],
                    Utils.SecondsToString((int)media["duration"]), (string)media["cover"], (string)media["upper"]["name"])));
                if (!(bool)answer["data"]["has_more"])
                {
                    break;
                }
                answer = JObject.Parse(RetrieveURL(parseConfig.Url + "&pn=" + page));
            }
            // The folder link is rebuilt from the folder id as a medialist url, and the owner's
            // name is passed as well.
            return new PlaylistParserResult(videos, (string)folder["title"], GetSource(), (string)folder["cover"], AuthenticationNeededReason.None,
                                            "https://www.bilibili.com/medialist/detail/ml" + folder["id"], true, (string)folder["upper"]["name"], false);
        }

        public override string GetSource()
        {
            return "bilibili";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
        #endregion
    }
}
