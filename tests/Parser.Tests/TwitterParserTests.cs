using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class TwitterParserTests
    {
        public TwitterParserTests()
        {
            // Only the short-link host is fetched; the twimg urls below are parsed without a
            // request.
            SiteServer.Route("t.co");
        }

        [Fact]
        public void MediaUrlGivesItsSizeAndTitle()
        {
            // The text after "|(*)|" is the title. The part before it is the media url, used as it
            // stands.
            VideoParseResult result = (VideoParseResult)new TwitterWimgParser(null).ParseUrl(new ParseConfig("https://video.twimg.com/ext_tw_video/1/pu/vid/1280x720/b.mp4|(*)|Cat jumps", null));

            Assert.Equal("Cat jumps", result.Title);
            Assert.Equal("https://video.twimg.com/ext_tw_video/1/pu/vid/1280x720/b.mp4", Assert.Single(result.VideoLinks).Url[0]);
            // The height comes from the size in the path, so 1280x720 gives 720.
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
        }

        [Fact]
        public void ImageUrlWithOnlyASizeGivesTheOriginalImage()
        {
            VideoParseResult result = (VideoParseResult)new TwitterWimgParser(null).ParseUrl(new ParseConfig("https://pbs.twimg.com/media/Cat1?name=small", null));

            // A size alone is replaced by the original size, and a jpg format is added.
            Assert.Equal("https://pbs.twimg.com/media/Cat1?format=jpg&name=orig", Assert.Single(result.VideoLinks).Url[0]);
        }

        [Fact]
        public void ShortLinkHandsItsTargetOnToTheTweetParser()
        {
            // The short link is resolved, then the url it leads to is given to the wrapped parser.
            TwitterRedirectParser parser = new TwitterRedirectParser(new TwitterWimgParser(null), null, null);

            VideoParseResult result = (VideoParseResult)parser.ParseUrl(new ParseConfig("https://t.co/AbC123", null));

            Assert.Equal("https://video.twimg.com/ext_tw_video/1/pu/vid/640x360/a.mp4", Assert.Single(result.VideoLinks).Url[0]);
            // The height comes from the target url's size, so 640x360 gives 360.
            Assert.Equal(360, result.VideoLinks[0].FormatInfo.Height);
        }
    }
}
