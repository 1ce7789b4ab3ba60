using System;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the PlaylistChooseNeeded event
    /// </summary>
    public class PlaylistChooseNeededEventArgs : EventArgs
    {
        private Parsers.PlaylistParserResult playlistDetails;

        /// <summary>
        /// Gets the playlist details
        /// </summary>
        public Parsers.PlaylistParserResult PlaylistDetails { get { return playlistDetails; } }

        /// <summary>
        /// Initializes a new instance of the PlaylistChooseNeededEventArgs class
        /// </summary>
        /// <param name="playlistDetails">The playlist details</param>
        public PlaylistChooseNeededEventArgs(Parsers.PlaylistParserResult playlistDetails)
        {
            // PlaylistTask raises this before ParseFinished, and only when the playlist has at
            // least one video.
            this.playlistDetails = playlistDetails;
        }
    }
}
