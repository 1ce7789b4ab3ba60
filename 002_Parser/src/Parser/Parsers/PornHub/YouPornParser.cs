/*
 * Extracts title, duration, preview image and mp4 links from an already-fetched watch page,
 * producing the same result shape and request setup as the sibling parser but reading different
 * page patterns. ParserContent calls four helpers, and each one tries a primary pattern and then
 * falls back to other markup, so a page missing one layout can still be read through another.
 * Title handling also strips the site's suffixes from page titles.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

using Parser.Parsers.Base;

using System.Collections.Generic;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parser.Parsers.PornHub
{
    public class YouPornParser : ParserBase
    {
        public YouPornParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override bool IsTitleSupported(string title)
        {
            // A page title is accepted only when it carries the site-name suffix that FixTitle
            // removes.
            return title.Contains(" - YouPorn");
        }

        public override string FixTitle(string title)
        {
            // Both known suffixes are removed wherever they occur, not only at the end.
            return title.Replace(" - YouPorn", "").Replace(" - Free Porn Videos", "");
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouPorn;
        }

        public override bool IsUrlSupported(string Url)
        {
            // The watch path is matched case-insensitively, on top of the base checks.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("youporn.com/watch/");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string title = GetTitle(parseConfig.PageContent);
            List<VideoLink> links = GetVideoLinks(parseConfig.PageContent, title);
            int time = GetTime(parseConfig.PageContent);
            string image = GetImage(parseConfig.PageContent);

            return new VideoParseResult(null, links, null, GetSource(), title, time, image, "",
                                        AuthenticationNeededReason.AuthNotNeeded, parseConfig.Url, "", "");
        }

        private string GetImage(string PageContent)
        {
            // The poster assignment must start a line and name a quoted http address containing
            // .jpg; null is returned when it is absent.
            Match m = Regex.Match(PageContent, @"(\n|\r)poster\s*:\s*['""](?<image>http[^'""]*\.jpg[^'""]*)['""]");
            if (m.Success)
            {
                return m.Groups["image"].Value;
            }
            else
            {
                return null;
            }
        }

        string GetTitle(string PageContent)
        {
            // First choice: a videoTitle: 'text' script value, taken up to the next quote of
            // either kind.
            Match m = Regex.Match(PageContent, "videoTitle\\s*:\\s*[\"'](?<title>[^\"']*)[\"']");
            if (m.Success)
            {
                return m.Groups["title"].Value;
            }
            else
            {
                // Second choice: a JSON "title" field, URL-decoded.
                string rtTitle = FindStringBetween(PageContent, "\"title\":\"", '"');
                if (string.IsNullOrEmpty(rtTitle))
                {
                    // Last choice: the HTML title element, entity-decoded and with the site
                    // suffixes removed.
                    string t = FindStringBetween(PageContent, "<title>", "</title>");
                    return FixTitle(HttpUtility.HtmlDecode(t));

                }
                else
                {
                    return HttpUtility.UrlDecode(rtTitle);
                }
            }
        }

        int GetTime(string PageContent)
        {
            // A JSON seconds field is preferred, and the trailing comma is part of the pattern.
            Match m = Regex.Match(PageContent, "duration_in_seconds\":(?<duration>[0-9]+),");
            if (m.Groups["duration"].Success)
            {
                return Utils.ParseInt(m.Groups["duration"].Value);
            }
            else
            {
                // Otherwise reads a display such as <dd>5min30sec</dd>, giving 5 * 60 + 30 = 330
                // seconds; 0 is returned when neither form is found.
                m = Regex.Match(PageContent, "<dd>(?<min>[0-9]+)min(?<sec>[0-9]+)sec</dd>");
                if (m.Groups["min"].Success && m.Groups["sec"].Success)
                {
                    return Utils.ParseInt(m.Groups["min"].Value) * 60 + int.Parse(m.Groups["sec"].Value);
                }
                else
                {
                    return 0;
                }
            }
        }

        List<VideoLink> GetVideoLinks(string PageContent, string title)
        {
            List<VideoLink> links = new List<VideoLink>();
            // Each match is a line of the form 720: 'http...mp4...', and the digits before the
            // colon become the height.
            foreach (Match m in Regex.Matches(PageContent, @"(\n|\r)(?<quality>\d*)\s*:\s*['""](?<link>http[^'""]*\.mp4[^'""]*)['""]"))
            {
                links.Add(new VideoLink(m.Groups["link"].Value,
                          new FormatInfo("mp4", Utils.ParseInt(m.Groups["quality"].Value), 128, false)));
            }
            // Fallback used only when no such lines exist.
            if (links.Count == 0)
            {
                // Captures the JSON array assigned to the media definition; the capture stops at
                // the first semicolon.
                Match mediaDefinitionMatcher = Regex.Match(PageContent, @"page_params\.video\.mediaDefinition\s*=\s*(?<json>\[[^;]*\]);");
                if (mediaDefinitionMatcher.Success) {
                    // The cast gives null when the parsed value is not a JSON container, and then
                    // no links are added.
                    var data = JsonConvert.DeserializeObject(mediaDefinitionMatcher.Groups["json"].Value) as JContainer;
                    if (data != null)
                    {
                        foreach (var e in data)
                        {
                            // Entries lacking either a videoUrl or a quality are skipped.
                            if (e["videoUrl"] != null && e["quality"] != null)
                            {
                                links.Add(new VideoLink(e["videoUrl"].ToString(),
                                    new FormatInfo("mp4", Utils.ParseInt(e["quality"].ToString()), 128, false)));
                            }
                        }
                    }

                }
            }
            return links;
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            // Same scheme as the sibling parser but with a lower floor and a factor of 10:
            // 100,000,000 bytes over length 1,000 gives 1,000,000.
            const long minBytes = 508_576;
            if (length == 0) return minBytes;
            var bytes = (double)fileSize / length * 10;
            return (long)Math.Max(bytes, minBytes);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            // Unlike the sibling parser, this one also sets the accepted encodings explicitly.
            req.Headers.Set("Accept-Encoding", "gzip,deflate,sdch");
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        public override string GetSource()
        {
            return "YouPorn";
        }

        public override ParseResult EmptyParseResult()
        {
            // Placeholder result with no links, empty text and zero duration.
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                        AuthenticationNeededReason.AuthNotNeeded, "", "", "");
        }
    }
}
