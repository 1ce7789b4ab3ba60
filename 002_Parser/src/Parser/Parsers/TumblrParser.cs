using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Tumblr posts (blog.tumblr.com/post/id, tumblr.com/blog/id): the post's video (in the page or in its video iframe), or its audio
    /// </summary>
    public class TumblrParser : MediaSiteParser
    {
        public TumblrParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && !Url.Contains("/audio_player_iframe/")
                && Regex.IsMatch(Url, @"^https?://([\w-]+\.)?tumblr\.com/(post/\d+|video/[\w-]+/\d+|[\w-]+/\d+)");
        }

        public override ParserId GetParserId()
        {
            return ParserId.Tumblr;
        }

        public override string GetSource()
        {
            return "Tumblr";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | Tumblr");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Tumblr", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string page = parseConfig.PageContent;
            string title = GetPageTitle(page);
            string image = GetMeta(page, "og:image") ?? "";

            Match iframe = Regex.Match(page, "<iframe[^>]+src=\"(?<url>[^\"]+/video/[^\"]+)\"");
            List<VideoLink> links = GetVideoLinks(iframe.Success ? RetrieveURL(iframe.Groups["url"].Value, 0) : page);
            if (links.Count == 0)
            {
                links = TumblrAudioParser.GetAudioLinks(page);
                title = TumblrAudioParser.GetAudioTitle(page) ?? title;
            }
            return VideoResult(links, title, 0, image, parseConfig.Url);
        }

        /// <summary>
        /// The video files of the post: va.media.tumblr.com mp4s (in tags or the page's JSON) or the video_file links of the player (its hdUrl too)
        /// </summary>
        private List<VideoLink> GetVideoLinks(string page)
        {
            List<VideoLink> links = new List<VideoLink>();
            foreach (Match m in Regex.Matches(page.Replace("\\/", "/"), "(src=|\"url\":|\"hdUrl\":)\\s*\"(?<link>[^\"]*(va\\.media\\.tumblr\\.com/[^\"]+\\.mp4|/video_file/[^\"]+))\""))
            {
                string link = m.Groups["link"].Value;
                if (!links.Exists(l => l.Url[0] == link))
                {
                    Match height = Regex.Match(link, "[_/](?<height>\\d{3,4})(\\.mp4)?$");
                    links.Add(new VideoLink(link, new FormatInfo("mp4", height.Success ? int.Parse(height.Groups["height"].Value) : 480, 128, false, false)));
                }
            }
            return links;
        }
    }
}
