using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Tweets (twitter.com, x.com, mobile.twitter.com .../status/id), read from the tweet data the site's embed script loads
    /// </summary>
    public class TwitterParser : MediaSiteParser
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        private readonly TwitterWimgParser wimgParser;
        private readonly ParserManager parserManager;

        public TwitterParser(TwitterWimgParser wimgParser, ParserManager parserManager, AuthenticatorBase authenticator) : base(authenticator)
        {
            this.wimgParser = wimgParser;
            this.parserManager = parserManager;
        }

        public override string GetId(string Url)
        {
            return Regex.Match(Url, @"(^|[/.])(twitter|x)\.com/(\w+|i/web)/status(es)?/(?<id>\d+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Twitter;
        }

        public override string GetSource()
        {
            return "Twitter";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" / X") || title.EndsWith(" / Twitter") || title.Contains(" on Twitter: ");
        }

        public override string FixTitle(string title)
        {
            return Regex.Replace(title, @" / (X|Twitter)$", "").Replace(" on Twitter: ", ": ");
        }

        protected override string GetDataUrl(string url)
        {
            string id = GetId(url);
            return "https://cdn.syndication.twimg.com/tweet-result?id=" + id + "&lang=en&token=" + GetToken(id);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject tweet = JObject.Parse(parseConfig.PageContent);
            if ((string)tweet["__typename"] == "TweetTombstone")
            {
                return VideoResult(null, "", 0, "", parseConfig.Url, AuthenticationNeededReason.Private);
            }

            string title = Regex.Replace((string)tweet["text"] ?? "", @"\s*https://t\.co/\w+", "").Trim();
            if (title == "")
            {
                title = "Twitter video by @" + tweet.SelectToken("user.screen_name");
            }
            foreach (JToken media in tweet["mediaDetails"] ?? new JArray())
            {
                List<VideoLink> links = new List<VideoLink>();
                foreach (JToken variant in media.SelectToken("video_info.variants") ?? new JArray())
                {
                    if ((string)variant["content_type"] == "video/mp4")
                    {
                        links.AddRange(wimgParser.GetLinks((string)variant["url"]));
                    }
                }
                if (links.Count > 0)
                {
                    return VideoResult(links, title, (int?)media.SelectToken("video_info.duration_millis") / 1000 ?? 0, (string)media["media_url_https"], parseConfig.Url);
                }
            }

            // a tweet that only links to a video of another site (the catch-all DefaultParser is a playlist parser, so never found here)
            foreach (JToken link in tweet.SelectTokens("entities.urls[*].expanded_url"))
            {
                ParserBase parser = parserManager.GetParserForUrl((string)link, false);
                if (parser != null && parser != this)
                {
                    return parser.ParseUrl(new ParseConfig((string)link, parseConfig.Config, parseConfig.Depth + 1));
                }
            }
            return VideoResult(new List<VideoLink>(), title, 0, "", parseConfig.Url);
        }

        /// <summary>
        /// The token the embed script sends with a tweet id: (id / 1e15 * PI) written in base 36 as JavaScript writes it, without its zeros and dot
        /// </summary>
        private static string GetToken(string id)
        {
            double value = double.Parse(id) / 1e15 * Math.PI;
            double integer = Math.Floor(value);
            double fraction = value - integer;
            double delta = Math.Max(0.5 * (BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(value) + 1) - value), double.Epsilon);
            StringBuilder fractionDigits = new StringBuilder();
            while (fraction >= delta)
            {
                fraction *= 36;
                delta *= 36;
                int digit = (int)fraction;
                fractionDigits.Append(Digits[digit]);
                fraction -= digit;
                if ((fraction > 0.5 || (fraction == 0.5 && (digit & 1) == 1)) && fraction + delta > 1)
                {
                    // round up, carrying into the digits before
                    int last = fractionDigits.Length - 1;
                    for (; last >= 0 && fractionDigits[last] == 'z'; last--)
                    {
                        fractionDigits.Length = last;
                    }
                    if (last < 0)
                    {
                        integer++;
                    }
                    else
                    {
                        fractionDigits[last] = Digits[Digits.IndexOf(fractionDigits[last]) + 1];
                    }
                    break;
                }
            }
            string integerDigits = "";
            do
            {
                integerDigits = Digits[(int)(integer % 36)] + integerDigits;
                integer = Math.Floor(integer / 36);
            }
            while (integer > 0);
            return (integerDigits + fractionDigits).Replace("0", "");
        }
    }
}
