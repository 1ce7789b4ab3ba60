/*
 * Lets the user pick a subtitle language for a video and download it in the background. Setting
 * OriginalURL parses the subtitle source and fills LangList with tracks, or with one text
 * placeholder if none are found. Selecting a real track enables the download button, which starts
 * a SubtitleTask. The task's completion is marshalled back to the UI thread to update the status
 * label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Parser.Tasks;

namespace GUI.Messages
{
    /// <summary> Interaction logic for SubtitleDownloader.xaml </summary>   
    public partial class SubtitleDownloader : Window
    {     
        private string mUrl;
        private Parser.Parsers.SubtitleParseResult ParsingResult;
        private string fileName;
        private string subtitleUrl;

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public string OriginalURL
        {
            get
            {
                return mUrl;
            }
            set
            {
                mUrl = value;
                Parser.Parsers.SubtitleParser parser = new Parser.Parsers.SubtitleParser(null);
                string link = "";
                // Only an empty subtitle URL falls back to the original URL.
                if (subtitleUrl != "")
                {
                    link = subtitleUrl;
                }
                else
                {
                    link = mUrl;
                }

                ParsingResult = parser.ParseUrl(new Parser.Parsers.Base.ParseConfig(link, null)) as Parser.Parsers.SubtitleParseResult;

                // The placeholder is a plain string, so LangList_SelectionChanged never enables
                // downloading for it.
                if(ParsingResult != null && ParsingResult.Tracks.Count > 0 )
                { 
                    LangList.ItemsSource = ParsingResult.Tracks;

                    LangList.DisplayMemberPath = "LangOriginal";
                }
                else
                {
                    LangList.Items.Add(this.FindResource("No_subtitle").ToString());
                }

            }
        }

        public SubtitleDownloader(string originalURL, string SubtitleUrl, string fileName)
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);
            gtitleBar.SetTitle(this.FindResource("Download_subtitle").ToString());
            subtitleUrl = SubtitleUrl;

            // Order matters: OriginalURL's setter reads subtitleUrl, which is assigned just above.
            this.OriginalURL = originalURL;
            this.FileName = fileName;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // In the limited edition, closes this window and shows the upgrade prompt instead of
            // downloading.
            if (Configuration.GlobalConfiguration.Instance.Limited)
            {
                Close();
                ((MainWindow)MainWindow.win).UpgradeToPremium(Messages.Subtitles);
                return;
            }
            label1.Visibility = System.Windows.Visibility.Visible;
            label1.Content = this.FindResource("Download_Started").ToString();

            // The task gets the selected track, the parse result's UrlID, the file name and the
            // track's own URL. The button is only enabled while a SubtitleTrack is selected.
            SubtitleTask task = new SubtitleTask((LangList.SelectionBoxItem as Parser.Parsers.SubtitleTrack), ParsingResult.UrlID, fileName, (LangList.SelectionBoxItem as Parser.Parsers.SubtitleTrack).Url);
            task.OnComplete += new ProgressChangedEventHandler(downloadTask_OnComplete);
            task.BackgroundDownload();
        }

        private void downloadTask_OnComplete(object sender, ProgressChangedEventArgs e)
        {
            
            // OnComplete may arrive on a worker thread; the handler re-posts itself to the
            // dispatcher asynchronously and updates the label on the second pass.
            if (!Dispatcher.CheckAccess())
            {
                ProgressChangedEventHandler del = new ProgressChangedEventHandler(downloadTask_OnComplete);
                TryInvoke(del, false, new object[] { sender, e });
                return;
            }
            if (e.ProgressState == ProgressState.Success)
                label1.Content = this.FindResource("Download_complete").ToString();
            else
                label1.Content = this.FindResource("subtitle_download_error").ToString();    
        }

        private void LangList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables downloading only when the newly selected item is a real SubtitleTrack.
            DownloadButton.IsEnabled = (e.AddedItems.Count > 0 && e.AddedItems[0] is Parser.Parsers.SubtitleTrack);
        }

        /// <summary>
        /// When the application is shut down, an exception will occure.
        /// This is just a utility method to avoid such exception
        /// </summary>
        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                // Invoke blocks and returns the delegate's result, while BeginInvoke returns a
                // DispatcherOperation at once. Null comes back when the dispatcher refuses the
                // call with InvalidOperationException.
                if (synchronize)
                    return Dispatcher.Invoke(method, args);
                else
                    return Dispatcher.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                // The dispatcher is not running anymore, ignore
            }
            return null;
        }
    }
}
