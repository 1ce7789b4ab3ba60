using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Each test builds a new instance, so these hosts are routed through SiteServer again before
    /// every test.
    /// </summary>
    public class SocialSiteParserTests
    {
        public SocialSiteParserTests()
        {
            SiteServer.Route("api.periscope.tv", "replay.pscp.tv", "www.tiktok.com");
        }

        [Fact]
        public void PeriscopeReplayGivesItsSegmentsAfterTheInitSegment()
        {
            // The replay is reached through the public watch page, but its data comes from the
            // routed API and replay hosts.
            VideoParseResult result = (VideoParseResult)new PeriscopeParser(null).ParseUrl(new ParseConfig("https://www.pscp.tv/w/1OdJrqEWgqYGX", null));

            Assert.Equal(new[] { "Morning walk", "Anna", "https://www.pscp.tv/w/1OdJrqEWgqYGX" }, new[] { result.Title, result.Artist, result.Url });
            Assert.Equal(125, result.Length);
            // One entry per link: format, height, then its urls in order. The init segment must
            // come before the chunks, because they are joined in this order.
            Assert.Equal(new[] { "mp4 720 https://replay.pscp.tv/1OdJrqEWgqYGX/init.mp4 https://replay.pscp.tv/1OdJrqEWgqYGX/chunk_1.m4s https://replay.pscp.tv/1OdJrqEWgqYGX/chunk_2.m4s" },
                         Parsed.Links(result));
            // The link's parts are marked for a plain byte-by-byte join, not a join through a
            // converter.
            Assert.True(result.VideoLinks[0].BinaryMerge);
        }

        [Fact]
        public void TiktokVideoGivesItsPlayAddressWithTheSiteAsReferer()
        {
            VideoParseResult result = (VideoParseResult)new TiktokParser(null).ParseUrl(new ParseConfig("https://www.tiktok.com/@anna/video/7100000000000000001", null));

            Assert.Equal(new[] { "Dancing cat", "Anna K", "https://p16.tiktokcdn.com/cat.jpg" }, new[] { result.Title, result.Artist, result.Image });
            Assert.Equal(15, result.Length);
            Assert.Equal(new[] { "mp4 1024 https://v16-webapp.tiktok.com/cat.mp4?a=1" }, Parsed.Links(result));
            // The play address is served only with the site root as Referer, so the link has to
            // carry it.
            Assert.Equal("https://www.tiktok.com/", result.VideoLinks[0].Referer);
        }

        [Fact]
        public void PrivateTiktokVideoAsksForLogin()
        {
            // A private video gives no VideoParseResult, only the reason, so the base ParseResult
            // type is used here.
            ParseResult result = new TiktokParser(null).ParseUrl(new ParseConfig("https://www.tiktok.com/@anna/video/7100000000000000002", null));

            Assert.Equal(AuthenticationNeededReason.Private, result.Result);
        }
    }
}
