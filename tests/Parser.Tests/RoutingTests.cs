using System;
using Parser.Parsers;
using Parser.Parsers.PornHub;
using Xunit;
using YouTubeParser = Parser.Parsers.YouTubeParser.YouTubeParser;

namespace Parser.Tests
{
    /// <summary>
    /// ParserManager routes each site's urls to that site's parser, in the order it registers them
    /// </summary>
    public class RoutingTests
    {
        private static readonly ParserManager Parsers = new ParserManager(null, null, null, null, null, null, null);

        [Theory]
        [InlineData("https://www.youtube.com/watch?v=aaaaaaaaaaa", typeof(YouTubeParser))]
        [InlineData("https://www.youtube.com/playlist?list=PLcats", typeof(OfficalYoutubePlaylistParser))]
        [InlineData("https://youtu.be/aaaaaaaaaaa", typeof(YouTubeShare))]
        [InlineData("https://www.youtube.com/@catlover", typeof(YouTubeUserParser))]
        [InlineData("https://www.youtube.com/results?search_query=kittens", typeof(Parser.Parsers.YouTubeSearch.YouTubeSearchResultParser))]
        [InlineData("https://www.dailymotion.com/video/x8abc12", typeof(DailyMotionParser))]
        [InlineData("https://vimeo.com/123456789", typeof(VimeoParser))]
        [InlineData("https://www.facebook.com/video.php?v=1234567890", typeof(FacebookParser))]
        [InlineData("https://www.facebook.com/catpage", typeof(FacebookPagesParser))]
        [InlineData("https://www.nicovideo.jp/watch/sm10", typeof(NiconicoParser))]
        [InlineData("https://www.flickr.com/photos/cats/5243000001", typeof(FlickrParser))]
        [InlineData("https://www.instagram.com/p/BcatBOX/", typeof(InstagramParser))]
        [InlineData("https://www.instagram.com/catlover/", typeof(InstagramUserParser))]
        [InlineData("https://twitter.com/cats/status/1234567890123456789", typeof(TwitterParser))]
        [InlineData("https://vine.co/v/eKqQ7hBxWvZ", typeof(VineParser))]
        [InlineData("https://cats.tumblr.com/post/123456/cat", typeof(TumblrParser))]
        [InlineData("https://www.izlesene.com/video/kedi/1234567", typeof(IzleseneParser))]
        [InlineData("https://www.xvideos.com/video42/funny_cat", typeof(XVideoParser))]
        [InlineData("https://xhamster.com/movies/1234567/cat_video.html", typeof(XHmasterParser))]
        [InlineData("https://www.pornhub.com/view_video.php?viewkey=ph123", typeof(PornHubParser))]
        [InlineData("https://www.youporn.com/watch/123/cat/", typeof(YouPornParser))]
        [InlineData("https://soundcloud.com/catband/purr", typeof(SoundCloudParser))]
        [InlineData("https://soundcloud.com/catband/sets/purrs", typeof(SoundCloudSetParser))]
        [InlineData("https://soundcloud.com/search?q=purr", typeof(Soundcloud))]
        [InlineData("https://www.mixcloud.com/catdj/purr-mix/", typeof(MixcloudParser))]
        [InlineData("https://v.youku.com/v_show/id_XMTIzNDU2.html", typeof(YouKuParser))]
        [InlineData("https://rutube.ru/video/0123456789abcdef0123456789abcdef/", typeof(RutubeParser))]
        [InlineData("https://ok.ru/video/123456789", typeof(OKParser))]
        [InlineData("https://vk.com/video-1_456239017", typeof(VKParser))]
        [InlineData("https://www.bilibili.com/video/BV1xx411c7mD", typeof(BilibiliParser))]
        [InlineData("https://www.tiktok.com/@cat/video/7000000000000000000", typeof(TiktokParser))]
        [InlineData("https://www.pets-news.com/a-cat-story", typeof(DefaultParser))]
        public void EachSiteUrlGoesToItsParser(string url, Type parser)
        {
            Assert.Equal(parser, Parsers.GetParserForUrl(url).GetType());
        }

        [Fact]
        public void VideoInAPlaylistGoesToTheVideoParserUnlessOnlyPlaylistsAreAsked()
        {
            string url = "https://www.youtube.com/watch?v=aaaaaaaaaaa&list=PLcats";
            Assert.IsType<YouTubeParser>(Parsers.GetParserForUrl(url));
            Assert.IsType<YoutubePlaylistParser>(Parsers.GetParserForUrl(url, null, true));
        }

        [Theory]
        [InlineData("ttps://vimeo.com/1", "https://vimeo.com/1")]
        [InlineData("tp://vimeo.com/1", "http://vimeo.com/1")]
        [InlineData("ps://vimeo.com/1", "https://vimeo.com/1")]
        [InlineData("look at https://vimeo.com/1 now", "https://vimeo.com/1")]
        [InlineData("vimeo.com/1", "http://vimeo.com/1")]
        public void FixUrlMendsBrokenPrefixes(string url, string fixedUrl)
        {
            Assert.Equal(fixedUrl, ParserManager.FixUrl(url));
        }
    }
}
