/*
 * Static helpers shared by the GUI controls: starting processes and Explorer without letting
 * failures escape, probing whether a folder is writable, shortening folder paths and video titles
 * to fit a length or pixel width, and comparing configured versions. Process launches in these
 * helpers go through SafeStart, so callers get a bool or nothing instead of an exception.
 * ShrinkVideoName relies on MesureString to measure text in the font of the control it is given.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Configuration;

namespace GUI
{
    public class GuiUtils
    {
        /// <summary>
        /// With an existing file, Explorer is started with /select so the folder opens with the
        /// file highlighted; doubled backslashes in the path are collapsed first. An empty, null or
        /// missing path falls back to opening Dir itself.
        /// </summary>
        public static void OpenFolderAndSelectFileIfDownloadCompelte(string FilePath, string Dir)
        {
            if (FilePath != "" && FilePath != null && System.IO.File.Exists(FilePath))
            {
                GuiUtils.SafeStart("explorer", "/select,\"" + FilePath.Replace(@"\\", @"\") + "\"");
            }
            else
            {
                GuiUtils.SafeStart(Dir);
            }
        }

        /// <summary>
        /// Any exception from Process.Start is swallowed and reported as false. With param null the
        /// single-argument overload is used, so app may be a file, folder or link that the shell
        /// opens.
        /// </summary>
        public static bool SafeStart(string app, string param = null)
        {
            try
            {
                if (param != null)
                    System.Diagnostics.Process.Start(app, param);
                else
                    System.Diagnostics.Process.Start(app);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Probes write access by deleting, creating and deleting again a marker file in p. The
        /// first delete clears a leftover marker, and if it throws the folder counts as not
        /// accessible. The create step runs only when no marker remains, and its failure also gives
        /// false; a failure of the final delete is ignored.
        /// </summary>
        public static bool CanAcceessPath(string p)
        {
            bool AbleToAccess = true;
            try
            {
                System.IO.File.Delete(p + "/ytbc.dow");
            }
            catch
            {
                AbleToAccess = false;
            }
            if (!System.IO.File.Exists(p + "/ytbc.dow"))
            {
                try
                {
                    System.IO.File.Create(p + "/ytbc.dow").Close();
                }
                catch
                {
                    AbleToAccess = false;
                }

                try
                {
                    System.IO.File.Delete(p + "/ytbc.dow");
                }
                catch
                {
                }
            }
            return AbleToAccess;
        }

        /// <summary>
        /// Example with maxChars 10: C:\Users\me\Videos (18 chars) becomes C:\..\Videos (12 chars).
        /// That is still too long, so only the last segment Videos is kept, cut to at most 10
        /// characters. Paths with two or fewer segments skip the middle step.
        /// </summary>
        public static string ShrinkFolderName(string dir,int maxChars)
        {
            string Name = dir;
            string[] Parts = dir.Split('\\');
            if (Name.Length > maxChars)
            {
                if (Parts.Length > 2)
                {
                    Name = Parts[0] + "\\..\\" + Parts[Parts.Length - 1];
                }
            }
            if (Name.Length > maxChars)
            {
                Name = Parts[Parts.Length - 1].Substring(0, Math.Min(maxChars, Parts[Parts.Length - 1].Length));
            }
            return Name;
        }

        /// <summary>
        /// Each pass removes one more character from the end of title and appends an ellipsis. It
        /// stops when the measured width fits inside ActualWidth minus a 10 pixel margin, or when
        /// the whole title is gone and only the ellipsis is left. A width of zero or less, as
        /// before layout, returns the title unchanged.
        /// </summary>
        public static string ShrinkVideoName(System.Windows.Controls.Control ContentControl, string title, double ActualWidth)
        {
            string DesiredName = title;
            if (ActualWidth > 0)
            {
                Size MesurdSize = MesureString(ContentControl,DesiredName);
                int RemovedChars = 1;
                while (MesurdSize.Width > ActualWidth - 10 && RemovedChars <= title.Length)
                {
                    DesiredName = title.Substring(0, title.Length - RemovedChars) + "...";
                    MesurdSize = MesureString(ContentControl,DesiredName);
                    RemovedChars++;
                }
            }
            return DesiredName;
        }

        /// <summary>
        /// Width and height come from FormattedText built with the control's font family, style,
        /// weight, stretch and size, so the result matches what that control would render.
        /// </summary>
        private static Size MesureString(System.Windows.Controls.Control Control, string title)
        {
            FormattedText formattedText = new FormattedText(
                                title,
                                System.Globalization.CultureInfo.CurrentUICulture,
                                FlowDirection.LeftToRight,
                                new Typeface(Control.FontFamily, Control.FontStyle, Control.FontWeight, Control.FontStretch),
                                Control.FontSize,
                                System.Windows.Media.Brushes.Black);

            var MesurdSize = new Size(formattedText.Width, formattedText.Height);
            return MesurdSize;
        }

        public static void OpenFile(string ResultFilePath)
        {
            if (System.IO.File.Exists(ResultFilePath))
                GuiUtils.SafeStart(ResultFilePath);
        }

        public static bool NewVersionExist()
        {
            // Compares the configured version with the version held in GlobalConfiguration using
            // Parser.Utils.IsNewerVersion.
            return Parser.Utils.IsNewerVersion(ConfigurationManager.Instance.Version, GlobalConfiguration.Instance.Version);
        }

        public static bool ShouldOpenUpdater()
        {
            // Plain negation of IsNewerVersion applied to the configured version and the updater
            // version.
            return !Parser.Utils.IsNewerVersion(ConfigurationManager.Instance.Version, GlobalConfiguration.Instance.UpdaterVersion);
        }

    }
}
