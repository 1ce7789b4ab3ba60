/*
 * Parses YouTube playlist pages into a PlaylistParserResult. ParseUrl normalizes the URL and
 * defers to the base fetch. ParserContent first reads videos from the older scroller markup, then
 * falls back to the ytInitialData JSON through GetPlaylistFromInitialData and
 * ProcessPlaylistVideo, and finally to a one-video result from the shared YouTubeParser. The video
 * named in the URL is moved to the front of the list. An empty result can trigger a refetch when
 * YouTubeParser indicates that other cookies may help.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers
{
public class YoutubePlaylistParser : ParserBase
{
    private YouTubeParser.YouTubeParser youtubeParser;
    /// <summary>
    /// The shared YouTubeParser supplies the captcha flag, the single-video fallback and the retry
    /// decision.
    /// </summary>
    public YoutubePlaylistParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youtubeParser) : base(authenticator) 
    {
        this.youtubeParser = youtubeParser;
    }

    public override bool IsPlaylist(String Url)
    {
        return true;
    }

	public override string GetSource()
	{
        return "YouTube";
	}

	public override bool IsTitleSupported(string title)
	{
		// Accepts window titles containing " - YouTube", unless they contain "youtube talmezo" in
		// any letter case.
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

    public override ParserId GetParserId()
    {
        return ParserId.YouTubePlaylistPlay;
    }

    protected override void AddSourceSpecificHeaders(HttpWebRequest req)
    {
        base.AddSourceSpecificHeaders(req);
        req.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
        req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
        req.Headers.Set("Accept-Language", "en-US,en;q=0.8");

        // RetrieveURL attaches the authenticator's cookie container before calling this method.
        // The PREF=hl=en cookie and the extra cookies are added only when no container was
        // attached.
        if (req.CookieContainer == null)
        {
            req.Headers.Add("Cookie", "PREF=hl=en;" + YouTubeParser.YouTubeParser.extraCookies);
        }

        req.KeepAlive = true;
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
        // The video id from the URL marks which entry is moved to the front of the playlist.
        string idFromUrl = GetVideoId(parseConfig.Url);

        string title = null;
        string artist = "";

        // In the older markup, each piece after a "yt-uix-scroller-scroll-unit" marker holds one
        // video. The first piece is the text before the first marker and is dropped.
        List<string> content = parseConfig.PageContent.Split(new string[] { "yt-uix-scroller-scroll-unit" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        content.RemoveAt(0);
        string image = "";
        bool first = true;
        List<PlaylistVideo> playlist = new List<PlaylistVideo>();
        foreach (string videoHtml in content)
        {
            string videoId = FindStringBetween(videoHtml, "data-video-id=\"", '"');
            if (!string.IsNullOrEmpty(videoId))
            {
                // The playlist image is the thumbnail of the first video that has an id, even if
                // that entry is later skipped as deleted.
                if (first)
                {
                    image = GetImageUrl(videoId);
                    first = false;
                }
                string vtitle = FindStringBetween(videoHtml, "data-video-title=\"", '"');
                vtitle = vtitle.Replace("\n", string.Empty);
                vtitle = vtitle.Trim();
                vtitle = System.Net.WebUtility.HtmlDecode(vtitle);

                if (vtitle == "[Deleted video]")
                {
                    continue;
                }
                PlaylistVideo pv = new PlaylistVideo(vtitle, "http://www.youtube.com/watch?v=" + videoId, GetTime(videoHtml), GetThumbnailUrl(videoHtml));
                // The video named in the URL becomes the first entry; the other videos keep page
                // order.
                if (idFromUrl == videoId)
                {
                    playlist.Insert(0, pv);
                }
                else
                {
                    playlist.Add(pv);
                }
            }
        }

        // When the markup yields no videos, the ytInitialData JSON is tried. Its title and image
        // replace the current values only when present.
        if (playlist.Count == 0)
        {
            string jsonTitle;
            string jsonImage;
            playlist = GetPlaylistFromInitialData(parseConfig, idFromUrl, out jsonTitle, out jsonImage);
            if (jsonTitle != null)
            {
                title = jsonTitle;
            }
            if (jsonImage != null)
            {
                image = jsonImage;
            }
        }

        bool singleVideo = false;
        // If the list is still empty but the URL names a video, the shared YouTubeParser parses
        // that video's page. If it yields links, a one-entry playlist is returned with singleVideo
        // set; otherwise the title falls back to "YouTube Playlist".
        if (playlist.Count == 0 && idFromUrl != "")
        {
            ParseConfig videoConfig = parseConfig.Clone();
            videoConfig.Url = "https://www.youtube.com/watch?v=" + idFromUrl;
            VideoParseResult videoResult = youtubeParser.GetParseResultForPage(videoConfig) as VideoParseResult;
            if (videoResult != null && videoResult.VideoLinks != null && videoResult.VideoLinks.Count > 0)
            {
                playlist.Add(new PlaylistVideo(videoResult.Title, "https://www.youtube.com/watch?v=" + idFromUrl, Parser.Utils.SecondsToString(videoResult.Length), videoResult.Image, videoResult.Artist));
                title = videoResult.Title;
                artist = videoResult.Artist;
                image = GetImageUrl(idFromUrl);
                singleVideo = true;
            }
            else
            {
                title = "YouTube Playlist";
            }
        }
        else if (title == null)
        {
            // Reached when no title was found yet. The code tries, in order, the data-list-title
            // attribute and two forms of "playlist-title" markup, then removes newlines, trims
            // whitespace and decodes HTML entities.
            title = FindStringBetween(parseConfig.PageContent, "data-list-title=\"", '"');
            if (title == null || title == "")
            {
                title = Regex.Match(parseConfig.PageContent, "\"playlist-title\">\\s*<a href=\".*>(?<playlistName>.*)</a>").Groups["playlistName"].Value;
            }
            if (title == null || title == "")
            {
                title = Regex.Match(parseConfig.PageContent, "\"playlist-title\">\\s*(?<playlistName>.*)\\s*</").Groups["playlistName"].Value;
            }

            if (String.IsNullOrEmpty(title))
            {
                title = "YouTube Playlist";
            }
            else
            {
                title = title.Replace("\n", string.Empty);
                title = title.Trim();
                title = HttpUtility.HtmlDecode(title);
            }
            // The artist is the first "author" string in the page, or null when there is none.
            artist = FindStringBetween(parseConfig.PageContent, "\"author\":\"", '"');
        }

        // An empty playlist may be refetched when YouTubeParser decides that different cookies
        // could help. The cloned config has its Depth lowered by one before the call to ParseUrl.
        if (playlist.Count == 0 && YouTubeParser.YouTubeParser.ShouldRetryFetchingForBetterCookies(parseConfig, m_Authenticator))
        {
            ParseConfig newConfig = parseConfig.Clone();
            newConfig.Depth--;
            return ParseUrl(newConfig);
        }

        return new PlaylistParserResult(playlist, title, "Youtube", image, AuthenticationNeededReason.NotNeeded, parseConfig.Url, true, artist, singleVideo);
    }

    private List<PlaylistVideo> GetPlaylistFromInitialData(ParseConfig parseConfig, string videoIdFromUrl, out String title, out String image)
    {
        title = null;
        image = null;
        List<PlaylistVideo> playlist = new List<PlaylistVideo>();
        // The first pattern looks for window["ytInitialData"] = {...};, the second for a plain
        // ytInitialData = {...};. The lazy match ends at the first "};" and, without Singleline,
        // cannot cross a line break.
        Match m = Regex.Match(parseConfig.PageContent, "window\\[\"ytInitialData\"\\]\\s*=\\s*(?<json>\\{.*?\\});");
        if (!m.Success)
        {
            m = Regex.Match(parseConfig.PageContent, "ytInitialData\\s*=\\s*(?<json>\\{.*?\\});");
        }

        String jsonText = m.Groups["json"].Value;
        JContainer json = JsonConvert.DeserializeObject(jsonText) as JContainer;
        // Entries are read only from contents.twoColumnWatchNextResults.playlist.playlist. If any
        // level is missing, the title, image and list stay empty.
        if (json != null && json["contents"] != null && json["contents"]["twoColumnWatchNextResults"] != null
            && json["contents"]["twoColumnWatchNextResults"]["playlist"] != null
            && json["contents"]["twoColumnWatchNextResults"]["playlist"]["playlist"] != null)
        {
            if (json["contents"]["twoColumnWatchNextResults"]["playlist"]["playlist"]["title"] != null)
            {
                title = json["contents"]["twoColumnWatchNextResults"]["playlist"]["playlist"]["title"].ToString();
            }

            JContainer items = json["contents"]["twoColumnWatchNextResults"]["playlist"]["playlist"]["contents"] as JContainer;
            // i counts only accepted videos, so an untitled entry is named by its position among
            // those.
            int i = 0;
            bool first = true;
            foreach (JContainer item in items)
            {
                if (item["playlistPanelVideoRenderer"] != null
                    && item["playlistPanelVideoRenderer"]["videoId"] != null)
                {
                    JContainer renderer = item["playlistPanelVideoRenderer"] as JContainer;
                    PlaylistVideo v = ProcessPlaylistVideo(i, renderer, out string videoId);
                    if (v != null)
                    {
                        i++;
                        if (first)
                        {
                            image = GetImageUrl(videoId);
                            first = false;
                        }
                        if (videoIdFromUrl == videoId)
                        {
                            playlist.Insert(0, v);
                        }
                        else
                        {
                            playlist.Add(v);
                        }
                    }
                }
            }
        }
        return playlist;
    }

    public static Parser.Parsers.Base.PlaylistVideo ProcessPlaylistVideo(int i, Newtonsoft.Json.Linq.JContainer renderer, out string videoId)
    {
        videoId = renderer["videoId"].ToString();

        //Sometimes, text property is missing, this happend to a playlist with only one unavailable song
        //Videos can also have a different text property with different name
        string text;
        if (renderer["title"] != null && renderer["title"]["simpleText"] != null)
        {
            text = renderer["title"]["simpleText"].ToString();
        }
        else
        {
            if (renderer["unplayableText"] != null && renderer["unplayableText"]["simpleText"] != null)
            {
                String st = renderer["unplayableText"]["simpleText"].ToString().ToLower();
                if (st == "[private video]" || st == "[deleted video]")
                {
                    return null;
                }
            }

            text = "Video " + i;
            if (renderer["title"] != null && renderer["title"]["runs"] != null)
            {
                JArray t = renderer["title"]["runs"] as JArray;
                if (t != null && t.Count > 0 && t[0]["text"] != null)
                {
                    text = t[0]["text"].ToString();
                }
            }
        }

        string thumb = null;

        // Takes the first thumbnail URL, the first byline run as the artist, and the length text.
        // Each stays null or empty when absent.
        if (renderer["thumbnail"] != null && renderer["thumbnail"]["thumbnails"] is JContainer
                    && (renderer["thumbnail"]["thumbnails"] as JContainer).Count > 0
                    && renderer["thumbnail"]["thumbnails"][0]["url"] != null)
        {
            thumb = renderer["thumbnail"]["thumbnails"][0]["url"].ToString();
        }

        string artist = "";

        if (renderer["shortBylineText"] != null && renderer["shortBylineText"]["runs"] is JContainer
            && (renderer["shortBylineText"]["runs"] as JContainer).Count > 0
            && renderer["shortBylineText"]["runs"][0]["text"] != null)
        {
            artist = renderer["shortBylineText"]["runs"][0]["text"].ToString();
        }

        string length = "";
        if (renderer["lengthText"] != null && renderer["lengthText"]["simpleText"] != null)
        {
            //2:27
            length = renderer["lengthText"]["simpleText"].ToString();
        }
        return new PlaylistVideo(text, "https://www.youtube.com/watch?v=" + videoId, length, thumb, artist);
    }

    private string GetTime(string content)
    {
        // For content holding data-ytid="x">3:45</span>, the text in between is "x">3:45, and the
        // piece after the first > is "3:45".
        string name = FindStringBetween(content, "data-ytid=", "</span>");
        if (!String.IsNullOrEmpty(name))
        {
            string[] splits = name.Split('>');
            if (splits.Length > 1)
            {
                return splits[1];
            }
        }
        
        return "";
    }

    private string GetThumbnailUrl(string content)
    {
        // Reads the first <img> tag and takes its src value, falling back to data-thumb. The value
        // is HTML-decoded, and a protocol-relative "//host/path" gets "https:" prefixed.
        string image = FindStringBetween(content, "<img", ">");
        if (!String.IsNullOrEmpty(image))
        {
            string[] splits = image.Split(new string[] { "src=\"" }, StringSplitOptions.None);
            if (splits.Length == 1)
            {
                splits = image.Split(new string[] { "data-thumb=\"" }, StringSplitOptions.None);
            }
            if (splits.Length > 1)
            {
                image = HttpUtility.HtmlDecode(splits[1].Split('"')[0]);
                if (image.StartsWith("//"))
                {
                    return "https:" + image;
                }
                return image;
            }
        }
        return "";
    }

    private string GetImageUrl(string videoId)
    {
        // Builds the image URL from the id alone, without making a request.
        return "https://img.youtube.com/vi/" + videoId + "/1.jpg";
    }

    public override ParseResult ParseUrl(ParseConfig parseConfig)
    {
        // While the YouTubeParser is in captcha state, no request is made and a result asking for
        // a captcha is returned.
        if (youtubeParser.Captcha)
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Captcha, parseConfig.Url, "", "");
        }

        if (ParserBase.Online)
        {
            string requestFile = "Log/Requests";
            // In Online mode, the "|tmm" marker that IsUrlSupported requires is stripped, and each
            // request is appended to Log/Requests.
            parseConfig.Url = parseConfig.Url.Replace("|tmm", "");
            System.IO.File.AppendAllText(requestFile, string.Format("{0:HH:mm:ss tt}", DateTime.Now) + ": url = " + parseConfig.Url + " format = playlist\n");
        }

        parseConfig.Url = parseConfig.Url.Replace("://music.youtube.com/", "://www.youtube.com/");
        if (parseConfig.Url.StartsWith("http://"))
        {
            parseConfig.Url = parseConfig.Url.Replace("http://", "https://");
        }
        
        return base.ParseUrl(parseConfig);
    }

    public override bool IsUrlSupported(string Url)
	{
        // Accepts watch URLs with &list= and youtu.be links with ?list=. In Online mode, the URL
        // must also end in "|tmm".
        bool serverSupport = base.IsUrlSupported(Url) &&
           ((Url.ToLower().Contains("youtube.com/watch?") && Url.ToLower().Contains("&list="))
            || (Url.ToLower().Contains("youtu.be/") && Url.ToLower().Contains("?list=")));

        if (Online & serverSupport)
        {
            return Url.EndsWith("|tmm");
        }
        else
        {
            return serverSupport;
        }
	}

    private string GetVideoId(string Url)
    {
        // "watch?v=abc&list=PL1" gives "abc", and "youtu.be/abc?list=PL1" gives "abc". A URL with
        // neither form gives "".
        if (Url.Contains("?v="))
        {
            return FindStringBetween(Url, "?v=", "&");
        }
        else if (Url.Contains("&v="))
        {
            return FindStringBetween(Url, "&v=", "&");
        }
        else if (Url.Contains("youtu.be/"))
        {
            return FindStringBetween(Url, "youtu.be/", "?");
        }
        return "";
    }
}
}
