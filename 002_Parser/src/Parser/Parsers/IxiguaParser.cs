/*
 * Reads an Ixigua video page's server-rendered JSON and turns its stream entries into links. The
 * whole-file mp4s of video_list each become one link. Each stream of dynamic_video_list becomes a
 * video link that carries the first dynamic audio track. Every address is base64-decoded by
 * GetLink.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Ixigua videos (ixigua.com/id): the page's server-rendered data (window._SSR_HYDRATED_DATA), whose video_list holds
    /// whole mp4s and dynamic_video separate video and audio, each url in base64. The authenticator brings the site's cookies (ttwid).
    /// </summary>
    public class IxiguaParser : MediaSiteParser
    {
        public IxiguaParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // Needs six or more digits after ixigua.com/, optionally preceded by "i" or "video/".
            return Regex.Match(Url, @"ixigua\.com/(i|video/)?(?<id>\d{6,})").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override string GetSource()
        {
            return "Ixigua";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - 西瓜视频");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - 西瓜视频", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // undefined is not valid JSON, so property values of :undefined are turned into :null
            // before parsing.
            string json = FindStringBetween(parseConfig.PageContent, "window._SSR_HYDRATED_DATA=", "</script>").Replace(":undefined", ":null");
            JToken video = JObject.Parse(json).SelectToken("anyVideo.gidInformation.packerData.video");
            JToken resource = video.SelectToken("videoResource.normal");

            List<VideoLink> links = new List<VideoLink>();
            // video_list is an object whose property values are streams; when it is missing, an
            // empty object makes this loop do nothing.
            foreach (JProperty stream in resource["video_list"] ?? new JObject())
            {
                links.Add(GetLink(stream.Value, "mp4"));
            }
            // Only the first audio track is used, and every video-only stream below is paired with
            // it.
            JToken audio = resource.SelectToken("dynamic_video.dynamic_audio_list[0]");
            foreach (JToken stream in resource.SelectToken("dynamic_video.dynamic_video_list") ?? new JArray())
            {
                VideoLink link = GetLink(stream, "mp4");
                link.Audio = audio == null ? null : GetLink(audio, "m4a");
                links.Add(link);
            }
            // A missing duration becomes 0 and a missing poster becomes "".
            return VideoResult(links, (string)video["title"], (int?)video["video_duration"] ?? 0, (string)video["poster_url"] ?? "", parseConfig.Url);
        }

        private static VideoLink GetLink(JToken stream, string format)
        {
            // main_url holds the address as base64 of UTF-8 bytes.
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)stream["main_url"]));
            // The height comes from vheight, or 0 when absent; the other format values are the
            // same for every stream.
            return new VideoLink(url, new FormatInfo(format, (int?)stream["vheight"] ?? 0, 128, false, false));
        }
    }
}
