using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// Why a login was asked for
    /// </summary>
    public enum UseCase
    {
        AddToDownloadQueue,
        WatchToDownload,
        Convert
    }

    /// <summary>
    /// How a download was started
    /// </summary>
    public enum Mechanism
    {
        playlistSearchButton,
        clipboard
    }

    /// <summary>
    /// Records the program's errors and the user's actions in a log file in the application data folder; never throws
    /// </summary>
    public class CoreManager
    {
        #region Singleton
        private static CoreManager _instance;
        private static object syncRoot = new object();

        private CoreManager()
        {
        }

        public static CoreManager Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new CoreManager();
                    return _instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// Records an error with the code that tells where it happened
        /// </summary>
        public void AddError(string message, int code)
        {
            Write("Error " + code + ": " + message);
        }

        /// <summary>
        /// Records something the user did
        /// </summary>
        public void AddAction(string action)
        {
            Write("Action: " + action);
        }

        /// <summary>
        /// Records something the user did in the audio editor
        /// </summary>
        public void AddEditorAction(string action)
        {
            Write("Editor: " + action);
        }

        /// <summary>
        /// Records the end of a login dialog: for which site, why it was asked, and whether it was canceled or the login stored
        /// </summary>
        public void AddAuth(string source, UseCase useCase, bool canceled, bool autoStore = false)
        {
            Write("Auth: " + source + " " + useCase + (canceled ? " canceled" : "") + (autoStore ? " stored" : ""));
        }

        /// <summary>
        /// Records a premium offer the user saw: where, and how it was closed
        /// </summary>
        public void AddPremium(string location, bool closedByButton, bool premiumPressed, bool otherPressed)
        {
            Write("Premium: " + location + (closedByButton ? " closed" : "") + (premiumPressed ? " premium" : "") + (otherPressed ? " other" : ""));
        }

        private void Write(string line)
        {
            try
            {
                lock (syncRoot)
                {
                    File.AppendAllText(Configuration.FileUtils.GetDataFilePath("Log.txt"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
