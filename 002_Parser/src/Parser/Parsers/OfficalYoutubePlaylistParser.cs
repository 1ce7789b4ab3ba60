/*
 * Normalizes a YouTube playlist address to https on the www host. It stops early while the shared
 * YouTubeParser reports a captcha, and otherwise reads the ytInitialData JSON from the fetched
 * page. GetVideos walks that JSON and then each continuation page from the browse API, collecting
 * entries from three renderer kinds until the continuation token is missing or repeats. An empty
 * result may lead to a new fetch with Depth lowered by one when YouTubeParser judges that other
 * cookies could help. The title falls back from the playlist name to the channel name and then to
 * a fixed text.
 */
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Parses a YouTube playlist page (youtube.com/playlist?list=): its videos, all of them through the continuations
    /// </summary>
    public class OfficalYoutubePlaylistParser : ParserBase
    {
        /// <summary>
        /// Renderer names searched at any depth of the JSON; on each page, every match of the first
        /// name is taken, then of the second, then of the third.
        /// </summary>
        private static readonly string[] VideoRenderers = { "playlistVideoRenderer", "videoRenderer", "gridVideoRenderer" };

        /// <summary>
        /// May be null, in which case the captcha check in ParseUrl is skipped.
        /// </summary>
        protected YouTubeParser.YouTubeParser youtubeParser;

        public OfficalYoutubePlaylistParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youtubeParser) : base(authenticator)
        {
            this.youtubeParser = youtubeParser;
        }

        #region ParserBase

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("youtube.com/playlist?list=");
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubePlaylist;
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            // A title containing youtube talmezo in any letter case is rejected even when it has
            // the suffix.
            return title.Contains(" - YouTube") && !title.ToLower().Contains("youtube talmezo");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - YouTube", "");
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotNeeded, "", true, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            YouTubeParser.YouTubeParser.AddYouTubeHeaders(req);
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // While a captcha is pending, no request is made and the result asks for the captcha.
            if (youtubeParser != null && youtubeParser.Captcha)
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.Captcha, parseConfig.Url, true, "", false);
            }
            // Music and mobile hosts are rewritten to www, so every variant of the address is
            // fetched from the same host.
            parseConfig.Url = parseConfig.Url.Replace("://music.youtube.com/", "://www.youtube.com/").Replace("://m.youtube.com/", "://www.youtube.com/");
            if (parseConfig.Url.StartsWith("http://"))
            {
                parseConfig.Url = parseConfig.Url.Replace("http://", "https://");
            }
            return base.ParseUrl(parseConfig);
        }

        /// <summary>
        /// The videos of the page's ytInitialData and of its continuations; the title and owner of the playlist or channel
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject data = YouTubeParser.YouTubeParser.FindJson(parseConfig.PageContent, "ytInitialData");
            List<PlaylistVideo> videos = data == null ? new List<PlaylistVideo>() : GetVideos(data, parseConfig.PageContent);
            // An empty list, from a missing ytInitialData or from no renderer matches, may trigger
            // a retry. The retry works on a clone whose Depth is one lower.
            if (videos.Count == 0 && YouTubeParser.YouTubeParser.ShouldRetryFetchingForBetterCookies(parseConfig, m_Authenticator))
            {
                ParseConfig newConfig = parseConfig.Clone();
                newConfig.Depth--;
                return ParseUrl(newConfig);
            }

            string channel = data == null ? null : (string)data.SelectToken("metadata.channelMetadataRenderer.title");
            // ?? binds tighter than ?:, so the channel fallback applies only when data exists; a
            // channel page without playlist metadata gets its channel name as title.
            string title = data == null ? null : (string)data.SelectToken("metadata.playlistMetadataRenderer.title") ?? channel;
            // The artist is the channel name, or else the first run of a playlist header's owner
            // text found anywhere in the JSON.
            string artist = channel ?? (data == null ? null : (string)data.SelectToken("$..playlistHeaderRenderer.ownerText.runs[0].text"));
            // The first video's image serves as the playlist image; an empty playlist gets none.
            return new PlaylistParserResult(videos, title ?? "YouTube Playlist", GetSource(), videos.Count > 0 ? videos[0].Image : "", AuthenticationNeededReason.NotNeeded,
                parseConfig.Url, true, artist ?? "", false);
        }

        #endregion

        #region Private methods

        private List<PlaylistVideo> GetVideos(JToken data, string page)
        {
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            // Without an API key, continuations are not fetched and only the first page's videos
            // are returned.
            string apiKey = FindStringBetween(page, "\"INNERTUBE_API_KEY\":\"", '"');
            // A fixed client version is used when the page states none.
            string clientVersion = FindStringBetween(page, "\"INNERTUBE_CLIENT_VERSION\":\"", '"') ?? "2.20240101.00.00";
            string lastToken = null;
            while (data != null)
            {
                foreach (string renderer in VideoRenderers)
                {
                    foreach (JToken item in data.SelectTokens("$.." + renderer))
                    {
                        string videoId;
                        // videos.Count is passed as the index, so numbering continues across
                        // continuation pages.
                        PlaylistVideo video = YoutubePlaylistParser.ProcessPlaylistVideo(videos.Count, (JContainer)item, out videoId);
                        if (video != null)
                        {
                            videos.Add(video);
                        }
                    }
                }

                string token = (string)data.SelectToken("$..continuationItemRenderer.continuationEndpoint.continuationCommand.token");
                // The loop ends when there is no token, when the token equals the previous one
                // (which would fetch the same page again), or when no API key was found.
                data = token == null || token == lastToken || apiKey == null ? null : JObject.Parse(RetrieveContinuation(apiKey, clientVersion, token));
                lastToken = token;
            }
            return videos;
        }

        /// <summary>
        /// The next videos of a list, from YouTube's browse API
        /// </summary>
        private string RetrieveContinuation(string apiKey, string clientVersion, string token)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www.youtube.com/youtubei/v1/browse?key=" + apiKey);
            req.Method = "POST";
            req.ContentType = "application/json";
            // Cookies are attached only when the authenticator asks for a cookie container and, in
            // the limited build, only when it is not limited in its trial.
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer() && (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial()))
            {
                req.CookieContainer = m_Authenticator.GetCookieContainer();
            }
            AddSourceSpecificHeaders(req);
            // The body carries the WEB client context with English as language and the
            // continuation token.
            byte[] body = Encoding.UTF8.GetBytes("{\"context\":{\"client\":{\"clientName\":\"WEB\",\"clientVersion\":\"" + clientVersion + "\",\"hl\":\"en\"}},\"continuation\":\"" + token + "\"}");
            // The body must be written before GetResponse sends the request and reads the answer.
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return GetResponse(req);
        }

        #endregion
    }
}
