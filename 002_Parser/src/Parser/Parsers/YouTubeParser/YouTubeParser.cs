using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    /// <summary>
    /// Parses a YouTube watch page: a link for each format of its player response that has a direct url.
    /// The other YouTube parsers hand their videos to it.
    /// </summary>
    public class YouTubeParser : ParserBase
    {
        /// <summary>
        /// Called when a url starts being parsed, with the format asked for
        /// </summary>
        public delegate void ParseUrlDelegate(string url, string format);

        private const string ConsentCookies = " CONSENT=YES+cb; SOCS=CAI;";

        /// <summary>
        /// Cookies sent after PREF by the YouTube requests that carry no cookie container: the consent, once YouTube asked for it
        /// </summary>
        public static string extraCookies = "";

        private static readonly object m_ExtraCookiesLock = new object();

        private bool m_Captcha;

        /// <summary>
        /// Gets whether YouTube answered the last watch page with a captcha (too many requests)
        /// </summary>
        public bool Captcha { get { return m_Captcha; } }

        public YouTubeParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        #region Static methods

        /// <summary>
        /// When a page is YouTube's consent page: sends the consent cookies from now on and says to fetch the page again.
        /// False once the consent was sent, or when the page was fetched again already, so the retries end.
        /// </summary>
        public static bool ShouldRetryFetchingForBetterCookies(ParseConfig parseConfig, AuthenticatorBase authenticator)
        {
            string page = parseConfig.PageContent ?? "";
            if (parseConfig.Depth < 0 || extraCookies.Contains(ConsentCookies)
                || !(page.Contains("consent.youtube.com") || page.Contains("consent.google.com")))
            {
                return false;
            }
            lock (m_ExtraCookiesLock)
            {
                if (!extraCookies.Contains(ConsentCookies))
                {
                    extraCookies += ConsentCookies;
                }
            }
            if (authenticator != null)
            {
                authenticator.GetCookieContainer().Add(new Cookie("CONSENT", "YES+cb", "/", ".youtube.com"));
                authenticator.GetCookieContainer().Add(new Cookie("SOCS", "CAI", "/", ".youtube.com"));
            }
            return true;
        }

        /// <summary>
        /// The headers of every YouTube request: English pages, and the cookies when no cookie container is used
        /// </summary>
        internal static void AddYouTubeHeaders(HttpWebRequest req)
        {
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            if (req.CookieContainer == null)
            {
                req.Headers.Add("Cookie", "PREF=hl=en;" + extraCookies);
            }
        }

        /// <summary>
        /// The JSON object a page's script assigns to a variable (ytInitialData, ytInitialPlayerResponse); null when there is none
        /// </summary>
        internal static JObject FindJson(string page, string variable)
        {
            Match m = Regex.Match(page, Regex.Escape(variable) + "[\"'\\]]*\\s*=\\s*\\{");
            if (!m.Success)
            {
                return null;
            }
            using (JsonTextReader reader = new JsonTextReader(new StringReader(page.Substring(m.Index + m.Length - 1))))
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>
        /// The id of the first YouTube video a url or a page names (watch, youtu.be, embed, shorts and live links, a "youTubeId"); null when none
        /// </summary>
        internal static string FindVideoId(string text)
        {
            Match m = Regex.Match(text.Replace("\\/", "/"), "(?:youtube(?:-nocookie)?\\.com/(?:watch\\?(?:[^\"'\\s<>]*?&)?v=|embed/|shorts/|live/|v/)|youtu\\.be/|\"youTubeId\"\\s*:\\s*\")(?<id>[\\w-]{11})(?![\\w-])", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups["id"].Value : null;
        }

        #endregion

        #region ParserBase

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, "youtube\\.com/watch\\?(.*&)?v=[\\w-]", RegexOptions.IgnoreCase);
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTube;
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" - YouTube") && !title.ToLower().Contains("youtube talmezo");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - YouTube", "");
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            AddYouTubeHeaders(req);
        }

        /// <summary>
        /// Parses the watch page of the video the url names (music, mobile and http links included)
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string id = FindVideoId(parseConfig.Url);
            if (id != null)
            {
                parseConfig.Url = "https://www.youtube.com/watch?v=" + id;
            }
            return GetParseResultForPage(parseConfig);
        }

        /// <summary>
        /// Fetches a watch page and parses it into a VideoParseResult
        /// </summary>
        public ParseResult GetParseResultForPage(ParseConfig parseConfig)
        {
            return base.ParseUrl(parseConfig);
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            HttpWebResponse response = e is WebException ? ((WebException)e).Response as HttpWebResponse : null;
            if (response != null && (int)response.StatusCode == 429)
            {
                m_Captcha = true;
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Captcha, url, "", "");
            }
            return EmptyParseResult();
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string page = parseConfig.PageContent;
            m_Captcha = page.Contains("google.com/sorry") || page.Contains("id=\"captcha-form\"");
            if (m_Captcha)
            {
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Captcha, parseConfig.Url, "", "");
            }

            JObject player = FindJson(page, "ytInitialPlayerResponse");
            if (player == null)
            {
                if (ShouldRetryFetchingForBetterCookies(parseConfig, m_Authenticator))
                {
                    ParseConfig newConfig = parseConfig.Clone();
                    newConfig.Depth--;
                    return GetParseResultForPage(newConfig);
                }
                return EmptyParseResult();
            }
            if ((string)player.SelectToken("playabilityStatus.status") == "LOGIN_REQUIRED")
            {
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.LoginNeeded, parseConfig.Url, "", "");
            }

            JToken details = player["videoDetails"] ?? new JObject();
            JArray thumbnails = details.SelectToken("thumbnail.thumbnails") as JArray;
            string image = thumbnails != null && thumbnails.Count > 0 ? (string)thumbnails.Last["url"] : "";
            string channel = (string)details["channelId"];
            return new VideoParseResult(GetRecommendations(page), GetLinks(player["streamingData"]), null, GetSource(), (string)details["title"] ?? "", Utils.ParseInt((string)details["lengthSeconds"]),
                image, (string)details["author"] ?? "", AuthenticationNeededReason.None, parseConfig.Url, channel == null ? null : "https://www.youtube.com/channel/" + channel, "");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A link for each format with a direct url (ciphered ones are left out): the muxed formats first, then the adaptive ones;
        /// the video-only ones carry the best audio of their container (else m4a) to merge with
        /// </summary>
        private static List<VideoLink> GetLinks(JToken streamingData)
        {
            List<VideoLink> links = new List<VideoLink>();
            List<VideoLink> videoOnly = new List<VideoLink>();
            Dictionary<string, VideoLink> bestAudio = new Dictionary<string, VideoLink>();
            if (streamingData == null)
            {
                return links;
            }

            List<JToken> formats = new List<JToken>();
            formats.AddRange(streamingData["formats"] ?? new JArray());
            formats.AddRange(streamingData["adaptiveFormats"] ?? new JArray());
            foreach (JToken format in formats)
            {
                string url = (string)format["url"];
                if (url == null)
                {
                    continue;
                }
                string mimeType = (string)format["mimeType"] ?? "";
                string container = mimeType.Substring(mimeType.IndexOf('/') + 1).Split(';')[0];
                int itag = (int?)format["itag"] ?? 0;

                if (mimeType.StartsWith("audio/"))
                {
                    container = container == "mp4" ? "m4a" : container;
                    int kbps = (int)(((long?)format["averageBitrate"] ?? (long?)format["bitrate"] ?? 0) / 1000);
                    VideoLink audio = new VideoLink(url, new FormatInfo(container, 0, kbps), itag);
                    links.Add(audio);
                    if (!bestAudio.ContainsKey(container) || bestAudio[container].FormatInfo.AudioQuality < kbps)
                    {
                        bestAudio[container] = audio;
                    }
                }
                else
                {
                    bool muxed = format["audioQuality"] != null;
                    FormatInfo info = new FormatInfo(container == "3gpp" ? "3gp" : container, (int?)format["height"] ?? 0, muxed ? GetMuxedAudioQuality((string)format["audioQuality"]) : 0,
                        false, ((int?)format["fps"] ?? 0) >= 50);
                    VideoLink video = new VideoLink(url, info, itag);
                    links.Add(video);
                    if (!muxed)
                    {
                        videoOnly.Add(video);
                    }
                }
            }

            foreach (VideoLink video in videoOnly)
            {
                string container = video.FormatInfo.Format == "mp4" ? "m4a" : video.FormatInfo.Format;
                video.Audio = bestAudio.ContainsKey(container) ? bestAudio[container] : (bestAudio.ContainsKey("m4a") ? bestAudio["m4a"] : null);
            }
            return links;
        }

        /// <summary>
        /// The related videos of a watch page's ytInitialData, in the page's order; null when the page has no ytInitialData
        /// </summary>
        private static List<Recommendation> GetRecommendations(string page)
        {
            JObject data = FindJson(page, "ytInitialData");
            if (data == null)
            {
                return null;
            }
            List<Recommendation> recommendations = new List<Recommendation>();
            foreach (JToken video in data.SelectTokens("$..compactVideoRenderer"))
            {
                string id = (string)video["videoId"];
                JArray thumbnails = video.SelectToken("thumbnail.thumbnails") as JArray;
                int length = 0;
                foreach (string part in ((string)video.SelectToken("lengthText.simpleText") ?? "").Split(':'))
                {
                    length = length * 60 + Utils.ParseInt(part);
                }
                recommendations.Add(new Recommendation("https://www.youtube.com/watch?v=" + id, (string)video.SelectToken("title.simpleText") ?? "",
                    thumbnails != null && thumbnails.Count > 0 ? (string)thumbnails.Last["url"] : "https://i.ytimg.com/vi/" + id + "/hqdefault.jpg", length,
                    Utils.ParseInt(Utils.RemoveAllButNumbers((string)video.SelectToken("viewCountText.simpleText") ?? "")), false));
            }
            return recommendations;
        }

        private static int GetMuxedAudioQuality(string audioQuality)
        {
            switch (audioQuality)
            {
                case "AUDIO_QUALITY_LOW":
                    return 96;
                case "AUDIO_QUALITY_HIGH":
                    return 192;
                default:
                    return 128;
            }
        }

        #endregion
    }
}
