using System;
using System.Linq;
using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class VideoPortalParserTests
    {
        public VideoPortalParserTests()
        {
            // Each parser reaches more than its page host (CDN, API or session hosts), so all of
            // them are listed.
            SiteServer.Route("www.dailymotion.com", "proxy-1.dmcdn.net", "api.dailymotion.com", "video.fc2.com", "www.myvideo.de", "www.liveleak.com",
                "www.izlevideo.net", "www.metacafe.com", "cdn.mcstatic.com", "www.nicovideo.jp", "api.dmc.nico", "www.veoh.com", "www.ixigua.com", "api.viki.io");
        }

        /// <summary>
        /// The cast throws InvalidCastException if a parser answers with any result other than a
        /// VideoParseResult.
        /// </summary>
        private static VideoParseResult Parse(ParserBase parser, string url)
        {
            return (VideoParseResult)parser.ParseUrl(new ParseConfig(url, null));
        }

        [Fact]
        public void DailymotionVideoGivesTheSegmentsOfEachHlsQuality()
        {
            // One HLS quality becomes a single link whose Url lists its .ts segments in playback
            // order.
            VideoParseResult result = Parse(new DailyMotionParser(new CookieAdder()), "https://www.dailymotion.com/video/x8abc");

            Assert.Equal("Surfing dogs", result.Title);
            Assert.Equal(95, result.Length);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal(720, link.FormatInfo.Height);
            Assert.Equal(new[] { "https://proxy-1.dmcdn.net/sec/video/720/1.ts", "https://proxy-1.dmcdn.net/sec/video/720/2.ts" }, link.Url);
            // BinaryMerge is expected on a link made of several segments.
            Assert.True(link.BinaryMerge);
        }

        [Fact]
        public void DailymotionSearchListsTheVideosFound()
        {
            PlaylistParserResult result = (PlaylistParserResult)new DailyMotionSearchParser(null).ParseUrl(new ParseConfig("https://www.dailymotion.com/search/surfing", null));

            PlaylistVideo video = Assert.Single(result.Videos);
            Assert.Equal("Surfing dogs", video.Title);
            Assert.Equal("https://www.dailymotion.com/video/x8abc", video.VideoUrl);
            // Time is compared through Utils.SecondsToString, so this test does not fix the time
            // format.
            Assert.Equal(Utils.SecondsToString(95), video.Time);
        }

        [Fact]
        public void Fc2VideoGivesThePlaylistApiStream()
        {
            VideoParseResult result = Parse(new FC2Parser(new CookieAdder()), "https://video.fc2.com/content/20230101abcd");

            Assert.Equal("Cat nap", result.Title);
            // The single link holds one segment URL.
            Assert.Equal(new[] { "https://vip.video.fc2.com/seg/1.ts" }, Assert.Single(result.VideoLinks).Url);
        }

        /// <summary>
        /// Each parser type needs a constructor with one parameter that accepts null, because
        /// Activator passes exactly one null.
        /// </summary>
        [Theory]
        [InlineData(typeof(MyVideoParser), "https://www.myvideo.de/watch/8123456/Katzen_Video", "Katzen Video", "https://is1.myvideo.de/movie/8123456.mp4", 360)]
        [InlineData(typeof(MyVideoParser2), "https://www.myvideo.de/musik/katzen-song-m-12345", "Katzen Song", "https://is2.myvideo.de/mp4/12345_720p.mp4", 720)]
        [InlineData(typeof(LiveLeakParser), "https://www.liveleak.com/view?t=abc_123", "Storm chase", "https://cdn.liveleak.com/80281E/storm.mp4?md5=x", 720)]
        [InlineData(typeof(IzlevideoParser), "https://www.izlevideo.net/video/kedi-5678", "Kedi", "https://cdn.izlevideo.net/5678.mp4", 360)]
        [InlineData(typeof(MetacafeParser), "https://www.metacafe.com/watch/12345/surf-fail", "Surf fail", "https://cdn.mcstatic.com/videos/12345/seg1.ts", 360)]
        public void VideoPageGivesTitleAndTheVideoItNames(Type parserType, string url, string title, string link, int height)
        {
            ParserBase parser = (ParserBase)Activator.CreateInstance(parserType, new object[] { null });
            // This confirms that the parser under test accepts its own URL form, not just that it
            // parses it.
            Assert.True(parser.IsUrlSupported(url));

            VideoParseResult result = Parse(parser, url);

            Assert.Equal(title, result.Title);
            Assert.Equal(link, Assert.Single(result.VideoLinks).Url[0]);
            Assert.Equal(height, result.VideoLinks[0].FormatInfo.Height);
        }

        [Fact]
        public void NiconicoVideoGivesTheLinkOfItsDmcSession()
        {
            // A nico.ms short link is resolved to the sm9 video.
            VideoParseResult result = Parse(new NiconicoParser(null), "https://nico.ms/sm9");

            Assert.Equal("Niconico", result.Source);
            Assert.Equal("Bad Apple", result.Title);
            Assert.Equal(219, result.Length);
            // The link comes from the DMC session, not from the watch page.
            Assert.Equal("https://pa0000.dmc.nico/hlsvod/ht2_nicovideo/nicovideo-sm9.mp4?ht2_nicovideo=1", Assert.Single(result.VideoLinks).Url[0]);
            Assert.Equal(360, result.VideoLinks[0].FormatInfo.Height);
        }

        [Fact]
        public void VeohVideoGivesItsHqAndRegularFiles()
        {
            VideoParseResult result = Parse(new VeohParser(null), "https://www.veoh.com/watch/v1234abcd");

            Assert.Equal("Old cartoon", result.Title);
            // HQ file first, then the regular one.
            Assert.Equal(new[] { "https://hq.veoh.com/v1234abcd.mp4", "https://rg.veoh.com/v1234abcd.mp4" }, result.VideoLinks.Select(l => l.Url[0]));
        }

        [Fact]
        public void IxiguaVideoGivesItsDecodedFiles()
        {
            VideoParseResult result = Parse(new IxiguaParser(null), "https://www.ixigua.com/7000000000000000001");

            Assert.Equal("Panda", result.Title);
            Assert.Equal("https://v3.ixigua.com/panda.mp4", Assert.Single(result.VideoLinks).Url[0]);
            Assert.Equal(720, result.VideoLinks[0].FormatInfo.Height);
        }

        [Fact]
        public void VikiEpisodeGivesItsStreams()
        {
            VideoParseResult result = Parse(new VikiParser(null), "https://www.viki.com/videos/1234v-dream-high-episode-1");

            Assert.Equal("Dream High - Episode 1", result.Title);
            Assert.Equal(new[] { 480, 720 }, result.VideoLinks.Select(l => l.FormatInfo.Height));
        }

        /// <summary>
        /// Each site maps its failure to a different reason, so the reasons are not
        /// interchangeable.
        /// </summary>
        [Theory]
        [InlineData(typeof(DailyMotionParser), "https://www.dailymotion.com/video/x8priv", AuthenticationNeededReason.Private)]
        [InlineData(typeof(NiconicoParser), "https://www.nicovideo.jp/watch/sm10", AuthenticationNeededReason.LoginNeeded)]
        [InlineData(typeof(VikiParser), "https://www.viki.com/videos/5678v", AuthenticationNeededReason.Forbidden)]
        public void UnavailableVideoGivesTheReason(Type parserType, string url, AuthenticationNeededReason reason)
        {
            // Same single-null constructor rule as the theory above.
            ParserBase parser = (ParserBase)Activator.CreateInstance(parserType, new object[] { null });

            Assert.Equal(reason, parser.ParseUrl(new ParseConfig(url, null)).Result);
        }
    }
}
