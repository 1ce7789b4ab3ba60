/*
 * Turns a direct media address into a one-link video result without downloading anything. The
 * input is a media URL, optionally followed by "|(*)|" and a display title. IsUrlSupported decides
 * whether a string qualifies. ParserContent picks a file format from the URL text and asks
 * GetTitle for a name.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Parser.Parsers
{

    public class EmbeddedParser : ParserBase
    {
        public EmbeddedParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // The id is the literal prefix "dummy" joined to GlobalConfiguration.MD5 of the full
            // string, including any "|(*)|" title part.
            return "dummy" + GlobalConfiguration.MD5(Url);
        }

        public override ParserId GetParserId()
        {
            return ParserId.Embedded;
        }

        public override bool IsUrlSupported(string Url)
        {
            if ((Url.EndsWith(".gif") || Url.EndsWith(".jpg") || Url.Contains(".mp4") || Url.Contains(".mp3") || Url.Contains("|(*)|")) && Regex.Match(Url, "[^/]/[^/]").Success && !Url.Split(new string[] { "|(*)|" }, System.StringSplitOptions.None)[0].Contains(" "))
            {
                return true;
            }
            return false;
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // splitted[0] is the media address, and splitted[1] holds the title when the separator
            // is present.
            string[] splitted = parseConfig.Url.Split(new string[] { "|(*)|" }, System.StringSplitOptions.None);

            List<VideoLink> links = new List<VideoLink>();

            // Checks run in order, and the first hit wins, so "a.mp3?b.flv" becomes mp3. .gif and
            // .jpg must end the address, the others may appear anywhere, and anything unmatched
            // stays mp4.
            string ext = "mp4";

            if (splitted[0].EndsWith(".gif"))
            {
                ext = "gif";
            }
            else if (splitted[0].EndsWith(".jpg"))
            {
                ext = "jpg";
            }
            else if (splitted[0].Contains(".mp3"))
            {
                ext = "mp3";
            }
            else if (splitted[0].Contains(".flv"))
            {
                ext = "flv";
            }
            else if (splitted[0].Contains(".webm"))
            {
                ext = "webm";
            }

            // The link points only at the address part, while the result below still carries the
            // full input URL with its title suffix.
            links.Add(new VideoLink(splitted[0], new FormatInfo(ext, 480, 128, false, false)));
            return new VideoParseResult(null, links, null, GetSource(), GetTitle(splitted), 0, null, "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        private string GetTitle(string[] splitted)
        {
            // An explicit title after the separator wins over any host-based guess. Otherwise the
            // first host keyword found in the address picks the label, falling back to "Video".
            string title = "Video";
            if (splitted.Length > 1)
            {
                title = splitted[1];
            }
            else if (splitted[0].Contains("tumblr"))
            {
                title = "Tumblr";
            }
            else if (splitted[0].Contains("instagram"))
            {
                title = "Instagram";
            }
            else if (splitted[0].Contains("fbcdn"))
            {
                title = "Facebook";
            }
            else if (splitted[0].Contains("twimg"))
            {
                title = "Twitter";
            }
            return title;
        }

        public override string GetSource()
        {
            return "Embedded";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
    }
}
