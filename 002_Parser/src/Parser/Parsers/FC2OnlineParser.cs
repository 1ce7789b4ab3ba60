/*
 * Handles FC2 video addresses with a "mid=" query, and also text where such an address follows the
 * marker "Strict standards". ParserContent reduces the input to a single flv link and rewrites
 * parseConfig.Url in place, so the caller sees the cleaned address. Thumbnail hosts yield an empty
 * result.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System.Collections.Generic;
using System.Linq;

namespace Parser.Parsers
{
    public class FC2OnlineParser : ParserBase
    {
        public override bool IsUrlSupported(string Url)
        {
            // The base check must pass, "mid=" must appear in any letter case, and one of the
            // three markers must be present.
            return base.IsUrlSupported(Url) && Url.ToLower().Contains("mid=") &&
                (Url.Contains("Strict standards") || Url.ToLower().Contains("http://vip") || Url.ToLower().Contains(".fc2.com"));
        }

        public FC2OnlineParser()
            : base(null)
        {
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return "";
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (parseConfig.Url.Contains("-thumbnail.fc2.com"))
            {
                return EmptyParseResult();
            }

            if (parseConfig.Url.Contains("Strict standards"))
            {
                parseConfig.Url = "http://" + parseConfig.Url.Split(new string[] { "Strict standards" }, System.StringSplitOptions.None).Last().Split(new string[] { "http://" }, System.StringSplitOptions.None).Last();
            }

            // This keeps at most 36 characters counted from the start of "mid=", which means
            // "mid=" plus the 32 after it, and drops the rest. If "mid=" were absent, IndexOf's -1
            // would give 35 and keep the first 35 characters.
            int index = parseConfig.Url.ToLower().IndexOf("mid=") + 36;
            parseConfig.Url = parseConfig.Url.Substring(0, System.Math.Min(index, parseConfig.Url.Length));

            List<VideoLink> links = new List<VideoLink>();
            links.Add(new VideoLink(parseConfig.Url, new FormatInfo("flv", 480, 128, false, false)));
            return new VideoParseResult(null, links, null, GetSource(), "FC2 Video", 0, "", "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        public override string GetSource()
        {
            return "FC2 Online";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
    }
}
