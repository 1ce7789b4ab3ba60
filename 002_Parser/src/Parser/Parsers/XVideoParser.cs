/*
 * Parses XVIDEOS and XNXX video pages into links, a title and a thumbnail. ParseUrl rewrites
 * embed-frame URLs into a video page URL before the base parse. ParserContent reads the flv_url
 * and url_bigthumb values from the page. When not Online, it also follows the HLS master playlist
 * to build one list of segment URLs per quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using Utils = Configuration.Utils;

namespace Parser.Parsers
{
    public class XVideoParser : ParserBase
    {
        public XVideoParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            foreach (string currentUrl in Url.Split('/'))
            {
                if (currentUrl.StartsWith("video"))
                {
                    return "xvideos" + currentUrl.Substring(5);
                }
            }
            return "xvideos-unknown";
        }

        public override ParserId GetParserId()
        {
            return ParserId.XVideos;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Direct .mp4 URLs are refused even on supported hosts.
            return base.IsUrlSupported(Url)
                   && (Url.Contains("xvideos.com/video")
                       || Url.Contains("flashservice.xvideos.com/embedframe")
                       || Url.Contains("xnxx.com/video")) && !Url.Contains(".mp4");
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" - XVIDEOS.COM")
                   || title.Contains(" - XNXX.COM");
        }

        public override string FixTitle(string title)
        {
            return title
                .Replace(" - XVIDEOS.COM", "")
                .Replace(" - XNXX.COM", "");
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (parseConfig.Url.Contains("flashservice.xvideos.com/embedframe/"))
            {
                string videoId =
                    parseConfig.Url.Split(new[] { "flashservice.xvideos.com/embedframe/" }, StringSplitOptions.RemoveEmptyEntries).Last();
                string url = "http://www.xvideos.com/video" + videoId + "/";
                parseConfig.Url = url;

                return base.ParseUrl(parseConfig);
            }
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // Duration is always reported as 0.
            return new VideoParseResult(null, GetLinks(parseConfig.PageContent), null, GetSource(),
                                        GetTitle(parseConfig.PageContent), 0, GetImage(parseConfig.PageContent), "",
                                        AuthenticationNeededReason.Unknown, parseConfig.Url, "", "");
        }

        private string GetImage(string pageContent)
        {
            // The thumbnail is the URL-decoded value between "url_bigthumb=" and "&amp;", or ""
            // when that value is missing or empty.
            if (string.IsNullOrEmpty(FindStringBetween(pageContent, "url_bigthumb=", "&amp;")))
            {
                return "";
            }
            return HttpUtility.UrlDecode(FindStringBetween(pageContent, "url_bigthumb=", "&amp;"));
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);

            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            // Returns 800000 whatever file size and length are passed in.
            return 800000;
        }

        private string GetTitle(string pageContent)
        {
            return
                FixTitle(HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<title>", "</title>")));
        }

        private List<VideoLink> GetLinks(string pageContent)
        {
            string flvUrl = HttpUtility.UrlDecode(FindStringBetween(pageContent, "flv_url=", "&amp;"));
            List<VideoLink> urlList = new List<VideoLink>();
            // The flv_url entry is added first and unconditionally at quality 720, even when the
            // page has no flv_url.
            urlList.Add(new VideoLink(flvUrl, new FormatInfo("flv", 720, 128, false, false)));

            if (!Online)
            {
                Match m = Regex.Match(pageContent, "html5player\\.setVideoHLS\\(('|\")(?<link>[^'\"]*)('|\")");
                if (m.Success)
                {
                    // Variant lines end in "-<height>p.m3u8", so "hls-720p.m3u8" gives quality
                    // 720. They are resolved against the master playlist's directory.
                    MatchCollection playlists = Regex.Matches(RetrieveURL(m.Groups["link"].Value, 0), "(\n|\r|\r\n)(?<link>[^\n|\r]*\\-(?<quality>\\d+)p\\.m3u8)(\n|\r|\r\n)");
                    string baseUrl = GetBaseUrl(m.Groups["link"].Value) + "/";
                    foreach (Match playlist in playlists)
                    {
                        // Every ".ts" line of a variant playlist is made absolute with the same
                        // base, so each VideoLink holds that quality's segments in playlist order.
                        MatchCollection segments = Regex.Matches(RetrieveURL(baseUrl + playlist.Groups["link"].Value, 0), "(\n|\r|\r\n)(?<link>[^\n|\r]*\\.ts)(\n|\r|\r\n)");
                        List<string> segmentUrls = new List<string>();
                        foreach (Match segment in segments)
                        {
                            segmentUrls.Add(baseUrl + segment.Groups["link"].Value);
                        }
                        int quality = int.Parse(playlist.Groups["quality"].Value);
                        urlList.Add(new VideoLink(segmentUrls, new FormatInfo("mp4", quality, 128, false, false)));
                    }
                }
            }
            return urlList;
        }

        private string GetBaseUrl(string url)
        {
            return url.Substring(0, url.LastIndexOf('/'));
        }

        public override string GetSource()
        {
            return "XVIDEOS";
        }

        public override ParseResult EmptyParseResult()
        {
            return
                new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                     AuthenticationNeededReason.Unknown, "", "", "");
        }
    }
}
