/*
 * Lists the tracks of a SoundCloud set or album. ParserContent reads the page's "playlist"
 * hydration entry and hands its tracks to the shared SoundCloudParser.GetTracks, which fetches
 * tracks given only by id with the client_id found in the same page. The set's title, artwork and
 * owner fill the result.
 */
using System.Collections.Generic;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A SoundCloud set or album (soundcloud.com/&lt;user&gt;/sets/&lt;name&gt;): the tracks of the page's playlist hydration data
    /// </summary>
    public class SoundCloudSetParser : ParserBase
    {
        private SoundCloudParser m_soundCloudParser;

        #region Constructor
        public SoundCloudSetParser(AuthenticatorBase authenticator, SoundCloudParser soundCloudParser)
            : base(authenticator)
        {
            m_soundCloudParser = soundCloudParser;
        }
        #endregion

        #region Validation
        public override ParserId GetParserId()
        {
            return ParserId.SoundCloudSet;
        }

        public override bool IsUrlSupported(string Url)
        {
            string[] path = SoundCloudParser.GetPath(Url);
            // Any path of three or more parts with "sets" second is a set, so
            // /user/sets/name/s-xyz is accepted too.
            return base.IsUrlSupported(Url) && path != null && path.Length >= 3 && path[1] == "sets";
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            // Titles are recognised and cleaned exactly as for a single track.
            return m_soundCloudParser.IsTitleSupported(title);
        }

        public override string FixTitle(string title)
        {
            return m_soundCloudParser.FixTitle(title);
        }
        #endregion

        #region Parse
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JToken set = SoundCloudParser.GetHydration(parseConfig.PageContent, "playlist");
            // Tracks without titles are fetched by GetTracks, and the set's order is kept.
            List<PlaylistVideo> tracks = m_soundCloudParser.GetTracks(set["tracks"], parseConfig.PageContent);
            return new PlaylistParserResult(tracks, (string)set["title"], GetSource(), (string)set["artwork_url"], AuthenticationNeededReason.None,
                                            parseConfig.Url, true, (string)set["user"]["username"], false);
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
