/*
 * Reads FC2 videos. The MediaSiteParser base fetches the video page, and ParserContent asks the
 * videoplaylist API for the stream path, using the id from the url. It builds the links from that
 * HLS stream and passes them, with the page, to ParseMediaPage.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// FC2 videos (video.fc2.com/content/id): the page's title, then the video playlist API's HLS stream.
    /// The CookieAdder keeps the session the page starts for the API calls.
    /// </summary>
    public class FC2Parser : MediaSiteParser
    {
        public FC2Parser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // Allows path parts before content, such as a language:
            // video.fc2.com/en/content/abc123 gives abc123.
            return Regex.Match(Url, @"video\.fc2\.com/([\w-]+/)*content/(?<id>\w+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Urls containing mid= are refused even when an id is found.
            return base.IsUrlSupported(Url) && !Url.Contains("mid=") && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.FC2;
        }

        public override string GetSource()
        {
            return "FC2";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - FC2 Video") || title.EndsWith(" - FC2動画");
        }

        public override string FixTitle(string title)
        {
            return Regex.Replace(title, " - FC2(動画| Video)$", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken playlist = JObject.Parse(RetrieveURL("https://video.fc2.com/api/v3/videoplaylist/" + GetId(parseConfig.Url) + "?sh=1&fs=0", 0))["playlist"];
            // The hq path is taken first, then nq, then sample; the path is relative to
            // video.fc2.com.
            string stream = (string)(playlist["hq"] ?? playlist["nq"] ?? playlist["sample"]);
            return ParseMediaPage(parseConfig, GetHlsLinks("https://video.fc2.com" + stream));
        }
    }
}
