/*
 * Turns a Flickr photo page into a list of video links. ParserContent takes the photo secret,
 * request id and site key from the fetched page HTML and the numeric photo id from the URL. It
 * sends them to the Flickr REST method flickr.video.getStreamInfo through DoRequest. GetVideoLinks
 * then turns each stream in the JSON reply into an mp4 VideoLink. The title comes from og:title or
 * the page's <title>, the thumbnail from og:image, and the duration is always reported as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parser.Parsers.Base;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;
using Parser.Parsers.YouTubeParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Configuration;
using AuthenticationManager;

namespace Parser.Parsers
{
    public class FlickrParser : ParserBase
    {
        public FlickrParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // Only URLs with a /photos/ path on flickr.com are claimed, on top of whatever the
            // base check requires.
            return base.IsUrlSupported(Url) && Url.Contains("flickr.com/photos/");
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            // Keeps the text before the first '|' and trims it, so "Sunset | Flickr" becomes
            // "Sunset"; a title without '|' comes back whole but trimmed.
            return title.Split('|')[0].Trim();
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            long def = 708576;
            if (length == 0)
                return def;
            // The size per request grows with bytes per unit of length, times 30, and never falls
            // below the default; for example fileSize 10,000,000 and length 100 give 100,000 × 30
            // = 3,000,000. A zero length returns the default early, which avoids dividing by zero.
            return (long)Math.Max((((double)fileSize / length) * 30 ), def);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent(); 
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            // Unlike the Izlesene parser, this one keeps the connection alive between requests.
            req.KeepAlive = true;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The secret is read first from an inline script assignment; the JSON "secret" key is
            // only a fallback. If neither is present, an empty secret is passed on to the API
            // call.
            string secret = FindStringBetween(parseConfig.PageContent, "photo_secret: '", "'");
            if (String.IsNullOrEmpty(secret))
            {
                Match m = Regex.Match(parseConfig.PageContent, "\"secret\"\\s*:\\s*\"(?<secret>[^\"]*)\"");
                if (m.Success)
                {
                    secret = m.Groups["secret"].Value;
                }
            }

            string videoID = GetVideoId(parseConfig.Url);
            // The request id is the text after "reqId=" up to the next '&' in the page.
            string reqId = FindStringBetween(parseConfig.PageContent, "reqId=", "&");

            // The site key must be lowercase hex; if the page lacks it, the API call goes out with
            // an empty api_key.
            Match flickrKeyMatcher = Regex.Match(parseConfig.PageContent, @"\.site_key\s+=\s+""(?<key>[0-9a-f]+)""");
            string key = "";
            if (flickrKeyMatcher.Success)
            {
                key = flickrKeyMatcher.Groups["key"].Value;
            }

            // This is the only extra network request. With format=json and nojsoncallback=1 the
            // reply is plain JSON rather than a JSONP wrapper, which GetVideoLinks depends on.
            string streamInfo = DoRequest("https://api.flickr.com/services/rest?photo_id="+videoID+"&secret="+secret+"&viewerNSID=&method=flickr.video.getStreamInfo&csrf=&api_key="+key+"&format=json&hermes=1&hermesClient=1&reqId="+reqId+"&nojsoncallback=1");

            string thumbnail = "";
            Match thumbnailMatcher = Regex.Match(parseConfig.PageContent, "<meta[^>]*property=\"og:image\"[^>]*content=\"(?<image>[^\"]*)\"");
            if (thumbnailMatcher.Success)
            {
                // The attribute value is HTML-decoded, so an encoded "&amp;" in the image URL
                // becomes "&".
                thumbnail = HttpUtility.HtmlDecode(thumbnailMatcher.Groups["image"].Value);
            }

            return new VideoParseResult(null, GetVideoLinks(streamInfo), null, GetSource(), GetTitle(parseConfig.PageContent), 0, thumbnail, "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        private string GetThumbnail(string xml)
        {
            return FindStringBetween(xml, "<THUMB TYPE=\"FULLSIZETHUMB\">", "</THUMB>");
        }

        private int GetDuration(string xml)
        {
            return Utils.ParseInt(FindStringBetween(xml,"<DURATION>","</DURATION>"));
        }

        private string GetTitle(string pageContent)
        {            
            // The og:title regex needs whitespace after the closing quote of content. When it does
            // not match, the <title> text is decoded and cut at the first '|', as FixTitle does.
            Match m = Regex.Match(pageContent, "<meta\\s+property=\"og:title\"\\s+content=\"(?<songName>[^\"]*)\"\\s+");
            if (m.Success)
            {
                return HttpUtility.HtmlDecode(m.Groups["songName"].Value);
            }
            else
                return HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<title>", "</title>")).Split('|')[0].Trim();
        }

        private List<VideoLink> GetVideoLinks(string streamInfo)
        {
            JContainer o = JsonConvert.DeserializeObject(streamInfo) as JContainer;
            List<VideoLink> videoLinks = new List<VideoLink>();
            // The reply is expected to hold a streams.stream array whose entries carry "type" and
            // "_content".
            foreach (JObject stream in o["streams"]["stream"])
            {
                string type = Utils.RemoveAllButNumbers(stream["type"].ToString());
                // The type is reduced to its digits; for example "700" is kept, while a type with
                // two or fewer digits is skipped.
                if (type.Length <= 2)
                    continue;
                string link = stream["_content"].ToString();
                
                // The digits of the type become the format's video quality, with 128 as the audio
                // value for every stream.
                FormatInfo format = new FormatInfo("mp4", int.Parse(type), 128, false, false);
                VideoLink v = new VideoLink(link, format);

                videoLinks.Add(v);
            }

            return videoLinks;
        }

        private string DoRequest(string Url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Requests made here get the same header setup as this parser applies through
            // AddSourceSpecificHeaders.
            AddSourceSpecificHeaders(request);
            return GetResponse(request);
        }

        private string GetVideoId(string Url)
        {
            Match m = Regex.Match(Url, @"(?:https?://)?(?:www\.|secure\.)?flickr\.com/photos/(?<uploader_id>[\w\-_@]+)/(?<id>\d+).*");
            // Takes the numeric segment after the uploader segment, so ".../photos/someone/12345/"
            // gives "12345". If the regex fails, Value is an empty string.
            return m.Groups["id"].Value;
        }

        public override string GetSource()
        {
            return "Flickr";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        public override ParserId GetParserId()
        {
            return ParserId.Flickr;
        }

        public virtual string GetId(string Url)
        {
            // Drops everything from the first "/in/" onward and returns the last '/' segment of
            // the rest; a URL ending in '/' yields an empty id.
            string tmp = Url.Split(new string[] { "/in/" }, StringSplitOptions.RemoveEmptyEntries)[0];
            string[] parts = tmp.Split('/');

            string id = parts.Last();
            return id;
        }
    }
}
