/*
 * Lists the shows of a Mixcloud user's uploads, favorites or listens. ParseUrl points the request
 * at the user's REST API address and carries the chosen list in the URL fragment. ParserContent
 * takes that list's connection address from the user JSON and passes it to
 * MixcloudParser.GetCloudcasts.
 */
using System.Collections.Generic;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// The shows of a Mixcloud user (mixcloud.com/&lt;user&gt;/, /uploads/, /favorites/, /listens/): the user and the list from the REST API
    /// </summary>
    public class MixcloudUserParser : ParserBase
    {
        /// <summary>
        /// Maps the page name in the URL to its key under metadata.connections; "uploads" maps to
        /// "cloudcasts".
        /// </summary>
        private static readonly Dictionary<string, string> Lists = new Dictionary<string, string>
        {
            { "uploads", "cloudcasts" }, { "favorites", "favorites" }, { "listens", "listens" }
        };

        #region Constructor
        public MixcloudUserParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override bool IsUrlSupported(string Url)
        {
            string[] path = MixcloudParser.GetPath(Url);
            // Accepts a bare profile (one segment) or a profile page named in Lists: /dj/ and
            // /dj/favorites/ are accepted, /dj/stats/ is not.
            return base.IsUrlSupported(Url) && path != null && (path.Length == 1 || path.Length == 2 && Lists.ContainsKey(path[1]));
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
            // Assumes IsUrlSupported accepted the URL; a bare profile uses the uploads list.
            string[] path = MixcloudParser.GetPath(parseConfig.Url);
            // the fragment, which is not sent, keeps the list for ParserContent
            parseConfig.Url = "https://api.mixcloud.com/" + path[0] + "/?metadata=1#" + Lists[path.Length == 1 ? "uploads" : path[1]];
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject user = JObject.Parse(parseConfig.PageContent);
            // The text after '#': "...?metadata=1#favorites" gives "favorites".
            string list = parseConfig.Url.Substring(parseConfig.Url.IndexOf('#') + 1);
            // The user's name serves as both the title and the uploader.
            return new PlaylistParserResult(MixcloudParser.GetCloudcasts((string)user["metadata"]["connections"][list], url => RetrieveURL(url)),
                                            (string)user["name"], GetSource(), (string)user["pictures"]["large"], AuthenticationNeededReason.None,
                                            (string)user["url"], true, (string)user["name"], false);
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
