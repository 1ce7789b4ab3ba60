using System;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the PauseDisableEnable event
    /// </summary>
    public class PauseDisableEnableEventArgs : EventArgs
    {
        private bool enable;

        /// <summary>
        /// Gets whether or not the pause button should be enabled
        /// </summary>
        public bool Enable { get { return enable; } }

        /// <summary>
        /// Initializes a new instance of the PauseDisableEnableEventArgs
        /// </summary>
        /// <param name="enable">Whether or not the pause button should be enabled</param>
        public PauseDisableEnableEventArgs(bool enable)
        {
            // PlaylistTask passes false when every unfinished, unpaused inner task is converting.
            this.enable = enable;
        }
    }
}
