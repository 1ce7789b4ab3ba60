/*
 * Extracts a video's title, duration, preview image and stream links from an already-fetched watch
 * page. ParserContent is the entry point: it reads quoted JSON-style fields from PageContent, then
 * DecryptVideoLinks finds per-quality stream addresses. The main path resolves script assignments
 * whose values are built by joining variables with '+', using RemoveComments, GetVideoUrl and
 * DecryptVar. When none are found, it falls back to quality_ fields passed through GetVideo and a
 * separate decryption helper. The remaining overrides supply the id prefix, URL test, request
 * headers and download chunk size.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Generic;
using Parser.Parsers.Base;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parser.Parsers.PornHub
{
    public class PornHubParser : ParserBase
    {
        public PornHubParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }
       
        public override string GetId(string Url)
        {
            return "ph" + FindStringBetween(Url, "viewkey=", "&");
        }

        public override ParserId GetParserId()
        {
            return ParserId.PornHub;
        }

        public override bool IsTitleSupported(string title)
        {
            return true;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override bool IsUrlSupported(string Url)
        {
            // The address is matched case-insensitively, and the base checks must pass as well.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("pornhub.com/view_video.php?viewkey=");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // Title, duration and image are read from quoted "name":"value" fields in the page
            // text; the title is also handed on for the fallback link path.
            string title = HttpUtility.UrlDecode(FindStringBetween(parseConfig.PageContent, "\"video_title\":\"",
                                                   '"'));
            List<VideoLink> links = DecryptVideoLinks(parseConfig.PageContent, title);

            int time =
                Utils.ParseInt(FindStringBetween(parseConfig.PageContent, "\"video_duration\":\"",
                                 '"'));

            string image = HttpUtility.UrlDecode(FindStringBetween(parseConfig.PageContent, "\"image_url\":\"", '"'));
            // JSON escapes slashes as \/, so they are turned back into plain slashes to get a
            // usable image address.
            image = image.Replace("\\/", "/");
            return new VideoParseResult(null, links, null, GetSource(), title, time, image, "",
                                        AuthenticationNeededReason.AuthNotNeeded, parseConfig.Url, "", "");
        }

        /// <summary>
        /// Resolves one operand of a script concatenation to its text.
        /// </summary>
        string DecryptVar(string videoData, string varName)
        {
            // A quoted operand is a literal and is returned without its quotes.
            if (varName.StartsWith("\""))
                return varName.Trim('\"');
            string suffix = "\\s*=\\s*(?<value>[^;]*);";
            // Looks for a whole-word assignment such as name = value; and takes everything up to
            // the first semicolon.
            Match m = Regex.Match(videoData, "\\b" + varName + suffix);
            if (m.Success)
            {
                // Quotes, plus signs and spaces are stripped, so a value like "ab" + "cd"
                // collapses to abcd; HTML entities are then decoded.
                return HttpUtility.HtmlDecode(m.Groups["value"].Value.Replace("\"", "").Replace("+", "").Replace(" ", ""));
            }
            // An unknown variable contributes an empty string, and the address is still assembled
            // from the parts that did resolve.
            return "";
        }

        /// <summary>
        /// Joins the resolved operands in their original order, because each one is a slice of the
        /// final address.
        /// </summary>
        string GetVideoUrl(string[] parts, string videoData)
        {
            string url = "";
            foreach (string part in parts)
            {
                url += DecryptVar(videoData, part);
            }
            return url;
        }

        List<VideoLink> DecryptVideoLinks(string pageContent, string title)
        {
            List<VideoLink> ret = new List<VideoLink>();
            
            foreach (Match m in Regex.Matches(pageContent, "_(?<quality>\\d+)p\\s*=\\s*(?<allVars>[^;]*);"))
            {
                string vars = m.Groups["allVars"].Value;
                // Comments are removed before splitting, so a '+' or a name inside a comment does
                // not become an operand; the example becomes a+"b", which splits into a and "b".
                vars = RemoveComments(vars);
                vars = vars.Replace(" ", "");

                string[] allVars = vars.Split(new[] { '+' });

                string videoUrl = GetVideoUrl(allVars, pageContent);

                // The quality is used as the height, so 720 gets a width of 1280 through
                // FormatInfo.
                ret.Add(new VideoLink(videoUrl,
                          new FormatInfo("mp4", int.Parse(m.Groups["quality"].Value), 128, false)));
            }
            // Fallback used only when no script assignments were found.
            if (ret.Count == 0)
            {
                // The text is cut at each "quality_ marker; piece 0 is whatever precedes the first
                // marker and is skipped by starting at 1.
                string[] qualities = pageContent.Split(new[] { "\"quality_" },
                                              StringSplitOptions.None);
                for (int i = 1; i < qualities.Length; i++)
                {
                    // A piece such as 480p":"https:\/\/h\/v.mp4"... splits into 480 and the link
                    // text with its trailing rest; pieces without this separator are ignored.
                    string[] qualityInfo = qualities[i].Split(new[] { "p\":\"" },
                                                   StringSplitOptions.None);
                    if (qualityInfo.Length > 1)
                    {
                        ret.Add(new VideoLink(PornHubDecryptionUtils.DecryptLink(GetVideo(qualityInfo[1]), title),
                            new FormatInfo("flv", Utils.ParseInt(qualityInfo[0]), 128, false)));
                    }
                }
            }
            return ret;
        }

        string RemoveComments(string str)
        {
            string res = "";
            int i = 0;
            bool append = true;
            for (; i < str.Length; i++)
            {
                if (str[i] == '/' && i + 1 < str.Length && str[i + 1] == '*')
                {
                    append = false;
                    i++;
                }
                else if (str[i] == '*' && i + 1 < str.Length && str[i + 1] == '/')
                {
                    append = true;
                    i++;
                }
                else if (append)
                {
                    res += str[i];
                }
            }
            return res;
        }

        private string GetVideo(string path)
        {
            // The link ends at the first quote, which closes its JSON string.
            string link = path.Split('"')[0];

            string unescapedLink = link.Replace("\\/", "/");
            if (link == unescapedLink && link.Contains("%"))
                return HttpUtility.UrlDecode(link);
            else
                return unescapedLink;
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            const long minBytes = 708_576;
            // A zero length returns the floor directly, which also avoids dividing by zero.
            if (length == 0) return minBytes;
            // Scales the average bytes per unit of length by 30: a 100,000,000-byte file with
            // length 1,000 gives 3,000,000, and smaller results are raised to minBytes.
            var bytes = (double)fileSize / length * 30;
            return (long)Math.Max(bytes, minBytes);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            // Base headers go first, so the values set here win for any field that both set.
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        public override string GetSource()
        {
            return "PornHub";
        }

        public override ParseResult EmptyParseResult()
        {
            // Placeholder result with no links, empty text and zero duration.
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "",
                                        AuthenticationNeededReason.AuthNotNeeded, "", "", "");
        }
    }
}
