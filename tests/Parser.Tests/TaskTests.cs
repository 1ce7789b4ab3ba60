using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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

        /// <summary>
        /// A video task for an xvideos page whose flv link is the given path on cdn.xvideos.com
        /// </summary>
        private static Task CreateTask(string mediaPath, string dir, TasksManager tasksManager = null)
        {
            string page = "/video" + mediaPath.GetHashCode() + "/clip";
            SiteServer.Add("www.xvideos.com", page, Encoding.UTF8.GetBytes(
                "<title>Clip - XVIDEOS.COM</title>flv_url=http%3A%2F%2Fcdn.xvideos.com" + Uri.EscapeDataString(mediaPath) + "&amp;"));
            return TaskFactory.CreateTask(new XVideoParser(null), new VideoTaskConfig(dir, "flv", Configuration.VideoQuality.p720), null,
                "https://www.xvideos.com" + page, tasksManager ?? new TasksManager(null), null);
        }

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
        public void LinkThatAnswers404EndsInError()
        {
            Assert.Equal(TaskErrors.ParseError, RunToError(CreateTask("/gone.flv", Media.NewFolder())));
        }

        [Fact]
        public void FolderThatCannotBeWrittenEndsInAccessDenied()
        {
            SiteServer.Add("cdn.xvideos.com", "/denied.flv", Media.Bytes(1000));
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
            task.ProgressChanged += (s, e) => { if (e.ProgressState == ProgressState.Downloading && e.Percantage > 0) started.Set(); };
            task.OnPause += (s, e) => paused.Set();
            tasksManager.AddTaskToQueue(task);
            Assert.True(started.WaitOne(30000));

            task.Pause(false);
            Assert.True(paused.WaitOne(10000));
            Thread.Sleep(500);
            Assert.True(task.IsPaused);

            CompleteEventArgs done = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            task.Complete += (s, e) => { done = e; completed.Set(); };
            task.Resume();
            Assert.True(completed.WaitOne(30000));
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
            Assert.NotEmpty(Directory.GetFiles(dir));

            task.Delete();
            Assert.True(deleted.WaitOne(30000));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(TaskStatus.Deleted, task.TaskStatus);
        }

        [Fact]
        public void SpeedLimitSlowsTheReads()
        {
            SiteServer.Add("cdn.xvideos.com", "/limited.flv", Media.Bytes(700000));
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Slowest;
                Media.Run(CreateTask("/limited.flv", Media.NewFolder()));
            }
            finally
            {
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Disabled;
            }
            Assert.True(watch.ElapsedMilliseconds > 1500, "700 KB at 256 KB/s took " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
