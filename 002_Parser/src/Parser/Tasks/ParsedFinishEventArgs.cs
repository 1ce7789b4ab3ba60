using System;
using Parser.Parsers.Base;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the ParseComplete event
    /// </summary>
    public class ParsedFinishEventArgs : EventArgs
    {
        private int songLength;
        private ParseResult result;
        private string format;

        /// <summary>
        /// Gets the objects containing the the parse task result
        /// </summary>
        public ParseResult Result { get { return result; } }

        /// <summary>
        /// Gets the format available
        /// </summary>
        public string Format { get { return format; } }

        /// <summary>
        /// Gets the song length
        /// </summary>
        public int SongLength { get { return songLength; } }

        /// <summary>
        /// Initializes a new instance of the ParsedFinishEventArgs class
        /// </summary>
        /// <param name="result">The parse result</param>
        /// <param name="length">The length of the song in seconds</param>
        public ParsedFinishEventArgs(ParseResult result, int length, string format)
        {
            // Length is in seconds. PlaylistTask passes 0, because a playlist has no single
            // length.
            this.result = result;
            this.songLength = length;
            this.format = format;
        }
    }
}
