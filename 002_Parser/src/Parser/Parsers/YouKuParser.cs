using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Youku video (v.youku.com/v_show/id_&lt;id&gt;.html): the ups API, asked with the client's cna id, gives the streams
    /// and their segments. The segment addresses expire; the download task parses again when one dies.
    /// </summary>
    public class YouKuParser : ParserBase
    {
        private static readonly Regex UrlRegex = new Regex(@"(v\.youku\.com/v_show/id_|player\.youku\.com/embed/)(?<id>[0-9A-Za-z=]+)");

        #region Constructor
        /// <param name="authenticator">keeps the cna cookie the log server sets</param>
        public YouKuParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.YouKu;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("优酷");
        }

        public override string FixTitle(string title)
        {
            return title.Split(new[] { "—在线播放", "—优酷网" }, StringSplitOptions.None)[0];
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string cna;
            try
            {
                // eg.js sets the cna cookie and names it in its Etag
                cna = FindStringBetween(RetrieveURL("https://log.mmstat.com/eg.js"), "Etag=\"", "\"");
            }
            catch (Exception e)
            {
                return HandleParseException(e, parseConfig.Url, null);
            }
            parseConfig.Url = "https://ups.youku.com/ups/get.json?vid=" + UrlRegex.Match(parseConfig.Url).Groups["id"].Value + "&ccode=0532&client_ip=192.168.1.1"
                              + "&client_ts=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "&utid=" + HttpUtility.UrlEncode(cna);
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken data = JObject.Parse(parseConfig.PageContent)["data"];
            string url = "https://v.youku.com/v_show/id_" + FindStringBetween(parseConfig.Url, "vid=", "&") + ".html";
            if (data["error"] != null)
            {
                // the note says why: private, password, region, or a client the API no longer accepts
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Forbidden, url, "", "");
            }
            List<VideoLink> links = new List<VideoLink>();
            foreach (JToken stream in data["stream"])
            {
                List<string> segments = stream["segs"].Select(seg => (string)seg["cdn_url"]).Where(seg => !string.IsNullOrEmpty(seg)).ToList();
                if (segments.Count > 0)
                {
                    string format = ((string)stream["stream_type"]).Contains("mp4") ? "mp4" : "flv";
                    links.Add(new VideoLink(segments, new FormatInfo(format, (int)stream["height"], 128, false, false)));
                }
            }
            JToken video = data["video"];
            return new VideoParseResult(null, links, null, GetSource(), (string)video["title"], (int)(double)video["seconds"], (string)video["logo"],
                                        (string)data["uploader"]?["username"] ?? "", AuthenticationNeededReason.None, url, "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Referer = "https://v.youku.com/";
        }

        public override string GetSource()
        {
            return "YouKu";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
