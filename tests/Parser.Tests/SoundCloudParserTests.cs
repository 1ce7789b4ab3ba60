using System.Text;
using System.Linq;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class SoundCloudParserTests
    {
        public SoundCloudParserTests()
        {
            // Covers the page, the script host, the API and the HLS media host; each test gets a
            // fresh instance, so they are routed every time.
            SiteServer.Route("soundcloud.com", "a-v2.sndcdn.com", "api-v2.soundcloud.com", "cf-hls-media.sndcdn.com");
        }

        [Fact]
        public void SearchPageListsTheFoundTracks()
        {
            // Only the q value of the given url matters: the search page is fetched from
            // /search?q=purr, whatever the url's path is.
            SiteServer.Add("soundcloud.com", "/search?q=purr", Encoding.UTF8.GetBytes(
                "<ul><li><h2><a href=\"/catband/purr\">Purr &amp; Meow</a></h2></li><li><h2><a href=\"/kitty/purr-2\">Purr 2</a></h2></li></ul>"));

            PlaylistParserResult result = (PlaylistParserResult)new Soundcloud(null).ParseUrl(new ParseConfig("https://soundcloud.com/anything?q=purr", null));

            // The playlist title is the search query itself.
            Assert.Equal("purr", result.Title);
            // Link text is HTML-decoded ("&amp;" becomes "&") and relative hrefs are made absolute
            // on soundcloud.com.
            Assert.Equal(new[] { "Purr & Meow|https://soundcloud.com/catband/purr", "Purr 2|https://soundcloud.com/kitty/purr-2" },
                result.Videos.Select(v => v.Title + "|" + v.VideoUrl));
        }

        [Fact]
        public void TrackPageGivesMp3StreamsWithTheScriptsClientId()
        {
            VideoParseResult result = (VideoParseResult)new SoundCloudParser(null).ParseUrl(new ParseConfig("https://soundcloud.com/dj-anna/night-drive", null));

            Assert.Equal(new[] { "Night Drive", "DJ Anna", "https://i1.sndcdn.com/night.jpg" }, new[] { result.Title, result.Artist, result.Image });
            Assert.Equal(185, result.Length);
            // There are two transcodings of the track: an HLS list cut into segment urls, then one
            // progressive url.
            Assert.Equal(2, result.VideoLinks.Count);
            // The HLS link holds every segment url in playlist order, so the file can be
            // downloaded piece by piece.
            Assert.Equal(new[] { "https://cf-hls-media.sndcdn.com/media/0/10/night.mp3", "https://cf-hls-media.sndcdn.com/media/10/15/night.mp3" }, result.VideoLinks[0].Url);
            Assert.Equal(new[] { "https://cf-media.sndcdn.com/night.mp3?Policy=p" }, result.VideoLinks[1].Url);
            Assert.All(result.VideoLinks, link => Assert.Equal("mp3", link.FormatInfo.Format));
        }

        [Fact]
        public void SetPageListsItsTracksFetchingThoseGivenById()
        {
            PlaylistParserResult result = (PlaylistParserResult)new SoundCloudSetParser(null, new SoundCloudParser(null))
                .ParseUrl(new ParseConfig("https://soundcloud.com/dj-anna/sets/summer", null));

            Assert.Equal("Summer", result.Title);
            // Entries read title|url|m:ss, for example 185 seconds gives 3:05 and 62 gives 1:02.
            // The second track has only an id in the page, so it has to be fetched before it can
            // be listed.
            Assert.Equal(new[] { "Night Drive|https://soundcloud.com/dj-anna/night-drive|3:05", "Sunrise|https://soundcloud.com/dj-anna/sunrise|1:02" }, Parsed.Entries(result));
        }

        [Fact]
        public void LikesPageListsTheLikedTracksOfEveryApiPage()
        {
            PlaylistParserResult result = (PlaylistParserResult)new SoundCloudPlaylistParser(null, new SoundCloudParser(null))
                .ParseUrl(new ParseConfig("https://soundcloud.com/dj-anna/likes", null));

            // The likes list takes the user's name as its title.
            Assert.Equal("DJ Anna", result.Title);
            // The two tracks come from separate API pages, so the result checks that the next page
            // is followed.
            Assert.Equal(new[] { "Rain|https://soundcloud.com/bob/rain|1:30", "Snow|https://soundcloud.com/eve/snow|1:01" }, Parsed.Entries(result));
        }

        [Fact]
        public void GroupPageListsTheTracksOfItsNoscriptPart()
        {
            PlaylistParserResult result = (PlaylistParserResult)new SoundCloudGroupParser(null).ParseUrl(new ParseConfig("https://soundcloud.com/groups/deep-house", null));

            Assert.Equal("Deep House & Friends", result.Title);
            // Only the noscript markup is read. The group title and the track titles come back
            // HTML-decoded.
            Assert.Equal(new[] { "Rain|https://soundcloud.com/bob/rain|1:30", "Snow & Ice|https://soundcloud.com/eve/snow|1:01" }, Parsed.Entries(result));
        }
    }
}
