/*
 * Downloads the first YouTube result for a text. ParseUrl takes the text as its url and puts a
 * YouTube search url on a copy of the config, and the base fetches that page with YouTube headers.
 * ParserContent reads the results and hands the first video url, one level deeper, to the shared
 * YouTubeParser, whose result is returned. If there are no results, the result is empty.
 */
using System.Collections.Generic;
using System.Net;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeSearch;

namespace Parser.Parsers
{
    /// <summary>
    /// Downloads by video name: the first video YouTube finds for the text, parsed by the YouTubeParser
    /// </summary>
    public class DownloadByNameParser : ParserBase
    {
        private YouTubeParser.YouTubeParser youtubeParser;

        public DownloadByNameParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youtubeParser) : base(authenticator)
        {
            this.youtubeParser = youtubeParser;
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeByName;
        }

        public override string GetSource()
        {
            return "YouTube";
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
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            YouTubeParser.YouTubeParser.AddYouTubeHeaders(req);
        }

        /// <summary>
        /// Fetches the results page of the text (the url ParserManager made of it)
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // While the YouTube parser is flagged for a captcha, nothing is fetched, and the
            // result asks for a captcha with the text as its url.
            if (youtubeParser.Captcha)
            {
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Captcha, parseConfig.Url, "", "");
            }
            // The clone leaves the caller's config and url unchanged.
            ParseConfig searchConfig = parseConfig.Clone();
            searchConfig.Url = YouTubeSearchResultParser.GetSearchUrl(parseConfig.Url);
            return base.ParseUrl(searchConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> results = YouTubeSearchResultsReader.ParseResults(parseConfig.PageContent);
            if (results.Count == 0)
            {
                return EmptyParseResult();
            }
            // Cloned again so the search page config stays untouched, with Depth raised for the
            // nested parse.
            ParseConfig videoConfig = parseConfig.Clone();
            videoConfig.Url = results[0].VideoUrl;
            videoConfig.Depth++;
            return youtubeParser.ParseUrl(videoConfig);
        }
    }
}
