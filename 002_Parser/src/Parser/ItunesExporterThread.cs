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
            Thread asd = new Thread(ExportToItunes);
            asd.Start();
        }

        public void ExportToItunes()
        {
            try
            {
                iTunesApp iTunesApplication = new iTunesApp();
                IITOperationStatus iTrack = iTunesApplication.LibraryPlaylist.AddFile(task.ResultFilePath);
                while (iTrack.InProgress)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
                if (task is AudioTask)
                {
                    AudioTask url = task as AudioTask;
                    foreach (IITTrack track in iTrack.Tracks)
                    {
                        track.Name = url.VidParseResult.GetSongName();
                        track.Artist = url.VidParseResult.Artist;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
