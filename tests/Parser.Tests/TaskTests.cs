using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using iTunesLib;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using Xunit;

namespace Parser.Tests
{
    public class TaskTests
    {
        private const string Page = "https://www.xvideos.com/video42/funny_cat";

        /// <summary>
        /// This instance is shared by all tests. Parser lookup by url needs no services, so every
        /// argument is null.
        /// </summary>
        private static readonly ParserManager Parsers = new ParserManager(null, null, null, null, null, null, null);

        public TaskTests()
        {
            // Covers every host these tests fetch from. Pages and media are added per test.
            SiteServer.Route("www.xvideos.com", "cdn.xvideos.com", "www.youtube.com", "rr1.googlevideo.com", "vimeo.com", "www.tudou.com", "v2.tudou.com", "f.tudou.com");
        }

        /// <summary>
        /// A task for a page url, made as the program makes it: the parser from ParserManager, the task from TaskFactory
        /// </summary>
        private static Task CreateTask(string url, TaskConfig config, TasksManager tasksManager)
        {
            return TaskFactory.CreateTask(Parsers.GetParserForUrl(url), config, Parsers, url, tasksManager, null);
        }

        /// <summary>
        /// The YouTube test video as MP3: only its m4a stream (itag 140) is served, so another pick fails the task
        /// </summary>
        private static Task DownloadMp3(string dir)
        {
            SiteServer.Add("rr1.googlevideo.com", "/videoplayback?itag=140", Media.Sound("m4a"));
            Task task = CreateTask("https://www.youtube.com/watch?v=aaaaaaaaaaa", new AudioTaskConfig(dir, "mp3", Configuration.AudioQuality.Standard), new TasksManager(Parsers));
            Media.Run(task);
            return task;
        }

        /// <summary>
        /// A video task for an xvideos page whose flv link is the given path on cdn.xvideos.com
        /// </summary>
        internal static Task CreateTask(string mediaPath, string dir, TasksManager tasksManager = null)
        {
            // The page path is built from the media path's hash, so each media path gets its own
            // page. The hash can be negative, as in "/video-123/clip", which is still a valid
            // path.
            string page = "/video" + mediaPath.GetHashCode() + "/clip";
            // The flv link is percent-encoded in the page, as the parser reads it, and ends at
            // "&amp;".
            SiteServer.Add("www.xvideos.com", page, Encoding.UTF8.GetBytes(
                "<title>Clip - XVIDEOS.COM</title>flv_url=http%3A%2F%2Fcdn.xvideos.com" + Uri.EscapeDataString(mediaPath) + "&amp;"));
            return TaskFactory.CreateTask(new XVideoParser(null), new VideoTaskConfig(dir, "flv", Configuration.VideoQuality.p720), null,
                "https://www.xvideos.com" + page, tasksManager ?? new TasksManager(null), null);
        }

        /// <summary>
        /// Runs the task in its own manager and returns the error it ends with. Complete also ends
        /// the wait, so a task that succeeds fails at once on NotNull and does not sit out the 30
        /// second limit.
        /// </summary>
        private static TaskErrors RunToError(Task task)
        {
            TaskErrorEventArgs error = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            task.Error += (s, e) => { error = e; ended.Set(); };
            task.Complete += (s, e) => ended.Set();
            new TasksManager(null).AddTaskToQueue(task);
            Assert.True(ended.WaitOne(30000), "the task did not end");
            Assert.NotNull(error);
            return error.Error;
        }

        [Fact]
        public void VideoPageDownloadsToFileNamedAfterTitle()
        {
            byte[] media = Media.Bytes(40000);
            SiteServer.Add("cdn.xvideos.com", "/cat.flv", media);
            string dir = Media.NewFolder();

            Task task = TaskFactory.CreateTask(new XVideoParser(null), new VideoTaskConfig(dir, "flv", Configuration.VideoQuality.p720), null, Page, new TasksManager(null), null);
            CompleteEventArgs done = Media.Run(task);

            Assert.Equal(Path.Combine(dir, "Funny cat.flv"), done.FileName);
            Assert.Equal(media, File.ReadAllBytes(done.FileName));
        }

        [Fact]
        public void SegmentsOfAPlaylistAreDownloadedIntoOneFile()
        {
            byte[] first = Media.Bytes(20000), second = Media.Bytes(30000);
            SiteServer.Add("cdn.xvideos.com", "/hls/first.ts", first);
            SiteServer.Add("cdn.xvideos.com", "/hls/second.ts", second);
            SiteServer.Add("cdn.xvideos.com", "/hls/clip.m3u8", Encoding.UTF8.GetBytes(
                "#EXTM3U\n#EXTINF:2,\nhttps://cdn.xvideos.com/hls/first.ts\n#EXTINF:2,\nhttps://cdn.xvideos.com/hls/second.ts\n#EXT-X-ENDLIST\n"));

            CompleteEventArgs done = Media.Run(CreateTask("/hls/clip.m3u8", Media.NewFolder()));

            Assert.Equal(first.Concat(second), File.ReadAllBytes(done.FileName));
        }

        [Fact]
        public void LinkThatAnswers404EndsInError()
        {
            // Neither path is added to SiteServer. Both a direct file and a playlist link must
            // fail at parsing and not later.
            Assert.Equal(TaskErrors.ParseError, RunToError(CreateTask("/gone.flv", Media.NewFolder())));
            Assert.Equal(TaskErrors.ParseError, RunToError(CreateTask("/gone.m3u8", Media.NewFolder())));
        }

        /// <summary>
        /// A Tudou program whose 480p parts are the given media
        /// </summary>
        private static Task CreateTudouTask(string code, string dir, params byte[][] parts)
        {
            // For code "abc" and two parts the segment keys are abc0 and abc1, 1000 seconds each.
            // Each key has its own v2 lookup, /f?id=abc0&hd=4, which points to
            // f.tudou.com/abc0.flv.
            string segs = string.Join(",", parts.Select((p, i) => "{'k':'" + code + i + "','seconds':1000}"));
            // itemSegs is JSON held inside a string, keyed by quality; key 4 matches the hd=4
            // lookups below.
            SiteServer.Add("www.tudou.com", "/tvp/getItemInfo.action?ic=" + code, Encoding.UTF8.GetBytes("{'kw':'Cat parts','itemSegs':\"{'4':[" + segs + "]}\"}"));
            for (int i = 0; i < parts.Length; i++)
            {
                SiteServer.Add("v2.tudou.com", "/f?id=" + code + i + "&hd=4", Encoding.UTF8.GetBytes("<f>http://f.tudou.com/" + code + i + ".flv</f>"));
                SiteServer.Add("f.tudou.com", "/" + code + i + ".flv", parts[i]);
            }
            return TaskFactory.CreateTask(new TudouParser(null), new VideoTaskConfig(dir, "flv", Configuration.VideoQuality.p480), null,
                "http://www.tudou.com/programs/view/" + code + "/", new TasksManager(null), null);
        }

        [Fact]
        public void VideoInPartsIsJoinedIntoOneFile()
        {
            string dir = Media.NewFolder();
            byte[] part = Media.Sound("flv", 1);
            CompleteEventArgs done = Media.Run(CreateTudouTask("threeparts1", dir, part, part, part));

            // Only the joined file may remain; the part files must be gone after the join.
            Assert.Equal(new[] { Path.Combine(dir, "Cat parts.flv") }, Directory.GetFiles(dir));
            // The joined file must start with the FLV signature.
            Assert.Equal("FLV", Encoding.ASCII.GetString(File.ReadAllBytes(done.FileName), 0, 3));
        }

        [Fact]
        public void PartsThatFfmpegCannotJoinEndInConversionErrorAndAreKept()
        {
            string dir = Media.NewFolder();
            byte[] notMedia = Encoding.UTF8.GetBytes("not a video");

            Assert.Equal(TaskErrors.ConversionError, RunToError(CreateTudouTask("notmedia111", dir, notMedia, notMedia)));
            // When the join fails, both downloaded parts are left in the folder and no joined file
            // is made.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void PrivateVideoAsksForALoginInsteadOfFailing()
        {
            Task task = CreateTask("https://vimeo.com/654321987", new VideoTaskConfig(Media.NewFolder(), "mp4", Configuration.VideoQuality.p720), new TasksManager(Parsers));
            AuthenticationNeededEventArgs asked = null;
            TaskErrorEventArgs error = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            task.AuthenticationNeeded += (s, e) => { asked = e; ended.Set(); };
            task.Error += (s, e) => { error = e; ended.Set(); };
            new TasksManager(Parsers).AddTaskToQueue(task);

            Assert.True(ended.WaitOne(30000));
            Assert.Null(error);
            Assert.Equal("Vimeo", asked.Source);
            Assert.IsType<AuthenticationManager.VimeoAuthenticator>(asked.Authenticator);
        }

        [Fact]
        public void FolderThatCannotBeWrittenEndsInAccessDenied()
        {
            SiteServer.Add("cdn.xvideos.com", "/denied.flv", Media.Bytes(1000));
            // The target folder lies under an ordinary file, so it can never be created.
            string notAFolder = Path.Combine(Media.NewFolder(), "file");
            File.WriteAllText(notAFolder, "");

            Assert.Equal(TaskErrors.AccessDenied, RunToError(CreateTask("/denied.flv", Path.Combine(notAFolder, "sub"))));
        }

        [Fact]
        public void PausedDownloadResumesWhereItStopped()
        {
            byte[] media = Media.Bytes(300000);
            SiteServer.Add("cdn.xvideos.com", "/slow.flv", media, 60);
            TasksManager tasksManager = new TasksManager(null);
            Task task = CreateTask("/slow.flv", Media.NewFolder(), tasksManager);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent paused = new ManualResetEvent(false);
            // The pause is held off until some bytes have arrived, so it stops a download that is
            // under way.
            task.ProgressChanged += (s, e) => { if (e.ProgressState == ProgressState.Downloading && e.Percantage > 0) started.Set(); };
            task.OnPause += (s, e) => paused.Set();
            tasksManager.AddTaskToQueue(task);
            Assert.True(started.WaitOne(30000));

            task.Pause(false);
            Assert.True(paused.WaitOne(10000));
            // IsPaused is checked a short while after OnPause, not at once.
            Thread.Sleep(500);
            Assert.True(task.IsPaused);

            CompleteEventArgs done = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            task.Complete += (s, e) => { done = e; completed.Set(); };
            task.Resume();
            Assert.True(completed.WaitOne(30000));
            // The whole file must match the source, so the resumed part has no gap and no repeat.
            Assert.Equal(media, File.ReadAllBytes(done.FileName));
        }

        [Fact]
        public void DeletedDownloadRemovesItsPartialFile()
        {
            SiteServer.Add("cdn.xvideos.com", "/deleted.flv", Media.Bytes(300000), 60);
            string dir = Media.NewFolder();
            TasksManager tasksManager = new TasksManager(null);
            Task task = CreateTask("/deleted.flv", dir, tasksManager);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent deleted = new ManualResetEvent(false);
            task.ProgressChanged += (s, e) => { if (e.Percantage > 0) started.Set(); };
            task.OnDelete += (s, e) => deleted.Set();
            tasksManager.AddTaskToQueue(task);
            Assert.True(started.WaitOne(30000));
            // A partial file must exist first, or the empty-folder check below would prove
            // nothing.
            Assert.NotEmpty(Directory.GetFiles(dir));

            task.Delete();
            Assert.True(deleted.WaitOne(30000));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(TaskStatus.Deleted, task.TaskStatus);
        }

        [Fact]
        public void Mp3DownloadTakesTheBestAudioAndConvertsIt()
        {
            string dir = Media.NewFolder();
            Task task = DownloadMp3(dir);

            Assert.Equal(Path.Combine(dir, "Cat video.mp3"), task.ResultFilePath);
            byte[] head = File.ReadAllBytes(task.ResultFilePath).Take(3).ToArray();
            // An MP3 file starts either with an ID3 tag or with an MPEG frame sync: 0xFF, then a
            // byte whose top three bits are set.
            Assert.True(Encoding.ASCII.GetString(head) == "ID3" || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0), "not an mp3 file");
        }

        [Fact]
        public void AudioTaskWithNoLinksFindsNoLink()
        {
            AudioTask task = (AudioTask)TaskFactory.CreateTask(new XVideoParser(null), new AudioTaskConfig(Media.NewFolder(), "mp3", Configuration.AudioQuality.Standard), null, Page, new TasksManager(null), null);
            task.SetParseResult(new VideoParseResult(null, new System.Collections.Generic.List<VideoLink>(), null, "XVideos", "Clip", 60, "", "", AuthenticationManager.AuthenticationNeededReason.None, Page, null, ""));

            // A list with no links gives null, not an exception.
            Assert.Null(task.FindBestVideoLinkAccordingToConfiguration());
        }

        [Fact]
        public void VideoAndAudioThatFfmpegCannotMuxEndInConversionErrorAndAreKept()
        {
            // The audio stream is real sound but the video stream is text, so the download works
            // and only the mux fails.
            SiteServer.Add("rr1.googlevideo.com", "/videoplayback?itag=140", Media.Sound("m4a"));
            SiteServer.Add("rr1.googlevideo.com", "/videoplayback?itag=137", Encoding.UTF8.GetBytes("not a video"));
            string dir = Media.NewFolder();
            Task task = CreateTask("https://www.youtube.com/watch?v=aaaaaaaaaaa", new VideoTaskConfig(dir, "mp4", Configuration.VideoQuality.p1080), new TasksManager(Parsers));

            Assert.Equal(TaskErrors.ConversionError, RunToError(task));
            // Both the downloaded video and the audio are kept when the mux fails.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void FinishedAudioTaskIsExportedToItunes()
        {
            Task task = DownloadMp3(Media.NewFolder());
            ItunesExporter.Instance.ExportToiTunes(task);

            IITTrack track = null;
            // The track can show up in iTunes before its tags do, so it is polled every 100 ms
            // until it has an artist, for at most about 10 seconds.
            for (int i = 0; i < 100 && (track == null || track.Artist == null); i++)
            {
                Thread.Sleep(100);
                track = new iTunesApp().LibraryPlaylist.Tracks.FirstOrDefault(t => t.Location == task.ResultFilePath);
            }
            Assert.Equal("Cat video", track.Name);
            Assert.Equal("Cat Lover", track.Artist);
        }

        [Fact]
        public void SavedTaskListResumesHalfDoneDownload()
        {
            byte[] media = Media.Bytes(300000);
            SiteServer.Add("cdn.xvideos.com", "/saved.flv", media, 60);
            string tasksFile = Path.Combine(Media.NewFolder(), "Tasks.xml");
            TasksManager before = new TasksManager(Parsers, tasksFile);
            Task task = CreateTask("/saved.flv", Media.NewFolder(), before);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent paused = new ManualResetEvent(false);
            // Pausing only after more than 10% means the saved progress can be told apart from a
            // fresh start.
            task.ProgressChanged += (s, e) => { if (e.Percantage > 10) started.Set(); };
            task.OnPause += (s, e) => paused.Set();
            before.AddTaskToQueue(task);
            Assert.True(started.WaitOne(30000));
            task.Pause(false);
            Assert.True(paused.WaitOne(10000));
            Thread.Sleep(500);
            before.SaveAllTasks(true);

            // A new manager on the same file must rebuild the task with the progress it had.
            TasksManager after = new TasksManager(Parsers, tasksFile);
            Task loaded = Assert.Single(after.LoadTasks());
            Assert.True(loaded.Percentage > 10);
            CompleteEventArgs done = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            loaded.Complete += (s, e) => { done = e; completed.Set(); };
            loaded.Resume();
            Assert.True(completed.WaitOne(30000));
            Assert.Equal(media, File.ReadAllBytes(done.FileName));
        }

        [Fact]
        public void PlaylistTaskDownloadsItsVideosAndReportsTheirProgress()
        {
            // The saved watch page of the YouTube test video is reused for both videos. Its stream
            // is moved to its own path, served slowly at the 60 argument.
            string watch = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "www.youtube.com", "watch@v=aaaaaaaaaaa"))
                .Replace("videoplayback?itag=22", "pets?itag=22");
            SiteServer.Add("www.youtube.com", "/watch?v=ppppppppppp", Encoding.UTF8.GetBytes(watch));
            // The second video differs only in its title, so the two get different file names.
            SiteServer.Add("www.youtube.com", "/watch?v=qqqqqqqqqqq", Encoding.UTF8.GetBytes(watch.Replace("Cat video", "Dog video")));
            SiteServer.Add("www.youtube.com", "/playlist?list=PLpets", Encoding.UTF8.GetBytes("<script>var ytInitialData = {\"contents\":{\"list\":["
                + "{\"playlistVideoRenderer\":{\"videoId\":\"ppppppppppp\",\"title\":{\"simpleText\":\"Cat video\"}}},"
                + "{\"playlistVideoRenderer\":{\"videoId\":\"qqqqqqqqqqq\",\"title\":{\"simpleText\":\"Dog video\"}}}]}};</script>"));
            SiteServer.Add("rr1.googlevideo.com", "/pets?itag=22", Media.Bytes(300000), 60);
            string dir = Media.NewFolder();
            TasksManager tasksManager = new TasksManager(Parsers);
            PlaylistTask playlist = (PlaylistTask)CreateTask("https://www.youtube.com/playlist?list=PLpets", new VideoTaskConfig(dir, "mp4", Configuration.VideoQuality.p720), tasksManager);
            CountdownEvent videosEnded = new CountdownEvent(2);
            // The handler chooses every video in the list. Complete is hooked on the inner tasks
            // only after AddVideo has created them.
            playlist.PlaylistChooseNeeded += (s, e) =>
            {
                foreach (PlaylistVideo video in e.PlaylistDetails.Videos)
                    playlist.AddVideo(video.VideoUrl, "", playlist.Url);
                foreach (Task video in playlist.InnerTasks)
                    video.Complete += (v, c) => videosEnded.Signal();
            };
            double progress = 0;
            int completes = 0;
            playlist.ProgressChanged += (s, e) => progress = Math.Max(progress, e.Percantage);
            // The count is taken with Interlocked because Complete may come from another thread;
            // the playlist must complete exactly once.
            playlist.Complete += (s, e) => Interlocked.Increment(ref completes);

            CompleteEventArgs done = Media.Run(playlist, tasksManager);
            Assert.True(videosEnded.Wait(10000));
            Assert.Equal(1, completes);
            Assert.Equal(2, done.CompleteCount);
            Assert.Equal(2, done.GenralCount);
            Assert.True(progress > 0);
            // The names are sorted because the order in which the files are written is not fixed.
            Assert.Equal(new[] { "Cat video.mp4", "Dog video.mp4" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }
    }
}
