/*
 * Parses Izlesene video pages into mp4 links with title, duration and thumbnail. IsUrlSupported
 * accepts list, music and video URLs, but video URLs only when the last path segment starts with a
 * nonzero five-digit number. ParserContent reads everything from the fetched page. GetVideoLinks
 * pulls quality and mp4 source pairs from the _videoObj JSON, and GetAudioQuality gives each link
 * an audio value from its URL or from the video quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Parser.Parsers.Base;
using AuthenticationManager;

namespace Parser.Parsers
{
    public class IzleseneParser : ParserBase
    {
        public IzleseneParser(AuthenticatorBase authenticator) : base(authenticator)
        {

        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && CheckUrl(Url);
        }

        public override ParserId GetParserId()
        {
            return ParserId.Izlesene;
        }

        public override string GetId(string Url)
        {
            // Takes the last '/' segment without '#' and '_' and adds the "iz" prefix, so
            // ".../video/name/10123456" gives "iz10123456".
            string lastPart = Url.Split('/').Last().Replace("#","").Replace("_","");
            return "iz" + lastPart;
        }

        private bool CheckUrl(string url)
        {
            // List and music URLs are accepted without further checks; only video URLs are
            // validated.
            if (url.Contains("izlesene.com/liste/"))
            {
                return true;
            }
            if (url.Contains("izlesene.com/video/"))
            {
                string id = url.Substring(url.LastIndexOf('/') + 1);
                id = id.Replace("#", "").Replace("_","");
                if (id.Length >= 5)
                {
                    // The first five characters of the cleaned last segment must parse to a
                    // nonzero number, e.g. "10123456" gives 10123 and is accepted. A segment
                    // shorter than five characters, like "abc", is rejected.
                    return Utils.ParseInt(id.Substring(0, 5)) != 0;
                }
                else
                {
                    return false;
                }
            }
            if (url.Contains("izlesene.com/muzik/"))
            {
                return true;
            }

            return false;

        }

        public override string GetSource()
        {
            return "Izlesene";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("| İzlesene.com Video");
        }

        public override string FixTitle(string title)
        {
            // Drops the site suffix and trims, so "Clip | İzlesene.com Video" becomes "Clip".
            return title.Replace("| İzlesene.com Video", "").Trim();
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            return new VideoParseResult(null, GetVideoLinks(parseConfig.PageContent), null, GetSource(), GetTitle(parseConfig.PageContent), GetDuration(parseConfig.PageContent), GetThumbnail(parseConfig.PageContent), "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        private string GetThumbnail(string content)
        {
            // The thumbnail comes from a script variable first, then from a thumbnailUrl link tag.
            Match m = Regex.Match(content, @"var\s+thumbAnnotThumbnail\s+=\s+""(?<image>[^""]*)""");
            string res = "";
            if (m.Success)
            {
                res = m.Groups["image"].Value;
            }
            else
            {
                m = Regex.Match(content, @"<link[^>]*thumbnailUrl[^>]*href=""(?<image>[^""]*)""");
                if (m.Success)
                {
                    res = m.Groups["image"].Value;
                }
            }

            if (res.StartsWith("//"))
            {
                res = "http:" + res;
            }

            return res;
        }

        private int GetDuration(string content)
        {
            Match m = Regex.Match(content, @"videoduration\s*=\s*'(?<duration>\d+)'");
            if (m.Success)
            {
                // The page gives milliseconds; integer division turns '125500' into 125 seconds. A
                // missing value gives 0.
                return int.Parse(m.Groups["duration"].Value) / 1000;
            }

            return 0;
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
             base.AddSourceSpecificHeaders(req);
             req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
             req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
             req.UserAgent = AuthenticatorBase.GetDefaultUserAgent(); 
             req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            // This parser turns keep-alive off for its requests.
            req.KeepAlive = false;
        }

        private string GetTitle(string content)
        {
            Match m = Regex.Match(content, @"<h1[^>]*>(?<title>[^<]*)</h1>");
            if (m.Success)
            {
                return WebUtility.HtmlDecode(m.Groups["title"].Value);
            }
            // Without an <h1>, a fixed generic title is returned, never null.
            return "Izlesene Video";
        }

        private List<VideoLink> GetVideoLinks(string content)
        {
            // The lazy match ends at the first "};", so the captured JSON is the _videoObj literal
            // up to that point.
            Match m = Regex.Match(content, @"_videoObj\s*=\s*(?<json>\{.+?\});");
           
            List<VideoLink> links = new List<VideoLink>();

            if (m.Success)
            {
                // Only entries whose "source" contains ".mp4" are taken, each with its numeric
                // "value" as the quality. If _videoObj is missing, the list is empty.
                var matchCollection = Regex.Matches(m.Groups["json"].Value, "\\{\"value\":\"(?<quality>\\d+)\"\\,\"source\":\"(?<link>[^\"]*\\.mp4[^\"]*)\"");
                foreach (Match match in matchCollection)
                {
                    int quality = int.Parse(match.Groups["quality"].Value);
                    // JSON-escaped slashes are unescaped so the link is usable as a plain URL.
                    string link = match.Groups["link"].Value.Replace("\\/", "/");

                    links.Add(new VideoLink(link, new FormatInfo("mp4", quality, GetAudioQuality(quality, link), false, false)));
                }
            }

            return links;
        }

        private int GetAudioQuality(int videoQuality, string videoUrl)
        {
            // An audio rate written in the file name, like "-128k.mp4", wins over the quality
            // bands below.
            Match m = Regex.Match(videoUrl, "\\-(?<audioQuality>\\d+)k\\.mp4");
            if (m.Success)
            {
                return int.Parse(m.Groups["audioQuality"].Value);
            }
            else
            {
                // Fallback bands by video quality: below 300 gives 64, below 400 gives 128, below
                // 500 gives 160, and anything else 300. For example 360 gives 128 and 720 gives
                // 300.
                if (videoQuality < 300)
                {
                    return 64;
                }
                else if (videoQuality < 400)
                {
                    return 128;
                }
                else if (videoQuality < 500)
                {
                    return 160;
                }
                else
                {
                    return 300;
                }
            }
        }
    }
}
