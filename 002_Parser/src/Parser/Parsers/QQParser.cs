/*
 * Extracts the vid from a Tencent video address and replaces the address with a getinfo API
 * request, so the fetched content is that API's answer. ParserContent reads the vid back from the
 * rewritten address. It builds one multi-part link from the file's host, name and key, asking
 * getkey for the key of each cut part. It takes the height from the format marked as selected.
 * ReadJson strips the assignment wrapper from each API answer before parsing.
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
    /// A Tencent video (v.qq.com/x/page/&lt;vid&gt;.html, v.qq.com/x/cover/&lt;cid&gt;/&lt;vid&gt;.html): the getinfo API gives the file,
    /// its host and key; a video cut in parts gets a key for each part from the getkey API
    /// </summary>
    public class QQParser : ParserBase
    {
        /// <summary>
        /// The vid comes from the path of a page or cover address, or from a vid query parameter on
        /// any v.qq.com address.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"v\.qq\.com/(x/(cover/\w+/|page/)(?<vid>\w+)\.html|.*[?&]vid=(?<vid>\w+))");

        #region Constructor
        public QQParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && UrlRegex.IsMatch(Url);
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("_腾讯视频");
        }

        public override string FixTitle(string title)
        {
            return title.Replace("_腾讯视频", "");
        }
        #endregion

        #region Parse
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            parseConfig.Url = "https://vv.video.qq.com/getinfo?otype=json&platform=11&defn=shd&vids=" + UrlRegex.Match(parseConfig.Url).Groups["vid"].Value;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject info = ReadJson(parseConfig.PageContent);
            // The vid is everything after the last = of the rewritten API address, which ends with
            // vids=<vid>.
            string vid = parseConfig.Url.Substring(parseConfig.Url.LastIndexOf('=') + 1);
            string url = "https://v.qq.com/x/page/" + vid + ".html";
            // s must be o for a usable answer; anything else gives a Forbidden result without
            // links.
            if ((string)info["s"] != "o")
            {
                // msg says why: a wrong vid, a paid video, or the country
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Forbidden, url, "", "");
            }
            JToken file = info["vl"]["vi"][0];
            string host = (string)file["ul"]["ui"][0]["url"];
            // fn is split on dots into three parts, vid, format and extension, which the part
            // names below reuse.
            string[] name = ((string)file["fn"]).Split('.');
            List<string> parts = new List<string>();
            // fc of zero means the file is not cut, so the whole file is one part with the main
            // key fvkey.
            if ((int)file["cl"]["fc"] == 0)
            {
                parts.Add(host + file["fn"] + "?vkey=" + file["fvkey"]);
            }
            foreach (JToken part in file["cl"]["ci"] ?? new JArray())
            {
                // <vid>.<format>.mp4 is cut into <vid>.<format>.<n>.mp4
                string partName = name[0] + "." + name[1] + "." + part["idx"] + "." + name[2];
                // The getkey format is the second dot part of keyid. A part whose getkey answer
                // has no key falls back to fvkey.
                string getKey = "https://vv.video.qq.com/getkey?otype=json&platform=11&format=" + ((string)part["keyid"]).Split('.')[1] + "&vid=" + vid + "&filename=" + partName;
                parts.Add(host + partName + "?vkey=" + (ReadJson(RetrieveURL(getKey))["key"] ?? file["fvkey"]));
            }
            // The format with sl 1 is taken as the selected one; its cname gives the height, e.g.
            // 720P gives 720.
            JToken format = info["fl"]["fi"].FirstOrDefault(f => (int)f["sl"] == 1);
            int height = Utils.ParseInt(Regex.Match((string)format?["cname"] ?? "", @"(\d+)P").Groups[1].Value);
            List<VideoLink> links = new List<VideoLink> { new VideoLink(parts, new FormatInfo(name.Last(), height, 128, false, false)) };
            // td is read as a double and truncated to an int. The thumbnail address is built from
            // the vid alone.
            return new VideoParseResult(null, links, null, GetSource(), (string)file["ti"], (int)(double)file["td"], "https://puui.qpic.cn/qqvideo_ori/0/" + vid + "_496_280/0",
                                        "", AuthenticationNeededReason.None, url, "", "");
        }

        /// <summary>
        /// The JSON of an answer of the form QZOutputJson={...};
        /// </summary>
        private static JObject ReadJson(string answer)
        {
            // Drops everything up to the first = and a trailing semicolon, e.g.
            // QZOutputJson={"s":"o"}; becomes {"s":"o"}.
            return JObject.Parse(answer.Substring(answer.IndexOf('=') + 1).Trim().TrimEnd(';'));
        }

        public override string GetSource()
        {
            return "QQ";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
        #endregion
    }
}
