using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeSearch;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;
using YouTubeParser = Parser.Parsers.YouTubeParser.YouTubeParser;

namespace Parser.Tests
{
    public class YouTubeTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so this parser is new each time. It is shared
        /// with the playlist, search and share parsers in a test so they act on the same instance.
        /// </summary>
        private readonly YouTubeParser youtube = new YouTubeParser(null);

        public YouTubeTests()
        {
            SiteServer.Route("www.youtube.com", "rr1.googlevideo.com", "www.break.com", "www.vevo.com");
        }

        private static string[] Urls(ParseResult result)
        {
            return ((PlaylistParserResult)result).Videos.Select(v => v.VideoUrl).ToArray();
        }

        [Fact]
        public void VideoPageDownloadsAtConfiguredQuality()
        {
            // An m.youtube.com URL with other parameters before v must still name the video.
            VideoParseResult result = (VideoParseResult)youtube.ParseUrl(new ParseConfig("http://m.youtube.com/watch?feature=share&v=aaaaaaaaaaa", null));
            Assert.Equal(new object[] { "Cat video", 95, "Cat Lover", "https://i.ytimg.com/vi/aaaaaaaaaaa/hqdefault.jpg", "https://www.youtube.com/channel/UCcat" },
                new object[] { result.Title, result.Length, result.Artist, result.Image, result.RelatedPlaylist });
            // Video links come first in ascending height; the audio-only m4a has height 0.
            Assert.Equal(new[] { "mp4 360", "mp4 720", "mp4 1080", "m4a 0" }, result.VideoLinks.Select(l => l.FormatInfo.Format + " " + l.FormatInfo.Height));
            // The 1080 link carries a separate audio stream (itag 140) to be merged.
            Assert.Equal("https://rr1.googlevideo.com/videoplayback?itag=140", result.VideoLinks[2].Audio.Url[0]);

            byte[] media = Media.Bytes(30000);
            // Only itag 22 is served, so a file equal to these bytes proves p720 picked that
            // stream.
            SiteServer.Add("rr1.googlevideo.com", "/videoplayback?itag=22", media);
            Task task = TaskFactory.CreateTask(youtube, new VideoTaskConfig(Media.NewFolder(), "mp4", Configuration.VideoQuality.p720), null, "https://www.youtube.com/watch?v=aaaaaaaaaaa", new TasksManager(null), null);
            NewRecommendedsEventArgs recommended = null;
            // The handler is attached before Run so the recommendeds event is not missed.
            task.NewRecommendeds += (s, e) => recommended = e;
            Assert.Equal(media, File.ReadAllBytes(Media.Run(task).FileName));
            // 3725 seconds is 1:02:05; lengths and view counts are kept as numbers.
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=bbbbbbbbbbb Dog video 205 987 https://i.ytimg.com/vi/bbbbbbbbbbb/hqdefault.jpg",
                "https://www.youtube.com/watch?v=eeeeeeeeeee Cat song 3725 1234567 https://i.ytimg.com/vi/eeeeeeeeeee/hqdefault.jpg" },
                recommended.Recommendeds.Select(r => r.Link + " " + r.VideoName + " " + r.Length + " " + r.ViewCount + " " + r.ImageUrl));
        }

        [Fact]
        public void PlaylistPageGivesAllVideosThroughContinuation()
        {
            ParseResult result = new OfficalYoutubePlaylistParser(null, youtube).ParseUrl(new ParseConfig("https://www.youtube.com/playlist?list=PLcats", null));
            Assert.Equal("Best cats", result.Title);
            // Both videos are expected, so the continuation page must have been followed and
            // appended.
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=aaaaaaaaaaa", "https://www.youtube.com/watch?v=bbbbbbbbbbb" }, Urls(result));
        }

        [Fact]
        public void ChannelGivesItsVideos()
        {
            YouTubeUserParser parser = new YouTubeUserParser(null);
            Assert.True(parser.IsUrlSupported("https://www.youtube.com/@catlover"));
            ParseResult result = parser.ParseUrl(new ParseConfig("https://www.youtube.com/@catlover", null));
            Assert.Equal("Cat Lover", result.Title);
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=aaaaaaaaaaa", "https://www.youtube.com/watch?v=eeeeeeeeeee" }, Urls(result));
        }

        [Fact]
        public void SearchByNameGivesResultsAndDownloadByNameTakesTheFirst()
        {
            YouTubeSearchResultParser search = new YouTubeSearchResultParser(null, youtube, new YoutubePlaylistParser(null, youtube));
            ParseResult results = search.ParseUrl(new ParseConfig("http://kittens", null));
            Assert.Equal("kittens", results.Title);
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=aaaaaaaaaaa", "https://www.youtube.com/watch?v=bbbbbbbbbbb" }, Urls(results));

            // Download by name takes only the first search result.
            ParseResult first = new DownloadByNameParser(null, youtube).ParseUrl(new ParseConfig("http://kittens", null));
            Assert.Equal(new[] { "Cat video", "https://www.youtube.com/watch?v=aaaaaaaaaaa" }, new[] { first.Title, first.Url });
        }

        [Fact]
        public void ShareLinkResolvesToItsVideo()
        {
            YouTubeShare share = new YouTubeShare(null, youtube);
            // A share link with a time parameter is still accepted.
            Assert.True(share.IsUrlSupported("https://youtu.be/aaaaaaaaaaa?t=5"));
            Assert.Equal("Cat video", share.ParseUrl(new ParseConfig("https://youtu.be/aaaaaaaaaaa?t=5", null)).Title);
        }

        [Fact]
        public void BreakAndVevoPagesGiveTheirYouTubeVideoAndVevoIsMarked()
        {
            // The manager picks the parser by URL, so this also checks that break.com and vevo.com
            // pages are routed to their parsers.
            ParserManager parsers = new ParserManager(null, null, null, null, null, null, null);
            string[] urls = { "https://www.break.com/video/cat-video-2912345", "https://www.vevo.com/watch/cat-band/purr/USUV71400001" };
            VideoParseResult[] results = urls.Select(url => (VideoParseResult)parsers.GetParserForUrl(url).ParseUrl(new ParseConfig(url, null))).ToArray();

            Assert.Equal(new[] { "Cat video", "Cat video" }, results.Select(r => r.Title));
            // Only the Vevo result is marked, though both resolve to the same YouTube video.
            Assert.Equal(new[] { false, true }, results.Select(r => r.IsVevo));
        }

        [Fact]
        public void SubtitleTrackIsSavedAsSrtFile()
        {
            SubtitleParseResult result = (SubtitleParseResult)new SubtitleParser(null).ParseUrl(new ParseConfig("https://youtu.be/aaaaaaaaaaa", null));
            SubtitleTrack track = result.Tracks.Single();
            Assert.Equal("English", track.LangOriginal);

            string video = Path.Combine(Media.NewFolder(), "Cat video.mp4");
            ProgressChangedEventArgs done = null;
            // BackgroundDownload returns before the file is written, so the test waits up to 10
            // seconds for OnComplete.
            ManualResetEvent ended = new ManualResetEvent(false);
            SubtitleTask task = new SubtitleTask(track, result.UrlID, video, track.Url);
            task.OnComplete += (s, e) => { done = e; ended.Set(); };
            task.BackgroundDownload();

            Assert.True(ended.WaitOne(10000));
            Assert.Equal(ProgressState.Complete, done.ProgressState);
            // SRT cues are numbered from 1, times use a comma before milliseconds, lines end in
            // CRLF, and each cue ends with a blank line.
            Assert.Equal("1\r\n00:00:00,500 --> 00:00:02,750\r\nHello 'cat'\r\n\r\n2\r\n00:00:03,000 --> 00:00:04,000\r\nBye\r\n\r\n",
                File.ReadAllText(Path.ChangeExtension(video, "srt")));
        }

        [Fact]
        public void CaptchaPageGivesCaptchaResult()
        {
            Assert.Equal(AuthenticationNeededReason.Captcha, youtube.ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=ccccccccccc", null)).Result);
            // The captcha state is kept on the parser.
            Assert.True(youtube.Captcha);
            // A playlist parser built on that parser also reports Captcha.
            Assert.Equal(AuthenticationNeededReason.Captcha, new YoutubePlaylistParser(null, youtube).ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=ccccccccccc&list=PLcats", null)).Result);
        }

        [Fact]
        public void ConsentPageIsFetchedAgainOnceWithTheConsentCookies()
        {
            // Counts how often this page is requested.
            int fetched = 0;
            SiteServer.Add("www.youtube.com", "/watch?v=ddddddddddd&list=PLdogs", () =>
            {
                fetched++;
                return Encoding.UTF8.GetBytes("<form action=\"https://consent.youtube.com/save\" method=\"POST\"></form>");
            });

            ParseResult result = new YoutubePlaylistParser(null, youtube).ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=ddddddddddd&list=PLdogs", null));

            Assert.Empty(((PlaylistParserResult)result).Videos);
            // Two fetches: the page, then one retry with the consent cookies. The retry still gets
            // a consent form, and no further retry is made.
            Assert.Equal(2, fetched);
            // extraCookies is static, so the consent cookie stays for later tests in the same run.
            Assert.Contains("SOCS=CAI", YouTubeParser.extraCookies);
        }

        [Fact]
        public void WatchPageOfAPlaylistGivesThePlaylistWithTheWatchedVideoFirst()
        {
            SiteServer.Add("www.youtube.com", "/watch?v=bbbbbbbbbbb&list=PLmix", Encoding.UTF8.GetBytes("<script>var ytInitialData = {\"contents\":{\"twoColumnWatchNextResults\":{\"playlist\":{\"playlist\":{"
                + "\"title\":\"Mix\",\"contents\":["
                + "{\"playlistPanelVideoRenderer\":{\"videoId\":\"aaaaaaaaaaa\",\"title\":{\"simpleText\":\"Cat video\"}}},"
                + "{\"playlistPanelVideoRenderer\":{\"videoId\":\"bbbbbbbbbbb\",\"title\":{\"simpleText\":\"Dog video\"}}}]}}}}};</script>"));

            ParseResult result = new YoutubePlaylistParser(null, youtube).ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=bbbbbbbbbbb&list=PLmix", null));

            Assert.Equal("Mix", result.Title);
            // The watched video is put first and the rest keep page order, though the page lists
            // it second.
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=bbbbbbbbbbb", "https://www.youtube.com/watch?v=aaaaaaaaaaa" }, Urls(result));
        }

        [Fact]
        public void OldWatchPageOfAPlaylistGivesTheLengthOfEachVideo()
        {
            ParseResult result = new YoutubePlaylistParser(null, youtube).ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=eeeeeeeeeee&list=PLold", null));

            PlaylistVideo video = Assert.Single(((PlaylistParserResult)result).Videos);
            // Old pages give a length string per video and an empty author.
            Assert.Equal(new[] { "Old cats", "Cat video", "1:35", "" }, new[] { result.Title, video.Title, video.Time, video.Author });
        }
    }
}
