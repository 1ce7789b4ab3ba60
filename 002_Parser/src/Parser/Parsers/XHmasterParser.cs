/*
 * Reads an xHamster video page for its links, title, duration and thumbnail. ParseUrl first
 * rewrites xembed.php URLs into a movies page URL before the base parse. ParserContent then tries
 * several page layouts in turn, both for the links and for the thumbnail. FixTitle strips the
 * "Porn: xHamster" marker, both from titles passed in and from the page's own title.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    public class XHmasterParser : ParserBase
    {
        public XHmasterParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // Needs the base check plus either a movies page or an xembed.php?video= URL.
            return base.IsUrlSupported(Url) && (Url.Contains("xhamster.com/movies/") || Url.Contains("xhamster.com/xembed.php?video="));
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("Porn: xHamster");
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (parseConfig.Url.Contains("xhamster.com/xembed.php?video="))
            {
                //"https://hu.xhamster.com/xembed.php?video=4920445",
                string videoId = parseConfig.Url.Split(new[] { "xhamster.com/xembed.php?video=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                parseConfig.Url = "http://xhamster.com/movies/" + videoId + "/dummy.html";

                return base.ParseUrl(parseConfig);
            }
            return base.ParseUrl(parseConfig);
        }

        public override string FixTitle(string title)
        {
            // Example: "Some clip, Porn: xHamster" first becomes "Some clip," and then loses the
            // trailing comma, giving "Some clip".
            string newTitle = title.Replace("Porn: xHamster", "").Trim();
            if (newTitle.EndsWith(","))
            {
                newTitle = newTitle.Substring(0, newTitle.Length - 1).Trim();
            }
            return newTitle;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            return new VideoParseResult(null, GetLinks(parseConfig.PageContent), null, GetSource(), GetTitle(parseConfig.PageContent), GetDuration(parseConfig.PageContent),
                                        GetImage(parseConfig.PageContent), "", AuthenticationNeededReason.Unknown, parseConfig.Url, "", "");
        }

        private int GetDuration(string pageContent)
        {
            // Minutes and seconds must be exactly two digits each, so "Runtime: 05:30" gives
            // 5*60+30 = 330. Returns 0 when the pattern is absent.
            Match m = Regex.Match(pageContent, "<span[^>]*>\\s*Runtime:\\s*</span>\\s*(?<min>\\d\\d):(?<secs>\\d\\d)\\s*</div>");
            if (m.Success)
            {
                return int.Parse(m.Groups["min"].Value) * 60 + int.Parse(m.Groups["secs"].Value);
            }
            return 0;
        }

        private string GetImage(string pageContent)
        {
            // Tries the thumbUrl JSON value with \/ unescaped, then image= in a flashvars param
            // tag, then image= in a flashvars script string, then a video poster attribute. The
            // last three are URL-decoded, and "" is returned when none match.
            Match m = Regex.Match(pageContent, "\"thumbUrl\"\\s*:\\s*\"(?<image>http[^\"]*)\"");
            if (m.Success)
            {
                return m.Groups["image"].Value.Replace("\\/", "/");
            }

            m = Regex.Match(pageContent, "<param\\s+name=\"flashvars\"\\s+value=\"[^\"]*image=(?<image>[^&]*)&");
            if (m.Success)
            {
                return HttpUtility.UrlDecode(m.Groups["image"].Value);
            }

            m = Regex.Match(pageContent, "flashvars:\\s*\"[^\"]*image=(?<image>[^&]*)&[^\"]*\"");
            if (m.Success)
            {
                return HttpUtility.UrlDecode(m.Groups["image"].Value);
            }

            m = Regex.Match(pageContent, "<video\\s+poster=\"(?<image>http[^\"]*)\"");
            if (m.Success)
            {
                return HttpUtility.UrlDecode(m.Groups["image"].Value);
            }

            return "";
        }

        private string GetTitle(string pageContent)
        {
            // The search begins at "<title" without the '>', so a title tag with attributes still
            // matches. Splitting on '>' drops the rest of the tag, so ' lang="en">Clip' gives
            // "Clip".
            string txt = FindStringBetween(pageContent, "<title", "</title>");
            return FixTitle(HttpUtility.HtmlDecode(txt.Split('>')[1]));
        }

        /// <summary>
        /// Each layout is tried only if the one before it failed. Only the videoUrls form can yield
        /// several links; every other form yields one link at a fixed quality of 720.
        /// </summary>
        private List<VideoLink> GetLinks(string pageContent)
        {
            List<VideoLink> urlList = new List<VideoLink>();

            Match m = Regex.Match(pageContent, "file:\\s*'(?<link>http[^']*\\.mp4[^']*)'");
            if (m.Success)
            {
                urlList.Add(new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 720, 128, false, false)));
            }
            else
            {
                m = Regex.Match(pageContent, "<param\\s+name=\"flashvars\"\\s+value=\"[^\"]*srv=(?<link>[^&]*)&file=(?<file>[^&]*)&");
                if (m.Success)
                {
                    // The link is the decoded srv value, then "/key=", then the decoded file
                    // value.
                    urlList.Add(new VideoLink(HttpUtility.UrlDecode(m.Groups["link"].Value) + "/key=" + HttpUtility.UrlDecode(m.Groups["file"].Value),
                                                     new FormatInfo("flv", 720, 128, false, false)));
                }
                else
                {
                    m = Regex.Match(pageContent, "flashvars:\\s*\"[^\"]*srv=(?<link>[^&]*)&file=(?<file>[^&]*)&[^\"]*\"");
                    if (m.Success)
                    {
                        string link;
                        // An empty srv means the file value is used alone as the link.
                        if (string.IsNullOrEmpty(m.Groups["link"].Value))
                        {
                            link = HttpUtility.UrlDecode(m.Groups["file"].Value);
                        }
                        else
                        {
                            link = HttpUtility.UrlDecode(m.Groups["link"].Value) + "/key=" +
                                   HttpUtility.UrlDecode(m.Groups["file"].Value);
                        }
                        urlList.Add(new VideoLink(link, new FormatInfo("flv", 720, 128, false, false)));
                    }
                    else
                    {
                        m = Regex.Match(pageContent, "flashvars:\\s*\"(?<flashvars>[^\"]*)\"");
                        if (m.Success)
                        {
                            string videoUrls = FindStringBetween(m.Groups["flashvars"].Value, "videoUrls=", "&");
                            if (!string.IsNullOrEmpty(videoUrls))
                            {
                                videoUrls = HttpUtility.UrlDecode(videoUrls);

                                MatchCollection cm = Regex.Matches(videoUrls, "\"(?<quality>\\d*)p\"\\s*:\\s*\\[\"(?<link>http[^\"]*)\"\\]");
                                foreach (Match qm in cm)
                                {
                                    int quality = int.Parse(qm.Groups["quality"].Value);
                                    urlList.Add(new VideoLink(qm.Groups["link"].Value.Replace("\\/", "/"), new FormatInfo("flv", quality, 128, false, false)));
                                }
                            }
                        }
                    }
                }
            }
            return urlList;
        }

        public override string GetSource()
        {
            return "xHamster";
        }

        public override ParserId GetParserId()
        {
            return ParserId.XHamster;
        }

        public override ParseResult EmptyParseResult()
        {
            return
                new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                     AuthenticationNeededReason.Unknown, "", "", "");
        }
    }
}
