using System.IO;
using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// The files the program keeps for the GUI: settings, credentials and history
    /// </summary>
    public class StoreTests
    {
        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            string file = Path.Combine(Media.NewFolder(), "Settings.xml");
            ConfigurationManager settings = new ConfigurationManager(file);
            // Several kinds of setting are written and read back: a number, a folder and two
            // enums.
            settings.QueueSize = 5;
            settings.ChoosenFolder = "/music";
            settings.SpeedLimit = SpeedLimit.Average;
            settings.ClipboardAutoDetect = AutoDetectMode.DownloadImmediately;
            settings.Save();

            ConfigurationManager loaded = new ConfigurationManager(file);
            Assert.Equal(5, loaded.QueueSize);
            Assert.Equal("/music", loaded.ChoosenFolder);
            // After a save and a load, the speed limit set as Average is expected to read back as
            // Medium.
            Assert.Equal(SpeedLimit.Medium, loaded.SpeedLimit);
            Assert.Equal(AutoDetectMode.DownloadImmediately, loaded.ClipboardAutoDetect);
            // Each quality's display name is found by indexing with its enum value.
            Assert.Equal("720p", loaded.AllVideoQualities()[(int)Configuration.VideoQuality.p720]);
        }

        [Fact]
        public void CredentialsAreStoredAndRemoved()
        {
            string file = Path.Combine(Media.NewFolder(), "Credentials.xml");
            CredentialManager credentials = new CredentialManager(file);
            credentials.AddCredentioal("ann", "secret", "Facebook");
            credentials.AddCredentioal("bob", "pass", "VK");
            // Removing by source drops only that entry. A source that has no entry then reads as
            // an empty key.
            credentials.RemoveCredential("VK");

            CredentialManager loaded = new CredentialManager(file);
            Assert.Equal("ann", loaded.GetCredentioal("Facebook").Key);
            Assert.Equal("secret", loaded.GetCredentioal("Facebook").Value);
            Assert.Equal("", loaded.GetCredentioal("VK").Key);
            // The password must never be written to the file as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(file));
        }

        [Fact]
        public void DamagedCredentialsFileGivesNoCredentials()
        {
            string file = Path.Combine(Media.NewFolder(), "Credentials.xml");
            // The file is cut off mid-attribute, so it is not valid XML.
            File.WriteAllText(file, "<Credentials><Credential Source=\"VK\" Us");

            // A file that cannot be read gives an empty store instead of an exception, and the
            // next add writes over it.
            CredentialManager credentials = new CredentialManager(file);
            Assert.Equal("", credentials.GetCredentioal("VK").Key);
            credentials.AddCredentioal("bob", "pass", "VK");
            Assert.Equal("pass", new CredentialManager(file).GetCredentioal("VK").Value);
        }

        [Fact]
        public void HistoryKeepsNewestDownloadOfEachPage()
        {
            string file = Path.Combine(Media.NewFolder(), "History.xml");
            History.History history = new History.History(file);
            history.AddToHistory(Completed("https://a.example/1", "Old title"));
            history.AddToHistory(Completed("https://b.example/2", "Other"));
            // A second download of the same url replaces the first entry instead of adding one, so
            // its newer title is kept.
            history.AddToHistory(Completed("https://a.example/1", "Song"));
            history.RemoveFromHistory("https://b.example/2");

            // The history is read from a new instance, so the entries must come from the file and
            // not from memory.
            var items = new History.History(file).GetAllHistory();
            Assert.Single(items);
            Assert.Equal("https://a.example/1", items[0].Url);
            Assert.Equal("Song", items[0].SongName);
            Assert.Equal("Singer", items[0].Artist);
        }

        /// <summary>
        /// Builds a finished task without any download; its ParseResult is set by hand so that
        /// history has a title and an artist to store.
        /// </summary>
        private static Task Completed(string url, string title)
        {
            Task task = TaskFactory.CreateTask(new XVideoParser(null), new AudioTaskConfig(Media.NewFolder(), "mp3", AudioQuality.Standard), null, url, new TasksManager(null), null);
            task.ParseResult = new VideoParseResult(null, null, null, "XVideos", title, 60, "", "Singer", AuthenticationNeededReason.None, url, null, "");
            return task;
        }
    }
}
