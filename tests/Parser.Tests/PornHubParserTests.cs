using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.PornHub;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// PornHub: links put together from the page's script variables, or encrypted with the title
    /// </summary>
    public class PornHubParserTests
    {
        public PornHubParserTests()
        {
            // Only the page host is routed. The phncdn links are compared, never fetched.
            SiteServer.Route("www.pornhub.com");
        }

        [Fact]
        public void PornHubPageGivesEachQualityOfItsScriptVariables()
        {
            VideoParseResult result = (VideoParseResult)new PornHubParser(null).ParseUrl(new ParseConfig("https://www.pornhub.com/view_video.php?viewkey=ph5f1e2d3c4b5a6", null));

            Assert.Equal("Cat video", result.Title);
            // 95 seconds, read from the page.
            Assert.Equal(95, result.Length);
            Assert.Equal("https://ci.phncdn.com/videos/cat.jpg", result.Image);
            // Links are ordered highest quality first: 720, then 480.
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://cv.phncdn.com/videos/202001/cat_720P.mp4?validfrom=1", result.VideoLinks[0].Url[0]);
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("mp4", result.VideoLinks[0].FormatInfo.Format);
            Assert.Equal("https://cv.phncdn.com/videos/202001/cat_480P.mp4?validfrom=1", result.VideoLinks[1].Url[0]);
            Assert.Equal(480, result.VideoLinks[1].FormatInfo.Height);
        }

        [Fact]
        public void EncryptedQualityIsDecryptedWithTheTitle()
        {
            // This viewkey's page holds its quality link encrypted instead of in plain script
            // variables.
            VideoParseResult result = (VideoParseResult)new PornHubParser(null).ParseUrl(new ParseConfig("https://www.pornhub.com/view_video.php?viewkey=ph5f1e2d3c4b5a7", null));

            // the page's link, made with openssl: key half = aes-256-ecb -nopad of the zero-padded title's first 16 bytes, keyed by the padded title;
            // then aes-256-ctr with key = half + half, iv = nonce 0102030405060708 + 8 zero bytes; base64 of nonce + ciphertext
            Assert.Equal("https://cdn1b.video.pornhub.com/videos/201501/01/1234567/720P_1500K_1234567.mp4?rs=1", Assert.Single(result.VideoLinks).Url[0]);
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
        }
    }
}
