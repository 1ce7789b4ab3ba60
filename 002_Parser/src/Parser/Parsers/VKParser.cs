/*
 * Turns a vk.com video URL into download links, a title, a duration and a thumbnail. ParserContent
 * replaces parseConfig.PageContent with the body of a POST to vk.com/al_video.php, whose form
 * holds the id from GetVKId and any list token from GetAdditionalData. GetLinks then scans that
 * body with regexes. When it finds no link, an embedded iframe is handed to whichever parser the
 * ParserManager returns. Otherwise a login or restriction notice is reported as needing
 * authentication.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using Utils = Configuration.Utils;

namespace Parser.Parsers
{
    public class VKParser : ParserBase
    {
        /// <summary>
        /// Used only by GetParserForURL to find another parser for iframe URLs.
        /// </summary>
        private readonly ParserManager parserManager;

        public VKParser(AuthenticatorBase authenticator, ParserManager parserManager)
            : base(authenticator)
        {
            this.parserManager = parserManager;
        }

        public override string GetId(string Url)
        {
            return "vk" + GetVKId(Url);
        }

        public override ParserId GetParserId()
        {
            return ParserId.VK;
        }

        public string GetVKId(string Url)
        {
            Match m = Regex.Match(Url, @"https?://((m|new)\.)?vk\.com/.*(&|\?)z=video(?<id>\-?\d+_\d+)([^\d]|$)");
            if (m.Success)
            {
                return m.Groups["id"].Value;
            }

            m = Regex.Match(Url, @"https?://((m|new)\.)?vk\.com/video(?<id>\-?\d+_\d+)([^\d]|$)");
            return m.Success ? m.Groups["id"].Value : null;
        }

        public override bool IsUrlSupported(string Url)
        {
            return GetVKId(Url) != null;
        }

        public override bool IsTitleSupported(string title)
        {
            return true;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        /**
         * example id's
         * https://new.vk.com/video-160474752_456239813?z=video-160474752_45
         * 
         * /videos/-160474752?z=video-160474752_45    
         * https://new.vk.com/video-160474752_456239813%2Fvideos-160474752%2F00068c9d75
         */

        private string GetAdditionalData(string url)
        {
            // Builds the "&list=" fragment for the POST form, or "" when there is none. With an
            // encoded slash, the token runs from after the first "%2F" up to the next one, so
            // ".../video-1_2%2Fvideos-1%2Fabc" gives "&list=videos-1". Otherwise a list= query
            // value is copied, so "?list=abc&x=1" gives "&list=abc".
            if (url.Contains("%2F"))
            {
                string listID = "&list=" + url.Substring(url.IndexOf("%2F") + 3);
                if (listID.Contains("%2F"))
                {
                    listID = listID.Substring(0, listID.IndexOf("%2F"));
                }
                return listID;
            }
            Match m = Regex.Match(url, "(&|\\?)list=(?<list>[^&]*)(&|$)");
            if (m.Success)
            {
                return "&list=" + m.Groups["list"].Value;
            }
            return "";
        }

        /// <summary>
        /// A protocol-error WebException whose message contains "403" becomes a link-less result
        /// flagged AdultContent, with an empty URL. Every other exception goes to the base
        /// handling.
        /// </summary>
        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            WebException we = e as WebException;
            if (we != null)
            {
                if (we.Status == WebExceptionStatus.ProtocolError && we.Message != null && we.Message.Contains("403"))
                {
                    return
                        new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                                             "", AuthenticationNeededReason.AdultContent, "", "", "");
                }
            }
            return base.HandleParseException(e, url, lastUrl);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // Every lookup below reads this POST response, not whatever PageContent held before.
            parseConfig.PageContent = RetrieveVKContent(parseConfig);
            List<VideoLink> vLinks = GetLinks(parseConfig.PageContent);

            if (vLinks.Count == 0)
            {
                // Raw markup is searched first. If that fails, the search is retried on
                // Regex.Unescape of the content, which removes backslash escapes such as \" so
                // that escaped iframe attributes can match the same pattern.
                Match m = Regex.Match(parseConfig.PageContent, "<iframe[^>]*src=\"(?<link>[^\"]*)\"");
                if (!m.Success)
                {
                    //&lt;iframe src=&quot;http://hdgo.cc/embed/baeea94908b2124053bad3a8e50f2f25&quot; width=&quot;720&quot; height=&quot;405&quot; frameborder=&quot;0&quot;&gt;&lt;/iframe&gt;
                    m = Regex.Match(Regex.Unescape(parseConfig.PageContent), "<iframe[^>]*src=\"(?<link>[^\"]*)\"");
                }
                if (m.Success)
                {
                    string link = m.Groups["link"].Value;
                    if (link.StartsWith("//"))
                    {
                        link = "https:" + link;
                    }
                    else
                    {
                        if (!link.StartsWith("http"))
                        {
                            link = "https://" + link;
                        }
                    }
                    parseConfig.Url = link;
                    return GetParserForURL(parseConfig);
                }

                // With no links and no iframe, a login prompt, a creator restriction (matched with
                // non-breaking spaces between words) or "Access denied" gives an AdultContent
                // result that keeps the URL. Anything else gives the empty result.
                if (parseConfig.PageContent.Contains("Please log in or ")
                    || parseConfig.PageContent.Contains("Access\u00A0to\u00A0this video has been restricted by its creator")
                    || Regex.Match(parseConfig.PageContent, "Access denied").Success)
                {
                    return
                        new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                                             "", AuthenticationNeededReason.AdultContent, parseConfig.Url, "", "");
                }

                return EmptyParseResult();
            }

            return new VideoParseResult(null, vLinks, null, GetSource(), GetTitle(parseConfig.PageContent),
                                        GetDuration(parseConfig.PageContent),
                                        GetImage(parseConfig.PageContent), "", AuthenticationNeededReason.Unknown, parseConfig.Url, "",
                                        "");
        }

        private string RetrieveVKContent(ParseConfig parseConfig)
        {
            HttpWebRequest webPageRequest = (HttpWebRequest)WebRequest.Create("https://vk.com/al_video.php");
            AddSourceSpecificHeaders(webPageRequest);

            webPageRequest.Method = "POST";
            webPageRequest.Timeout = 5000;
            webPageRequest.Referer = parseConfig.Url;
            webPageRequest.ContentType = "application/x-www-form-urlencoded";
            webPageRequest.CookieContainer = Authenticator.GetCookieContainer();
            string module = "video";
            if (parseConfig.Url.Contains("vk.com/wall"))
            {
                module = "wall";
            }
            string postData = "act=show&al=1&autoplay=0" + GetAdditionalData(parseConfig.Url) + "&module=" + module + "&video=" + GetVKId(parseConfig.Url);
            byte[] bytes = Encoding.UTF8.GetBytes(postData);

            using (var stream = webPageRequest.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)webPageRequest.GetResponse();
            }
            catch (Exception e)
            {
                // A failed GetResponse aborts the request before the exception is rethrown.
                webPageRequest.Abort();
                throw e;
            }

            string content;
            try
            {
                var reader = new StreamReader(response.GetResponseStream(), GetEncoding());
                content = reader.ReadToEnd();
            }
            finally
            {
                response.Close();
            }

            // In test mode, each body is appended to lastPageContent after the endpoint URL and a
            // separator line.
            if (TestMode)
            {
                lastPageContent += "https://vk.com/al_video.php" + Environment.NewLine + "***************" + Environment.NewLine + content + Environment.NewLine;
            }

            return content;
        }

        private string GetImage(string pageContent)
        {
            // The quotes around the URL are optional. The \/ escapes are replaced before
            // Utils.ParseJsonString, and the method returns null when nothing matches.
            Match m = Regex.Match(pageContent, @"background-image\s*:\s*url\('?(?<image>http[^\)]+)'?\)");
            if (m.Success)
            {
                return Utils.ParseJsonString(m.Groups["image"].Value.Replace("\\/", "/"));
            }
            return null;
        }

        private int GetDuration(string pageContent)
        {
            Match m = Regex.Match(pageContent, "\"duration\":(?<duration>\\d+)[^\\d]");
            if (m.Success)
            {
                return int.Parse(m.Groups["duration"].Value);
            }
            return 0;
        }

        private string GetTitle(string pageContent)
        {
            // The pattern forbids braces between "mvData":{ and "title", so a title after a nested
            // object is not found and "VK video" is returned.
            Match m = Regex.Match(pageContent, "\"mvData\":\\{[^\\}\\{]*\"title\":\"(?<title>[^\"]*)\"");
            if (m.Success)
            {
                return System.Web.HttpUtility.HtmlDecode(m.Groups["title"].Value);
            }
            return "VK video";
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);

            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        protected override Encoding GetEncoding()
        {
            // Response bodies are decoded with code page 1251 instead of the base encoding.
            return Encoding.GetEncoding(1251);
        }

        /// <summary>
        /// Every "urlNNN" JSON entry and every &lt;source&gt; tag are added together. The
        /// extra_data, postlive_mp4 and HLS lookups are tried in that order, each one only while
        /// the list is still empty.
        /// </summary>
        private List<VideoLink> GetLinks(string pageContent)
        {
            List<VideoLink> urlList = new List<VideoLink>();

            MatchCollection mLinks = Regex.Matches(pageContent, "\"url(?<quality>\\d+)\":\"(?<link>[^\"]*)\"");
            foreach (Match linkMatch in mLinks)
            {
                int quality = int.Parse(linkMatch.Groups["quality"].Value);
                urlList.Add(new VideoLink(linkMatch.Groups["link"].Value.Replace("\\/", "/"), new FormatInfo("flv", quality, GetAudioSampleRate(quality), false, false)));
            }

            MatchCollection mHtml5Links = Regex.Matches(pageContent, "<source[^>]*src=\"(?<link>[^\"]*\\.(?<quality>\\d+)\\.mp4[^\"]*)\"");
            foreach (Match linkMatch in mHtml5Links)
            {
                int quality = int.Parse(linkMatch.Groups["quality"].Value);
                urlList.Add(new VideoLink(linkMatch.Groups["link"].Value, new FormatInfo("mp4", quality, GetAudioSampleRate(quality), false, false)));
            }
            if (urlList.Count == 0)
            {
                Match mTmp = Regex.Match(pageContent, "\"extra_data\":\"(?<video>[^\"]*\\.mp4[^\"]*)\"");
                if (mTmp.Success)
                {
                    urlList.Add(new VideoLink(mTmp.Groups["video"].Value.Replace("\\/", "/"), new FormatInfo("mp4", 480, 128, false, false)));
                }
            }
            if (urlList.Count == 0)
            {
                Match mTmp = Regex.Match(pageContent, "\"postlive_mp4\":\"(?<video>[^\"]*\\.mp4[^\"]*)\"");
                if (mTmp.Success)
                {
                    urlList.Add(new VideoLink(mTmp.Groups["video"].Value.Replace("\\/", "/"), new FormatInfo("mp4", 480, 128, false, false)));
                }
            }
            if (urlList.Count == 0)
            {
                Match mTmp = Regex.Match(pageContent, "\"hls\":\"(?<video>[^\"]*)\"");
                if (mTmp.Success)
                {
                    string type = "mp4";

                    // Downloads the master playlist and pairs each RESOLUTION=WxH tag with the
                    // .m3u8 URL on the following line. The height becomes the quality, so 1280x720
                    // gives 720.
                    mLinks = Regex.Matches(RetrieveURL(mTmp.Groups["video"].Value.Replace("\\/", "/"), 0), "#[^#\\n\\t\\r]*\\,RESOLUTION=\\d+x(?<quality>\\d+)[^#\\n\\t\\r]*[\\n\\t\\r]+(?<link>[^#\\n\\t\\r]*\\.m3u8[^#\\n\\t\\r]*)[\\n\\t\\r\\$]");
                    foreach (Match linkMatch in mLinks)
                    {
                        string urlVideo = linkMatch.Groups["link"].Value;
                        string contentLink = RetrieveURL(urlVideo, 0);
                        VideoLink link = PeriscopeParser.ExtractLink(urlVideo, contentLink, int.Parse(linkMatch.Groups["quality"].Value), type);
                        urlList.Add(link);
                    }
                }
            }
            return urlList;
        }

        /// <summary>
        /// Heights of 720 and above give 192, 480–719 give 128, 360–479 give 96, and anything
        /// lower, including 0, gives 64.
        /// </summary>
        private int GetAudioSampleRate(int quality)
        {
            if (quality >= 720)
            {
                return 192;
            }
            if (quality >= 480)
            {
                return 128;
            }
            if (quality >= 360)
            {
                return 96;
            }
            return 64;
        }

        private VideoParseResult GetParserForURL(ParseConfig parseConfig)
        {
            // The URL is parsed by the returned parser only if it is not a DefaultParser and this
            // parser does not accept the URL. In that case Depth is raised on the shared config
            // first. A delegate result that is not a VideoParseResult becomes null through the as
            // cast.
            ParserBase parser = parserManager.GetParserForUrl(parseConfig.Url, null, false);
            //during parser update select appropriate parser
            if (!(parser is DefaultParser) && !IsUrlSupported(parseConfig.Url))
            {
                parseConfig.Depth++;
                return parser.ParseUrl(parseConfig) as VideoParseResult;
            }

            return EmptyParseResult() as VideoParseResult;
        }

        public override string GetSource()
        {
            return "VK";
        }

        public override ParseResult EmptyParseResult()
        {
            return
                new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                     AuthenticationNeededReason.Unknown, "", "", "");
        }
    }
}
