/*
 * Lists a Mixcloud playlist's shows. ParseUrl turns the page URL into the playlist's REST API
 * address with metadata. ParserContent reads the playlist JSON and passes its cloudcasts
 * connection to MixcloudParser.GetCloudcasts, which follows that list's pages through this
 * parser's RetrieveURL.
 */
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Mixcloud playlist (mixcloud.com/&lt;user&gt;/playlists/&lt;name&gt;/): the playlist and its shows from the REST API
    /// </summary>
    public class MixcloudPlaylistParser : ParserBase
    {
        #region Constructor
        public MixcloudPlaylistParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.MixcloudPlaylist;
        }

        public override bool IsUrlSupported(string Url)
        {
            string[] path = MixcloudParser.GetPath(Url);
            // Three segments whose second is "playlists": mixcloud.com/dj/playlists/best-of/ gives
            // ["dj","playlists","best-of"].
            return base.IsUrlSupported(Url) && path != null && path.Length == 3 && path[1] == "playlists";
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | Mixcloud");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Mixcloud", "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string[] path = MixcloudParser.GetPath(parseConfig.Url);
            // Assumes IsUrlSupported accepted the URL; path[2] is the playlist's slug, and
            // metadata=1 makes the answer include the connections used below.
            parseConfig.Url = "https://api.mixcloud.com/" + path[0] + "/playlists/" + path[2] + "/?metadata=1";
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject playlist = JObject.Parse(parseConfig.PageContent);
            // The image and uploader come from the playlist's owner, while the title and address
            // come from the playlist itself.
            return new PlaylistParserResult(MixcloudParser.GetCloudcasts((string)playlist["metadata"]["connections"]["cloudcasts"], url => RetrieveURL(url)),
                                            (string)playlist["name"], GetSource(), (string)playlist["owner"]["pictures"]["large"], AuthenticationNeededReason.None,
                                            (string)playlist["url"], true, (string)playlist["owner"]["name"], false);
        }

        public override string GetSource()
        {
            return "Mixcloud";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
        #endregion
    }
}
