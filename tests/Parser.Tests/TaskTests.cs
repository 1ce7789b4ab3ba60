using System;
using System.IO;
using System.Threading;
using Parser.Parsers;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    public class TaskTests
    {
        private const string Page = "https://www.xvideos.com/video42/funny_cat";

        public TaskTests()
        {
            SiteServer.Route("www.xvideos.com", "cdn.xvideos.com");
        }

        [Fact]
        public void VideoPageDownloadsToFileNamedAfterTitle()
        {
            byte[] media = Media.Bytes(40000);
            SiteServer.Add("cdn.xvideos.com", "/cat.flv", media);
            string dir = Media.NewFolder();

            Task task = TaskFactory.CreateTask(new XVideoParser(null), new VideoTaskConfig(dir, "flv", Configuration.VideoQuality.p720), Page, new TasksManager(), null);
            CompleteEventArgs done = Media.Run(task);

            Assert.Equal(Path.Combine(dir, "Funny cat.flv"), done.FileName);
            Assert.Equal(media, File.ReadAllBytes(done.FileName));
        }
    }
}
