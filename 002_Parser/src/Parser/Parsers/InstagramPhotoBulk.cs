/*
 * Splits one marker-delimited string into a batch of jpg images with optional per-image names. The
 * layout is the title, then "|(@@)|url" entries, each optionally followed by "|(@*@)|name".
 * ParserContent packs every URL into a single VideoLink and keeps the names in a parallel list.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System.Collections.Generic;
using System.Linq;

namespace Parser.Parsers
{

    public class InstagramPhotoBulk : ParserBase
    {
        public InstagramPhotoBulk(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            // ".jpg" may appear anywhere and in any letter case, and the base class check is not
            // consulted.
            return Url.Contains("|(@@)|") && Url.ToLower().Contains(".jpg");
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
            // splitted[0] is the batch title, and each later element is one image entry.
            string[] splitted = parseConfig.Url.Split(new string[] { "|(@@)|" }, System.StringSplitOptions.None);

            List<VideoLink> links = new List<VideoLink>();
            List<string> urls = new List<string>();
            List<string> names = new List<string>();
            for (int i = 1; i < splitted.Length; i++)
            {
                // For example, "Trip|(@@)|a.jpg|(@*@)|one|(@@)|b.jpg" gives urls [a.jpg, b.jpg]
                // and names ["one", ""]. Text after a second "|(@*@)|" is ignored.
                string[] parts = splitted[i].Split(new string[] { "|(@*@)|" }, System.StringSplitOptions.None);
                urls.Add(parts[0]);
                // An empty name is added when none is given, so names stays aligned with urls
                // index for index.
                if (parts.Count() > 1)
                {
                    names.Add(parts[1]);
                }
                else
                {
                    names.Add("");
                }
            }

            // All images share one link and one jpg format instead of one link per image.
            VideoLink link = new VideoLink(urls, new FormatInfo("jpg", 480, 128, false, false));
            link.ImageNames = names;
            links.Add(link);
            return new VideoParseResult(null, links, null, GetSource(), splitted[0], 0, null, "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        public override string GetSource()
        {
            return "Instagram Photos";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }
    }
}
