using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Viki videos (viki.com/videos/id v-name): the video and its streams from Viki's API (calls signed with the web app's key);
    /// a video blocked for the user (region, paywall, not yet out) gives a forbidden result
    /// </summary>
    public class VikiParser : MediaSiteParser
    {
        private const string App = "100005a";
        private const string AppSecret = "MM_d*yP@`&1@]@!AVrXf_o-HVEnoTnm$O-ti4[G~$JDI/Dc-&piU&z&5.;:}95=Iad";

        public VikiParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            return Regex.Match(Url, @"viki\.(com|net|mx|jp|fr)/videos/(?<id>\d+v)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Viki;
        }

        public override string GetSource()
        {
            return "Viki";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | Viki");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Viki", "");
        }

        protected override string GetDataUrl(string url)
        {
            return GetApiUrl("videos/" + GetId(url) + ".json");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject video = JObject.Parse(parseConfig.PageContent);
            if (video.SelectTokens("blocking.*").Any(blocked => (bool?)blocked == true))
            {
                return VideoResult(null, "", 0, "", parseConfig.Url, AuthenticationNeededReason.Forbidden);
            }

            List<VideoLink> links = new List<VideoLink>();
            foreach (JProperty quality in JObject.Parse(RetrieveURL(GetApiUrl("videos/" + GetId(parseConfig.Url) + "/streams.json"), 0)).Properties())
            {
                string url = (string)(quality.Value.SelectToken("https.url") ?? quality.Value.SelectToken("http.url"));
                if (url != null && url.Contains(".m3u8"))
                {
                    links.AddRange(GetHlsLinks(url));
                }
                else if (url != null && Regex.IsMatch(quality.Name, @"^\d+p$"))
                {
                    links.Add(new VideoLink(url, new FormatInfo("mp4", int.Parse(quality.Name.TrimEnd('p')), 128, false, false)));
                }
            }
            string title = (string)video.SelectToken("titles.en");
            if (string.IsNullOrEmpty(title))
            {
                title = video.SelectToken("container.titles.en") + " - Episode " + video["number"];
            }
            return VideoResult(links, title, (int?)video["duration"] ?? 0, (string)video.SelectToken("images.poster.url") ?? "", parseConfig.Url);
        }

        /// <summary>
        /// An API call signed as the web app signs it: HMAC-SHA1 of the path and query with the app's secret
        /// </summary>
        private static string GetApiUrl(string path)
        {
            string query = "/v4/" + path + "?app=" + App + "&t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "&site=www.viki.com";
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(AppSecret)))
            {
                string signature = string.Concat(hmac.ComputeHash(Encoding.ASCII.GetBytes(query)).Select(b => b.ToString("x2")));
                return "https://api.viki.io" + query + "&sig=" + signature;
            }
        }
    }
}
