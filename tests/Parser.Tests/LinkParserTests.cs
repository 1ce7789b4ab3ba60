using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Parsers that read the link itself, not a page: embedded media, Instagram photo sets, FC2 player links, and a history backup
    /// </summary>
    public class LinkParserTests
    {
        [Fact]
        public void EmbeddedLinkGivesItsMediaAndTitle()
        {
            VideoParseResult result = (VideoParseResult)new EmbeddedParser(null).ParseUrl(new ParseConfig("https://scontent.cdninstagram.com/v/cat.webm|(*)|A cat", null));

            Assert.Equal("A cat", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("https://scontent.cdninstagram.com/v/cat.webm", Assert.Single(link.Url));
            Assert.Equal("webm", link.FormatInfo.Format);
        }

        [Fact]
        public void InstagramPhotoBulkGivesOneLinkWithEveryPhotoAndName()
        {
            string url = "Photos of A cat|(@@)|https://scontent.cdninstagram.com/a.jpg|(@*@)|first|(@@)|https://scontent.cdninstagram.com/b.jpg";
            VideoParseResult result = (VideoParseResult)new InstagramPhotoBulk(null).ParseUrl(new ParseConfig(url, null));

            Assert.Equal("Photos of A cat", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal(new[] { "https://scontent.cdninstagram.com/a.jpg", "https://scontent.cdninstagram.com/b.jpg" }, link.Url);
            Assert.Equal(new[] { "first", "" }, link.ImageNames);
            Assert.Equal("jpg", link.FormatInfo.Format);
        }

        [Fact]
        public void FC2LinkIsCutAfterTheMediaId()
        {
            string mid = "0123456789abcdef0123456789abcdef";
            VideoParseResult result = (VideoParseResult)new FC2OnlineParser().ParseUrl(new ParseConfig("http://video.fc2.com/flv2.swf?i=20140101abc&mid=" + mid + "&from=0", null));

            Assert.Equal("FC2 Video", result.Title);
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("http://video.fc2.com/flv2.swf?i=20140101abc&mid=" + mid, Assert.Single(link.Url));
            Assert.Equal("flv", link.FormatInfo.Format);
        }

        [Fact]
        public void HistoryBackupIsRestoredAsAPlaylist()
        {
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "history.backup");
            using (Package package = Package.Open(file, FileMode.Create))
            {
                PackagePart part = package.CreatePart(new Uri("/History.xml", UriKind.Relative), "text/xml");
                byte[] xml = Encoding.UTF8.GetBytes("<History><Name>My videos</Name>"
                    + "<item><Title>Cat jumps</Title><Url>https://vine.co/v/eKqQ7hBxWvZ</Url><Length>6</Length></item>"
                    + "<item><Title>Cat video</Title><Url>https://xhamster.com/movies/1234567/cat_video.html</Url><Length>95</Length></item></History>");
                part.GetStream().Write(xml, 0, xml.Length);
            }

            PlaylistParserResult result = (PlaylistParserResult)new HistoryParser().ParseUrl(new ParseConfig(file, null));

            Assert.Equal("My videos", result.Title);
            Assert.Equal(dir, result.Url);
            Assert.False(result.OnlyInPremium);
            Assert.Equal(2, result.Videos.Count);
            Assert.Equal("Cat jumps", result.Videos[0].Title);
            Assert.Equal("https://vine.co/v/eKqQ7hBxWvZ", result.Videos[0].VideoUrl);
            Assert.Equal("0:06", result.Videos[0].Time);
            Assert.Equal("Cat video", result.Videos[1].Title);
            Assert.Equal("https://xhamster.com/movies/1234567/cat_video.html", result.Videos[1].VideoUrl);
            Assert.Equal("1:35", result.Videos[1].Time);
        }
    }
}
