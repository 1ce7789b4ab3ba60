using System;
using System.IO;
using System.Linq;
using System.IO.Packaging;
using System.Text;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Parsers that read the link itself, not a page: embedded media, Instagram photo sets, FC2 player links, and a history backup of a download by name
    /// </summary>
    public class LinkParserTests
    {
        [Fact]
        public void EmbeddedLinkGivesItsMediaAndTitle()
        {
            // After "|(*)|" comes the title. The format is taken from the extension of the url
            // part.
            VideoParseResult result = (VideoParseResult)new EmbeddedParser(null).ParseUrl(new ParseConfig("https://scontent.cdninstagram.com/v/cat.webm|(*)|A cat", null));

            Assert.Equal("A cat", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("https://scontent.cdninstagram.com/v/cat.webm", Assert.Single(link.Url));
            Assert.Equal("webm", link.FormatInfo.Format);
            // A link without the "|(*)|" part still parses, and its format comes from its
            // extension.
            VideoParseResult image = (VideoParseResult)new EmbeddedParser(null).ParseUrl(new ParseConfig("https://pbs.twimg.com/media/cat.jpg", null));
            Assert.Equal("jpg", Assert.Single(image.VideoLinks).FormatInfo.Format);
        }

        [Fact]
        public void InstagramPhotoBulkGivesOneLinkWithEveryPhotoAndName()
        {
            // The title comes first, "|(@@)|" goes before each photo, and "|(@*@)|" separates a
            // photo url from its name. Here a.jpg is named "first" and b.jpg has no name.
            string url = "Photos of A cat|(@@)|https://scontent.cdninstagram.com/a.jpg|(@*@)|first|(@@)|https://scontent.cdninstagram.com/b.jpg";
            VideoParseResult result = (VideoParseResult)new InstagramPhotoBulk(null).ParseUrl(new ParseConfig(url, null));

            Assert.Equal("Photos of A cat", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal(new[] { "https://scontent.cdninstagram.com/a.jpg", "https://scontent.cdninstagram.com/b.jpg" }, link.Url);
            // A photo without a name gets "", so ImageNames stays index for index with Url.
            Assert.Equal(new[] { "first", "" }, link.ImageNames);
            Assert.Equal("jpg", link.FormatInfo.Format);
        }

        [Fact]
        public void FC2LinkIsCutAfterTheMediaId()
        {
            string mid = "0123456789abcdef0123456789abcdef";
            // Everything after the 32-character mid is dropped: "&from=0" is not in the link.
            VideoParseResult result = (VideoParseResult)new FC2OnlineParser().ParseUrl(new ParseConfig("http://video.fc2.com/flv2.swf?i=20140101abc&mid=" + mid + "&from=0", null));

            Assert.Equal("FC2 Video", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("http://video.fc2.com/flv2.swf?i=20140101abc&mid=" + mid, Assert.Single(link.Url));
            Assert.Equal("flv", link.FormatInfo.Format);
        }

        [Fact]
        public void DownloadByNameIsKeptInHistoryAndItsBackupRestoresTheFoundVideoEveryTime()
        {
            // The search and watch pages come from Data, and googlevideo serves the media added
            // below.
            SiteServer.Route("www.youtube.com", "rr1.googlevideo.com");
            string watch = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "www.youtube.com", "watch@v=aaaaaaaaaaa"));
            SiteServer.Add("www.youtube.com", "/results?search_query=skating%20dog", Encoding.UTF8.GetBytes(
                "<script>var ytInitialData = {\"contents\":[{\"videoRenderer\":{\"videoId\":\"sssssssssss\",\"title\":{\"runs\":[{\"text\":\"Skating dog\"}]}}}]};</script>"));
            // The watch page is reused with another title, so that the found video has its own
            // name in the shared history.
            SiteServer.Add("www.youtube.com", "/watch?v=sssssssssss", Encoding.UTF8.GetBytes(watch.Replace("Cat video", "Skating dog")));
            // The media is keyed with its query, so only the itag=22 request gets these bytes.
            SiteServer.Add("rr1.googlevideo.com", "/videoplayback?itag=22", Media.Bytes(30000));
            ParserManager parsers = new ParserManager(null, null, null, null, null, null, null);
            // The task is given a search text, not a url. It downloads the first result and writes
            // it to history.
            Media.Run(TaskFactory.CreateTask(parsers.GetYoutubeSearchParser(), new VideoTaskConfig(Media.NewFolder(), "mp4", Configuration.VideoQuality.p720), parsers, "skating dog", new TasksManager(null), null));
            // History is one instance for the whole run, so the entry is picked by name and not by
            // position.
            History.HistoryItem item = History.History.Instance.GetAllHistory().First(i => i.SongName == "Skating dog");
            Assert.Equal("https://www.youtube.com/watch?v=sssssssssss", item.Url);

            // the backup as EnterEmailWindow writes it
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "history.backup");
            // Package writes the zip container. The backup is the single History.xml part.
            using (Package package = Package.Open(file, FileMode.Create))
            {
                PackagePart part = package.CreatePart(new Uri("/History.xml", UriKind.Relative), "text/xml");
                byte[] xml = Encoding.UTF8.GetBytes("<Backup><Name>My videos</Name><Items><item><Url>" + item.Url + "</Url><Title>" + item.SongName
                    + "</Title><Length>" + item.Length + "</Length></item></Items></Backup>");
                part.GetStream().Write(xml, 0, xml.Length);
            }

            // The backup is restored twice. The second parse of the same file must give the same
            // list, so reading it must leave the file as it was.
            for (int restore = 0; restore < 2; restore++)
            {
                PlaylistParserResult result = (PlaylistParserResult)new HistoryParser().ParseUrl(new ParseConfig(file, null));
                // The playlist url is the folder that holds the backup, not the backup file.
                Assert.Equal(new[] { "My videos", dir }, new[] { result.Title, result.Url });
                PlaylistVideo video = Assert.Single(result.Videos);
                // Time is shown as m:ss, so a Length of 95 seconds reads 1:35.
                Assert.Equal(new[] { "Skating dog", "https://www.youtube.com/watch?v=sssssssssss", "1:35" }, new[] { video.Title, video.VideoUrl, video.Time });
            }
        }
    }
}
