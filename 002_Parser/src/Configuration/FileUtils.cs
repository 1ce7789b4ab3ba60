using System;
using System.IO;

namespace Configuration
{
    internal class FileUtils
    {
        /// <summary>
        /// Retrieves a file name to use, which doesn't exists on the disk
        /// </summary>
        public static string GetAvailableFileName(string baseName, string format)
        {
            return Parser.Tasks.FileUtils.GetAvailableFileName(baseName, format);
        }

        /// <summary>
        /// The path of one of the program's own files in the user's application data folder
        /// </summary>
        internal static string GetDataFilePath(string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "YouTubeByClick");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }
    }
}
