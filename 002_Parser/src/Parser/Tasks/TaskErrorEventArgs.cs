using System;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the Error event
    /// </summary>
    public class TaskErrorEventArgs : EventArgs
    {
        private TaskErrors error;
        private int errorCount;
        private int generalCount;

        /// <summary>
        /// Gets the error the task ended with
        /// </summary>
        public TaskErrors Error { get { return error; } }

        /// <summary>
        /// Gets how many videos of a playlist failed
        /// </summary>
        public int ErrorCount { get { return errorCount; } }

        /// <summary>
        /// Gets how many videos the playlist has
        /// </summary>
        public int GenralCount { get { return generalCount; } }

        public TaskErrorEventArgs(TaskErrors error, int errorCount = 1, int generalCount = 1)
        {
            this.error = error;
            this.errorCount = errorCount;
            this.generalCount = generalCount;
        }
    }
}
