using System.Linq;
using System.Text;
using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Instagram pages and API answers come from SiteServer: the files under Data, plus what a test
    /// adds.
    /// </summary>
    public class InstagramParserTests
    {
        public InstagramParserTests()
        {
            // Both hosts go to the local server. A request to a host that is not routed would go
            // out to the network.
            SiteServer.Route("www.instagram.com", "i.instagram.com");
        }

        [Fact]
        public void ProfileListsThePostsForTheInstagramParser()
        {
            PlaylistParserResult result = (PlaylistParserResult)new InstagramUserParser(null, false).ParseUrl(new ParseConfig("https://www.instagram.com/natgeo", null));

            Assert.Equal("National Geographic", result.Title);
            Assert.Equal(new[] { "https://www.instagram.com/p/CaT1/", "https://www.instagram.com/p/CaT2/" }, result.Videos.Select(v => v.VideoUrl));
            // A post without a caption is titled by its code: /p/CaT2/ gives "CaT2".
            Assert.Equal(new[] { "Lions at dawn", "CaT2" }, result.Videos.Select(v => v.Title));
        }

        [Fact]
        public void StoryListsItsVideosAndBundlesItsPhotos()
        {
            PlaylistParserResult result = (PlaylistParserResult)new InstagramStoryParser(null, false).ParseUrl(new ParseConfig("https://www.instagram.com/stories/natgeo", null));

            // The story's photos come first as one "Photos of …|(@@)|url" entry. Each video
            // follows as "url|(*)|title", with its title numbered.
            Assert.Equal(new[] { "Photos of Stories of natgeo|(@@)|https://scontent.cdninstagram.com/s2.jpg", "https://scontent.cdninstagram.com/s1.mp4|(*)|Stories of natgeo (1)" },
                result.Videos.Select(v => v.VideoUrl));
        }

        [Fact]
        public void AudioPageGivesTheSoundOfItsReels()
        {
            // A key without a query matches the request whatever its query is, because SiteServer
            // looks up path plus query first and then the path alone.
            SiteServer.Add("www.instagram.com", "/api/v1/clips/music/", Encoding.UTF8.GetBytes("{\"metadata\":{\"music_info\":null,\"original_sound_info\":{\"progressive_download_url\":" +
                "\"https://scontent.cdninstagram.com/a.mp4\",\"original_audio_title\":\"Original audio\",\"duration_in_ms\":15000,\"ig_artist\":{\"username\":\"natgeo\"}}}}"));

            VideoParseResult result = (VideoParseResult)new InstagramAudioParser(null).ParseUrl(new ParseConfig("https://www.instagram.com/reels/audio/4821", null));

            Assert.Equal("natgeo - Original audio", result.Title);
            // duration_in_ms 15000 gives a Length of 15 seconds.
            Assert.Equal(15, result.Length);
            Assert.Equal("https://scontent.cdninstagram.com/a.mp4", Assert.Single(result.VideoLinks).Url[0]);
            // The .mp4 url is reported as m4a because only its sound is taken.
            Assert.Equal("m4a", result.VideoLinks[0].FormatInfo.Format);
        }

        [Theory]
        [InlineData("https://www.instagram.com/hidden", AuthenticationNeededReason.Private)]
        [InlineData("https://www.instagram.com/stories/nobody", AuthenticationNeededReason.LoginNeeded)]
        public void PrivateProfileAndStoriesWithoutLoginAskForLogin(string url, AuthenticationNeededReason reason)
        {
            // Stories urls need the story parser; every other url goes to the user parser.
            ParserBase parser = url.Contains("/stories/") ? (ParserBase)new InstagramStoryParser(null, false) : new InstagramUserParser(null, false);

            Assert.Equal(reason, parser.ParseUrl(new ParseConfig(url, null)).Result);
        }
    }
}
