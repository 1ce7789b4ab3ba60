using System.Text;
using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Vimeo (a video through its player config, a private video) and Flickr (a video through the stream-info API)
    /// </summary>
    public class VimeoFlickrParserTests
    {
        public VimeoFlickrParserTests()
        {
            SiteServer.Route("vimeo.com", "player.vimeo.com", "www.flickr.com", "api.flickr.com");
        }

        [Fact]
        public void VimeoVideoGivesTheProgressiveFilesOfItsConfig()
        {
            // The authenticator is needed for the private case below, where the same parser
            // reports Private.
            VideoParseResult result = (VideoParseResult)new VimeoParser(new VimeoAuthenticator()).ParseUrl(new ParseConfig("https://vimeo.com/123456789", null));

            // A successful parse reports None as its result.
            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            Assert.Equal("Cat piano", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal("https://i.vimeocdn.com/video/cat_640.jpg", result.Image);
            Assert.Equal(2, result.VideoLinks.Count);
            // Vimeo links come out highest first (540 then 360), the reverse of the Twitter and
            // Izlesene order.
            Assert.Equal("https://vod-progressive.akamaized.net/cat/540p.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(540, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("https://vod-progressive.akamaized.net/cat/360p.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(360, result.VideoLinks[1].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[1].FormatInfo.Format);
        }

        [Fact]
        public void VimeoPrivateVideoIsPrivate()
        {
            ParseResult result = new VimeoParser(new VimeoAuthenticator()).ParseUrl(new ParseConfig("https://vimeo.com/654321987", null));

            Assert.Equal(AuthenticationNeededReason.Private, result.Result);
        }

        [Fact]
        public void FlickrVideoGivesTheStreamsOfItsStreamInfo()
        {
            // served only when asked with the page's secret, site key and request id
            SiteServer.Add("api.flickr.com", "/services/rest?photo_id=5243000001&secret=ab12cd34ef&viewerNSID=&method=flickr.video.getStreamInfo&csrf="
                + "&api_key=3b3121a75cec00e39fc47a1b06609679&format=json&hermes=1&hermesClient=1&reqId=7f3a2b1c&nojsoncallback=1", Encoding.UTF8.GetBytes(
                "{\"streams\":{\"stream\":[{\"type\":\"iphone_wifi\",\"_content\":\"https://live.staticflickr.com/video/5243000001/ab12cd34ef/iphone_wifi.mp4\"},"
                + "{\"type\":\"360p\",\"_content\":\"https://live.staticflickr.com/video/5243000001/ab12cd34ef/360p.mp4\"},"
                + "{\"type\":\"720p\",\"_content\":\"https://live.staticflickr.com/video/5243000001/ab12cd34ef/720p.mp4\"}]},\"stat\":\"ok\"}"));
            // Without the exact query registered above, the stream-info request would not be
            // answered and no links would be found.
            VideoParseResult result = (VideoParseResult)new FlickrParser(null).ParseUrl(new ParseConfig("https://www.flickr.com/photos/catlover/5243000001", null));

            Assert.Equal("Cat in a box", result.Title);
            // The image is built from the photo id and secret, not taken from the stream info.
            Assert.Equal("https://live.staticflickr.com/5243/5243000001_ab12cd34ef_b.jpg", result.Image);
            // The answer lists three streams but only two links come out: the iphone_wifi stream
            // is left out, and the rest keep their answer order.
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://live.staticflickr.com/video/5243000001/ab12cd34ef/360p.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(360, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("https://live.staticflickr.com/video/5243000001/ab12cd34ef/720p.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(720, result.VideoLinks[1].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[1].FormatInfo.Format);
        }
    }
}
