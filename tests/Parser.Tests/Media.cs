using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Parser.Tasks;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// Test media, folders, and running a task to its end
    /// </summary>
    public static class Media
    {
        /// <summary>
        /// The random generator is seeded with the size, so the same size always gives the same
        /// bytes.
        /// </summary>
        public static byte[] Bytes(int size)
        {
            byte[] b = new byte[size];
            new Random(size).NextBytes(b);
            return b;
        }

        public static string NewFolder()
        {
            // Each call makes a new Guid folder, so tests running in parallel never share files.
            string dir = Path.Combine(Path.GetTempPath(), "parser-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A short sound made by ffmpeg, in the format of the extension
        /// </summary>
        public static byte[] Sound(string extension, int seconds = 2)
        {
            string file = Path.Combine(NewFolder(), "sound." + extension);
            // ffmpeg must be on the PATH and picks the container from the extension. Its exit code
            // is not read; ReadAllBytes throws when no file was written.
            Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-loglevel error -f lavfi -i sine=frequency=440:duration=" + seconds + " \"" + file + "\"") { UseShellExecute = false });
            p.WaitForExit();
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Starts the task through its TasksManager and waits for Complete; fails on Error or after a minute
        /// </summary>
        public static CompleteEventArgs Run(Task task, TasksManager tasksManager = null)
        {
            CompleteEventArgs done = null;
            TaskErrorEventArgs error = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            // Both handlers are attached before queuing, so a task that ends at once is not
            // missed.
            task.Complete += (s, e) => { done = e; ended.Set(); };
            task.Error += (s, e) => { error = e; ended.Set(); };
            (tasksManager ?? new TasksManager(null)).AddTaskToQueue(task);
            // 60000 ms is one minute.
            Assert.True(ended.WaitOne(60000), "the task did not end");
            Assert.True(error == null, "the task failed: " + error?.Error);
            return done;
        }
    }
}
