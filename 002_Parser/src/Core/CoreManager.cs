using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// Records the program's errors in a log file in the application data folder; never throws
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
