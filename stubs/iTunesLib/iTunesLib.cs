// Stand-in for the iTunes COM type library (Interop.iTunesLib), which only exists on Windows with iTunes installed.
// It holds what ItunesExporterThread calls, plus Tracks, Location and one shared library so the export can be seen.
using System.Collections;
using System.Collections.Generic;

namespace iTunesLib
{
    public interface IITTrack
    {
        string Name { get; set; }
        string Artist { get; set; }
        string Location { get; }
    }

    public interface IITOperationStatus
    {
        bool InProgress { get; }
        IEnumerable Tracks { get; }
    }

    public class IITLibraryPlaylist
    {
        private readonly List<IITTrack> m_Tracks = new List<IITTrack>();

        public IList<IITTrack> Tracks { get { return m_Tracks; } }

        public IITOperationStatus AddFile(string filePath)
        {
            Track track = new Track(filePath);
            lock (m_Tracks)
            {
                m_Tracks.Add(track);
            }
            return new OperationStatus(new List<IITTrack> { track });
        }

        private class Track : IITTrack
        {
            public Track(string location)
            {
                Location = location;
                Name = System.IO.Path.GetFileNameWithoutExtension(location);
            }

            public string Name { get; set; }
            public string Artist { get; set; }
            public string Location { get; private set; }
        }

        private class OperationStatus : IITOperationStatus
        {
            private readonly List<IITTrack> m_Added;

            public OperationStatus(List<IITTrack> added)
            {
                m_Added = added;
            }

            public bool InProgress { get { return false; } }
            public IEnumerable Tracks { get { return m_Added; } }
        }
    }

    /// <summary>
    /// The iTunes application; every instance sees the same library, as with the one iTunes of a machine.
    /// </summary>
    public class iTunesApp
    {
        private static readonly IITLibraryPlaylist s_Library = new IITLibraryPlaylist();

        public IITLibraryPlaylist LibraryPlaylist { get { return s_Library; } }
    }
}
