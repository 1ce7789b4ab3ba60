/*
 * Lists a YouTube video's subtitle tracks. ParseUrl pulls the video id from any link YouTubeParser
 * recognises and rewrites it to the watch page, which is requested with YouTube's headers.
 * ParserContent finds ytInitialPlayerResponse in that page and reads each caption track's download
 * address and language name. A missing id or player response gives the empty result rather than an
 * error.
 */
using System.Collections.Generic;
using System.Net;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Finds the subtitle tracks of a YouTube video: the captionTracks of its watch page's player response
    /// </summary>
    public class SubtitleParser : ParserBase
    {
        public SubtitleParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && YouTubeParser.YouTubeParser.FindVideoId(Url) != null;
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            // No page title is taken as a subtitle page, and FixTitle leaves titles unchanged.
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new SubtitleParseResult(new List<SubtitleTrack>(), "", GetSource(), "", AuthenticationNeededReason.None, "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            YouTubeParser.YouTubeParser.AddYouTubeHeaders(req);
        }

        /// <summary>
        /// Fetches the watch page of the video any of its links names
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string id = YouTubeParser.YouTubeParser.FindVideoId(parseConfig.Url);
            if (id == null)
            {
                return EmptyParseResult();
            }
            // Normalising to the watch page lets ParserContent read the id back from
            // parseConfig.Url.
            parseConfig.Url = "https://www.youtube.com/watch?v=" + id;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject player = YouTubeParser.YouTubeParser.FindJson(parseConfig.PageContent, "ytInitialPlayerResponse");
            List<SubtitleTrack> tracks = new List<SubtitleTrack>();
            if (player == null)
            {
                return EmptyParseResult();
            }
            foreach (JToken track in player.SelectTokens("captions.playerCaptionsTracklistRenderer.captionTracks[*]"))
            {
                // The language name comes from simpleText, else the first run's text, else the
                // bare language code.
                string language = (string)track.SelectToken("name.simpleText") ?? (string)track.SelectToken("name.runs[0].text") ?? (string)track["languageCode"];
                tracks.Add(new SubtitleTrack((string)track["baseUrl"], language));
            }
            // A video without captions gives an empty Tracks list, not null.
            return new SubtitleParseResult(tracks, YouTubeParser.YouTubeParser.FindVideoId(parseConfig.Url), GetSource(), (string)player.SelectToken("videoDetails.title") ?? "",
                AuthenticationNeededReason.None, parseConfig.Url);
        }
    }
}
