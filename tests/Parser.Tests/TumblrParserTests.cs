using System.Linq;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class TumblrParserTests
    {
        public TumblrParserTests()
        {
            // Both the blog host and the main Tumblr host must be routed; each test gets a fresh
            // instance.
            SiteServer.Route("cats.tumblr.com", "www.tumblr.com");
        }

        [Fact]
        public void PostGivesTheVideosOfItsPlayer()
        {
            VideoParseResult result = (VideoParseResult)new TumblrParser(null).ParseUrl(new ParseConfig("https://cats.tumblr.com/post/123/jumping-cat", null));

            Assert.Equal("Jumping cat", result.Title);
            Assert.Equal("https://64.media.tumblr.com/a.jpg", result.Image);
            // The player gives two url shapes: the height is either a "_720" suffix or a "/480"
            // path part. Both must be read.
            Assert.Equal(new[] { "https://cats.tumblr.com/video_file/t:Ab/123/tumblr_x_720", "https://cats.tumblr.com/video_file/t:Ab/123/tumblr_x/480" },
                result.VideoLinks.Select(l => l.Url[0]));
            Assert.Equal(new[] { 720, 480 }, result.VideoLinks.Select(l => l.FormatInfo.Height));
        }

        [Fact]
        public void AudioPlayerGivesItsMp3()
        {
            // The mp3 comes from the percent-encoded audio_file query value and is decoded into
            // the link.
            VideoParseResult result = (VideoParseResult)new TumblrAudioParser(null).ParseUrl(
                new ParseConfig("https://cats.tumblr.com/post/124/audio_player_iframe/cats/tumblr_y?audio_file=https%3A%2F%2Fa.tumblr.com%2Ftumblr_yo1.mp3", null));

            Assert.Equal("Cats - Purr", result.Title);
            Assert.Equal("https://a.tumblr.com/tumblr_yo1.mp3", Assert.Single(result.VideoLinks).Url[0]);
            Assert.Equal("mp3", result.VideoLinks[0].FormatInfo.Format);
        }
    }
}
