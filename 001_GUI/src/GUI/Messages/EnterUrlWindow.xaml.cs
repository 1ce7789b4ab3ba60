/*
 * Asks for a link and exposes it through Url once the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for EnterUrlWindow.xaml
    /// </summary>
    public partial class EnterUrlWindow : Window
    {
        /// <summary>
        /// Stays empty unless the Download button closed the window, so callers can tell a cancel
        /// from an entry.
        /// </summary>
        string url = "";
        public string Url
        {
            get { return url; }
        }

        public EnterUrlWindow()
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);
            title_bar.SetTitle(FindResource("Download").ToString());
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            url = textBox.Text;
            Close();
        }
    }
}
