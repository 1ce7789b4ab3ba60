using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class MixcloudParserTests
    {
        public MixcloudParserTests()
        {
            // Only the app and API hosts are routed. The show urls on www are compared, not
            // fetched.
            SiteServer.Route("app.mixcloud.com", "api.mixcloud.com");
        }

        [Fact]
        public void ShowGivesTheDecipheredStreamOfTheGraphqlLookup()
        {
            // The GraphQL lookup gives the stream enciphered. The test expects the plain url.
            VideoParseResult result = (VideoParseResult)new MixcloudParser(null).ParseUrl(new ParseConfig("https://www.mixcloud.com/dj-anna/sunday-session/", null));

            Assert.Equal(new[] { "Sunday Session", "DJ Anna", "https://www.mixcloud.com/dj-anna/sunday-session/" }, new[] { result.Title, result.Artist, result.Url });
            // 3600 seconds is the one hour that the playlist below shows as 1:00:00.
            Assert.Equal(3600, result.Length);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("https://stream12.mixcloud.com/secure/c/m4a/64/sunday-session.m4a?sig=abc", link.Url[0]);
            Assert.Equal("m4a", link.FormatInfo.Format);
        }

        [Fact]
        public void PlaylistListsItsShows()
        {
            PlaylistParserResult result = (PlaylistParserResult)new MixcloudPlaylistParser(null).ParseUrl(new ParseConfig("https://www.mixcloud.com/dj-anna/playlists/chill/", null));

            Assert.Equal("Chill", result.Title);
            // Time uses h:mm:ss once a show is an hour or longer.
            Assert.Equal(new[] { "Sunday Session|https://www.mixcloud.com/dj-anna/sunday-session/|1:00:00" }, Parsed.Entries(result));
        }

        [Fact]
        public void UserFavoritesListTheShowsOfEveryApiPage()
        {
            // The favorites span more than one API page. The shows of every page are listed in
            // order.
            PlaylistParserResult result = (PlaylistParserResult)new MixcloudUserParser(null).ParseUrl(new ParseConfig("https://www.mixcloud.com/dj-anna/favorites/", null));

            // The list is titled with the user's name.
            Assert.Equal("DJ Anna", result.Title);
            // 1:01:01 is 3661 seconds, and 30:00 is 1800 seconds, shown without hours.
            Assert.Equal(new[] { "Deep Hour|https://www.mixcloud.com/bob/deep-hour/|1:01:01", "Late Night|https://www.mixcloud.com/eve/late-night/|30:00" }, Parsed.Entries(result));
        }
    }
}
