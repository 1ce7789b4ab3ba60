using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class RussianSiteParserTests
    {
        public RussianSiteParserTests()
        {
            // The balancer and segment hosts are routed with the page host, because the playlist
            // is fetched from them.
            SiteServer.Route("rutube.ru", "bl.rutube.ru", "river-1.rutube.ru", "ok.ru");
        }

        [Fact]
        public void RutubeVideoGivesTheSegmentsOfEachResolutionOfTheBalancerPlaylist()
        {
            VideoParseResult result = (VideoParseResult)new RutubeParser(null).ParseUrl(new ParseConfig("https://rutube.ru/video/0123456789abcdef0123456789abcdef/", null));

            Assert.Equal(new[] { "Зимний лес", "Природа", "https://rutube.ru/video/0123456789abcdef0123456789abcdef/" }, new[] { result.Title, result.Artist, result.Url });
            Assert.Equal(95, result.Length);
            // Each resolution's link holds every segment in play order. Here both resolutions name
            // the same segment files.
            Assert.Equal(new[] { "mp4 720 https://river-1.rutube.ru/hls/seg-1-v1-a1.ts https://river-1.rutube.ru/hls/seg-2-v1-a1.ts",
                                 "mp4 360 https://river-1.rutube.ru/hls/seg-1-v1-a1.ts https://river-1.rutube.ru/hls/seg-2-v1-a1.ts" },
                         Parsed.Links(result));
        }

        [Fact]
        public void RutubeVideoWithoutBalancerIsForbidden()
        {
            // A page without a balancer keeps its title, is Forbidden, and has null VideoLinks
            // rather than an empty list.
            VideoParseResult result = (VideoParseResult)new RutubeParser(null).ParseUrl(new ParseConfig("https://rutube.ru/video/fedcba9876543210fedcba9876543210/", null));

            Assert.Equal("Концерт", result.Title);
            Assert.Equal(AuthenticationNeededReason.Forbidden, result.Result);
            Assert.Null(result.VideoLinks);
        }

        [Fact]
        public void OKVideoGivesTheMp4OfEachNamedQuality()
        {
            VideoParseResult result = (VideoParseResult)new OKParser(null).ParseUrl(new ParseConfig("https://ok.ru/video/1234567", null));

            Assert.Equal(new[] { "Кот и мяч", "Иван", "https://i.mycdn.me/cat.jpg" }, new[] { result.Title, result.Artist, result.Image });
            // 61 seconds.
            Assert.Equal(61, result.Length);
            // Qualities are listed lowest first, each named quality mapped to its height: 144,
            // then 720.
            Assert.Equal(new[] { "mp4 144 https://vd1.mycdn.me/?id=1&type=4", "mp4 720 https://vd1.mycdn.me/?id=1&type=3" }, Parsed.Links(result));
        }
    }
}
