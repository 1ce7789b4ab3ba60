using System;
using Parser.Parsers;
using Xunit;
using YouTubeParser = Parser.Parsers.YouTubeParser.YouTubeParser;

namespace Parser.Tests
{
    /// <summary>
    /// ParserManager routes each site's urls to that site's parser, in the order it registers them
    /// </summary>
    public class RoutingTests
    {
        /// <summary>
        /// One manager serves every case. Routing is chosen by url alone here, so every dependency
        /// is null.
        /// </summary>
        private static readonly ParserManager Parsers = new ParserManager(null, null, null, null, null, null, null);

        [Theory]
        [InlineData("https://www.youtube.com/playlist?list=PLcats", typeof(OfficalYoutubePlaylistParser))]
        [InlineData("https://www.youtube.com/@catlover", typeof(YouTubeUserParser))]
        [InlineData("https://www.youtube.com/results?search_query=kittens", typeof(Parser.Parsers.YouTubeSearch.YouTubeSearchResultParser))]
        [InlineData("https://www.facebook.com/catpage", typeof(FacebookPagesParser))]
        [InlineData("https://www.instagram.com/p/BcatBOX/", typeof(InstagramParser))]
        [InlineData("https://www.instagram.com/catlover/", typeof(InstagramUserParser))]
        [InlineData("https://soundcloud.com/catband/sets/purrs", typeof(SoundCloudSetParser))]
        [InlineData("https://soundcloud.com/search?q=purr", typeof(Soundcloud))]
        public void EachSiteUrlGoesToItsParser(string url, Type parser)
        {
            Assert.Equal(parser, Parsers.GetParserForUrl(url).GetType());
        }

        [Fact]
        public void VideoInAPlaylistGoesToTheVideoParserUnlessOnlyPlaylistsAreAsked()
        {
            string url = "https://www.youtube.com/watch?v=aaaaaaaaaaa&list=PLcats";
            Assert.IsType<YouTubeParser>(Parsers.GetParserForUrl(url));
            // The third argument asks for playlists only, so the same watch url then goes to the
            // playlist parser.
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
