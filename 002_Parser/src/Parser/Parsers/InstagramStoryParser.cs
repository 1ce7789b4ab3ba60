/*
 * Lists the items of an Instagram story or highlight from the reels media API, with the Instagram
 * API headers. A highlight url gives its reel id directly. For a user's stories, the id comes from
 * the page, or else from the web profile info for the username in the url. Items with a video
 * become entries, and so do photos when onlineMode is set; otherwise the photos are joined into
 * one entry placed first. Errors and an empty reel are answered as login needed.
 */
using System;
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
    /// Instagram stories and highlights (instagram.com/stories/user/, /stories/highlights/id/): the list of their videos and photos. Needs a login.
    /// </summary>
    public class InstagramStoryParser : MediaSiteParser
    {
        /// <summary>
        /// When set, photos are listed one by one like videos instead of being joined into one
        /// entry.
        /// </summary>
        private readonly bool onlineMode;

        public InstagramStoryParser(AuthenticatorBase authenticator, bool onlineMode) : base(authenticator)
        {
            this.onlineMode = onlineMode;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"^https?://(www\.)?instagram\.com/stories/[\w.]+");
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.InstagramStory;
        }

        public override string GetSource()
        {
            return "Instagram";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.StartsWith("Stories • Instagram");
        }

        public override string FixTitle(string title)
        {
            return title.Replace("Stories • Instagram", "Stories");
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", _adult: true);
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            // the stories API answers only a logged in session
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.LoginNeeded, url, _adult: true);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            InstagramUserParser.AddApiHeaders(req);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string reelId = Regex.Match(parseConfig.Url, @"/stories/highlights/(?<id>\d+)").Groups["id"].Value;
            if (reelId != "")
            {
                // A highlight's reel id is its number with a highlight: prefix, so
                // /stories/highlights/178/ gives highlight:178.
                reelId = "highlight:" + reelId;
            }
            else
            {
                string username;
                // GetJsonData fills reelId from the page; a null return means the page gave
                // nothing, so the profile API for the username is asked instead.
                if (InstagramUserParser.GetJsonData(parseConfig.PageContent, out reelId, out username) == null)
                {
                    username = Regex.Match(parseConfig.Url, @"/stories/(?<user>[\w.]+)").Groups["user"].Value;
                    InstagramUserParser.GetJsonData(RetrieveURL("https://i.instagram.com/api/v1/users/web_profile_info/?username=" + username, 0), out reelId, out username);
                }
            }
            JToken reel = JObject.Parse(RetrieveURL("https://i.instagram.com/api/v1/feed/reels_media/?reel_ids=" + reelId, 0)).SelectToken("reels_media[0]");
            if (reel == null)
            {
                return HandleParseException(null, parseConfig.Url, null);
            }

            string author = (string)reel.SelectToken("user.username");
            // A highlight has its own title; stories are titled after their author.
            string title = (string)reel["title"] ?? "Stories of " + author;
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            string photos = "";
            foreach (JToken item in reel["items"])
            {
                string image = GetBest(item.SelectToken("image_versions2.candidates"));
                string video = GetBest(item["video_versions"]);
                // Without onlineMode, a photo is appended to one string with the |(@@)| separator
                // and left out of the numbered entries.
                if (video == null && !onlineMode)
                {
                    photos += "|(@@)|" + image;
                    continue;
                }
                string itemTitle = title + " (" + (videos.Count + 1) + ")";
                // The entry url carries the media url, then |(*)| and the title. Numbering counts
                // only entries, so if a photo is skipped, the next video is still (1).
                videos.Add(new PlaylistVideo(video != null ? MediaType.Video : MediaType.Photo, itemTitle, (video ?? image) + "|(*)|" + itemTitle, "", image, author));
            }
            if (photos != "")
            {
                // The photos entry goes first. Its url is its title followed by each separated
                // photo, and its image is the first photo.
                videos.Insert(0, new PlaylistVideo("Photos of " + title, "Photos of " + title + photos, "", photos.Split(new[] { "|(@@)|" }, StringSplitOptions.RemoveEmptyEntries)[0], ""));
            }
            return new PlaylistParserResult(videos, title, GetSource(), (string)reel["cover_media"]?.SelectToken("cropped_image_version.url") ?? "", AuthenticationNeededReason.None, parseConfig.Url, _adult: true);
        }

        private static string GetBest(JToken versions)
        {
            // Picks the version with the greatest height; returns null when the list is missing.
            return versions == null ? null : (string)versions.OrderByDescending(v => (int)v["height"]).First()["url"];
        }
    }
}
