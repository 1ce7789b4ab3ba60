/*
 * Lists the posts of an Instagram profile as a playlist. ParserContent first looks for the user
 * JSON inside the fetched page; when there is none, it asks the web_profile_info API, and both
 * answers go through GetJsonData. It then reads the timeline from that JSON and follows its cursor
 * through GraphQL queries, one page after another. It stops when no page is left, or in online
 * mode once 60 posts are listed. Every request this parser makes carries AddApiHeaders, which
 * includes the CSRF token taken from the request's cookie container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Instagram profiles (instagram.com/user): the list of the user's posts, for InstagramParser
    /// </summary>
    public class InstagramUserParser : MediaSiteParser
    {
        /// <summary>
        /// Sent as query_hash on each GraphQL request that fetches a further page of the timeline.
        /// </summary>
        private const string PostsQueryHash = "003056d32c2554def87228bc3fd9668a";
        /// <summary>
        /// First path segments that match GetId's pattern but are site pages, not profiles:
        /// instagram.com/explore/ gives the id "explore" and is rejected here.
        /// </summary>
        private static readonly string[] NotUsers = { "p", "reel", "reels", "tv", "stories", "explore", "accounts", "direct", "about", "legal", "developer" };

        /// <summary>
        /// When true, paging stops once 60 or more posts are collected.
        /// </summary>
        private readonly bool onlineMode;

        public InstagramUserParser(AuthenticatorBase authenticator, bool onlineMode) : base(authenticator)
        {
            this.onlineMode = onlineMode;
        }

        public override string GetId(string Url)
        {
            return Regex.Match(Url, @"^https?://(www\.)?instagram\.com/(?<user>[\w.]+)/?(\?.*)?$").Groups["user"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            // A URL that fails the pattern has the id "", so it is rejected before the NotUsers
            // check.
            return base.IsUrlSupported(Url) && GetId(Url) != "" && !NotUsers.Contains(GetId(Url));
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.InstagramUser;
        }

        public override string GetSource()
        {
            return "Instagram";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" • Instagram photos and videos");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" • Instagram photos and videos", "");
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", _adult: true);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Added on top of the base headers for every request, including the page fetch and the
            // API fallback.
            AddApiHeaders(req);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string id, username;
            // The API is asked only when the page holds no usable user object; its JSON answer
            // goes through GetJsonData's "{" branch (data.user).
            JToken user = GetJsonData(parseConfig.PageContent, out id, out username)
                ?? GetJsonData(RetrieveURL("https://i.instagram.com/api/v1/users/web_profile_info/?username=" + GetId(parseConfig.Url), 0), out id, out username);
            if (user == null)
            {
                // When neither source yields a user, the result has no list and asks for login.
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.LoginNeeded, parseConfig.Url, _adult: true);
            }

            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            // The first page of posts comes inside the user JSON itself; null when the key is
            // absent, which skips the loop.
            JToken media = user["edge_owner_to_timeline_media"];
            while (media != null)
            {
                foreach (JToken post in media.SelectTokens("edges[*].node"))
                {
                    // Keeps only the first line of the caption, or the shortcode when there is no
                    // caption: "Sunset\n#beach" becomes "Sunset".
                    string caption = ((string)post.SelectToken("edge_media_to_caption.edges[0].node.text") ?? (string)post["shortcode"]).Split('\n')[0];
                    // A missing is_video counts as a photo, and the thumbnail falls back to
                    // display_url.
                    videos.Add(new PlaylistVideo((bool?)post["is_video"] == true ? MediaType.Video : MediaType.Photo, caption,
                        "https://www.instagram.com/p/" + post["shortcode"] + "/", "", (string)post["thumbnail_src"] ?? (string)post["display_url"], username));
                }
                // The 60 cap is checked after a whole page is added, so the count can pass it: if
                // the first page holds 12 posts and the next holds 50, the list ends at 62.
                if ((bool?)media.SelectToken("page_info.has_next_page") != true || (onlineMode && videos.Count >= 60))
                {
                    break;
                }
                // Asks for the next 50 posts after the current page's end_cursor; the JSON is
                // built by hand and escaped as a whole on the next line.
                string variables = "{\"id\":\"" + id + "\",\"first\":50,\"after\":\"" + media.SelectToken("page_info.end_cursor") + "\"}";
                // A missing data.user path makes media null, which ends the loop.
                media = JObject.Parse(RetrieveURL("https://www.instagram.com/graphql/query/?query_hash=" + PostsQueryHash + "&variables=" + Uri.EscapeDataString(variables), 0))
                    .SelectToken("data.user.edge_owner_to_timeline_media");
            }

            // Private is reported only when nothing was listed and is_private is true, so a
            // private profile whose posts are visible gets None.
            AuthenticationNeededReason reason = videos.Count == 0 && (bool?)user["is_private"] == true ? AuthenticationNeededReason.Private : AuthenticationNeededReason.None;
            string name = (string)user["full_name"];
            // An empty or missing full_name falls back to the username; a missing picture becomes
            // "".
            return new PlaylistParserResult(videos, string.IsNullOrEmpty(name) ? username : name, GetSource(), (string)user["profile_pic_url"] ?? "", reason, parseConfig.Url, _adult: true);
        }

        /// <summary>
        /// The user JSON of an Instagram page (window._sharedData of a profile, post or stories page) or of the web_profile_info API,
        /// holding id, username and is_private; null when the content has none
        /// </summary>
        public static JToken GetJsonData(string content, out string id, out string username)
        {
            // Stays null when parsing fails, since JsonException is swallowed below.
            JToken user = null;
            try
            {
                // The page form: the JSON between the window._sharedData assignment and the end of
                // its script tag.
                string shared = FindStringBetween(content, "window._sharedData = ", ";</script>");
                if (shared != null)
                {
                    JObject data = JObject.Parse(shared);
                    // Tried in order: a profile page's user, a post page's owner, then a stories
                    // page's user.
                    user = data.SelectToken("entry_data.ProfilePage[0].graphql.user") ?? data.SelectToken("entry_data.PostPage[0].graphql.shortcode_media.owner")
                        ?? data.SelectToken("entry_data.StoriesPage[0].user");
                }
                else if (content.TrimStart().StartsWith("{"))
                {
                    // The API form: a JSON body whose user sits under data.user.
                    user = JObject.Parse(content).SelectToken("data.user");
                }
            }
            catch (JsonException)
            {
            }
            // A missing or non-object token gives null and null outputs, which lets
            // ParserContent's ?? fall through to the API.
            if (user == null || user.Type != JTokenType.Object)
            {
                id = username = null;
                return null;
            }
            // Profile JSON names the id "id", while some objects use "pk".
            id = (string)(user["id"] ?? user["pk"]);
            username = (string)user["username"];
            return user;
        }

        /// <summary>
        /// The headers Instagram's web API wants: the web app's id and the session's CSRF token
        /// </summary>
        internal static void AddApiHeaders(HttpWebRequest req)
        {
            // A fixed app id header, set together with X-Requested-With on each request.
            req.Headers.Set("X-IG-App-ID", "936619743392459");
            req.Headers.Set("X-Requested-With", "XMLHttpRequest");
            Cookie csrf = req.CookieContainer == null ? null : req.CookieContainer.GetCookies(new Uri("https://www.instagram.com/"))["csrftoken"];
            if (csrf != null)
            {
                req.Headers.Set("X-CSRFToken", csrf.Value);
            }
        }
    }
}
