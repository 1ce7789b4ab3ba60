using System.Linq;
using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// TwitterParser takes the ParserManager: this file is compiled together with it
    /// </summary>
    public class TwitterStatusParserTests
    {
        /// <summary>
        /// Each test class names the hosts its parsers will fetch, so every page request below is
        /// answered by SiteServer.
        /// </summary>
        public TwitterStatusParserTests()
        {
            SiteServer.Route("cdn.syndication.twimg.com");
        }

        [Fact]
        public void TweetGivesItsTextAndVideoSizes()
        {
            // The two null arguments are not used by the status parse tested here; only the
            // TwitterWimgParser is.
            TwitterParser parser = new TwitterParser(new TwitterWimgParser(null), null, null);

            VideoParseResult result = (VideoParseResult)parser.ParseUrl(new ParseConfig("https://x.com/cats/status/1700000000000000000", null));

            Assert.Equal("Cat jumps", result.Title);
            Assert.Equal(12, result.Length);
            // Links come out in ascending height, so index 1 is the 720 file (its URL holds
            // 1280x720).
            Assert.Equal(new[] { 360, 720 }, result.VideoLinks.Select(l => l.FormatInfo.Height));
            Assert.Equal("https://video.twimg.com/ext_tw_video/1/pu/vid/1280x720/b.mp4", result.VideoLinks[1].Url[0]);
        }

        [Fact]
        public void UnavailableTweetIsPrivate()
        {
            TwitterParser parser = new TwitterParser(new TwitterWimgParser(null), null, null);

            // A twitter.com URL is accepted as well as x.com.
            ParseResult result = parser.ParseUrl(new ParseConfig("https://twitter.com/hidden/status/1600000000000000000", null));

            // An unavailable tweet gives Private as the result, not an exception.
            Assert.Equal(AuthenticationNeededReason.Private, result.Result);
        }
    }
}
