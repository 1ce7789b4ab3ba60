/*
 * Lists the tracks of a SoundCloud group page from its HTML. ParserContent splits the page at each
 * audible article and pulls each track's link, name, optional uploader and duration with regexes.
 * The list's title and picture come from the Open Graph meta tags, falling back to a fixed title
 * and an empty image.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A SoundCloud group (soundcloud.com/groups/&lt;name&gt;): the tracks the page lists for browsers without scripts
    /// </summary>
    public class SoundCloudGroupParser : ParserBase
    {
        #region Constructor
        public SoundCloudGroupParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.SoundCloudGroup;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Regex.IsMatch(Url, @"^https?://(www\.|m\.)?soundcloud\.com/groups/[^/?#]+");
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" on SoundCloud");
        }

        public override string FixTitle(string title)
        {
            // Removes a trailing " | ... on SoundCloud" part, so "Deep House | Group on
            // SoundCloud" becomes "Deep House"; a title without that ending is returned unchanged.
            return Regex.Replace(title, @" \| [^|]* on SoundCloud$", "");
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> tracks = new List<PlaylistVideo>();
            string[] articles = parseConfig.PageContent.Split(new[] { "<article class=\"audible\"" }, StringSplitOptions.None);
            // Starts at 1 because the first piece is the page before the first article; an article
            // without a track link is skipped.
            for (int i = 1; i < articles.Length; i++)
            {
                Match track = Regex.Match(articles[i], "<a itemprop=\"url\" href=\"(?<link>/[^\"]+)\">(?<name>[^<]*)</a>(\\s*by\\s*<a[^>]*>(?<user>[^<]*)</a>)?");
                Match duration = Regex.Match(articles[i], "<meta itemprop=\"duration\" content=\"(?<duration>[^\"]+)\"");
                if (track.Success)
                {
                    // The duration is an xs:duration such as PT3M25S, which XmlConvert turns into
                    // 205 seconds; a missing duration leaves the time empty.
                    string time = duration.Success ? Utils.SecondsToString((int)XmlConvert.ToTimeSpan(duration.Groups["duration"].Value).TotalSeconds) : "";
                    // The relative link is made absolute by prefixing the site; an absent uploader
                    // group decodes to an empty user.
                    tracks.Add(new PlaylistVideo(HttpUtility.HtmlDecode(track.Groups["name"].Value), "https://soundcloud.com" + track.Groups["link"].Value, time, "",
                                                 HttpUtility.HtmlDecode(track.Groups["user"].Value)));
                }
            }
            string title = HttpUtility.HtmlDecode(FindStringBetween(parseConfig.PageContent, "<meta property=\"og:title\" content=\"", "\"") ?? "SoundCloud group");
            string image = FindStringBetween(parseConfig.PageContent, "<meta property=\"og:image\" content=\"", "\"") ?? "";
            return new PlaylistParserResult(tracks, title, GetSource(), image, AuthenticationNeededReason.None, parseConfig.Url, true, "", false);
        }

        public override string GetSource()
        {
            return "SoundCloud";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
        #endregion
    }
}
