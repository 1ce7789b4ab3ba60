/*
 * Turns an Instagram post, reel or TV page into a playlist of media entries, or into a single
 * media link when the URL carries "?firstimage=true". ParseUrl can stop early while the static
 * Blocked flag is set. Otherwise it normalises embed snippets and /p/ URLs, then hands off to the
 * base class, whose ParserContent works on the fetched page. ParserContent first rejects private
 * pages. It then reads media from "__typename" graph objects in the page, or, if there are none,
 * from window.__additionalDataLoaded JSON through AddMediaItem. Both paths share the running
 * counter i and the "others" string, which gathers images when not Online.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Configuration;

namespace Parser.Parsers
{
    public class InstagramParser : ParserBase
    {
        /// <summary>
        /// Callback invoked at the start of each non-blocked ParseUrl with the URL and an empty
        /// string.
        /// </summary>
        public YouTubeParser.YouTubeParser.ParseUrlDelegate OnParseUrl;

        /// <summary>
        /// Static, so setting Blocked affects every InstagramParser instance at once.
        /// </summary>
        private static bool blocked = false;

        public static bool Blocked
        {
            get { return InstagramParser.blocked; }
            set { InstagramParser.blocked = value; }
        }

        public InstagramParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsPlaylist(string Url)
        {
            // Every URL without the "?firstimage=true" marker is treated as a playlist; only that
            // marker asks for a single media item.
            return !Url.Contains("?firstimage=true");
        }

        public override string GetId(string Url)
        {
            // Accepts pasted embed HTML: when the instagram-media class is present, the first href
            // in it is used as the URL.
            if (Url.Contains("class=\"instagram-media\""))
                Url = FindStringBetween(Url, "<a href=\"", "\"");
            // Tries /p/, then /tv/, then /reel/, and takes the segment up to the next '/', so
            // "instagram.com/reel/ABC/" gives "ABC".
            string id = FindStringBetween(Url, "/p/", "/");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "/tv/", "/");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "/reel/", "/");
            return id;
        }

        public override ParserId GetParserId()
        {
            return ParserId.Instagram;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Matching is case-insensitive and needs one of the post, reel or TV paths; profile
            // URLs are not claimed.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("instagram.com/") &&  (Url.ToLower().Contains("/p/") || Url.ToLower().Contains("/reel/") || Url.ToLower().Contains("/tv/"));
        }

        public override string GetSource()
        {
            return "Instagram";
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // While Blocked is set, no request is made and a LoginNeeded result is returned,
            // shaped as a playlist or a single video to match the URL.
            if (Blocked)
            {
                if (IsPlaylist(parseConfig.Url))
                {
                    return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.LoginNeeded, parseConfig.Url, _adult: true);
                }
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.LoginNeeded, parseConfig.Url, "", "");
            }

            if (OnParseUrl != null)
            {
                OnParseUrl(parseConfig.Url, "");
            }

            if (parseConfig.Url.Contains("class=\"instagram-media\""))
            {
                parseConfig.Url = FindStringBetween(parseConfig.Url, "<a href=\"", "\"");
            }

            // URLs that already contain instagram.com/p/ go straight to the base parser.
            if (parseConfig.Url.Contains("instagram.com/p/"))
                return base.ParseUrl(parseConfig);

            int index = parseConfig.Url.IndexOf("/p/");
            if (index != -1)
                parseConfig.Url = "https://instagram.com" + parseConfig.Url.Substring(index);

            return base.ParseUrl(parseConfig);
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            // Any exception during parsing is reported as a private-content result, not rethrown.
            return HandleException(url);
        }

        private ParseResult HandleException(string url)
        {
            if (IsPlaylist(url))
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.Private, url, _adult: true);
            }
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Private, url, "", "");
        }

        public override bool IsTitleSupported(string title)
        {
            return title.ToLower().Contains("video by") || title.ToLower().Contains("instagram:");
        }

        public override string FixTitle(string title)
        {
            title = title.Replace("Video by ", "");
            if (title.Contains("Instagram:"))
            {
                // Keeps the text after the first "Instagram:" up to the first newline, so 'x on
                // Instagram: "Hi"\nmore' becomes ' "Hi"'.
                title = title.Split(new string[] { "Instagram:" }, StringSplitOptions.None)[1].Split('\n')[0];
            }

            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
             base.AddSourceSpecificHeaders(req);
             req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
             req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
             req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
             req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string username;
            // The username out value is not used here; only the private flag matters.
            if (IsPrivate(parseConfig.PageContent,out username))
            {
                if (IsPlaylist(parseConfig.Url))
                {
                    return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.Private, parseConfig.Url, _adult: true);
                }
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Private, parseConfig.Url, "", "");
            }
            // Each match marks one media object in the page's embedded JSON. A multi-image post
            // yields several matches.
            MatchCollection matchCollection = Regex.Matches(parseConfig.PageContent, "\"__typename\"\\s*:\\s*\"(GraphVideo|GraphImage)\"");

            List<PlaylistVideo> playlist = new List<PlaylistVideo>();
            string docTitle = ParseTitle(parseConfig.PageContent);
            if (!String.IsNullOrEmpty(docTitle))
            {
                // Newlines in the caption are flattened so it can serve as a one-line title.
                docTitle = docTitle.Replace("\n", " ");
            }
            string others = "";
            int i = 1;
            foreach (Match m in matchCollection)
            {
                // The match itself is only the "__typename" pair, so the enclosing object is cut
                // out to read is_video, display_url and video_url from the same item.
                string graphPhoto = GetSpecificGraphPhoto(m, parseConfig.PageContent);

                bool isVideo = Regex.Match(graphPhoto, "\"is_video\"\\s*:\\s*true").Success;
                string img = Regex.Match(graphPhoto, "\"display_url\"\\s*:\\s*\"(?<link>[^\"]*)\"").Groups["link"].Value;
                if (img != null)
                {
                    // The display URL is JSON-unescaped, and "\/" sequences become "/".
                    img = Utils.ParseJsonString(img).Replace("\\/", "/");
                }
                string toParse = img;
                if (isVideo)
                {
                    toParse = Utils.ParseJsonString(Regex.Match(graphPhoto, "\"video_url\"\\s*:\\s*\"(?<video>[^\"]*)\"").Groups["video"].Value).Replace("\\/", "/");
                }

                // When not Online, images are not listed one by one; they are appended to "others"
                // with the "|(@@)|" separator and later grouped into one entry.
                if (!isVideo && !Online)
                {
                    others += "|(@@)|" + toParse;
                    continue;
                }
                
                
                string title = docTitle;
                if (i > 1)
                {
                    // The first entry uses the plain title; later ones get a number, e.g. "Trip
                    // (2)" and "Trip (3)". Images sent to "others" do not advance i.
                    title = docTitle + " ("+i.ToString()+")";
                }
                if (Online)
                {
                    if (toParse.Contains("?"))
                    {
                        // In Online mode, dl=1 is added as a new query or an extra parameter,
                        // depending on whether the URL already has a '?'.
                        toParse += "&dl=1";
                    }
                    else
                    {
                        toParse += "?dl=1";
                    }
                }
                // The stored URL carries the title after a "|(*)|" separator; the firstimage path
                // below splits it off again.
                playlist.Add(new PlaylistVideo(MediaType.Video, title, toParse + "|(*)|" + title, "", img, ""));
                i++;
            }
            
            string othersImage = "";
            // The __additionalDataLoaded JSON is only consulted when no graph objects were found.
            if (matchCollection.Count == 0)
            {
                Match jsonAdditionalDataMatch = Regex.Match(parseConfig.PageContent, @"window\.__additionalDataLoaded\([^\{]*(?<json>\{.*?\})\);");
                if (jsonAdditionalDataMatch.Success)
                {
                    JObject jsonAdditionalData = JsonConvert.DeserializeObject(jsonAdditionalDataMatch.Groups["json"].Value) as JObject;
                    if (jsonAdditionalData != null)
                    {
                        foreach (JObject item in jsonAdditionalData["items"])
                        {
                            string itemImage = "";
                            AddMediaItem(playlist, docTitle, ref others, ref i, item, out itemImage);
                            if (othersImage == "" && itemImage != "")
                            {
                                othersImage = itemImage;
                            }
                            // Carousel children are added after their parent item and share the
                            // same numbering counter.
                            JArray array = item["carousel_media"] as JArray;
                            if (array != null)
                            {
                                foreach (JObject carouselItem in array)
                                {
                                    AddMediaItem(playlist, docTitle, ref others, ref i, carouselItem, out itemImage);
                                    if (othersImage == "" && itemImage != "")
                                    {
                                        // The group thumbnail is the smallest image of the first
                                        // item that has one.
                                        othersImage = itemImage;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (others != "")
            {
                string otherTitle = "Photos of " + docTitle;
                others = otherTitle + others;
                // The grouped photo entry goes first in the playlist. Its data is "Photos of
                // <title>" followed by each image URL, each after "|(@@)|".
                playlist.Insert(0, new PlaylistVideo(otherTitle,  others, "", othersImage, ""));
            }

            if (parseConfig.Url.Contains("?firstimage=true") && playlist.Count > 0 && playlist[0].VideoUrl != null)
            {
                string ext = "jpg";
                if (playlist[0].VideoUrl.Contains(".mp4"))
                {
                    ext = "mp4";
                }
                var mediaLinks = new List<VideoLink>();
                // Only the part before "|(*)|" is used as the link. The extension is mp4 when the
                // URL contains ".mp4" and jpg otherwise, with a fixed 480 video and 128 audio
                // value.
                mediaLinks.Add(new VideoLink(playlist[0].VideoUrl.Split(new string[] { "|(*)|" }, StringSplitOptions.RemoveEmptyEntries)[0], new FormatInfo(ext, 480, 128, false, false)));
                return new VideoParseResult(null, mediaLinks, null, GetSource(), docTitle, 0, GetThumbnail(parseConfig.PageContent), "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
            }

            string thumbnail = GetThumbnail(parseConfig.PageContent);
            if (string.IsNullOrEmpty(thumbnail))
            {
                if (playlist.Count > 0)
                {
                    // When the page has no og:image or display_url, the first playlist entry's
                    // image becomes the thumbnail.
                    thumbnail = playlist[0].Image;
                }
                else
                {
                    thumbnail = "";
                }
            }
            AuthenticationNeededReason reason = AuthenticationNeededReason.None;
            if (playlist.Count == 0 && parseConfig.PageContent.Contains("<link rel=\"alternate\" href=\"https://www.instagram.com/challenge/?next="))
            {
                // An empty playlist on a page that links to the challenge URL is reported as
                // needing login rather than as simply empty.
                reason = AuthenticationNeededReason.LoginNeeded;
            }
            return new PlaylistParserResult(playlist, docTitle, GetSource(), thumbnail, reason, parseConfig.Url, _adult: true);
        }

        private void AddMediaItem(List<PlaylistVideo> playlist, string docTitle, ref string others, ref int i, JObject jsonItem, out string smallestImage)
        {
            // Items with neither videos nor images add nothing, and an empty smallest image is
            // returned so callers skip it.
            if (jsonItem["video_versions"] == null && jsonItem["image_versions2"] == null)
            {
                smallestImage = "";
                return;
            }

            string videoUrl = GetBestVideoUrl(jsonItem["video_versions"] as JArray);
            string imageUrl = GetBestVideoUrl(jsonItem["image_versions2"]["candidates"] as JArray);
            smallestImage = GetSmallestImage(jsonItem["image_versions2"]["candidates"] as JArray);
            // Image-only items take the same route as in ParserContent: outside Online mode they
            // go to "others", and the counter is not advanced.
            if (videoUrl == null && !Online)
            {
                others += "|(@@)|" + imageUrl;
                return;
            }


            // A video URL, when present, wins over the image.
            string toParse = videoUrl ?? imageUrl;



            string title = docTitle;
            if (i > 1)
            {
                title = docTitle + " (" + i.ToString() + ")";
            }
            if (Online)
            {
                if (toParse.Contains("?"))
                {
                    toParse += "&dl=1";
                }
                else
                {
                    toParse += "?dl=1";
                }
            }
            playlist.Add(new PlaylistVideo(MediaType.Video, title, toParse + "|(*)|" + title, "", smallestImage, ""));
            i++;
        }

        private string GetBestVideoUrl(JArray versions)
        {
            // Starts at height 0 with strict comparison, so only positive heights are picked.
            // Among equal heights the first one wins; for example heights 640, 1080, 1080 select
            // the first 1080 entry. A null array or no positive height gives null.
            int curHeight = 0;
            string result = null;
            if (versions != null)
            {
                foreach (JObject obj in versions)
                {
                    if (curHeight < (int)obj["height"])
                    {
                        curHeight = (int)obj["height"];
                        result = obj["url"].ToString();
                    }
                }
            }
            return result;
        }

        private string GetSmallestImage(JArray versions)
        {
            // Mirror of GetBestVideoUrl: the lowest height wins, the first one on ties. A null or
            // empty array gives null.
            int curHeight = int.MaxValue;
            string result = null;
            if (versions != null)
            {
                foreach (JObject obj in versions)
                {
                    if (curHeight > (int)obj["height"])
                    {
                        curHeight = (int)obj["height"];
                        result = obj["url"].ToString();
                    }
                }
            }
            return result;
        }

        internal static bool IsPrivate(string content, out string username)
        {
            string id;
            // The is_private flag is read from the user JSON found by
            // InstagramUserParser.GetJsonData.
            JToken o = InstagramUserParser.GetJsonData(content, out id, out username);
            if (o != null)
            {
                JValue privateValue = o["is_private"] as JValue;
                if (privateValue.Value is bool)
                {
                    if (((bool)privateValue.Value))
                    {
                        return true;
                    }
                }
            }
            else if(Regex.Match(content, @"<title[^>]*>\s*Login[^>]*</title>").Success)
            {
                return true;
            }

            return false;
        }

        private string GetSpecificGraphPhoto(Match m, string content)
        {
            // Walks backward from the match, counting braces, until an unmatched '{' is passed. It
            // then walks forward from the match end until an unmatched '}' is passed. The
            // substring between them spans the object holding the __typename pair. Each walk also
            // stops at the edge of the content.
            int leftStack = 1;
            int startPos = m.Index;
            while (leftStack > 0)
            {
                if (startPos < 0)
                {
                    break;
                }
                if (content[startPos] == '{')
                {
                    leftStack--;
                }
                else if(content[startPos] == '}') 
                {
                    leftStack++;
                }
                startPos--;
            }

            leftStack = 1;
            int endPos = m.Index + m.Length;
            while (leftStack > 0)
            {
                if (endPos >= content.Length)
                {
                    break;
                }
                if (content[endPos] == '{')
                {
                    leftStack++;
                }
                else if (content[endPos] == '}')
                {
                    leftStack--;
                }
                endPos++;
            }
            string graph = content.Substring(startPos, endPos - startPos);

            return graph;
        }

        private string GetThumbnail(string content)
        {

            string result = FindStringBetween(content, "og:image\" content=\"", "\"");
            if (String.IsNullOrEmpty(result))
            {
                result = FindStringBetween(content, "\"display_url\":\"", "\"");
                if (result != null)
                {
                    result = Utils.ParseJsonString(result);
                }
            }
            return result;
            
        }

        private string ParseTitle(string content)
        {
            string title = "";
            // Reads the first "caption" key's string: skips to the next quote, then scans to a
            // quote that is not preceded by a backslash, so escaped quotes stay inside the
            // caption.
            int start = content.IndexOf("\"caption\"");
            if (start > -1)
            {
                start += "\"caption\"".Length + 1;
                while (content[start] != '\"') start++;
                start++;
                int end = start;
                while (content[end] != '\"' || content[end - 1] == '\\') end++;

                title = content.Substring(start, end - start);
            }

            // An empty caption or the text "pk" is not accepted as a title. In that case the
            // generic page title is used, but only if IsTitleSupported recognises it, after
            // FixTitle.
            if (!String.IsNullOrEmpty(title) && title != "pk")
            {
                title = Utils.ParseJsonString(title);
            }
            else
            {
                string newTitle = DefaultParser.ParseTitle(content);
                if (newTitle != null && IsTitleSupported(newTitle))
                {
                    return FixTitle(newTitle);
                }
            }
            if (!string.IsNullOrEmpty(title))
            {
                // Escaped quotes left in the raw JSON caption are turned into plain quotes.
                title = title.Replace("\\\"", "\"");
            }
            if (String.IsNullOrEmpty(title))
            {
                // Last fallback: the text after "on Instagram:" in a meta content attribute. It is
                // HTML-decoded twice here, then once more on return.
                Match m = Regex.Match(content, @"<meta[^>]*content=""[^""]*on Instagram:(?<title>[^""]*)""");
                if (m.Success)
                {
                    title = HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(title = m.Groups["title"].Value)).Trim();
                }
            }

            return HttpUtility.HtmlDecode(title);
        }

        private int GetPlaylistLength(string pageContent)
        {
            return 0;
        }

    }
}
