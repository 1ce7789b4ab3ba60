using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GUI
{
    /// <summary>
    /// Helpers for windows and files
    /// </summary>
    public static class WinUtils
    {
        /// <summary>
        /// Gives the content of a window a soft shadow
        /// </summary>
        public static void DropShadowEffectAdd(Window w)
        {
            UIElement content = w.Content as UIElement;
            if (content != null)
                content.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 10, ShadowDepth = 0, Opacity = 0.5 };
        }

        /// <summary>
        /// Puts one file into a new zip file
        /// </summary>
        public static void CompressFile(string sourcePath, string zipPath)
        {
            File.Delete(zipPath);
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                zip.CreateEntryFromFile(sourcePath, Path.GetFileName(sourcePath));
        }

        /// <summary>
        /// Opens a window, not yet shown, in the middle of the screen
        /// </summary>
        public static void CenterWindow(Window w)
        {
            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
