using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Twitter's media files (video.twimg.com videos and HLS playlists, pbs.twimg.com images), also TwitterParser's helper for a tweet's media
    /// </summary>
    public class TwitterWimgParser : MediaSiteParser
    {
        public TwitterWimgParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"^https?://(video\.twimg\.com/.+\.(mp4|m3u8)|pbs\.twimg\.com/(media|tweet_video_thumb)/)");
        }

        public override string GetSource()
        {
            return "Twitter";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            try
            {
                return ParserContent(parseConfig);
            }
            catch (Exception e)
            {
                return HandleParseException(e, parseConfig.Url, parseConfig.Url);
            }
        }

        /// <summary>
        /// A media url given as "url" or "url|(*)|title"
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string[] splitted = parseConfig.Url.Split(new string[] { "|(*)|" }, StringSplitOptions.None);
            string title = splitted.Length > 1 ? splitted[1] : "Twitter";
            return VideoResult(GetLinks(splitted[0]), title, 0, splitted[0].Contains("pbs.twimg.com") ? splitted[0] : "", parseConfig.Url);
        }

        /// <summary>
        /// The links of one media url: an mp4 with its size in the path (/vid/1280x720/), the qualities of an m3u8, or an image at its original size
        /// </summary>
        internal List<VideoLink> GetLinks(string mediaUrl)
        {
            if (mediaUrl.Contains(".m3u8"))
            {
                return GetHlsLinks(mediaUrl);
            }
            if (mediaUrl.Contains("pbs.twimg.com"))
            {
                Match image = Regex.Match(mediaUrl, @"^(?<path>[^?]+?)(\.(?<ext>jpg|png))?(\?(.*format=(?<ext>jpg|png|webp))?.*)?$");
                string ext = image.Groups["ext"].Success ? image.Groups["ext"].Value : "jpg";
                return new List<VideoLink> { new VideoLink(image.Groups["path"].Value + "?format=" + ext + "&name=orig", new FormatInfo(ext, 0, 0, false, false)) };
            }
            Match size = Regex.Match(mediaUrl, @"/(\d+)x(?<height>\d+)/");
            int height = size.Success ? int.Parse(size.Groups["height"].Value) : 480;
            return new List<VideoLink> { new VideoLink(mediaUrl, new FormatInfo("mp4", height, 128, false, false)) };
        }
    }
}
