using System.IO;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    public class DefaultParserTests
    {
        public DefaultParserTests()
        {
            SiteServer.Route("www.pets-news.com", "cdn.pets-news.com");
        }

        [Fact]
        public void PageMediaLinksDownloadThroughEmbeddedParser()
        {
            PlaylistParserResult result = (PlaylistParserResult)new DefaultParser(null, null).ParseUrl(new ParseConfig("https://www.pets-news.com/news/cat.html", null));

            Assert.Equal("Cat & Dog", result.Title);
            // Each media link is url|(*)|title; a second media on the same page gets " 2" appended
            // to the title.
            Assert.Equal(new[] { "https://www.pets-news.com/media/cat.mp4|(*)|Cat & Dog", "https://cdn.pets-news.com/cat/index.m3u8|(*)|Cat & Dog 2" },
                result.Videos.ConvertAll(v => v.VideoUrl));

            byte[] media = Media.Bytes(30000);
            // Served only after parsing, so the parse itself does not depend on the file existing.
            SiteServer.Add("www.pets-news.com", "/media/cat.mp4", media);
            // The marked VideoUrl is passed to EmbeddedParser unchanged, and the downloaded bytes
            // must match what was served.
            Task task = TaskFactory.CreateTask(new EmbeddedParser(null), new VideoTaskConfig(Media.NewFolder(), "mp4", Configuration.VideoQuality.p720), null, result.Videos[0].VideoUrl, new TasksManager(null), null);
            Assert.Equal(media, File.ReadAllBytes(Media.Run(task).FileName));
        }
    }
}
