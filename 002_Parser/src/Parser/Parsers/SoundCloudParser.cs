/*
 * Reads a single SoundCloud track and holds the helpers the set and user-list parsers share.
 * GetPath drops the site's own pages, and a track is two path parts not naming a user list, or
 * three with an "s-" part. ParserContent takes the "sound" hydration entry, skips transcodings
 * that are neither MPEG nor MP4 audio or are snipped, and asks api-v2 for each one's stream
 * address with the client_id and the track's authorization. The client_id is kept in a field once
 * found, so later calls on the same instance fetch no scripts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A single SoundCloud track (soundcloud.com/&lt;user&gt;/&lt;track&gt;): the page's hydration data gives the track and its
    /// transcodings, which api-v2 turns into stream addresses given the client_id of the site's scripts.
    /// Also reads hydration data and track lists for the set and playlist parsers.
    /// </summary>
    public class SoundCloudParser : ParserBase
    {
        /// <summary>
        /// First path parts that belong to the site rather than a user; GetPath returns null for
        /// them.
        /// </summary>
        private static readonly string[] SitePages = { "groups", "search", "discover", "charts", "stream", "you", "upload", "pages", "settings", "messages", "notifications", "mobile", "jobs" };
        /// <summary>
        /// Second path parts that name a user's list, so a two-part path ending in one of them is
        /// not a track.
        /// </summary>
        private static readonly string[] UserPages = { "tracks", "likes", "sets", "albums", "reposts", "popular-tracks", "followers", "following", "comments" };
        /// <summary>
        /// Set by GetClientId once found; while it is null, each GetClientId call searches the
        /// scripts again.
        /// </summary>
        private string clientId;

        #region Constructor
        public SoundCloudParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.SoundCloud;
        }

        public override bool IsUrlSupported(string Url)
        {
            string[] path = GetPath(Url);
            // Example: /artist/song is a track, /artist/likes is not, and /artist/song/s-AbC12 is
            // accepted through its "s-" third part.
            return base.IsUrlSupported(Url) && path != null
                   && (path.Length == 2 && !UserPages.Contains(path[1]) || path.Length == 3 && path[2].StartsWith("s-"));
        }

        /// <summary>
        /// The parts of the path of a user's soundcloud.com page; null for another site or a page of the site itself (search, groups...)
        /// </summary>
        internal static string[] GetPath(string url)
        {
            Match m = Regex.Match(url, @"^https?://(www\.|m\.)?soundcloud\.com/(?<path>[^?#]+)");
            if (!m.Success)
            {
                return null;
            }
            // Slashes are trimmed from both ends, so /user/track/ gives two parts; a path of only
            // slashes gives one empty part, never an empty array.
            string[] path = m.Groups["path"].Value.Trim('/').Split('/');
            return SitePages.Contains(path[0]) ? null : path;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" on SoundCloud");
        }

        public override string FixTitle(string title)
        {
            title = Regex.Replace(title, @" \| Listen online for free on SoundCloud$", "");
            return title.StartsWith("Stream ") ? title.Substring(7) : title;
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken track = GetHydration(parseConfig.PageContent, "sound");
            List<VideoLink> links = new List<VideoLink>();
            foreach (JToken transcoding in track["media"]["transcodings"])
            {
                string mime = (string)transcoding["format"]["mime_type"];
                // Any other mime type gets a null format and is skipped below.
                string format = mime.StartsWith("audio/mpeg") ? "mp3" : mime.StartsWith("audio/mp4") ? "m4a" : null;
                if (format == null || (bool?)transcoding["snipped"] == true)
                {
                    continue;
                }
                // The transcoding's url is an api-v2 endpoint whose JSON holds the stream address
                // in "url"; a null client_id is concatenated as an empty value.
                string streamUrl = (string)JObject.Parse(RetrieveURL(transcoding["url"] + "?client_id=" + GetClientId(parseConfig.PageContent)
                                                                     + "&track_authorization=" + track["track_authorization"]))["url"];
                if ((string)transcoding["format"]["protocol"] == "progressive")
                {
                    // A progressive stream is used directly; quality "hq" is labelled 256 and
                    // anything else 128.
                    links.Add(new VideoLink(streamUrl, new FormatInfo(format, 0, (string)transcoding["quality"] == "hq" ? 256 : 128, false, false)));
                }
                else
                {
                    // Any other protocol's address is fetched and handed, with its content and
                    // format, to ExtractLink.
                    links.Add(PeriscopeParser.ExtractLink(streamUrl, RetrieveURL(streamUrl), 0, format));
                }
            }
            // The duration is in milliseconds, so 205000 becomes 205 seconds.
            return new VideoParseResult(null, links, null, GetSource(), (string)track["title"], (int)track["duration"] / 1000,
                                        (string)track["artwork_url"], (string)track["user"]["username"], AuthenticationNeededReason.None,
                                        (string)track["permalink_url"], "", "");
        }

        /// <summary>
        /// The data of the page's hydration entry of this kind ("sound", "playlist", "user")
        /// </summary>
        internal static JToken GetHydration(string pageContent, string kind)
        {
            // The hydration data is a JSON array assigned in an inline script and ending at
            // ";</script>"; First throws if no entry has the kind asked for.
            JArray hydration = JArray.Parse(FindStringBetween(pageContent, "window.__sc_hydration = ", ";</script>"));
            return hydration.First(entry => (string)entry["hydratable"] == kind)["data"];
        }

        /// <summary>
        /// The client_id the site's scripts send to api-v2, from the last of the page's asset scripts that has one
        /// </summary>
        internal string GetClientId(string pageContent)
        {
            MatchCollection scripts = Regex.Matches(pageContent, "<script[^>]* src=\"(?<src>https://a-v2\\.sndcdn\\.com/assets/[^\"]+\\.js)\"");
            // Scripts are tried last to first, and the loop stops as soon as clientId is set, so
            // once a call has found it nothing is fetched.
            for (int i = scripts.Count - 1; i >= 0 && clientId == null; i--)
            {
                Match m = Regex.Match(RetrieveURL(scripts[i].Groups["src"].Value), "client_id\\s*:\\s*\"(?<id>\\w+)\"");
                if (m.Success)
                {
                    clientId = m.Groups["id"].Value;
                }
            }
            return clientId;
        }

        /// <summary>
        /// Playlist entries for api-v2 track objects; the tracks a list gives only by id are fetched first, fifty a request
        /// </summary>
        internal List<PlaylistVideo> GetTracks(IEnumerable<JToken> tracks, string pageContent)
        {
            // Tracks without a title are stubs known only by id; only those are fetched.
            List<string> ids = tracks.Where(track => track["title"] == null).Select(track => (string)track["id"]).ToList();
            Dictionary<string, JToken> fetched = new Dictionary<string, JToken>();
            // Ids go in batches of fifty: 120 stubs make requests for ids 0 to 49, 50 to 99 and
            // 100 to 119.
            for (int i = 0; i < ids.Count; i += 50)
            {
                string url = "https://api-v2.soundcloud.com/tracks?ids=" + string.Join(",", ids.Skip(i).Take(50)) + "&client_id=" + GetClientId(pageContent);
                foreach (JToken track in JArray.Parse(RetrieveURL(url)))
                {
                    fetched[(string)track["id"]] = track;
                }
            }
            // Keeps the list's order; a stub the API did not return is dropped, and a repeated id
            // maps to the same fetched track.
            return tracks.Select(track => track["title"] != null ? track : fetched.ContainsKey((string)track["id"]) ? fetched[(string)track["id"]] : null)
                         .Where(track => track != null)
                         .Select(track => new PlaylistVideo((string)track["title"], (string)track["permalink_url"], Utils.SecondsToString((int)track["duration"] / 1000),
                                                            (string)track["artwork_url"], (string)track["user"]["username"]))
                         .ToList();
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Responses may come compressed, and the request asks for English with the default
            // user agent.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        public override string GetSource()
        {
            return "SoundCloud";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
