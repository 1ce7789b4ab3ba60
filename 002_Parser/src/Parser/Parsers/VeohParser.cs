using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Veoh videos (veoh.com/watch/id): the HQ and Regular mp4s of the site's video data (/watch/getVideo/id)
    /// </summary>
    public class VeohParser : MediaSiteParser
    {
        public VeohParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            return Regex.Match(Url, @"veoh\.com/watch/(getVideo/)?(?<id>v\w+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Veoh;
        }

        public override string GetSource()
        {
            return "Veoh";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | Veoh");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Veoh", "");
        }

        protected override string GetDataUrl(string url)
        {
            return "https://www.veoh.com/watch/getVideo/" + GetId(url);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken video = JObject.Parse(parseConfig.PageContent)["video"];
            List<VideoLink> links = new List<VideoLink>();
            foreach (JProperty source in video["src"] ?? new JObject())
            {
                if ((string)source.Value != "")
                {
                    links.Add(new VideoLink((string)source.Value, new FormatInfo("mp4", source.Name == "HQ" ? 480 : 360, 128, false, false)));
                }
            }
            return VideoResult(links, (string)video["title"], (int?)video["lengthBySec"] ?? 0, (string)video["thumbnail"] ?? "", parseConfig.Url);
        }
    }
}
