using System;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the ProgressChanged event
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        private ProgressState progressState;
        private double percantage;
        private string speed;
        private long totalFileSize;

        public ProgressState ProgressState { get { return progressState; } }

        /// <summary>
        /// Gets the percentage done, 0 to 100
        /// </summary>
        public double Percantage { get { return percantage; } }

        /// <summary>
        /// Gets the download speed as text
        /// </summary>
        public string Speed { get { return speed; } }

        /// <summary>
        /// Gets the size of the files being downloaded, in bytes
        /// </summary>
        public long TotalFileSize { get { return totalFileSize; } }

        public ProgressChangedEventArgs(ProgressState progressState, double percantage, string speed, long totalFileSize)
        {
            this.progressState = progressState;
            this.percantage = percantage;
            this.speed = speed;
            this.totalFileSize = totalFileSize;
        }
    }
}
