using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class ChineseSiteParserTests
    {
        public ChineseSiteParserTests()
        {
            // Each parser here needs several hosts, for example the Youku stream API and a logging
            // host.
            SiteServer.Route("log.mmstat.com", "ups.youku.com", "www.tudou.com", "v2.tudou.com", "vv.video.qq.com", "www.bilibili.com", "api.bilibili.com");
        }

        [Fact]
        public void YoukuVideoGivesTheSegmentsOfEachStream()
        {
            VideoParseResult result = (VideoParseResult)new YouKuParser(new CookieAdder()).ParseUrl(new ParseConfig("https://v.youku.com/v_show/id_XMTIzNDU2.html", null));

            Assert.Equal(new[] { "熊猫宝宝", "熊猫频道", "https://v.youku.com/v_show/id_XMTIzNDU2.html" }, new[] { result.Title, result.Artist, result.Url });
            Assert.Equal(125, result.Length);
            // Each entry is the format, the height, then every segment URL of that stream in
            // order.
            Assert.Equal(new[] { "mp4 720 https://valipl.youku.com/panda-1.mp4 https://valipl.youku.com/panda-2.mp4", "flv 360 https://valipl.youku.com/panda.flv" },
                         Parsed.Links(result));
        }

        [Fact]
        public void TudouVideoOfYoukuIsParsedAsTheYoukuVideo()
        {
            // Tudou delegates to the wrapped YouKuParser, so Source and Url come out as Youku's.
            ParseResult result = new TudouInsideYouKuParser(new YouKuParser(new CookieAdder()), null).ParseUrl(new ParseConfig("https://video.tudou.com/v/XMTIzNDU2.html", null));

            Assert.Equal(new[] { "熊猫宝宝", "YouKu", "https://v.youku.com/v_show/id_XMTIzNDU2.html" }, new[] { result.Title, result.Source, result.Url });
        }

        [Fact]
        public void TudouProgramGivesThePartsOfEachQuality()
        {
            VideoParseResult result = (VideoParseResult)new TudouParser(null).ParseUrl(new ParseConfig("http://www.tudou.com/programs/view/abcdefghijk/", null));

            Assert.Equal("Cat & dog", result.Title);
            Assert.Equal(90, result.Length);
            Assert.Equal(new[] { "flv 480 http://f.tudou.com/cat-1.flv?key=a http://f.tudou.com/cat-2.flv?key=b" }, Parsed.Links(result));
        }

        [Fact]
        public void TudouAlbumListsItsPrograms()
        {
            PlaylistParserResult result = (PlaylistParserResult)new TudouAlbumParser(null).ParseUrl(new ParseConfig("http://www.tudou.com/albumcover/Lqfme5hSolM.html", null));

            // Entries are title|url|third field; the album leaves the third field empty, while the
            // season test fills it.
            Assert.Equal(new[] { "Cat & dog|http://www.tudou.com/programs/view/abcdefghijk/|", "Dog|http://www.tudou.com/programs/view/bcdefghijkl/|" }, Parsed.Entries(result));
        }

        [Fact]
        public void QQVideoInPartsGivesEachPartWithItsKey()
        {
            VideoParseResult result = (VideoParseResult)new QQParser(null).ParseUrl(new ParseConfig("https://v.qq.com/x/cover/mzc00200abcdefg/t0034abcdef.html", null));

            // The cover URL is reported as the plain page URL of the video.
            Assert.Equal(new[] { "小猫; 睡觉", "https://v.qq.com/x/page/t0034abcdef.html" }, new[] { result.Title, result.Url });
            Assert.Equal(95, result.Length);
            // Each part carries its own vkey.
            Assert.Equal(new[] { "mp4 720 https://ugcws.video.gtimg.com/t0034abcdef.p702.1.mp4?vkey=K1 https://ugcws.video.gtimg.com/t0034abcdef.p702.2.mp4?vkey=K2" },
                         Parsed.Links(result));
        }

        [Fact]
        public void BilibiliPartGivesEachAvcVideoWithTheBestAudio()
        {
            // p=2 selects the second part, whose title is joined to the collection title.
            VideoParseResult result = (VideoParseResult)new BilibiliParser(null).ParseUrl(new ParseConfig("https://www.bilibili.com/video/BV1xx411c7mD?p=2", null));

            Assert.Equal(new[] { "猫咪合集 - 第二集", "猫猫", "https://i0.hdslb.com/cat.jpg" }, new[] { result.Title, result.Artist, result.Image });
            Assert.Equal(new[] { "mp4 1080 https://upos.bilivideo.com/80.m4s", "mp4 720 https://upos.bilivideo.com/64.m4s" }, Parsed.Links(result));
            // Every video link shares the same audio stream and must send the site as Referer.
            Assert.All(result.VideoLinks, link => Assert.Equal("https://upos.bilivideo.com/a192.m4s", link.Audio.Url[0]));
            Assert.All(result.VideoLinks, link => Assert.Equal("https://www.bilibili.com/", link.Referer));
        }

        [Fact]
        public void BilibiliSeasonListsItsEpisodes()
        {
            PlaylistParserResult result = (PlaylistParserResult)new BilibiliPlaylistParser(null).ParseUrl(new ParseConfig("https://www.bilibili.com/bangumi/play/ss33", null));

            Assert.Equal("猫的日常", result.Title);
            Assert.Equal(new[] { "1 出门|https://www.bilibili.com/video/BV1aa411c7aa|23:40", "2|https://www.bilibili.com/video/BV1bb411c7bb|1:01" }, Parsed.Entries(result));
        }
    }
}
