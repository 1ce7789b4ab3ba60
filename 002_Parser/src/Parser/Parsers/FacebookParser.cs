/*
 * Recognises Facebook video, post and group links, rewrites them to a canonical video.php?v=
 * address, and pulls video links, title, thumbnail and duration out of the fetched page. ParseUrl
 * reshapes the incoming URL before handing it to the base ParseUrl. ParserContent then works on
 * parseConfig.PageContent and may call ParseUrl again with Depth + 1 when the page only points
 * somewhere else. Link extraction first narrows the page to the data block that mentions the video
 * id. It then tries a DASH manifest, the SD/HD player fields and a video_redirect anchor in turn.
 * If the page yields nothing, a POST to the tahoe async endpoint, built from page tokens and the
 * authenticator's cookies, is tried; failure pages are reported as
 * AuthenticationNeededReason.WRONG_AGE results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;

using AuthenticationManager;
using Parser.Parsers.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Text;
using System.IO;

namespace Parser.Parsers
{
    public class FacebookParser : ParserBase
    {
        /// <summary>
        /// The authenticator goes to the base class; this class later reads its cookies and login
        /// state through m_Authenticator.
        /// </summary>
        public FacebookParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        /// <summary>
        /// Tries each marker in a fixed order and keeps the first non-empty result. For example,
        /// "…/video.php?v=123&amp;x=1" stops at the "?v=" step with "123", and
        /// "…/videos/vb.456/789/" first yields "vb.456" and then, searching after "/vb.456/",
        /// yields "789".
        /// </summary>
        public override String GetId(String Url)
        {
            // A pasted HTML embed snippet is recognised by its fb-root div, and the href of its
            // first anchor is used as the URL.
            if (Url.ToLower().Contains("<div id=\"fb-root\">"))
                Url = FindStringBetween(Url, "<a href=\"", "\"");

            String id = FindStringBetween(Url, "video_id=", "&");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "story_fbid=", "&");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "?v=", "&");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "&v=", "&");
            if (String.IsNullOrEmpty(id))
                id = FindStringBetween(Url, "/posts/", "/");
            if (String.IsNullOrEmpty(id))
            {
                // Page-style video paths put a "vb."-prefixed segment before the real numeric id,
                // so the id is read from the next path segment.
                id = FindStringBetween(Url, "/videos/", "/");
                if (id != null && id.StartsWith("vb."))
                    id = FindStringBetween(Url, "/" + id + "/", "/");
            }
            // Group posts get a composite id. For "…facebook.com/groups/555/permalink/777/?ref=x"
            // the group part is "555" and the permalink part is "777", giving "fg555.777".
            if (String.IsNullOrEmpty(id) && IsNewGroupLink(Url))
                id = "fg" + GetGroupIdFromGroupURL(Url) + "." + GetPermalinkFromGroupURL(Url);
            // Drops any query text that ended up in the id, which can happen with markers whose
            // end delimiter is "/", as in "/posts/123?ref=a".
            if (!String.IsNullOrEmpty(id))
                id = id.Split(new char[] { '?' })[0];
            
            return id;
        }

        public override ParserId GetParserId()
        {
            return ParserId.facebook;
        }

        /// <summary>
        /// The host and marker tests are case-insensitive, but IsNewGroupLink and GetId match
        /// case-sensitively, so a URL is supported only when GetId also finds a non-empty id.
        /// </summary>
        public override bool IsUrlSupported(String Url)
        {
            if (Url.ToLower().Contains("facebook.com/"))
            {
                if (Url.ToLower().Contains("?v=") ||
                   Url.ToLower().Contains("&v=") ||
                   Url.ToLower().Contains("story_fbid=") ||
                   Url.ToLower().Contains("video_id=") ||
                   Url.ToLower().Contains("/posts/") ||
                   Url.ToLower().Contains("/videos/") ||
                   IsNewGroupLink(Url))
                    return !String.IsNullOrEmpty(GetId(Url));
            }
            return false;
        }

        private Boolean IsNewGroupLink(String Url)
        {
            // A group URL counts only when it also carries a post reference, either an "id="
            // parameter or a "/permalink/" segment.
            return Url.Contains(".facebook.com/groups/") && (Url.Contains("id=") || Url.Contains("/permalink/"));
        }

        private String GetGroupIdFromGroupURL(String groupUrl)
        {
            // The text after "/groups/" is cut at the first "/", so "555/permalink/777/" gives
            // "555".
            return FindStringBetween(groupUrl, "/groups/", "?").Split('/')[0];
        }

        private String GetPermalinkFromGroupURL(String groupUrl)
        {
            // The "id=" form is checked before "/permalink/", so a URL carrying both takes its id
            // from the parameter.
            if (groupUrl.Contains("id="))
                return FindStringBetween(groupUrl, "id=", "&");

            return FindStringBetween(groupUrl, "/permalink/", "/");
        }

        /// <summary>
        /// Rewrites video_id links, and story_fbid links on hosts other than m.facebook.com, to the
        /// canonical video.php?v= form. Mobile story_fbid links are kept unchanged so ParserContent
        /// can read the videoID from the mobile page's data-store markup. Mobile group links are
        /// switched to the www host.
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (parseConfig.Url.ToLower().Contains("<div id=\"fb-root\">"))
                parseConfig.Url = FindStringBetween(parseConfig.Url, "<a href=\"", "\"");

            if (parseConfig.Url.ToLower().Contains("video_id="))
            {
                String videoID = FindStringBetween(parseConfig.Url, "video_id=", "&");
                parseConfig.Url = "https://www.facebook.com/video.php?v=" + videoID;
                return base.ParseUrl(parseConfig);
            }

            if (parseConfig.Url.ToLower().Contains("story_fbid="))
            {
                if (!parseConfig.Url.Contains("://m.facebook.com"))
                {
                    String videoID = FindStringBetween(parseConfig.Url, "story_fbid=", "&");
                    parseConfig.Url = "https://www.facebook.com/video.php?v=" + videoID;
                    return base.ParseUrl(parseConfig);
                }
            }
            else if (IsNewGroupLink(parseConfig.Url) && parseConfig.Url.Contains("://m.facebook.com"))
                parseConfig.Url = parseConfig.Url.Replace("://m.facebook.com", "://www.facebook.com");

            return base.ParseUrl(parseConfig);

        }

        /// <summary>
        /// When credentials are configured, a 500 or 404 response is reported as an
        /// authentication-needed result instead of an error; every other exception goes to the base
        /// handler.
        /// </summary>
        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            if (e is WebException && ((WebException)e).Response is HttpWebResponse)
            {
                HttpWebResponse resp = (HttpWebResponse)((WebException)e).Response;
                if (resp != null)
                {
                    // The inner status check belongs to this if, since there are no braces, so
                    // both conditions must hold.
                    if(m_Authenticator.LoggedInState != LoginStatus.MISSING_USER_OR_PASSWORD)
                    if ((resp.StatusCode == HttpStatusCode.InternalServerError) || resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.WRONG_AGE, "", "", "");
                    }
                }
            }  
            return base.HandleParseException(e, url, lastUrl);
        }

        public override String GetSource()
        {
            return "Facebook";
        }

        public override Boolean IsTitleSupported(String title)
        {
            return true;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.NONE, "", "", "");
        }

        /// <summary>
        /// Base headers are applied first, and the values set here then replace any shared ones, so
        /// the request looks like a top-level browser navigation.
        /// </summary>
        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            // Automatic decompression is enabled so gzip or deflate bodies reach the string
            // parsers as plain text.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Headers.Set("Accept-Language","en-US,en;q=0.8");
            req.Headers.Set("viewport-width","1536");
            req.Headers.Set("Upgrade-Insecure-Requests","1");
            req.Headers.Set("Sec-Fetch-Site","none");
            req.Headers.Set("Sec-Fetch-Mode","navigate");
            req.Headers.Set("Sec-Fetch-User", "?1");
            req.Headers.Set("Sec-Fetch-Dest", "document");
        }

        /// <summary>
        /// The phrases are English and some are truncated prefixes, so they match only English
        /// pages, which the en-US Accept-Language header requests.
        /// </summary>
        internal static bool IsVideoNotAvailablePage(string pageContent)
        {
            return pageContent.Contains("This content is currently unavailable") ||
                pageContent.Contains("The link you followed may have expired, or the page may only be visible to an audience yo") ||
                pageContent.Contains(">You must log in first.<") ||
                 pageContent.Contains(">Sorry, this page isn") ||
                 pageContent.Contains(">You must log in to continue.") ||
                 pageContent.Contains(">Join this group to see the discussion, post and comment.<");
        }

        /// <summary>
        /// This helper and the four after it read values from inline JSON in the page; their
        /// results become the query and form fields of the tahoe POST in ParserContent.
        /// </summary>
        private string GetUserId(string pageContent)
        {
            return FindStringBetween(pageContent, "\"USER_ID\":\"", "\"");
        }

        /// <summary>
        /// The revision is an unquoted number, so it is read up to the next comma rather than up to
        /// a quote.
        /// </summary>
        private string GetServerRevision(string pageContent)
        {
            return FindStringBetween(pageContent, "\"server_revision\":", ",");
        }

        private string GetStoryIdentifier(string pageContent)
        {
            // Reads the quoted string that follows the "ref=tahoe" entry; it is sent as
            // storyidentifier.
            return FindStringBetween(pageContent, "ref=tahoe\",\"", "\"");
        }

        private string GetSpin_t(string pageContent)
        {
            return FindStringBetween(pageContent, "\"__spin_t\":", ",");
        }

        private string GetFBToken(string pageContent)
        {
            return FindStringBetween(pageContent, "\"token\":\"", "\"");
        }

        /// <summary>
        /// The checks run in a fixed order: unavailable-page text, group redirect, mobile
        /// data-store, post page, params blocks, links, then login wall, tahoe POST, redirects and
        /// metadata. Each recursive ParseUrl call raises Depth by one.
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (IsVideoNotAvailablePage(parseConfig.PageContent))
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.WRONG_AGE, parseConfig.Url, "", "");

            if (IsNewGroupLink(parseConfig.Url))
            {
                String groupId = GetGroupIdFromGroupURL(parseConfig.Url);
                // The escaped slashes in the pattern match JSON-style "\/" inside the script. A
                // page that only redirects to the group's root means the post is not visible,
                // which is reported as authentication needed. groupId is inserted into the pattern
                // as is.
                Match permalinkMatch = Regex.Match(parseConfig.PageContent, "<script>\\s*window\\.location\\.replace\\(\"https:\\\\/\\\\/www\\.facebook\\.com\\\\/groups\\\\/" + groupId + "\\\\/\"\\);\\s*</script>");
                if (permalinkMatch.Success)
                    return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.WRONG_AGE, parseConfig.Url, "", "");
            }

            // Mobile pages carry the video id in a data-store attribute, so the canonical www URL
            // is parsed instead.
            if (parseConfig.Url.Contains("://m.facebook.com"))
            {
                string fbId = GetFBId(parseConfig.PageContent);
                if (fbId != null)
                    return ParseUrl(new ParseConfig("https://www.facebook.com/video.php?v=" + fbId, parseConfig.Config, parseConfig.Depth + 1));
            }
            if (parseConfig.Url.Contains("/posts/"))
            {
                string videoId = GetVideoIdFromPostPage(parseConfig.PageContent, parseConfig.Url);
                if (videoId == null)
                {
                    // If no video id is found on a post page, the same URL is retried once at
                    // depth 0; deeper attempts return an empty result, which stops the recursion.
                    if (parseConfig.Depth == 0)
                        return ParseUrl(new ParseConfig(parseConfig.Url, parseConfig.Config, parseConfig.Depth + 1));

                    return EmptyParseResult();
                }

                return ParseUrl(new ParseConfig("https://www.facebook.com/video.php?v=" + videoId, parseConfig.Config, parseConfig.Depth + 1));
            }

            MatchCollection paramsMatches = Regex.Matches(parseConfig.PageContent, "\\[\\[\"params\"\\,\"(?<data>[^\"]*)\"");
            string videoData;
            if (paramsMatches.Count > 1)
            {
                List<string> list = new List<string>();
                foreach (Match paramsMatch in paramsMatches)
                {
                    String data = paramsMatch.Groups["data"].Value;
                    data = data.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    data = data.Replace("\\u0025", "%");
                    data = HttpUtility.UrlDecode(data); ;
                    list.Add(data);
                }

                videoData = GetParamWithVideoIdFromList(list, parseConfig.Url);
            }
            else
            {
                paramsMatches = Regex.Matches(parseConfig.PageContent, "\\[\\[\\\"params\\\"\\,\\\"(?<data>[^\"]*)\\\"");
                if (paramsMatches.Count > 1)
                {
                    List<string> list = new List<string>();
                    foreach (Match paramsMatch in paramsMatches)
                    {
                        String data = paramsMatch.Groups["data"].Value;
                        // Backslash-escaped quotes and backslashes are unescaped before the same
                        // cut-at-quote and decoding steps as above.
                        data = data.Replace("\\\"", "\"");
                        data = data.Replace("\\\\", "\\");
                        data = data.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        data = data.Replace("\\u0025", "%");
                        data = HttpUtility.UrlDecode(data);
                        list.Add(data);
                    }

                    videoData = GetParamWithVideoIdFromList(list, parseConfig.Url);
                }
                else
                {
                    // If there are no params blocks, the video element's data-config attribute is
                    // HTML-decoded and used; without it, the whole page is searched.
                    videoData = FindStringBetween(parseConfig.PageContent, "<video data-config=\"", "\"");
                    if (videoData != null)
                    {
                        videoData = HttpUtility.HtmlDecode(videoData);
                    }
                    else
                        videoData = parseConfig.PageContent;
                }
            }
            
            List<VideoLink> links = GetAllVideoLinks(videoData, GetId(parseConfig.Url));
            if (links.Count == 0)
            {
                // A "log in or create an account" prompt with no links means the video needs a
                // logged-in session.
                Match m = Regex.Match(parseConfig.PageContent, "To see more from .* on Facebook, log in or create an account\\.");
                if (m.Success)
                {
                    return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.WRONG_AGE, parseConfig.Url, "", "");
                }
            }

            // Last on-page fallback: the async tahoe endpoint is asked for the player data, using
            // the user id, revision, story identifier, spin time and form token taken from the
            // page.
            if (links.Count == 0)
            {
                string user_id = GetUserId(parseConfig.PageContent);
                string server_revision = GetServerRevision(parseConfig.PageContent);
                string story_identifier = GetStoryIdentifier(parseConfig.PageContent);
                string spin_t = GetSpin_t(parseConfig.PageContent);
                string fb_dtsg = HttpUtility.UrlEncode(GetFBToken(parseConfig.PageContent));

                // Without a form token the request cannot be built, so the parse ends as
                // authentication needed.
                if (fb_dtsg != "")
                {
                    // The same id from GetId is used both in the path and as originalmediaid.
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www.facebook.com/video/tahoe/async/" + GetId(parseConfig.Url) + "/?originalmediaid=" + GetId(parseConfig.Url) + "&playerorigin=permalink&playersuborigin=tahoe&ispermalink=true&numcopyrightmatchedvideoplayedconsecutively=0&payloadtype=all&storyidentifier="+ story_identifier + "&dpr=1.5");
                    AddSourceSpecificHeaders(req);
                    req.Method = "POST";
                    req.Timeout = 5000;
                    req.ContentType = "application/x-www-form-urlencoded";
                    // The authenticator's cookies send the logged-in session with the POST.
                    req.CookieContainer = m_Authenticator.GetCookieContainer();
                    req.Referer = parseConfig.Url;

                    // The revision fills both __rev and __spin_r; the user id, token and spin time
                    // come from the page, and the remaining fields are fixed text.
                    string data = "__user=" + user_id + "&__a=1&__dyn=7AgNe-4amaxx2u6Xolg9odoKEW74jFwxx-6EeAq2i5U4e1Fx-EK6UnG2OUuK1ayA14zobohwmUkz820xi4E9ohwoU8U5S0IpUcU2bCK6oc8rwr8467Uy2adwo8SezVEgw8e6Uhyo8K2y11xmczVo4C0zayE6e26UTwkE8o5y&__req=2&__be=1&__pc=PHASED%3ADEFAULT&__rev=" + server_revision + "&fb_dtsg=" + fb_dtsg + "&jazoest=2658171107109981136611611678985865817250891076769906810551&__spin_r=" + server_revision + "&__spin_b=trunk&__spin_t=" + spin_t;
                    byte[] requestData = Encoding.UTF8.GetBytes(data);
                    // HttpWebRequest needs the body written and its stream closed before
                    // GetResponse is called.
                    using (Stream body = req.GetRequestStream())
                    {
                        body.Write(requestData, 0, requestData.Length);
                    }

                    HttpWebResponse wres;
                    try
                    {
                        wres = (HttpWebResponse)req.GetResponse();
                    }
                    catch (Exception e)
                    {
                        // Aborting releases the pending request before the exception is rethrown
                        // to the caller.
                        req.Abort();
                        throw e;
                    }

                    Stream s = wres.GetResponseStream();
                    Encoding encoding = GetEncoding();
                    string content;
                    try
                    {
                        // The response is closed in the finally block even when reading the body
                        // throws.
                        content = new StreamReader(s, encoding).ReadToEnd();
                    }
                    finally
                    {
                        wres.Close();
                    }
                    // The async response is searched with the same id, replacing the empty list
                    // from the page.
                    links = GetAllVideoLinks(content, GetId(parseConfig.Url));
                }
                else
                    return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.WRONG_AGE, parseConfig.Url, "", "");
            }

            if (links.Count == 0 && parseConfig.FromFile == null)
            {
                Match m = Regex.Match(parseConfig.PageContent, "<META[^>]*http-equiv=['\"]refresh['\"][^>]*content=['\"]\\d*;\\s*URL=(?<link>[^'\"]*)['\"][^>]*>", RegexOptions.IgnoreCase);
                if (m.Success && !m.Groups["link"].Value.StartsWith("http"))
                {
                    return ParseUrl(new ParseConfig("https://www.facebook.com" + WebUtility.HtmlDecode(m.Groups["link"].Value), parseConfig.Config, parseConfig.Depth + 1));
                }
                // A script redirect is followed only when it is absolute; its JSON-escaped "\/"
                // are turned back into "/".
                m = Regex.Match(parseConfig.PageContent, "<script[^>]*>\\s*window\\.location\\.href=\"(?<link>[^\"]*)\";\\s*</script>");
                if (m.Success && m.Groups["link"].Value.StartsWith("http"))
                {
                    return ParseUrl(new ParseConfig(m.Groups["link"].Value.Replace("\\/", "/"), parseConfig.Config, parseConfig.Depth + 1));
                }
            }

            string songName = null;
            string songImage = null;

            // The title is taken from the aria-label of an a or img tag that contains the video
            // id.
            Match match = Regex.Match(parseConfig.PageContent, "<(a|img)[^>]*" + GetId(parseConfig.Url) + "[^>]*aria-label=\"(?<name>[^\"]*)\"[^>]*>");
            if (match.Success)
            {
                songName = HttpUtility.HtmlDecode(match.Groups["name"].Value);
                // The thumbnail is searched only in the text from that tag up to the next "</a>".
                int closingIndex = parseConfig.PageContent.IndexOf("</a>", match.Index) - match.Index;
                Match matchImage = Regex.Match(parseConfig.PageContent.Substring(match.Index, closingIndex), "<img [^>]*src=\"(?<image>[^\"]*)\"");
                if (matchImage.Success)
                    songImage = HttpUtility.HtmlDecode(matchImage.Groups["image"].Value);
            }

            // Placeholder titles fall through to FindTitle and then to the og:title meta tag.
            if (IsTitleUnspecified(songName))
                songName = FindTitle(parseConfig.PageContent, parseConfig.Url);
            
            if (IsTitleUnspecified(songName))
            {
                Match titleMatch = Regex.Match(parseConfig.PageContent, "<meta\\s+property=\"og:title\"\\s+content=\"(?<songName>[^\"]*)\"");
                if (titleMatch.Success)
                    songName = HttpUtility.HtmlDecode(titleMatch.Groups["songName"].Value);
            }   

            if (songImage == null)
                songImage = GetImageUrl(videoData, parseConfig.PageContent);

            // With no links but a login form on the page, the title, image and duration found so
            // far are still returned, marked as authentication needed.
            if (links.Count == 0 && parseConfig.PageContent.Contains("id=\"login_form\""))
            {
                return new VideoParseResult(null, links, null, GetSource(), songName, GetDuration(videoData), songImage, "", AuthenticationNeededReason.WRONG_AGE, parseConfig.Url, "", "");
            }

            return new VideoParseResult(null, links, null, GetSource(), songName, GetDuration(videoData), songImage, "", AuthenticationNeededReason.NONE, parseConfig.Url, "", "");
        }

        /// <summary>
        /// Any title starting with "Video", and a few fixed interface strings, count as missing so
        /// the next title source is tried.
        /// </summary>
        private bool IsTitleUnspecified(string title)
        {
            return title == null || title.StartsWith("Video") || title == "Use Facebook in another language." || title == "Share" || title == "Watch - Discover";
        }

        /// <summary>
        /// The videoID is first looked for in plain data-store attributes. If none is found, it is
        /// looked for again after unescaping \" for markup embedded in script strings. The
        /// attribute is HTML-decoded before the JSON value is read.
        /// </summary>
        private string GetFBId(string pageContent)
        {
            Match m = Regex.Match(pageContent, "data-store=\"(?<store>[^\"]*videoID[^\"]*)\"");
            if (!m.Success)
            {
                pageContent = pageContent.Replace("\\\"", "\"");
                m = Regex.Match(pageContent, "data-store=\"(?<store>[^\"]*videoID[^\"]*)\"");
            }
            if (m.Success)
            {
                String store = HttpUtility.HtmlDecode(m.Groups["store"].Value);
                return FindStringBetween(store, "\"videoID\":\"", "\"");
            }
            return null;
        }
  

        /// <summary>
        /// Order of preference: a direct video.php?v= link, then the id from video_ids lists that a
        /// parent_fbid link ties to this post, then the id whose /videos/ link appears earliest,
        /// then the first listed id. For example, video_ids:[["11","22"]] collects "11" and "22".
        /// </summary>
        private string GetVideoIdFromPostPage(string pageContent, string url)
        {
            String videoId = FindStringBetween(pageContent, "https://www.facebook.com/video.php?v=", '"');
            if (String.IsNullOrEmpty(videoId))
            {
                MatchCollection mc = Regex.Matches(pageContent, @"""?video_ids""?:\[\[?(?<ids>[^\[\]]*)\]");
                List<String> video_ids = new List<String>();
                foreach (Match m in mc)
                    foreach (String quotedId in m.Groups["ids"].Value.Split(new char[] { ',' }))
                    {
                        String id = quotedId.Trim(new char[] { '"' });
                        // Ids are kept once each, in the order they are first seen, so the final
                        // First() picks the earliest listed.
                        if (!video_ids.Contains(id))
                            video_ids.Add(id);
                    }
                videoId = null;
                foreach (String id in video_ids)
                {
                    if (Regex.Match(pageContent, "parent_fbid=" + GetId(url) + "[^\"]*&id\\s*=\\s*" + id + "[^\"]*\"").Success)
                    {
                        videoId = id;
                        break;
                    }
                }
                if (videoId == null) // search for video with ID in link header
                {
                    int minIndex = int.MaxValue;
                    foreach (String id in video_ids)
                    {
                        // The non-digit after the id stops "12" from matching a link to
                        // "/videos/123".
                        Match header = Regex.Match(pageContent, "href=\"[^\"]*/videos/" + id + @"[^\d]");
                        if (header.Success && header.Index < minIndex)
                        {
                            videoId = id;
                            minIndex = header.Index;
                        }
                    }
                }
                if (videoId == null && video_ids.Count > 0)
                {
                    videoId = video_ids.First();
                }
            }
            return videoId;
        }

        /// <summary>
        /// Returns the first params entry that contains the URL's id, or else the first entry;
        /// callers pass it only lists with at least two entries.
        /// </summary>
        private string GetParamWithVideoIdFromList(List<string> paramsList, string url)
        {
            String id = GetId(url);
            foreach (String s in paramsList)
            { 
                if (s.Contains(id))
                {
                    return s;
                }
            }            
            return paramsList.First();
        }

        private string GetImageUrl(string videoData, string pageContent)
        {
            // More than one piece means the thumbnail_src key was found; otherwise page images are
            // searched instead.
            String[] imgs = videoData.Split(new string[] { "thumbnail_src\":\"" }, StringSplitOptions.RemoveEmptyEntries);
            if (imgs.Length == 1)
            {
                // Images whose src contains "_gda_" are preferred over any other jpg or png.
                Match matchImage = Regex.Match(pageContent, "<img[^>]*src=\"(?<image>[^\"]*\\.(jpg|png)[^\"]*_gda_[^\"]*)\"");
                if (matchImage.Success)
                    return HttpUtility.HtmlDecode(matchImage.Groups["image"].Value);


                foreach (Match matchImage2 in Regex.Matches(pageContent, "<img[^>]*src=\"(?<image>[^\"]*\\.(jpg|png)[^\"]*)\""))
                {
                    // The search starts one character before the <img, so it finds the tag just
                    // before it; the image is skipped when that text carries title="Profile".
                    int index = pageContent.LastIndexOf("<", matchImage2.Index - 1);
                    if (!pageContent.Substring(index, matchImage2.Index - index).Contains("title=\"Profile\""))
                    {
                        return HttpUtility.HtmlDecode(matchImage2.Groups["image"].Value);
                    }
                }
                return "";
            }
            // The thumbnail value runs up to the next quote, with JSON "\/" turned back into "/".
            return imgs[1].Split('"')[0].Replace("\\/", "/");
        }

        /// <summary>
        /// Tries the pageTitle element, then uiHeaderTitle, then the video JSON title when the
        /// result is empty or just "Facebook", then DefaultParser.FindTitle. Then it strips site
        /// suffixes, so "Cat clip | Facebook" becomes "Cat clip".
        /// </summary>
        private string FindTitle(string pageContent, string url)
        {
            string songName = FindStringBetween(pageContent, "\"pageTitle\">", '<');

            if (String.IsNullOrEmpty(songName))
                songName = FindStringBetween(pageContent, "\"uiHeaderTitle\">", '<');

            if (String.IsNullOrEmpty(songName) || songName == "Facebook")
            {
                String fbId = GetId(url);
                // The pattern stays inside one JSON object, because [^\}] cannot cross a closing
                // brace, and it requires the id before the title text.
                Match titleRegex = Regex.Match(pageContent, "\"video\":\\{[^\\}]*" + fbId + "[^\\}]*\"title\":\\{[^\\}]*\"text\":\"(?<title>[^\"]*)\"");
                if (titleRegex.Success)
                    songName = titleRegex.Groups["title"].Value;
            }

            if (String.IsNullOrEmpty(songName))
                songName = DefaultParser.FindTitle(pageContent);

            if (!String.IsNullOrEmpty(songName) && songName.EndsWith(" | Facebook"))
                songName = songName.Replace(" | Facebook", "");

            if (!String.IsNullOrEmpty(songName) && songName.EndsWith(" - Timeline"))
                songName = songName.Replace(" - Timeline", "");

            // Newlines become "-" after HTML decoding, and the result goes through
            // Utils.RemoveEverythingButSymbols.
            return Utils.RemoveEverythingButSymbols(HttpUtility.HtmlDecode(songName).Replace('\n', '-'));
        }

        /// <summary>
        /// Reads the integer after the first "video_duration": key, up to the next comma, so
        /// "\"video_duration\":42," gives 42; a missing key or a non-integer gives 0.
        /// </summary>
        private int GetDuration(string videoData)
        {
            String[] durs = videoData.Split(new string[] { "\"video_duration\":" }, StringSplitOptions.RemoveEmptyEntries);
            int dur;
            if ((durs.Length > 1) && int.TryParse(durs[1].Split(',')[0], out dur))
                return dur;

            return 0;
        }

        private List<VideoLink> GetAllVideoLinks(string videoData, string videoId)
        {
            List<VideoLink> list;
            if (!String.IsNullOrEmpty(videoId))
            {
                MatchCollection mc = Regex.Matches(videoData, "\"videoData\"\\s*:\\s*\\[");
                foreach (Match m in mc)
                {
                    // Bracket matching counts every [ and ], including any inside strings. The
                    // part taken runs from the opening [ up to, but not including, its matching ].
                    int start = videoData.IndexOf('[', m.Index);
                    int end = start;
                    int depth = 1;

                    while (depth > 0)
                    {
                        end++;
                        if (videoData[end] == '[')
                            depth++;
                        else if (videoData[end] == ']')
                            depth--;
                    }

                    String videoDataPart = videoData.Substring(start, end - start);
                    // The first videoData array that mentions the id replaces the search text, so
                    // later steps see only that video's data.
                    if (videoDataPart.Contains(videoId))
                    {
                        videoData = videoDataPart;
                        break;
                    }
                }

                if (mc.Count == 0)
                {
                    // Pages without videoData arrays may carry the data as an escaped JSON string;
                    // it is unescaped only when it contains the id.
                    Match m = Regex.Match(videoData, "json_encoded_video_data:\"(?<data>\\{.*?" + videoId + ".*?\\})\"");
                    if (m.Success)
                        videoData = Regex.Unescape(m.Groups["data"].Value);
                }

            }

            list = new List<VideoLink>();

            // When Online is false, DASH links are tried before the progressive ones.
            if (!Online)
                list = GetHighResVideoLinks(videoData);

            // Progressive links are added only while no link has a positive height, which includes
            // an empty list. FindVideoLinkSetting reports a missing setting as the text "null".
            if (HasNoKnownHeight(list))
            {
                String baseurl = FindVideoLinkSetting(videoData, "");
                if (baseurl == "null")
                    baseurl = FindVideoLinkSetting(videoData, "");

                String baseurl_hd = FindVideoLinkSetting(videoData, "");
                if (baseurl_hd == "null")
                    baseurl_hd = FindVideoLinkSetting(videoData, "");

                if (baseurl_hd != "null")
                    list.Add(new VideoLink(baseurl_hd, new FormatInfo("mp4", 360, 94, false, false)));

                if (baseurl != "null")
                    list.Add(new VideoLink(baseurl, new FormatInfo("mp4", 720, 150, false, false)));
            }

            // Further fallbacks run only while the list is still empty: player SD/HD fields, then
            // DASH, then a video_redirect anchor.
            if (list.Count == 0)
                list = GetVideoLinkFromPlayerRender(videoData);

            if (list.Count == 0)
                list = GetHighResVideoLinks(videoData);

            if (list.Count == 0)
            {
                // The src value is taken up to a quote or &, must contain .mp4, and is URL-decoded
                // before use.
                Match m = Regex.Match(videoData, "<a[^>]*href=\"\\/video_redirect\\/\\?src=(?<videoLink>[^\"&]*\\.mp4[^\"&]*)[\"&]");
                if (m.Success)
                {
                    String videoLink = HttpUtility.UrlDecode(m.Groups["videoLink"].Value);
                    list.Add(new VideoLink(videoLink, new FormatInfo("mp4", 480, 128, false, false)));
                }
            }

            return list;
        }

        private bool HasNoKnownHeight(List<VideoLink> links)
        {
            foreach (VideoLink v in links)
            {
                if (v.FormatInfo.Height > 0)
                    return false;
            }
            return true;
        }

        private List<VideoLink> GetHighResVideoLinks(string videoData)
        {
            List<VideoLink> links = new List<VideoLink>();
            // Lazily captures the quoted dash_manifest value up to a quote that is not escaped and
            // is followed by a comma.
            Match m = Regex.Match(videoData, "\"?dash_manifest\"?:(?<json>\".+?[^\\\\]\")\\,");
            if (m.Success)
            {
                JToken jObj = (JToken)JsonConvert.DeserializeObject("{\"dash_manifest\":" + m.Groups["json"].Value.Replace("\\x", "\\u00") + "}");
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the manifest from fetching external entities or DTDs while
                // loading.
                doc.XmlResolver = null;
                String dash_manifest = jObj["dash_manifest"].ToString();
                if (!String.IsNullOrEmpty(dash_manifest))
                {
                    doc.LoadXml(dash_manifest);

                    foreach (XmlNode node in doc.GetElementsByTagName("Representation"))
                    {
                        // Each Representation gives one link: its BaseURL, or else every
                        // SegmentURL media value in order.
                        String mimeType = node.Attributes["mimeType"].InnerText;
                        XmlNode urlNode = node["BaseURL"];
                        List<String> urls = new List<string>();
                        if (urlNode != null)
                        {
                            urls.Add(urlNode.InnerText);
                        }
                        else
                        {
                            XmlElement segementURLNodes = node["SegmentList"];
                            if (segementURLNodes != null)
                            {
                                foreach (XmlElement segementURLNode in segementURLNodes.GetElementsByTagName("SegmentURL"))
                                {
                                    urls.Add(segementURLNode.GetAttribute("media"));
                                }
                            }
                        }

                        if (mimeType.Contains("video") && urls.Count > 0)
                        {
                            int qualityLabel = 128;
                            try
                            {
                                // Only the digits of FBQualityLabel are used as the height, so
                                // "720p" gives 720; if the attribute is missing or unparsable, 128
                                // is used.
                                qualityLabel = int.Parse(Utils.RemoveAllButNumbers(node.Attributes["FBQualityLabel"].InnerText));
                            }
                            catch
                            {
                            }
                            String format = "mp4";
                            // WebM is chosen only when the first URL mentions .webm and not .mp4.
                            if (urls[0].Contains(".webm") && !urls[0].Contains(".mp4"))
                            {
                                format = "webm";
                            }
                            VideoLink vl = new VideoLink(urls, new FormatInfo(format, qualityLabel, -1, false, false));
                            vl.WebmCanBeMergedWithM4A = true;
                            links.Add(vl);
                        }
                        else
                        {
                            // Representations that are not video are recorded as m4a audio with
                            // height 0.
                            links.Add(new VideoLink(urls, new FormatInfo("m4a", 0, 128, false, false)));
                        }
                    }
                }
            }
            // When any link is taller than 360, WebM links at 360 or below are dropped; the audio
            // links, being m4a, are kept.
            if (ContainsHigherThan360(links))
                links = RemoveVP9_360p(links);
            return links;
        }

        private List<VideoLink> RemoveVP9_360p(List<VideoLink> links)
        {
            // Walks backwards so RemoveAt does not shift entries not yet checked; the same list is
            // changed and returned.
            for (int i = links.Count - 1; i >= 0; i--)
            {
                if (links[i].FormatInfo != null)
                {
                    if (links[i].FormatInfo.Format == "webm" && links[i].FormatInfo.Height <= 360)
                        links.RemoveAt(i);
                }
            }
            return links;
        }

        private bool ContainsHigherThan360(List<VideoLink> links)
        {
            foreach (VideoLink v in links)
            {
                if (v.FormatInfo != null)
                {
                    if (v.FormatInfo.Height > 360)
                        return true;
                }
            }
            return false;
        }

        private List<VideoLink> GetVideoLinkFromPlayerRender(string videoData)
        {
            List<VideoLink> links = new List<VideoLink>();
            // Matches SD and HD keys written as unquoted object-literal keys after { or ,; SD is
            // labelled 360 and HD 720.
            Match m = Regex.Match(videoData, "(\\{|\\,)SD:\"(?<link>http[^\"]+)\"");
            if (m.Success)
            {
                links.Add(new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 360, 94, false, false)));
            }
            m = Regex.Match(videoData, "(\\{|\\,)HD:\"(?<link>http[^\"]+)\"");
            if (m.Success)
            {
                links.Add(new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 720, 150, false, false)));
            }
            return links;
        }

        private string FindVideoLinkSetting(string videoData, string settingName)
        {
            string[] s = videoData.Split(new string[] { settingName }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length > 1)
                return HttpUtility.HtmlDecode(s[1].Split('"')[0].Replace("\\/", "/").Replace("\\u0025", "%"));

            return "null";
        }
    }
}
