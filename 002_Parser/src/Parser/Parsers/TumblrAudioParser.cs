/*
 * Finds the mp3 of a Tumblr audio player and its title. ParserContent searches the fetched page
 * for the audio link and, failing that, the player url itself, whose audio_file parameter can
 * carry it. The title comes from the data-track and data-artist attributes, with a fixed fallback
 * when no track is found. Both helpers are static and internal and read only the text they are
 * given.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Tumblr's audio player (blog.tumblr.com/post/id/audio_player_iframe/...?audio_file=...): the post's mp3
    /// </summary>
    public class TumblrAudioParser : MediaSiteParser
    {
        public TumblrAudioParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Url.Contains("tumblr.com/") && Url.Contains("/audio_player_iframe/");
        }

        public override ParserId GetParserId()
        {
            return ParserId.TumblrAudio;
        }

        public override string GetSource()
        {
            return "Tumblr";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" | Tumblr");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Tumblr", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<VideoLink> links = GetAudioLinks(parseConfig.PageContent);
            // No match in the page leaves the list empty, so the same pattern is tried on the url.
            if (links.Count == 0)
            {
                links = GetAudioLinks(parseConfig.Url);
            }
            return VideoResult(links, GetAudioTitle(parseConfig.PageContent) ?? "Tumblr audio", 0, "", parseConfig.Url);
        }

        /// <summary>
        /// The mp3 of an audio post or player: its stream url, its audio_file parameter or the a.tumblr.com url in the page's JSON
        /// </summary>
        internal static List<VideoLink> GetAudioLinks(string page)
        {
            Match m = Regex.Match(page.Replace("\\/", "/"), "(data-stream-url=\"|audio_file=|\"url\":\")(?<link>[^\"&]*(a\\.tumblr\\.com|audio_file)[^\"&]*)");
            List<VideoLink> links = new List<VideoLink>();
            if (m.Success)
            {
                links.Add(new VideoLink(HttpUtility.UrlDecode(m.Groups["link"].Value), new FormatInfo("mp3", 0, 128, false, false)));
            }
            return links;
        }

        /// <summary>
        /// "artist - track" from the player's data, or null
        /// </summary>
        internal static string GetAudioTitle(string page)
        {
            string track = FindStringBetween(page, "data-track=\"", "\"");
            string artist = FindStringBetween(page, "data-artist=\"", "\"");
            // Without a track the result is null even when an artist is present; without an artist
            // the track alone is the title.
            if (string.IsNullOrEmpty(track))
            {
                return null;
            }
            return HttpUtility.HtmlDecode(string.IsNullOrEmpty(artist) ? track : artist + " - " + track);
        }
    }
}
