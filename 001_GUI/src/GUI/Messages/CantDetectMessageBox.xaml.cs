/*
 * Dialog that tells the user a download link could not be found or the server could not be
 * reached, and records which button closed it. The caller picks the message with SetMode after
 * construction, then reads ExitButton once the window is closed. The No button also opens a help
 * page chosen by the same mode.
 */
using System.Windows;
using System.Windows.Controls;
using Configuration;
using Parser;
using AutoDetect;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for CantDetectMessageBox.xaml
    /// </summary>
    public partial class CanDetectMessageBox : Window
    {
        /// <summary>
        /// Set by SetMode and read again by NoButton_Click, so the shown text and the help page
        /// both follow the same mode.
        /// </summary>
        SheepMessageMode mode;

        public enum SheepMessageMode
        {
            /// <summary>
            /// Says that can't detect a URL, so you should consider a manual download
            /// </summary>
            CantDetectURL,

            /// <summary>
            /// There is a problem in the connection to the server
            /// </summary>
            CantAccessInternet
        }

        public enum ExitButtonTypes
        {
            X,
            Yes,
            No
        }

        /// <summary>
        /// Stays X when the window is closed without pressing Yes or No.
        /// </summary>
        private ExitButtonTypes buttonPressed = ExitButtonTypes.X;
        public ExitButtonTypes ExitButton
        {
            get
            {
                return buttonPressed;
            }
        }

        public CanDetectMessageBox()
        {
            InitializeComponent();

            LanguageManager.Instance.SetLanguage(Resources);
            buttonPressed = ExitButtonTypes.X;
            titleBar.SetTitle(FindResource("Information").ToString());
        }

        public void SetMode(SheepMessageMode mode)
        {
            this.mode = mode;
            // Only the connection case replaces the text; CantDetectURL keeps the wording defined
            // in the XAML.
            if (mode == SheepMessageMode.CantAccessInternet)
            {
                textLabel.Content = FindResource("Cant_Access_Internet").ToString();
                textBlock.Text = FindResource("Cant_Access_Internet_Details").ToString();
            }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            buttonPressed = ExitButtonTypes.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Open the FAQ
            if (mode == SheepMessageMode.CantAccessInternet)
            {
                GuiUtils.SafeStart(@"https://www.vendor.example/ConnectionError.php");
            }
            else
            {
                GuiUtils.SafeStart(@"https://www.vendor.example/How-to-download-by-ctrl-c-advanced.php");
            }

            buttonPressed = ExitButtonTypes.No;
            Close();
        }
    }
}
