using System;
using System.Collections.Generic;
using System.Linq;
using Parser.Tasks.Config;
using System.IO;

namespace Parser.Tasks
{
    public class FileUtils
    {
        /// <summary>
        /// Names handed out in this process. File.Exists alone would miss names that are reserved
        /// but whose files are not yet created.
        /// </summary>
        private static List<string> usedFileNames = new List<string>();
        private static object syncRoot = new object();
        /// <summary>
        /// Checks whether or not file nama given is available, and if so occupies it
        /// </summary>
        /// <param name="candidate">File name to be checked</param>
        /// <returns>Is the file name available to use</returns>
        public static bool CheckCandidate(string candidate)
        {
            // The check and the add happen under one lock, so two threads cannot claim the same
            // name.
            lock (syncRoot)
            {
                if (!usedFileNames.Contains(candidate) && !File.Exists(candidate))
                {
                    usedFileNames.Add(candidate);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Retrieves a file name to use, which doesn't exists on the disk
        /// </summary>
        /// <param name="baseName">The name of the file which needs to check for acceptace</param>
        /// <param name="format">The format of the file to be returned</param>
        /// <returns>The first file name available to be used</returns>
        public static string GetAvailableFileName(string baseName, string format)
        {
            string fileName;
            const int maxTries = 1000;
            // Tries "clip.mp4", then "clip (1).mp4" up to "clip (999).mp4" for baseName "clip" and
            // format "mp4".
            for (int i = 0; i < maxTries; i++)
            {
                if (i == 0)
                    fileName = baseName + "." + format;
                else
                    fileName = baseName + " (" + i.ToString() + ")." + format;

                if (CheckCandidate(fileName))
                    return fileName;
            }
            // An empty string means all 1000 candidates were taken; callers must check for it.
            return "";
        }
    }
}
