using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.PornHub;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// XVIDEOS, xHamster and YouPorn pages (PornHub is in PornHubParserTests)
    /// </summary>
    public class AdultParserTests
    {
        /// <summary>
        /// Serves these hosts for the pages and streams the tests below parse.
        /// </summary>
        public AdultParserTests()
        {
            SiteServer.Route("www.xvideos.com", "hls.xvideos-cdn.com", "xhamster.com", "www.youporn.com");
        }

        [Fact]
        public void XVideosPageGivesTheFlvAndEachHlsQuality()
        {
            VideoParseResult result = (VideoParseResult)new XVideoParser(null).ParseUrl(new ParseConfig("https://www.xvideos.com/video7788/cat_and_box", null));

            Assert.Equal("Cat and box", result.Title);
            Assert.Equal("https://img.xvideos.com/7788.jpg", result.Image);
            Assert.Equal(3, result.VideoLinks.Count);
            // The plain flv comes first, as a single URL.
            Assert.Equal("https://cdn.xvideos.com/7788.flv", Assert.Single(result.VideoLinks[0].Url));
            Assert.Equal("flv", result.VideoLinks[0].FormatInfo.Format);
            // Each HLS quality becomes one link whose Url lists its .ts segments in order.
            Assert.Equal(new[] { "https://hls.xvideos-cdn.com/7788/hls-360p0.ts", "https://hls.xvideos-cdn.com/7788/hls-360p1.ts" }, result.VideoLinks[1].Url);
            Assert.Equal(360, result.VideoLinks[1].FormatInfo.Height);
            Assert.Equal("https://hls.xvideos-cdn.com/7788/hls-720p1.ts", result.VideoLinks[2].Url[1]);
            Assert.Equal(720, result.VideoLinks[2].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[2].FormatInfo.Format);
        }

        [Fact]
        public void XHamsterPageGivesTheVideoUrlsOfItsFlashvars()
        {
            VideoParseResult result = (VideoParseResult)new XHmasterParser(null).ParseUrl(new ParseConfig("https://xhamster.com/movies/1234567/cat_video.html", null));

            Assert.Equal("Cat video", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal("https://thumb.xhcdn.com/1234567.jpg", result.Image);
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://v.xhcdn.com/1234567-480.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(480, result.VideoLinks[0].FormatInfo.Height);
            // The format comes from the parser, not the URL extension: these .mp4 links are
            // expected as flv.
            Assert.Equal("flv", result.VideoLinks[0].FormatInfo.Format);
            Assert.Equal("https://v.xhcdn.com/1234567-720.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(720, result.VideoLinks[1].FormatInfo.Height);
        }

        [Fact]
        public void YouPornPageGivesItsMediaDefinitions()
        {
            VideoParseResult result = (VideoParseResult)new YouPornParser(null).ParseUrl(new ParseConfig("https://www.youporn.com/watch/15234/cat-video", null));

            Assert.Equal("Cat video", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal("https://fi1.ypncdn.com/15234/cat.jpg", result.Image);
            Assert.Equal(2, result.VideoLinks.Count);
            // The links are expected best quality first.
            Assert.Equal("https://ee.ypncdn.com/15234/720P.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[0].FormatInfo.Format);
            Assert.Equal("https://ee.ypncdn.com/15234/480P.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(480, result.VideoLinks[1].FormatInfo.Height);
        }
    }
}
