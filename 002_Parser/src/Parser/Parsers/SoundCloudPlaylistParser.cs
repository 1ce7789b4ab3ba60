/*
 * Lists a SoundCloud user's tracks, likes or popular tracks. ParserContent takes the user's id
 * from the page's "user" hydration entry and the client_id from the shared SoundCloudParser, then
 * follows api-v2's pages through next_href until none is left. Likes are unwrapped to their
 * tracks, other kinds are dropped, and the shared GetTracks fills in stubs and builds the entries.
 */
using System.Collections.Generic;
using System.Linq;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// The track lists of a SoundCloud user (soundcloud.com/&lt;user&gt;, /tracks, /likes, /popular-tracks): the user of the page's
    /// hydration data, then the list's pages from api-v2
    /// </summary>
    public class SoundCloudPlaylistParser : ParserBase
    {
        /// <summary>
        /// Maps a page's second path part to the api-v2 list name; only these three lists are
        /// accepted, and popular-tracks is called toptracks by the API.
        /// </summary>
        private static readonly Dictionary<string, string> Lists = new Dictionary<string, string>
        {
            { "tracks", "tracks" }, { "likes", "likes" }, { "popular-tracks", "toptracks" }
        };
        private SoundCloudParser m_soundCloudParser;

        #region Constructor
        public SoundCloudPlaylistParser(AuthenticatorBase authenticator, SoundCloudParser soundCloudParser)
            : base(authenticator)
        {
            m_soundCloudParser = soundCloudParser;
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.SoundCloudPlaylist;
        }

        public override bool IsUrlSupported(string Url)
        {
            string[] path = SoundCloudParser.GetPath(Url);
            // A bare user page of one part lists the user's tracks.
            return base.IsUrlSupported(Url) && path != null && (path.Length == 1 || path.Length == 2 && Lists.ContainsKey(path[1]));
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return m_soundCloudParser.IsTitleSupported(title);
        }

        public override string FixTitle(string title)
        {
            return m_soundCloudParser.FixTitle(title);
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string[] path = SoundCloudParser.GetPath(parseConfig.Url);
            JToken user = SoundCloudParser.GetHydration(parseConfig.PageContent, "user");
            string clientId = m_soundCloudParser.GetClientId(parseConfig.PageContent);
            List<JToken> tracks = new List<JToken>();
            // Example: /someone/popular-tracks with user id 42 starts at
            // users/42/toptracks?limit=200.
            string next = "https://api-v2.soundcloud.com/users/" + user["id"] + "/" + (path.Length == 1 ? "tracks" : Lists[path[1]]) + "?limit=200";
            while (next != null)
            {
                // The client_id is appended with "&", so each next_href is expected to carry a
                // query already; the loop ends when next_href is null or absent.
                JObject page = JObject.Parse(RetrieveURL(next + "&client_id=" + clientId));
                // a like holds its track (or a playlist, which is left out)
                tracks.AddRange(page["collection"].Select(item => item["track"] ?? item).Where(item => (string)item["kind"] == "track"));
                next = (string)page["next_href"];
            }
            // The user's name serves as both the list's title and its author.
            return new PlaylistParserResult(m_soundCloudParser.GetTracks(tracks, parseConfig.PageContent), (string)user["username"], GetSource(),
                                            (string)user["avatar_url"], AuthenticationNeededReason.None, parseConfig.Url, true, (string)user["username"], false);
        }

        public override string GetSource()
        {
            return "SoundCloud";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
        #endregion
    }
}
