/*
 * Collects an email address and sends a backup of the selected history items to a server. A valid
 * address disables the window and starts a worker thread. That thread writes the items as XML to a
 * fixed file under the roaming application data folder, compresses it, uploads the archive and
 * deletes both files; TryInvoke then hands the result to UploadFinished on the UI thread. An
 * invalid address turns the text box red with a warning for 1.5 seconds, after which Back restores
 * the typed text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Configuration;
using History;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Media;



namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for EnterEmailWindow.xaml
    /// </summary>
    public partial class EnterEmailWindow : Window
    {
        /// <summary>
        /// The list the caller passed in; only items with IsSelected set are written to the backup.
        /// </summary>
        List<GuiHistoryItem> historyItems;

        public EnterEmailWindow(List<GuiHistoryItem> list)
        {
            historyItems = list;
            LanguageManager.Instance.SetLanguage(Resources);
            InitializeComponent();
            titleBar.SetTitle(FindResource("Enter_your_mail").ToString());
        }

        private string currentEmail = "";
        private string originalText;
        private string tempPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\YouTubeTalmeZo\backup.xml";
        private string tempZipPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\YouTubeTalmeZo\backup.zip";

        private bool IsValidEmail(string email)
        {
            var lastIndex = email.LastIndexOf("@");
            var lastDot = email.LastIndexOf(".");
            return ((lastIndex > 0 && lastDot > lastIndex + 1 && email.Length > lastDot + 1 && email.Length > 8));
        }

        private void EnableWindow(bool enable)
        {
            IsEnabled = enable;
            if (enable)
            {
                loading.Visibility = Visibility.Hidden;
            }
            else
            {
                loading.Visibility = Visibility.Visible;
                // Hiding the error while busy keeps the message from an earlier failed attempt off
                // screen during a retry.
                InternetError.Visibility = Visibility.Hidden;
            }
        }


        public delegate void UploadFinishedDelegate(bool ret);
        private void UploadFinished(bool ret)
        {
            EnableWindow(true);
            if (ret)
            {
                textBox.Visibility = Visibility.Hidden;
                sendButton.Visibility = Visibility.Hidden;
                closeButton.Visibility = Visibility.Visible;
                // The resource text is formatted with the address that was sent.
                label.Content = string.Format(FindResource("back_up_sent_to").ToString(), currentEmail);
                v_image.Visibility = Visibility.Visible;
            }
            else
            {
                InternetError.Visibility = Visibility.Visible;
            }
        }

        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                if (synchronize)
                {
                    // Invoke waits for the UI thread and returns the delegate's result;
                    // BeginInvoke queues the call and returns the pending operation at once.
                    return Dispatcher.Invoke(method, args);
                }
                return Dispatcher.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                // The use closed the window so we just return null 
                return null;
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidEmail(textBox.Text))
            {
                currentEmail = textBox.Text;
                EnableWindow(false);
                Thread thread = new Thread(new ThreadStart(Compress));
                thread.Start();
            }
            else
            {
                textBox.Background = new SolidColorBrush(Color.FromRgb(255, 60, 60));
                textBox.Foreground = Brushes.White;
                string invalidText = FindResource("Invalid_Email").ToString();
                // Keeps the typed text only when the box does not already show the warning, so a
                // second click during the red phase cannot make Back restore the warning itself.
                if (textBox.Text != invalidText)
                    originalText = textBox.Text;
                textBox.Text = invalidText;
                // The timer disables itself on its first tick, so the warning is undone once, 1500
                // ms later.
                System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
                tmr.Interval = 1500;
                tmr.Tick += t_Tick;
                tmr.Enabled = true;
            }
        }

        private void t_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Forms.Timer).Enabled = false;
            Back();
        }

        private bool Upload()
        {
            try
            {
                WebClient w = new WebClient();
                w.Headers.Add("Content-Type", "binary/octet-stream");
                // The address is URL-encoded into the query string, the configuration's Core value
                // goes in as the user parameter, and the zip file is uploaded with POST.
                byte[] bytes = w.UploadFile("https://backup.vendor.example/Backup.php?email=" + HttpUtility.UrlEncode(currentEmail) + "&user=" + ConfigurationManager.Instance.Core.ToString(), "POST", tempZipPath);
                string status = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

                // Only the exact reply text yes counts as success; any other reply, or a
                // WebException, gives false.
                return (status == "yes");
            }
            catch (WebException)
            {
                return false;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Back()
        {
            textBox.Text = originalText;
            textBox.Background = Brushes.White;
            textBox.Foreground = Brushes.Black;
        }

        private void Compress()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            System.Xml.XmlElement root = doc.CreateElement("Backup");
            doc.AppendChild(root);
            System.Xml.XmlElement user = doc.CreateElement("Name");
            user.InnerText = "Dummy";
            root.AppendChild(user);
            System.Xml.XmlElement nodes = doc.CreateElement("Items");
            root.AppendChild(nodes);
            // Each selected item becomes an item element that holds its Url, its artist-and-song
            // title and its length.
            foreach (GuiHistoryItem item in historyItems)
            {
                if (item.IsSelected)
                {
                    System.Xml.XmlElement node = doc.CreateElement("item");
                    System.Xml.XmlElement cUrl = doc.CreateElement("Url");
                    cUrl.InnerText = item.Url;
                    node.AppendChild(cUrl);
                    System.Xml.XmlElement cTitle = doc.CreateElement("Title");
                    cTitle.InnerText = item.GetFullTitle();
                    node.AppendChild(cTitle);
                    System.Xml.XmlElement cLength = doc.CreateElement("Length");
                    cLength.InnerText = item.Length.ToString();
                    node.AppendChild(cLength);
                    nodes.AppendChild(node);
                }
            }

            bool ret = false;
            try
            {
                doc.Save(tempPath);

                WinUtils.CompressFile(tempPath, tempZipPath);

                ret = Upload();
            }
            catch (Exception)
            {
            }

            //clean the temporary file
            if (File.Exists(tempZipPath))
                File.Delete(tempZipPath);

            if (File.Exists(tempPath))
                File.Delete(tempPath);

            // Compress runs on the worker thread, so the result is queued to the UI thread without
            // waiting for it.
            TryInvoke(new UploadFinishedDelegate(UploadFinished), false, ret);
        }
    }
}
