using System;
using System.IO;
using System.IO.Packaging;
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
        /// Puts one file into a new zip file, as the part of a package: the form in which Restore (HistoryParser) reads a backup
        /// </summary>
        public static void CompressFile(string sourcePath, string zipPath)
        {
            using (Package zip = Package.Open(zipPath, FileMode.Create))
            {
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(sourcePath), UriKind.Relative));
                PackagePart part = zip.CreatePart(partUri, "application/octet-stream", CompressionOption.Normal);
                using (FileStream source = File.OpenRead(sourcePath))
                using (Stream target = part.GetStream())
                    source.CopyTo(target);
            }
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
