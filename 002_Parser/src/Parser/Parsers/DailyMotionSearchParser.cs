/*
 * Lists Dailymotion search results. The search words in the url become a query to the videos API
 * for up to 100 videos with id, title, duration and thumbnail, which the base fetches.
 * ParserContent turns each entry of list into a video page link, and the decoded words become the
 * list title.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Dailymotion searches (dailymotion.com/search/words): the videos found, from the Dailymotion API
    /// </summary>
    public class DailyMotionSearchParser : MediaSiteParser
    {
        public DailyMotionSearchParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // The words are taken as they stand, still percent-encoded:
            // dailymotion.com/search/cute%20cats gives cute%20cats, which goes straight into the
            // API query.
            return Regex.Match(Url, @"dailymotion\.com/search/(?<words>[^/?#]+)").Groups["words"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.DailymotionSearch;
        }

        public override string GetSource()
        {
            return "DailyMotion";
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
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "");
        }

        protected override string GetDataUrl(string url)
        {
            return "https://api.dailymotion.com/videos?search=" + GetId(url) + "&fields=id,title,duration,thumbnail_240_url&limit=100";
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            // Only the first 100 results are listed, since no later page is requested.
            foreach (JToken video in JObject.Parse(parseConfig.PageContent)["list"])
            {
                videos.Add(new PlaylistVideo((string)video["title"], "https://www.dailymotion.com/video/" + video["id"],
                    Utils.SecondsToString((int)video["duration"]), (string)video["thumbnail_240_url"], ""));
            }
            // The title is the unescaped words: "cute cats" in the example above.
            return new PlaylistParserResult(videos, Uri.UnescapeDataString(GetId(parseConfig.Url)), GetSource(), "", AuthenticationNeededReason.None, parseConfig.Url);
        }
    }
}
