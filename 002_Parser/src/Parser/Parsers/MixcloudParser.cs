/*
 * Turns a Mixcloud show URL into a GraphQL cloudcastLookup request. The base ParseUrl then fetches
 * that request, and ParserContent decrypts the stream address from the answer into one direct link
 * or the qualities of an HLS playlist. GetPath sorts mixcloud.com URLs by their path segments,
 * which lets the show, playlist and user parsers split the site between them. GetCloudcasts
 * follows the pages of a REST list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Mixcloud show (mixcloud.com/&lt;user&gt;/&lt;show&gt;/): the cloudcast lookup of the GraphQL API, whose stream addresses
    /// are base64 and XOR-ciphered. Also reads the REST API's lists for the playlist and user parsers.
    /// </summary>
    public class MixcloudParser : ParserBase
    {
        /// <summary>
        /// The repeating key used by Decrypt.
        /// </summary>
        private const string StreamKey = "IFYOUWANTTHEARTISTSTOGETPAIDDONOTDOWNLOADFROMMIXCLOUD";
        /// <summary>
        /// First path segments that are site pages, for which GetPath returns null.
        /// </summary>
        private static readonly string[] SitePages = { "discover", "upload", "dashboard", "settings", "select", "live", "categories", "search", "about", "developers", "pro", "messages", "notifications" };
        /// <summary>
        /// Second segments that are pages of a user rather than show slugs; /dj/uploads/ is
        /// therefore rejected here.
        /// </summary>
        private static readonly string[] UserPages = { "uploads", "favorites", "listens", "stream", "playlists", "followers", "following", "hosts", "shows", "reposts", "history", "stats" };

        #region Constructor
        public MixcloudParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.Mixcloud;
        }

        public override bool IsUrlSupported(string Url)
        {
            string[] path = GetPath(Url);
            // A show URL has exactly two segments: mixcloud.com/dj/show-name/ gives
            // ["dj","show-name"].
            return base.IsUrlSupported(Url) && path != null && path.Length == 2 && !UserPages.Contains(path[1]);
        }

        /// <summary>
        /// The parts of the path of a user's mixcloud.com page; null for another site or a page of the site itself
        /// </summary>
        internal static string[] GetPath(string url)
        {
            Match m = Regex.Match(url, @"^https?://(www\.|m\.)?mixcloud\.com/(?<path>[^?#]+)");
            if (!m.Success)
            {
                return null;
            }
            // URL-decoded and split after trimming slashes: "dj/show%20x/" gives ["dj","show x"].
            string[] path = HttpUtility.UrlDecode(m.Groups["path"].Value).Trim('/').Split('/');
            return SitePages.Contains(path[0]) ? null : path;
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
            string[] path = GetPath(parseConfig.Url);
            // Assumes IsUrlSupported accepted the URL, so that path has two entries; the user and
            // slug are placed into the GraphQL string as they are.
            string query = "{cloudcastLookup(lookup: {username: \"" + path[0] + "\", slug: \"" + path[1] + "\"}) "
                           + "{name url audioLength owner {displayName} picture(width: 1024, height: 1024) {url} streamInfo {url hlsUrl} restrictedReason}}";
            // Replacing the Url makes the base fetch the API instead of the page, so the result's
            // address is taken from the answer's url field.
            parseConfig.Url = "https://app.mixcloud.com/graphql?query=" + HttpUtility.UrlEncode(query);
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken cloudcast = JObject.Parse(parseConfig.PageContent)["data"]["cloudcastLookup"];
            JToken stream = cloudcast["streamInfo"];
            List<VideoLink> links = new List<VideoLink>();
            AuthenticationNeededReason result = AuthenticationNeededReason.None;
            // With no streamInfo the result holds no links and is marked Forbidden, while name,
            // length and picture are still read.
            if (stream == null || stream.Type == JTokenType.Null)
            {
                // restrictedReason says why: the country, the owner's settings, or a Select subscription
                result = AuthenticationNeededReason.Forbidden;
            }
            else if (stream["url"].Type != JTokenType.Null)
            {
                string url = Decrypt((string)stream["url"]);
                // The format follows the address: one containing ".mp3" is mp3, any other is m4a;
                // the height is 0 since this is audio.
                links.Add(new VideoLink(url, new FormatInfo(url.Contains(".mp3") ? "mp3" : "m4a", 0, 128, false, false)));
            }
            else
            {
                // With no direct url, the decrypted hlsUrl is expanded into its qualities, fetched
                // through this parser's RetrieveURL.
                links = PeriscopeParser.ExtractLinks(Decrypt((string)stream["hlsUrl"]), url => RetrieveURL(url), 0, "m4a");
            }
            return new VideoParseResult(null, links, null, GetSource(), (string)cloudcast["name"], (int)cloudcast["audioLength"], (string)cloudcast["picture"]["url"],
                                        (string)cloudcast["owner"]["displayName"], result, (string)cloudcast["url"], "", "");
        }

        private static string Decrypt(string cipher)
        {
            // The address is base64; each decoded byte is XORed with the key character at the same
            // index modulo the key's 53 characters, so byte 53 reuses the first character.
            byte[] bytes = Convert.FromBase64String(cipher);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= (byte)StreamKey[i % StreamKey.Length];
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The shows of a list of the REST API (a user's uploads, favorites or listens, a playlist's shows), following its pages
        /// </summary>
        internal static List<PlaylistVideo> GetCloudcasts(string listUrl, Func<string, string> retrieve)
        {
            List<PlaylistVideo> shows = new List<PlaylistVideo>();
            // The first request asks for 100 entries, and each later one follows paging.next until
            // the answer has none.
            for (string next = listUrl + "?limit=100"; next != null; )
            {
                JObject list = JObject.Parse(retrieve(next));
                // Each show gets its name, address, length formatted from audio_length seconds,
                // large picture and user name.
                shows.AddRange(list["data"].Select(show => new PlaylistVideo((string)show["name"], (string)show["url"], Utils.SecondsToString((int)show["audio_length"]),
                                                                             (string)show["pictures"]["large"], (string)show["user"]["name"])));
                // A missing paging object gives null through ?. and ends the loop.
                next = (string)list["paging"]?["next"];
            }
            return shows;
        }

        public override string GetSource()
        {
            return "Mixcloud";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
