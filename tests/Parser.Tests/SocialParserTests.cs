using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Facebook (a video, a page's videos), Instagram posts, VK videos and walls
    /// </summary>
    public class SocialParserTests
    {
        public SocialParserTests()
        {
            // Only the page hosts are routed. The cdn urls are compared, not fetched.
            SiteServer.Route("www.facebook.com", "www.instagram.com", "vk.com");
        }

        [Fact]
        public void FacebookVideoGivesTheRepresentationsOfItsDashManifest()
        {
            // Each representation of the DASH manifest becomes one link: the video first, then the
            // audio.
            VideoParseResult result = (VideoParseResult)new FacebookParser(null).ParseUrl(new ParseConfig("https://www.facebook.com/video.php?v=1234567890", null));

            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            Assert.Equal("A cat plays the piano", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://video.xx.fbcdn.net/v/cat_720.mp4?oe=5F", Assert.Single(result.VideoLinks[0].Url));
            Assert.Equal("mp4", result.VideoLinks[0].FormatInfo.Format);
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("https://video.xx.fbcdn.net/v/cat_audio.mp4?oe=5F", Assert.Single(result.VideoLinks[1].Url));
            // The audio-only representation is reported as m4a although its url ends in .mp4.
            Assert.Equal("m4a", result.VideoLinks[1].FormatInfo.Format);
        }

        [Fact]
        public void FacebookLoginPageGivesWrongAge()
        {
            // This video's page is a login page, which the parser reports as WRONG_AGE.
            ParseResult result = new FacebookParser(null).ParseUrl(new ParseConfig("https://www.facebook.com/video.php?v=1111111111", null));

            Assert.Equal(AuthenticationNeededReason.WRONG_AGE, result.Result);
        }

        [Fact]
        public void FacebookPageGivesEachOfItsVideosOnce()
        {
            // The page parser is given a FacebookParser to use for the videos it finds.
            FacebookPagesParser parser = new FacebookPagesParser(new FacebookParser(null), null);
            PlaylistParserResult result = (PlaylistParserResult)parser.ParseUrl(new ParseConfig("https://www.facebook.com/catpage", null));

            Assert.Equal("Cat Page", result.Title);
            Assert.Equal("https://scontent.xx.fbcdn.net/catpage.jpg", result.Image);
            // Each video is listed once, however often the page shows it.
            Assert.Equal(2, result.Videos.Count);
            Assert.Equal("Cat jumps", result.Videos[0].Title);
            Assert.Equal("https://www.facebook.com/video.php?v=111111111", result.Videos[0].VideoUrl);
            Assert.Equal("https://scontent.xx.fbcdn.net/t1.jpg", result.Videos[0].Image);
            Assert.Equal("Cat sleeps", result.Videos[1].Title);
            Assert.Equal("https://www.facebook.com/video.php?v=222222222", result.Videos[1].VideoUrl);
        }

        [Fact]
        public void FacebookPageBehindLoginIsNotAuthenticated()
        {
            FacebookPagesParser parser = new FacebookPagesParser(new FacebookParser(null), null);
            // A page behind login gives NotAuthenticatedOnSource rather than Private.
            ParseResult result = parser.ParseUrl(new ParseConfig("https://www.facebook.com/privatecats", null));

            Assert.Equal(AuthenticationNeededReason.NotAuthenticatedOnSource, result.Result);
        }

        [Fact]
        public void InstagramPostGivesItsVideoAndOneEntryForItsPhotos()
        {
            PlaylistParserResult result = (PlaylistParserResult)new InstagramParser(null).ParseUrl(new ParseConfig("https://www.instagram.com/p/Bcat123", null));

            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            Assert.Equal("A cat and a box", result.Title);
            Assert.Equal("https://scontent.cdninstagram.com/cat_thumb.jpg", result.Image);
            // The photos come first as one entry, titled "Photos of " plus the caption. The video
            // follows with the caption as its title.
            Assert.Equal(2, result.Videos.Count);
            Assert.Equal("Photos of A cat and a box", result.Videos[0].Title);
            Assert.Equal("Photos of A cat and a box|(@@)|https://scontent.cdninstagram.com/p2.jpg", result.Videos[0].VideoUrl);
            Assert.Equal("A cat and a box", result.Videos[1].Title);
            Assert.Equal("https://scontent.cdninstagram.com/v1.mp4|(*)|A cat and a box", result.Videos[1].VideoUrl);
        }

        [Fact]
        public void InstagramPostWithoutCaptionGivesItsVideo()
        {
            // The page's JSON has an empty caption and a single GraphVideo edge. Its urls are
            // escaped "\/" as in a real page.
            SiteServer.Add("www.instagram.com", "/p/Bnocap", System.Text.Encoding.UTF8.GetBytes("<script>{\"caption\":\"\",\"edges\":[{\"node\":{\"__typename\":\"GraphVideo\","
                + "\"display_url\":\"https:\\/\\/scontent.cdninstagram.com\\/v2.jpg\",\"is_video\":true,\"video_url\":\"https:\\/\\/scontent.cdninstagram.com\\/v2.mp4\"}}]}</script>"));
            PlaylistParserResult result = (PlaylistParserResult)new InstagramParser(null).ParseUrl(new ParseConfig("https://www.instagram.com/p/Bnocap", null));

            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            // Only the start is fixed: with an empty caption, the title after "|(*)|" is not
            // asserted.
            Assert.StartsWith("https://scontent.cdninstagram.com/v2.mp4|(*)|", Assert.Single(result.Videos).VideoUrl);
        }

        [Fact]
        public void InstagramLoginPageIsPrivate()
        {
            // An Instagram post whose page is a login page gives Private.
            ParseResult result = new InstagramParser(null).ParseUrl(new ParseConfig("https://www.instagram.com/p/Bprivate", null));

            Assert.Equal(AuthenticationNeededReason.Private, result.Result);
        }

        [Fact]
        public void VKVideoGivesEachQualityOfItsPlayer()
        {
            // VKParser is given a CookieAdder; a null one is not tried here.
            VideoParseResult result = (VideoParseResult)new VKParser(new CookieAdder(), null).ParseUrl(new ParseConfig("https://vk.com/video-1_456239017", null));

            Assert.Equal("Cat & box", result.Title);
            Assert.Equal(95, result.Length);
            Assert.Equal("https://sun9.userapi.com/c_box.jpg", result.Image);
            // Qualities are listed lowest first: 240, then 720.
            Assert.Equal(2, result.VideoLinks.Count);
            Assert.Equal("https://vkvd1.mycdn.me/box.240.mp4", result.VideoLinks[0].Url[0]);
            Assert.Equal(240, result.VideoLinks[0].FormatInfo.Height);
            Assert.Equal("https://vkvd1.mycdn.me/box.720.mp4", result.VideoLinks[1].Url[0]);
            Assert.Equal(720, result.VideoLinks[1].FormatInfo.Height);
            // The format is not taken from the url: this .mp4 link reports flv.
            Assert.Equal("flv", result.VideoLinks[1].FormatInfo.Format);
        }

        [Fact]
        public void VKWallGivesEachVideoOnce()
        {
            PlaylistParserResult result = (PlaylistParserResult)new VKWallParser(null, null).ParseUrl(new ParseConfig("https://vk.com/wall-1_77", null));

            // The title keeps the page's " | VK" suffix.
            Assert.Equal("Cat Club | VK", result.Title);
            Assert.Equal("https://sun9.userapi.com/club.jpg", result.Image);
            // Each video is listed once, however often the wall shows it.
            Assert.Equal(2, result.Videos.Count);
            Assert.Equal("Cat & box", result.Videos[0].Title);
            Assert.Equal("https://vk.com/video-1_456239017", result.Videos[0].VideoUrl);
            // 95 seconds gives 1:35. Hours are shown only from one hour on: 3671 seconds gives
            // 1:01:11.
            Assert.Equal("1:35", result.Videos[0].Time);
            Assert.Equal("https://sun9.userapi.com/c1.jpg", result.Videos[0].Image);
            Assert.Equal("Cat sleeps", result.Videos[1].Title);
            Assert.Equal("https://vk.com/video-1_456239018", result.Videos[1].VideoUrl);
            Assert.Equal("1:01:11", result.Videos[1].Time);
            Assert.Equal("https://sun9.userapi.com/c2.jpg", result.Videos[1].Image);
        }
    }
}
