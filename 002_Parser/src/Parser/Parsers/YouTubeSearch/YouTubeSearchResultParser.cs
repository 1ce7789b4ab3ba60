/*
 * Turns a search text or a YouTube results URL into a playlist of the videos on the results page.
 * ParseUrl stops early when the shared YouTube parser reports a captcha; otherwise it rewrites the
 * URL with GetSearchUrl and hands off to the base class. ParserContent passes the fetched page to
 * YouTubeSearchResultsReader. The reader first looks for an HTML result list, which it splits into
 * li items with a nesting counter. When that markup is absent, it scans JSON videoRenderer blocks
 * for id, title and thumbnail.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json;
using Parser.Parsers.Base;
using Newtonsoft.Json.Linq;

namespace Parser.Parsers.YouTubeSearch
{
    /// <summary>
    /// Searches YouTube by video name: the results page of a text (or a youtube.com/results url) as a playlist
    /// </summary>
    public class YouTubeSearchResultParser : ParserBase
    {
        /// <summary>
        /// Used here only for its Captcha flag, which blocks searching while set.
        /// </summary>
        private YouTubeParser.YouTubeParser youtubeParser;

        public YouTubeSearchResultParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youtubeParser, YoutubePlaylistParser youtubePlaylistParser) : base(authenticator)
        {
            this.youtubeParser = youtubeParser;
        }

        /// <summary>
        /// The results page of a text; a results page url stays one. The "http://" that ParserManager.FixUrl puts before a text is taken off.
        /// </summary>
        internal static string GetSearchUrl(string text)
        {
            if (text.ToLower().Contains("youtube.com/results?"))
            {
                return text.Replace("http://", "https://");
            }
            if (text.StartsWith("http://"))
            {
                text = text.Substring("http://".Length);
            }
            return "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(text.Trim());
        }

        #region ParserBase

        public override bool IsUrlSupported(string Url)
        {
            // Plain search text never matches here; only a results URL does, and because
            // IsPlaylist is always true this parser is only found in playlist passes.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("youtube.com/results?");
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeBySearch;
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
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotNeeded, "", false, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            YouTubeParser.YouTubeParser.AddYouTubeHeaders(req);
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // No request is made while a captcha is pending; the result carries the Captcha reason
            // and the original, unrewritten URL.
            if (youtubeParser.Captcha)
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.Captcha, parseConfig.Url, false, "", false);
            }
            // The rewrite must happen before base.ParseUrl so the page fetched is the results
            // page.
            parseConfig.Url = GetSearchUrl(parseConfig.Url);
            return base.ParseUrl(parseConfig);
        }

        /// <summary>
        /// The results, titled with the text searched; the limited version may choose from them too (the search box counts its searches)
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> videos = YouTubeSearchResultsReader.ParseResults(parseConfig.PageContent);
            // The title is the search_query value up to the next &, URL-decoded so %20 or + become
            // spaces; a missing value gives an empty title.
            string text = HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "search_query=", "&") ?? "");
            // The first video's image doubles as the playlist thumbnail, and is empty when nothing
            // was found.
            return new PlaylistParserResult(videos, text, GetSource(), videos.Count > 0 ? videos[0].Image : "", AuthenticationNeededReason.NotNeeded, parseConfig.Url, false, "", false);
        }

        #endregion
    }

    internal static class YouTubeSearchResultsReader
    {
        internal static List<PlaylistVideo> ParseResults(string result)
        {
            // Captures everything from the item-section ol to </html>; the list is cut to its
            // matching </ol> just below.
            var listMatch = Regex.Match(result, "(?<allData><ol\\s+id=\"item-section-\\d+\"\\s+class=\"item-section\">(.|\n)*)</html>");
            if (listMatch.Success)
            {
                string all = listMatch.Groups["allData"].Value;
                // If no balanced </ol> is found, GetTag returns 0, the list becomes empty and no
                // videos are returned.
                string relevant = all.Substring(0, GetTag(all, 0, "ol"));
                return HarvestResults(SplitByLi(relevant));
            }
            return ParseJson(result);
        }

        private static List<PlaylistVideo> ParseJson(string result)
        {
            List<PlaylistVideo> returned = new List<PlaylistVideo>();

            // items[0] is the text before the first videoRenderer key, which is why the loop below
            // starts at 1.
            var items = result.Split(new string[] { "\"videoRenderer\"" }, StringSplitOptions.RemoveEmptyEntries);
            // A single piece means the key does not appear raw. The data is then taken from the
            // quoted literal passed to JSON.parse, greedily up to the last unescaped quote,
            // unescaped, and split again.
            if(items.Length == 1)
            {
                items = Regex.Unescape(Regex.Match(result, "JSON\\.parse\\((?<relevant>\".*[^\\\\]\")").Groups["relevant"].ToString()).Split(new string[] { "\"videoRenderer\"" }, StringSplitOptions.RemoveEmptyEntries);
            }

            for(int i = 1; i < items.Length; i++)
            {
                // Blocks without a videoId are skipped rather than added with an empty URL.
                var idMatch = Regex.Match(items[i], "\"videoId\"\\s*:\\s*\"(?<id>[^\"]+)\"");
                if(idMatch.Success)
                {
                    string url = "https://www.youtube.com/watch?v=" + idMatch.Groups["id"].Value;

                    string image = ExtractImageUrl(items[i]);

                    returned.Add(new PlaylistVideo(ExtractVideoName(items[i]), url, "", image, ""));
                }
            }

            return returned;
        }

        private static string ExtractVideoName(string str)
        {
            int titleIndex = str.IndexOf("\"title\"");
            // Cutting the block at publishedTimeText keeps the title search from reaching later
            // text fields.
            int publishedIndex = str.IndexOf("\"publishedTimeText\"", titleIndex);
            if(publishedIndex != -1)
            {
                str = str.Substring(0, publishedIndex);
            }

            int start = str.IndexOf("\"simpleText\":\"", titleIndex) + 14;
            // 13 means IndexOf returned -1 (-1 + 14), so the "text":" form (8 characters long) is
            // used instead.
            if(start == 13)
            {
                start = str.IndexOf("\"text\":\"", titleIndex) + 8;
            }
            int end = -1;
            // Finds the first quote not preceded by a backslash. For Song \"x\" live", the match
            // is e" at the end, and m.Index + 1 points at that closing quote.
            Match m = Regex.Match(str.Substring(start), "[^\\\\]\"");
            if(m.Success)
            {
                end = m.Index + start + 1;
            }
            return Regex.Unescape(str.Substring(start, end- start));
        }

        private static string ExtractImageUrl(string str)
        {
            // Only the text after the first thumbnails key is searched, and the first url on an
            // ytimg.com host wins; protocol-relative //host URLs get https:.
            string[] relevant = str.Split(new string[] { "\"thumbnails\"" }, StringSplitOptions.None);
            if(relevant.Length > 1)
            {
                Match m = Regex.Match(relevant[1], "\"url\"\\s*:\\s*\"(?<image>[^\"]*\\.ytimg\\.com[^\"]*)\"");
                if (m.Success)
                {
                    string image = Utils.ParseJsonString(m.Groups["image"].Value);
                    if (image.StartsWith("//"))
                    {
                        image = "https:" + image;
                    }
                    return image;
                }
                return "";
            }

            return "";
        }

        private static List<PlaylistVideo> HarvestResults(List<string> list)
        {
            List<PlaylistVideo> toReturn = new List<PlaylistVideo>();
            foreach (string item in list)
            {
                PlaylistVideo returned = ParseString(item);
                if (returned != null)
                {
                    toReturn.Add(returned);
                }
            }
            return toReturn;
        }

        private static PlaylistVideo ParseString(string str)
        {
            // Items whose markup lacks a watch link with the yt-uix-tile-link class yield null and
            // are dropped by HarvestResults.
            Match match = Regex.Match(str, "<a[^>]+href=\"/watch\\?v=(?<id>[^\"]*)\"\\s+class=\"[^\"]*yt-uix-tile-link[^\"]*\"[^>]*>(?<name>[^<]*)</a>");
            //invalid item
            if (!match.Success)
                return null;

            string id = HttpUtility.HtmlDecode(match.Groups["id"].Value);
            // Extra parameters are cut off: "abc&amp;list=x" is HTML-decoded to "abc&list=x" and
            // becomes "abc".
            id = id.Split('&')[0];

            string name = HttpUtility.HtmlDecode(match.Groups["name"].Value);

            string length = GetLength(str);
            string url = "https://www.youtube.com/watch?v=" + id;
            string user = GetUser(str);
            string thumbnail = GetThumbnail(str, id);
            PlaylistVideo result = new PlaylistVideo(name, url, length, thumbnail, user);
            return result;
        }

        private static string GetUser(string str)
        {
            // Takes the link text of the first /user/ anchor. For <a href="/user/foo"
            // class="x">Foo</a>, the text before "</" is split at ">" and returns Foo; an empty
            // string means no such anchor.
            string[] parts = str.Split(new string[] { "<a href=\"/user/" }, StringSplitOptions.None);
            if(parts.Length > 1)
            {
                parts = parts[1].Split(new string[] { "</" }, StringSplitOptions.None);
                if(parts.Length > 1)
                {
                    parts = parts[0].Split(new string[] { ">" }, StringSplitOptions.None);
                    if(parts.Length > 1)
                    {
                        return parts[1];
                    }
                }
            }
            return "";
        }

        private static string GetThumbnail(string str, string id)
        {
            Match thumbnailMatch = Regex.Match(str, "<img[^>]*src=\"(https?:)?//(?<image>[^\"]*)\"");
            string thumbnail = null;
            if (thumbnailMatch.Success)
            {
                thumbnail = "https://" + HttpUtility.HtmlDecode(thumbnailMatch.Groups["image"].Value);
            }
            else
            {
                string[] parts = str.Split(new string[] { "data-thumb=\"//" }, StringSplitOptions.None);
                if(parts.Length > 1)
                {
                    thumbnail = "https://" + parts[1].Split('\"')[0];
                }
            }
            if(thumbnail == null || thumbnail.Contains("pixel"))
            {
                thumbnail = "https://img.youtube.com/vi/" + id + "/1.jpg";
            }
            return thumbnail;
        }

        private static string GetLength(string str)
        {
            Match m = Regex.Match(str, "<span[^>]*class=\"video-time\"[^>]*>(?<length>[^<]*)</span>");
            if (m.Success)
            {
                return m.Groups["length"].Value;
            }
            // The second pattern needs digits and colons ending in a digit, such as 4:13.
            m = Regex.Match(str, "<span[^>]*class=\"[^\"]*length[^\"]*\">\\s*(?<length>(\\d|:)*\\d)\\s*</span>");
            if (m.Success)
            {
                return m.Groups["length"].Value;
            }
            return "";
        }

        private static List<string> SplitByLi(string str)
        {
            List<string> toReturn = new List<string>();
            int end = 0;
            // Each chunk runs from the previous end up to the closing </li of a balanced item, and
            // end skips the 4 characters of "</li", so the next chunk starts with the leftover
            // ">". Text before the first li belongs to the first chunk, and the loop stops when
            // GetTag returns 0.
            int from = GetTag(str, 0, "li");
            while (from != 0)
            {
                toReturn.Add(str.Substring(end, from - end));
                end = from + 4;
                from = GetTag(str, end, "li");
            }
            return toReturn;
        }

        private static int GetTag(string str, int from, string tag)
        {
            bool leveled = false;
            int level = 0;
            // An opening tag is compared over 3 characters ("<" plus the tag) and a closing one
            // over 4, so only two-letter tags work. The loop bound keeps Substring(i, 4) in range.
            // The result is the index where nesting returns to 0 after at least one opening, or 0
            // when that never happens.
            int length = str.Length - 4;
            for (int i = from; i < length; i++)
            {
                if (str.Substring(i, 3) == "<" + tag)
                {
                    level++;
                    leveled = true;
                }
                else if (str.Substring(i, 4) == "</" + tag)
                {
                    level--;
                }
                if (level == 0 && leveled)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
