/*
 * Turns a VK wall, profile or videos page into a playlist. ParserContent works on the already
 * loaded PageContent and keeps each distinct href starting with /video. For each kept link it
 * searches forward from the link's match position for that video's title, duration and thumbnail.
 * The page <title> and the avatar image describe the playlist itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using Utils = Configuration.Utils;

namespace Parser.Parsers
{
    public class VKWallParser : ParserBase
    {
        private readonly VKParser vkParser;

        public VKWallParser(AuthenticatorBase authenticator, VKParser parser)
            : base(authenticator)
        {
            vkParser = parser;
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override bool IsPlaylist(string Url)
        {
            // Every URL is reported as a playlist.
            return true;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Accepts any URL containing one of these fragments, including profile pages such as
            // vk.com/id….
            return Url.Contains("vk.com/wall") || Url.Contains("vk.com/id") || Url.Contains("vk.com/videos-");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);

            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            MatchCollection mLinks = Regex.Matches(parseConfig.PageContent, "href=\"(?<link>\\/video[^\"]+)\"");

            List<PlaylistVideo> playLinks = new List<PlaylistVideo>();
            List<string> usedURLs = new List<string>();
            int videoIndex = 0;
            foreach (Match linkMatch in mLinks)
            {
                string videoUrl = "https://vk.com" + linkMatch.Groups["link"].Value;
                // Duplicates are dropped by exact URL, keeping the first, and "/videos-" listing
                // links are skipped. videoIndex counts only kept links, so fallback titles run
                // "Video 1", "Video 2" without gaps.
                if (!usedURLs.Contains(videoUrl)
                    && !videoUrl.StartsWith("https://vk.com/videos-"))//User's videos
                {
                    videoIndex++;

                    usedURLs.Add(videoUrl);
                    // All three lookups start at this link's match index, so each takes the first
                    // occurrence at or after the link.
                    string title = GetVideoTitle(parseConfig, linkMatch.Index, videoIndex);
                    string time = GetVideoTime(parseConfig, linkMatch.Index);
                    string img = GetVideoImage(parseConfig, linkMatch.Index);
                    playLinks.Add(new PlaylistVideo(title, videoUrl, time, img, ""));
                }
            }

            return new PlaylistParserResult(playLinks, GetTitle(parseConfig.PageContent), GetSource(),
                                            GetPlaylistImage(parseConfig.PageContent), AuthenticationNeededReason.Unknown,
                                            parseConfig.Url, true, "", false);
        }

        private string GetVideoImage(ParseConfig parseConfig, int linkIndex)
        {
            int startIndex = parseConfig.PageContent.IndexOf("background-image: url(", linkIndex);
            if (startIndex > -1)
            {
                startIndex += 22;
                int endIndex = parseConfig.PageContent.IndexOf(")", startIndex);
                return WebUtility.HtmlDecode(parseConfig.PageContent.Substring(startIndex, endIndex - startIndex)).Trim(new[] { '\"', '\'' });
            }

            return null;
        }

        private string GetVideoTime(ParseConfig parseConfig, int linkIndex)
        {
            /*
            data-transparent="1" data-hovertime="1" data-duration="550"*/

            int startIndex = parseConfig.PageContent.IndexOf("data-duration=\"", linkIndex);
            if (startIndex > -1)
            {
                // Adding 15 skips past data-duration=", so data-duration="550" is read as 550 and
                // formatted by Utils.SecondsToString. A non-numeric value gives "".
                startIndex += 15;
                int endIndex = parseConfig.PageContent.IndexOf("\"", startIndex);
                int duration;
                if (int.TryParse(WebUtility.HtmlDecode(parseConfig.PageContent.Substring(startIndex, endIndex - startIndex)), out duration))
                {
                    return Utils.SecondsToString(duration);
                }

                return "";
            }

            return "";
        }

        private string GetVideoTitle(ParseConfig parseConfig, int linkIndex, int videoIndex)
        {
            int startIndex = parseConfig.PageContent.IndexOf("post_video_title", linkIndex);
            if (startIndex == -1)
            {
                // "video_item_title" is tried only when "post_video_title" never appears after the
                // link. The title is the HTML-decoded text between the next '>' and the following
                // '<'.
                startIndex = parseConfig.PageContent.IndexOf("video_item_title", linkIndex);
            }
            if (startIndex > -1)
            {
                startIndex = parseConfig.PageContent.IndexOf(">", startIndex);
                int endIndex = parseConfig.PageContent.IndexOf("<", startIndex);
                return WebUtility.HtmlDecode(parseConfig.PageContent.Substring(startIndex + 1, endIndex - startIndex - 1));
            }

            return "Video " + videoIndex;
        }

        private string GetPlaylistImage(string pageContent)
        {
            // Uses the src of the first img whose class contains page_avatar_img, or null.
            Match m = Regex.Match(pageContent, "<img[^>]*class=\"[^\"]*page_avatar_img[^\"]*\"[^>]*src=\"(?<image>[^\"]*)\"");
            if (m.Success)
            {
                return WebUtility.HtmlDecode(m.Groups["image"].Value);
            }
            return null;
        }

        private string GetTitle(string pageContent)
        {
            string title = FindStringBetween(pageContent, "<title>", "</title>");
            // Falls back to "VK wall" when the <title> text is missing or empty.
            return string.IsNullOrEmpty(title) ? "VK wall" : WebUtility.HtmlDecode(title);
        }

        public override string GetSource()
        {
            return "VK";
        }

        public override ParseResult EmptyParseResult()
        {
            return
                new PlaylistParserResult(null, "", GetSource(), "",
                                         AuthenticationNeededReason.Unknown, "", true, "", false);
        }
    }
}
