using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Vine (a post, and a user's timeline that leads to its latest post) and Izlesene
    /// </summary>
    public class VideoSiteParserTests
    {
        public VideoSiteParserTests()
        {
            // archive.vine.co is needed because the post page itself carries no media.
            SiteServer.Route("vine.co", "archive.vine.co", "www.izlesene.com");
        }

        /// <summary>
        /// Both Vine tests must end at this same post, whether the post is reached directly or
        /// through a timeline.
        /// </summary>
        private static void AssertCatJumps(VideoParseResult result)
        {
            Assert.Equal("Cat jumps into the box", result.Title);
            Assert.Equal("https://v.cdn.vine.co/r/thumbs/cat.jpg", result.Image);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("https://v.cdn.vine.co/r/videos/cat.mp4?versionId=1", Assert.Single(link.Url));
            Assert.Equal("mp4", link.FormatInfo.Format);
            Assert.Equal(360, link.FormatInfo.Height);
        }

        [Fact]
        public void VinePageWithoutMediaIsReadFromTheArchive()
        {
            // The result must match the archive's data, because the page has no media.
            AssertCatJumps((VideoParseResult)new VineParser(null).ParseUrl(new ParseConfig("https://vine.co/v/eKqQ7hBxWvZ", null)));
        }

        [Fact]
        public void VineUserGivesTheFirstPostOfTheTimeline()
        {
            // The user parser only finds the post; the wrapped VineParser does the parsing.
            VineUserParser parser = new VineUserParser(new VineParser(null), null);
            AssertCatJumps((VideoParseResult)parser.ParseUrl(new ParseConfig("https://vine.co/u/912345678", null)));
        }

        [Fact]
        public void IzlesenePageGivesEachQualityOfItsVideoObject()
        {
            VideoParseResult result = (VideoParseResult)new IzleseneParser(null).ParseUrl(new ParseConfig("https://www.izlesene.com/video/kedi-videosu/10123456", null));

            // The '&' must come through as a plain character.
            Assert.Equal("Kedi & kutu", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal("http://i1.imgiz.com/rshots/1012/kedi.jpg", result.Image);
            // Both qualities of the video object are kept, lowest first.
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://istr.izlesene.com/data/videos/1/360p-96k.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(360, result.VideoLinks[0].FormatInfo.Height);
            // Only the 360p entry is expected to carry an audio quality.
            Assert.Equal(96, result.VideoLinks[0].FormatInfo.AudioQuality);
            Assert.Equal("https://istr.izlesene.com/data/videos/1/720p.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(720, result.VideoLinks[1].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[1].FormatInfo.Format);
        }
    }
}
