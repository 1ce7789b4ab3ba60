/*
 * Imports a task's result file into the iTunes library on a background thread. It adds the file
 * through the iTunes COM object and polls until the add operation finishes. For an audio task, it
 * then sets each imported track's name and artist from the task's parse result. Exceptions are
 * caught inside the thread and nothing is reported back to the caller.
 */
using iTunesLib;
using System.Threading;
using Parser.Tasks;

namespace Parser
{
    public class ItunesExporterThread
    {
        private Task task;
        public ItunesExporterThread(Task task)
        {
            this.task = task;
        }

        public void StartExportingAsync()
        {
            // A plain thread is started and the method returns at once, so the caller has no
            // handle to wait on or join.
            Thread thread = new Thread(ExportToItunes);
            thread.Start();
        }

        public void ExportToItunes()
        {
            try
            {
                iTunesApp iTunesApplication = new iTunesApp();
                IITOperationStatus status = iTunesApplication.LibraryPlaylist.AddFile(task.ResultFilePath);
                // status.Tracks is only read after InProgress turns false, checked every 100 ms.
                while (status.InProgress)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
                if (task is AudioTask)
                {
                    AudioTask audioTask = task as AudioTask;
                    foreach (IITTrack track in status.Tracks)
                    {
                        track.Name = audioTask.VidParseResult.GetSongName();
                        track.Artist = audioTask.VidParseResult.Artist;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
