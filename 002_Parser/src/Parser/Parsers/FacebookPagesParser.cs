/*
 * Builds a playlist of a Facebook page's videos by scraping its HTML. Plain profile links are
 * first rewritten to the page's "/videos" address. ParserContent runs after the base class has
 * fetched the page. It checks for the unavailable page, takes the page name from <title>, and
 * collects videos through ParseVideos. If none are found, it follows a script redirect once.
 * ParseVideos keeps fetching "pagelet" JSON chunks found in each batch until none remain or the
 * cap is hit. Failures and empty pages all come back as playlist results with
 * NotAuthenticatedOnSource.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace Parser.Parsers
{
    public class FacebookPagesParser : ParserBase
    {
        /// <summary>
        /// Used only for its GetId, which tells single-video links apart from profile links.
        /// </summary>
        private FacebookParser _facebookParser;

        public FacebookPagesParser(FacebookParser facebookParser, AuthenticatorBase authenticator)
            : base(authenticator)
        {
            _facebookParser = facebookParser;
        }

        public override bool IsUrlSupported(string Url)
        {
            // All tests run on the lower-cased URL, so "/Videos" matches too. A profile link
            // counts only through IsProfileLink.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("facebook.com/") &&
                (Url.ToLower().Contains("facebook.com/pages/") ||
                Url.ToLower().EndsWith("videos") ||
                Url.ToLower().Contains("/watch/") ||
                Url.ToLower().EndsWith("videos/") ||
                Url.ToLower().EndsWith("videos") ||
                Url.ToLower().Contains("videos?") ||
                Url.ToLower().Contains("videos/?") ||
                IsProfileLink(Url));
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (IsProfileLink(parseConfig.Url))
            {
                parseConfig.Url = parseConfig.Url.Split('?').First();
                if (!parseConfig.Url.EndsWith("/"))
                {
                    parseConfig.Url += "/";
                }

                parseConfig.Url = parseConfig.Url + "videos";
            }

            return base.ParseUrl(parseConfig);
        }

        private bool IsProfileLink(string url)
        {
            // A profile link must not mention "video", and the Facebook video parser must find no
            // id in it.
            if (!url.Contains("video") && string.IsNullOrEmpty(_facebookParser.GetId(url)))
            {
                url = url.Split('?').First();

                // The last path segment must be at least three non-slash characters, with an
                // optional trailing slash. This excludes deeper paths such as "facebook.com/a/b".
                // Names containing ".php" and "settings" are rejected below.
                Match m = Regex.Match(url, @"facebook\.com/(?<profileName>[^/]{3,})/?$");
                if (m.Success)
                {
                    string profileName = m.Groups["profileName"].Value;
                    return !profileName.Contains(".php") && profileName != "settings";
                }

                return false;
            }

            return false;
        }

        public override ParserId GetParserId()
        {
            return ParserId.FacebookPages;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            // Base headers are set first, so the browser-like values set here replace any the base
            // set.
            base.AddSourceSpecificHeaders(req);

            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
            req.Headers.Set("viewport-width", "1536");
            req.Headers.Set("Upgrade-Insecure-Requests", "1");
            req.Headers.Set("Sec-Fetch-Site", "none");
            req.Headers.Set("Sec-Fetch-Mode", "navigate");
            req.Headers.Set("Sec-Fetch-User", "?1");
            req.Headers.Set("Sec-Fetch-Dest", "document");
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            if (e is WebException)
            {
                WebException we = (WebException)e;

                // Only a protocol error whose message mentions 404 becomes an empty playlist.
                // Every other exception goes to the base handler.
                if (we.Status == WebExceptionStatus.ProtocolError && we.Message != null && we.Message.Contains("404"))
                {
                    return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotAuthenticatedOnSource, url, true, "", false);
                }
            }

            return base.HandleParseException(e, url, lastUrl);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (FacebookParser.IsVideoNotAvailablePage(parseConfig.PageContent))
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotAuthenticatedOnSource, parseConfig.Url, true, "", false);
            }

            string name = GetName(parseConfig.PageContent, parseConfig.Url);
            List<PlaylistVideo> videos = ParseVideos(parseConfig, name);

            if (videos.Count == 0)
            {
                // This is a fallback for pages that only redirect through an inline script setting
                // window.location.href.
                Match m = Regex.Match(parseConfig.PageContent, @"<script[^>]*>[^<]*window\.location\.href=""(?<link>https?:[^""]*)"";[^<]*</script>");
                if (m.Success)
                {
                    // Escaped slashes in the script string are undone before fetching. PageContent
                    // is replaced, so the og:image lookup below reads the redirected page.
                    parseConfig.PageContent = RetrieveURL(m.Groups["link"].Value.Replace("\\/", "/"), 0);
                    videos = ParseVideos(parseConfig, name);
                }
            }

            if (videos.Count == 0)
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotAuthenticatedOnSource, parseConfig.Url, true, "", false);
            }

            // The og:image meta tag supplies the cover, with the first video's image as the
            // fallback.
            return new PlaylistParserResult(videos, name, GetSource(), GetMetaTagData(parseConfig.PageContent, videos[0].Image), AuthenticationNeededReason.None, parseConfig.Url, true, "", false);
        }

        private List<PlaylistVideo> ParseVideos(ParseConfig parseConfig, string defaultName)
        {
            string pageContent = parseConfig.PageContent;

            List<PlaylistVideo> videos = new List<PlaylistVideo>();

            // This list deduplicates ids across all fetched chunks, so a video seen on an earlier
            // chunk is not listed again.
            List<string> videoIdsAlreadyAdded = new List<string>();

            int index = 1;
            while (!string.IsNullOrEmpty(pageContent))
            {
                // The optional segment matches both "/videos/123/" and "/videos/some-name/123/".
                MatchCollection matches = Regex.Matches(pageContent, @"/videos/([^/]*/)?(?<videoId>\d+)/");

                string featuredId = GetFeaturedId(pageContent);
                if (featuredId != null)
                {
                    // GetFeaturedId returns non-null only when "Featured Video" is in the text, so
                    // the IndexOf passed to GetImage is never -1.
                    videoIdsAlreadyAdded.Add(featuredId);

                    videos.Add(new PlaylistVideo("Featured Video", "https://www.facebook.com/video.php?v=" + featuredId, "", GetImage(pageContent.IndexOf("Featured Video"), pageContent), ""));
                }

                foreach (Match m in matches)
                {
                    string vidId = m.Groups["videoId"].Value;

                    if (!videoIdsAlreadyAdded.Contains(vidId))
                    {
                        videoIdsAlreadyAdded.Add(vidId);

                        string listedIndex = "";
                        if (Online)
                        {
                            // Numbering counts only regular videos. The featured entry gets no
                            // number and does not advance index.
                            listedIndex = index + ") ";
                        }

                        string name = GetTitle(pageContent, vidId, m.Index, defaultName);

                        videos.Add(new PlaylistVideo(listedIndex + name, "https://www.facebook.com/video.php?v=" + vidId, "", GetImage(m.Index, pageContent), ""));

                        index++;
                    }
                }

                // When Online is true, paging stops once 60 or more videos are collected. The
                // count is checked after a whole chunk, so it can go past 60.
                if (Online && videos.Count >= 60)
                {
                    pageContent = null;
                }
                else
                {
                    // The data object is captured up to the first '}', so it matches only a flat
                    // object. The marker name captured in q becomes part of the follow-up URL.
                    Match m = Regex.Match(pageContent, @"\\?""(?<q>GroupPhotosetPagelet|PagesVideoHubVideoContainerPagelet)\\?""\,\s*(?<data>\{[^\}]*\})");
                    if (m.Success)
                    {
                        // The pagelet data is taken from inside a JavaScript string, so escaped
                        // quotes and backslashes are undone before it is URL-encoded again.
                        string pageletData = m.Groups["data"].Value.Replace("\\\"", "\"").Replace("\\\\", "\\");

                        Match tokenMatch = Regex.Match(pageContent, @"""async_get_token""\s*:\s*""(?<async>[^\""]*)""");
                        string asyncToken = "";
                        if (tokenMatch.Success)
                        {
                            asyncToken = "&fb_dtsg_ag=" + HttpUtility.UrlEncode(tokenMatch.Groups["async"].Value);
                        }

                        string pageletUrl = "https://www.facebook.com/ajax/pagelet/generic.php/" + m.Groups["q"].Value + "?data=" + HttpUtility.UrlEncode(pageletData) + "&__a=1" + asyncToken;
                        // The fetched JSON becomes the next chunk to scan. When no pagelet marker
                        // is found, pageContent goes null and the loop ends.
                        pageContent = RetrieveJson(pageletUrl);
                    }
                    else
                    {
                        pageContent = null;
                    }
                }
            }

            return videos;
        }

        private string RetrieveJson(string url)
        {
            // Backslash pairs are collapsed before escaped quotes and slashes are undone, so the
            // chunk can be scanned with the same HTML regexes.
            return Utils.ParseJsonString(RetrieveURL(url, 0)).Replace("\\\\", "\\").Replace("\\\"", "\"").Replace("\\/", "/");
        }

        private string GetImage(int index, string pageContent)
        {
            string image = "";
            // The search starts at the match position, so the next image after the link is taken.
            // 22 is the length of "background-image: url(", so "background-image: url(a.jpg)"
            // yields "a.jpg". The fallback uses 5, the length of src=".
            int i = pageContent.IndexOf("background-image: url(", index);
            if (i > -1)
            {
                int endi = pageContent.IndexOf(")", i);
                image = WebUtility.HtmlDecode(pageContent.Substring(i + 22, endi - i - 22));
            }
            else
            {
                i = pageContent.IndexOf("src=\"", index);
                if (i > -1)
                {
                    int endi = pageContent.IndexOf("\"", i + 5);
                    image = WebUtility.HtmlDecode(pageContent.Substring(i + 5, endi - i - 5));
                }
            }
            return image;
        }

        private string GetFeaturedId(string pageContent)
        {
            if (pageContent.IndexOf("Featured Video") > -1)
            {
                Match m = Regex.Match(pageContent, @"video_ids""\s*:\s*\[""(?<id>\d*)""");
                if (m.Success)
                {
                    return m.Groups["id"].Value;
                }
            }

            return null;
        }

        private string GetTitle(string pageContent, string videoId, int index, string defaultName)
        {
            // This finds the tag enclosing the match: the nearest '<' before it and the first '>'
            // after it. A tag starting at position 0 is rejected by start > 0.
            int start = pageContent.LastIndexOf('<', index);
            int end = pageContent.IndexOf('>', index);
            if (end > start && end > 0 && start > 0)
            {
                string txt = pageContent.Substring(start, end - start);
                string title = FindStringBetween(txt, "aria-label=\"", "\"");
                // A bare "video" label carries no title, so it falls through to the
                // title-attribute search.
                if (!string.IsNullOrEmpty(title) && title.ToLower() != "video")
                {
                    string decodedTitle = WebUtility.HtmlDecode(title);
                    // Strips the leading "Video, " (7 characters) and anything from ", Duration"
                    // on. For example, "Video, My clip, Duration 1:23" becomes "My clip".
                    if (decodedTitle.StartsWith("Video, "))
                    {
                        decodedTitle = decodedTitle.Substring(7);
                    }

                    int durationIndex = decodedTitle.IndexOf(", Duration");
                    if (durationIndex > 0)
                    {
                        decodedTitle = decodedTitle.Substring(0, durationIndex);
                    }
                    return decodedTitle;
                }
            }

            // The regex searches from up to 300 characters before the match to the end of the
            // page. The id is all digits, so inserting it into the pattern needs no escaping.
            int startIndex = Math.Max(0, index - 300);
            string remaining = pageContent.Substring(startIndex);
            Match m = Regex.Match(remaining, "<[^>]*" + videoId + @"[^>]*title=""(?<title>[^""]*)""[^>]*>");

            if (m.Success && m.Groups["title"].Value != "")
            {
                // Only the first line of a multi-line title is kept.
                return WebUtility.HtmlDecode(m.Groups["title"].Value).Split('\n')[0];
            }

            return defaultName;
        }

        private string GetMetaTagData(string pageContent, string defaultVal)
        {
            // Matches only when property="og:image" comes before content in the tag.
            Match m = Regex.Match(pageContent, @"<meta\s+property=""og:image""[^>]*content=""(?<title>[^""]*)""[^>]*");

            if (m.Success)
            {
                return WebUtility.HtmlDecode(m.Groups["title"].Value);
            }

            return defaultVal;
        }

        private string GetName(string pageContent, string url)
        {
            Match m = Regex.Match(pageContent, @"<title[^>]*>(?<title>[^<]*)</title>");

            if (m.Success)
            {
                // Keeps the text before the first '-', so "Cats - Home" gives "Cats". A title with
                // a hyphen in the page name is cut there too.
                return WebUtility.HtmlDecode(m.Groups["title"].Value).Split('-')[0].Trim();
            }

            return "Facebok page";
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }

        public override string GetSource()
        {
            return "Facebook";
        }
    }
}
