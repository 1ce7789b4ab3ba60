using System.Diagnostics;
using System.IO;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// The speed limit, the never-convert option and the online mode are program-wide: their tests run alone, after the tests that run in parallel, so that they change none of them
    /// </summary>
    [CollectionDefinition("Program-wide options", DisableParallelization = true)]
    public class ProgramWideOptionCollection
    {
    }

    /// <summary>
    /// Joining this collection makes these tests run alone, after the parallel ones.
    /// </summary>
    [Collection("Program-wide options")]
    public class ProgramWideOptionTests
    {
        public ProgramWideOptionTests()
        {
            SiteServer.Route("www.xvideos.com", "cdn.xvideos.com");
        }

        [Fact]
        public void SpeedLimitSlowsTheReads()
        {
            // 700000 bytes; the format follows the .flv extension.
            SiteServer.Add("cdn.xvideos.com", "/limited.flv", Media.Bytes(700000));
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                // The option is set inside try, so finally restores it even when Run fails an
                // assertion.
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Slowest;
                Media.Run(TaskTests.CreateTask("/limited.flv", Media.NewFolder()));
            }
            finally
            {
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Disabled;
            }
            // At 256 KB/s, 700000 bytes take about 2.7 s. Requiring only 1.5 s leaves room for
            // timing noise and still fails if the limit is not applied.
            Assert.True(watch.ElapsedMilliseconds > 1500, "700 KB at 256 KB/s took " + watch.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void NeverConvertVideoKeepsTheDownloadedFormat()
        {
            SiteServer.Add("cdn.xvideos.com", "/cat.flv", Media.Bytes(40000));
            string dir = Media.NewFolder();
            try
            {
                // mp4 is asked for, yet the file must keep the downloaded .flv extension.
                Configuration.ConfigurationManager.Instance.NeverConvertVideo = true;
                Task task = TaskFactory.CreateTask(new XVideoParser(null), new VideoTaskConfig(dir, "mp4", Configuration.VideoQuality.p720), null,
                    "https://www.xvideos.com/video42/funny_cat", new TasksManager(null), null);
                Assert.Equal(Path.Combine(dir, "Funny cat.flv"), Media.Run(task).FileName);
            }
            finally
            {
                Configuration.ConfigurationManager.Instance.NeverConvertVideo = false;
            }
        }

        [Fact]
        public void OnlineInstagramPostListsItsPhotoItems()
        {
            // Only the page host is routed. The photo url is compared, not fetched.
            SiteServer.Route("www.instagram.com");
            try
            {
                // In online mode a photo post gives one "url|(*)|title" entry, with ?dl=1 added,
                // instead of a "Photos of" bundle.
                ParserBase.Online = true;
                PlaylistParserResult result = (PlaylistParserResult)new InstagramParser(null).ParseUrl(new ParseConfig("https://www.instagram.com/p/Bphoto", null));
                Assert.Equal("https://scontent.cdninstagram.com/p1.jpg?dl=1|(*)|A box", Assert.Single(result.Videos).VideoUrl);
            }
            finally
            {
                // Online is static, so it is reset for the tests that expect it off.
                ParserBase.Online = false;
            }
        }
    }
}
