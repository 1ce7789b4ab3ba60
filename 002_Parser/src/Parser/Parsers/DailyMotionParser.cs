/*
 * Parses a Dailymotion video from the player metadata JSON. GetDataUrl turns any supported url
 * form into the metadata url, which the MediaSiteParser base fetches, and ParserContent reads the
 * answer. An error object gives a result with no links and a Private or Forbidden reason.
 * Otherwise every mp4 stream of each named quality becomes a link, and the HLS url of the auto
 * quality is used only when there are none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Dailymotion videos (dailymotion.com/video/id, dai.ly/id, embeds), read from the player's metadata: its mp4 qualities or its HLS stream
    /// </summary>
    public class DailyMotionParser : MediaSiteParser
    {
        public DailyMotionParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // Matches page, embed, short and player urls: dai.ly/x7abc and
            // dailymotion.com/player.html?video=x7abc both give x7abc. The id is empty when
            // nothing matches, which IsUrlSupported checks.
            return Regex.Match(Url, @"(dailymotion\.com/(embed/)?video/|dai\.ly/|dailymotion\.com/player[^?]*\?(.*&)?video=)(?<id>[a-zA-Z0-9]+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Dailymotion;
        }

        public override string GetSource()
        {
            return "DailyMotion";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - Dailymotion");
        }

        public override string FixTitle(string title)
        {
            return Regex.Replace(title, " - (video )?Dailymotion$", "");
        }

        protected override string GetDataUrl(string url)
        {
            return "https://www.dailymotion.com/player/metadata/video/" + GetId(url);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject video = JObject.Parse(parseConfig.PageContent);
            JToken error = video["error"];
            if (error != null)
            {
                // The reason is Private when the title or message mentions "private" in any case;
                // otherwise it is Forbidden.
                bool isPrivate = (error["title"] + " " + error["message"]).ToLower().Contains("private");
                return VideoResult(null, "", 0, "", parseConfig.Url, isPrivate ? AuthenticationNeededReason.Private : AuthenticationNeededReason.Forbidden);
            }

            List<VideoLink> links = new List<VideoLink>();
            // The auto quality is skipped here and used by the HLS fallback below. A quality named
            // 720 gives mp4 links of height 720 through Utils.ParseInt.
            foreach (JProperty quality in video["qualities"].Children<JProperty>().Where(q => q.Name != "auto"))
            {
                foreach (JToken stream in quality.Value.Where(s => (string)s["type"] == "video/mp4"))
                {
                    links.Add(new VideoLink((string)stream["url"], new FormatInfo("mp4", Utils.ParseInt(quality.Name), 128, false, false)));
                }
            }
            if (links.Count == 0)
            {
                links = GetHlsLinks((string)video.SelectToken("qualities.auto[0].url"));
            }
            // The 720 poster is preferred, then the 720 thumbnail, then ""; a missing duration
            // becomes 0.
            string image = (string)(video.SelectToken("posters.720") ?? video.SelectToken("thumbnails.720")) ?? "";
            return VideoResult(links, (string)video["title"], (int?)video["duration"] ?? 0, image, parseConfig.Url);
        }
    }
}
