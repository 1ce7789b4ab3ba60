using System.IO;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void LocalFileIsConverted()
        {
            string file = Path.Combine(Media.NewFolder(), "Song.m4a");
            File.WriteAllBytes(file, Media.Sound("m4a"));
            ConversionParser parser = new ConversionParser();
            // The converter reads the length from the local file before any task runs.
            Assert.Equal(2, ((VideoParseResult)parser.ParseUrl(new ParseConfig("file:" + file, null))).Length);

            string dir = Media.NewFolder();
            Task task = TaskFactory.CreateTask(parser, new AudioTaskConfig(dir, "mp3", Configuration.AudioQuality.Standard), null, "file:" + file, new TasksManager(null), null);
            // The output keeps the source base name, changes the extension to the target format
            // and is written to the task directory.
            Assert.Equal(Path.Combine(dir, "Song.mp3"), Media.Run(task).FileName);
        }
    }
}
