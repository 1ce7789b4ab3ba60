using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// The parser of any web page that no other parser supports (the last one of ParserManager): a playlist of the
    /// media links in the page, each one for the EmbeddedParser ("link|(*)|title"), and of the players it embeds that
    /// another parser supports
    /// </summary>
    public class DefaultParser : ParserBase
    {
        private const string MediaExtension = "\\.(?:mp4|webm|flv|mp3|m4a|m3u8)(?:\\?[^\"'\\s<>\\\\]*)?";

        private ParserManager m_ParserManager;
        private ParserBase m_ZapkolikParser;

        public DefaultParser(ParserManager parserManager, ParserBase zapkolikParser) : base(null)
        {
            m_ParserManager = parserManager;
            m_ZapkolikParser = zapkolikParser;
        }

        #region Static methods

        /// <summary>
        /// The title of a page: the text of its title tag, else its og:title; "" when it has neither
        /// </summary>
        public static string FindTitle(string pageContent)
        {
            return ParseTitle(pageContent) ?? MediaSiteParser.GetMeta(pageContent, "og:title") ?? "";
        }

        /// <summary>
        /// The text of the title tag of a page, HTML-decoded; null when the page has none
        /// </summary>
        public static string ParseTitle(string pageContent)
        {
            Match m = Regex.Match(pageContent ?? "", "<title[^>]*>(?<title>[^<]*)</title>", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return null;
            }
            return Regex.Replace(WebUtility.HtmlDecode(m.Groups["title"].Value), "\\s+", " ").Trim();
        }

        #endregion

        #region ParserBase

        public override bool IsUrlSupported(string Url)
        {
            Uri uri;
            return base.IsUrlSupported(Url) && !Url.Contains(" ") && Uri.TryCreate(Url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Contains(".");
        }

        /// <summary>
        /// Always a playlist, so that the single video pass of ParserManager never ends here
        /// </summary>
        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.DefaultParser;
        }

        public override string GetSource()
        {
            return "Default";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", false, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string page = parseConfig.PageContent;
            Uri pageUri = new Uri(parseConfig.Url);
            string title = FindTitle(page);
            if (title == "")
            {
                title = pageUri.Host;
            }
            string image = MediaSiteParser.GetMeta(page, "og:image") ?? "";

            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            List<string> mediaLinks = FindMediaLinks(page, pageUri);
            foreach (string link in mediaLinks)
            {
                string name = videos.Count == 0 ? title : title + " " + (videos.Count + 1);
                videos.Add(new PlaylistVideo(name, link + "|(*)|" + name, "", image, ""));
            }
            foreach (string player in FindPlayers(page, pageUri))
            {
                if (!mediaLinks.Contains(player) && IsPlayerSupported(player))
                {
                    videos.Add(new PlaylistVideo(title, player, "", image, ""));
                }
            }

            if (videos.Count == 0)
            {
                return EmptyParseResult();
            }
            return new PlaylistParserResult(videos, title, GetSource(), image, AuthenticationNeededReason.None, parseConfig.Url, false, "", videos.Count == 1);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Direct media links: in src, href and content attributes (also relative ones), and absolute ones anywhere (JSON too)
        /// </summary>
        private static List<string> FindMediaLinks(string page, Uri pageUri)
        {
            List<string> links = new List<string>();
            string text = page.Replace("\\/", "/");
            string pattern = "\\b(?:src|href|content)\\s*=\\s*[\"'](?<url>[^\"'\\s<>]+?" + MediaExtension + ")[\"']"
                + "|(?<url>https?://[^\"'\\s<>\\\\]+?" + MediaExtension + ")(?=[\"'\\s<>\\\\]|$)";
            foreach (Match m in Regex.Matches(text, pattern, RegexOptions.IgnoreCase))
            {
                Uri link;
                if (Uri.TryCreate(pageUri, WebUtility.HtmlDecode(m.Groups["url"].Value), out link) && !links.Contains(link.AbsoluteUri))
                {
                    links.Add(link.AbsoluteUri);
                }
            }
            return links;
        }

        /// <summary>
        /// The players a page embeds: iframe and embed sources, and its og:video
        /// </summary>
        private static List<string> FindPlayers(string page, Uri pageUri)
        {
            List<string> sources = new List<string>();
            foreach (Match m in Regex.Matches(page, "<(?:iframe|embed)[^>]+src\\s*=\\s*[\"'](?<url>[^\"']+)[\"']", RegexOptions.IgnoreCase))
            {
                sources.Add(WebUtility.HtmlDecode(m.Groups["url"].Value));
            }
            string ogVideo = MediaSiteParser.GetMeta(page, "og:video");
            if (ogVideo != null)
            {
                sources.Add(ogVideo);
            }

            List<string> players = new List<string>();
            foreach (string source in sources)
            {
                Uri player;
                if (Uri.TryCreate(pageUri, source, out player) && !players.Contains(player.AbsoluteUri))
                {
                    players.Add(player.AbsoluteUri);
                }
            }
            return players;
        }

        /// <summary>
        /// Whether the Zapkolik parser, or another parser than this one, supports an embedded player
        /// </summary>
        private bool IsPlayerSupported(string url)
        {
            if (m_ZapkolikParser != null && m_ZapkolikParser.IsUrlSupported(url))
            {
                return true;
            }
            if (m_ParserManager == null)
            {
                return false;
            }
            ParserBase parser = m_ParserManager.GetParserForUrl(url, null, false);
            return parser != null && !(parser is DefaultParser);
        }

        #endregion
    }
}
