using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Base of the site parsers that read a video page (its meta tags, video tags and HLS playlists) or the site's JSON API
    /// </summary>
    public abstract class MediaSiteParser : ParserBase
    {
        public MediaSiteParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        #region Fetching
        /// <summary>
        /// The address (a JSON API) that ParserContent reads instead of the page; null to read the page itself
        /// </summary>
        protected virtual string GetDataUrl(string url)
        {
            return null;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string dataUrl = GetDataUrl(parseConfig.Url);
            if (dataUrl == null)
            {
                return base.ParseUrl(parseConfig);
            }
            try
            {
                parseConfig.PageContent = RetrieveURL(dataUrl, 0);
                return ParserContent(parseConfig);
            }
            catch (Exception e)
            {
                return HandleParseException(e, parseConfig.Url, dataUrl);
            }
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        /// <summary>
        /// Posts a body (with the site's cookies and headers) and returns the answer
        /// </summary>
        protected string PostURL(string url, string body, string contentType)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer() && (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial()))
            {
                req.CookieContainer = m_Authenticator.GetCookieContainer();
            }
            AddSourceSpecificHeaders(req);
            req.Method = "POST";
            req.ContentType = contentType;
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return GetResponse(req);
        }
        #endregion

        #region Results
        public override ParseResult EmptyParseResult()
        {
            return VideoResult(null, "", 0, "", "");
        }

        protected VideoParseResult VideoResult(List<VideoLink> links, string title, int length, string image, string url, AuthenticationNeededReason result = AuthenticationNeededReason.None)
        {
            return new VideoParseResult(null, links, null, GetSource(), title, length, image, "", result, url, "", "");
        }

        /// <summary>
        /// A video page with og: meta tags: its title, duration and image, with these links or the ones it names in og:video, video/source tags or JSON (contentUrl, src)
        /// </summary>
        protected ParseResult ParseMediaPage(ParseConfig parseConfig, List<VideoLink> links = null)
        {
            string page = parseConfig.PageContent;
            return VideoResult(links ?? GetPageVideoLinks(page), GetPageTitle(page), Utils.ParseInt(GetMeta(page, "video:duration") ?? GetMeta(page, "og:video:duration")),
                GetMeta(page, "og:image") ?? "", parseConfig.Url);
        }
        #endregion

        #region Page helpers
        /// <summary>
        /// The content of the meta tag with this property, name or itemprop
        /// </summary>
        internal static string GetMeta(string page, string name)
        {
            foreach (Match tag in Regex.Matches(page, "<meta[^>]+>"))
            {
                if (Regex.IsMatch(tag.Value, "(property|name|itemprop)=[\"']" + Regex.Escape(name) + "[\"']"))
                {
                    return HttpUtility.HtmlDecode(Regex.Match(tag.Value, "content=\"(?<content>[^\"]*)\"").Groups["content"].Value);
                }
            }
            return null;
        }

        protected string GetPageTitle(string page)
        {
            string title = GetMeta(page, "og:title") ?? HttpUtility.HtmlDecode(FindStringBetween(page, "<title>", "</title>") ?? "");
            return FixTitle(title).Trim();
        }

        protected List<VideoLink> GetPageVideoLinks(string page)
        {
            List<VideoLink> links = new List<VideoLink>();
            List<string> found = new List<string>();
            foreach (Match tag in Regex.Matches(page, "<(source|video|meta)[^>]+>|\"(contentUrl|src)\"\\s*:\\s*\"[^\"]+\""))
            {
                Match m = Regex.Match(tag.Value, "(src=|content=|:\\s*)\"(?<link>[^\"]+\\.(?<ext>mp4|m3u8|flv|webm)[^\"]*)\"");
                string link = HttpUtility.HtmlDecode(m.Groups["link"].Value.Replace("\\/", "/"));
                if (link.StartsWith("//"))
                {
                    link = "https:" + link;
                }
                if (!m.Success || found.Contains(link))
                {
                    continue;
                }
                found.Add(link);
                if (m.Groups["ext"].Value == "m3u8")
                {
                    links.AddRange(GetHlsLinks(link));
                    continue;
                }
                Match height = Regex.Match(tag.Value, "(res|label|size|height)=\"(?<height>\\d+)|[_/](?<height>\\d{3,4})p[^a-z]");
                links.Add(new VideoLink(link, new FormatInfo(m.Groups["ext"].Value, height.Success ? int.Parse(height.Groups["height"].Value) : 360, 128, false, false)));
            }
            return links;
        }

        /// <summary>
        /// The qualities of an HLS playlist, each as the list of its segments
        /// </summary>
        protected List<VideoLink> GetHlsLinks(string playlistUrl)
        {
            return PeriscopeParser.ExtractLinks(playlistUrl, url => RetrieveURL(url), 360, "mp4");
        }
        #endregion
    }
}
