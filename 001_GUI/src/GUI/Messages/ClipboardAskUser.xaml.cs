/*
 * Asks the user what to do with a supported link found on the clipboard: download the single item
 * as audio or video, download its playlist, or stop being asked. The constructor takes the site
 * name from whichever parser is present, sets the logo and message, and shows only the buttons
 * those parsers allow. Each button stores a ChooseFormat and the matching parser, then closes the
 * window. The caller then reads Download, Parser, Remmber and CtrlCExtream, which turns the choice
 * into an AutoDetectMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Parser.Parsers.Base;
using Configuration;

namespace GUI.Messages
{
    public partial class ClipboardAskUser : Window
    {
        private string url;
        private bool remmber = false;
        private ParserBase mParser;
        private ParserBase parserSingle;
        private ParserBase parserPlaylist;

        public ParserBase Parser
        {
            get
            {
                return this.mParser;
            }
        }

        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        /// <summary>
        /// Maps the outcome to an auto-detect mode. Canceled gives Dismiss. With both parsers,
        /// PlayList gives Playlist and any other choice gives Single. With only one parser, every
        /// non-canceled choice gives Off; for example, only a single parser with Video chosen
        /// yields Off.
        /// </summary>
        public AutoDetectMode CtrlCExtream
        {
            get
            {
                if (this.Download == ChooseFormat.Canceled) return AutoDetectMode.Dismiss;
                if (this.parserSingle != null && this.parserPlaylist != null) 
                {
                    if (this.Download == ChooseFormat.PlayList) return AutoDetectMode.Playlist;
                    else return AutoDetectMode.Single;
                }

                return AutoDetectMode.Off;
            }
        }



        /// <summary>
        /// Starts as Canceled, so closing other than through a download button reports Canceled and
        /// leaves Parser null.
        /// </summary>
        private ChooseFormat mChooseFormat = ChooseFormat.Canceled;

        public ClipboardAskUser(ParserBase parserSingle, ParserBase parserPlaylist, string url)
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);

            this.parserSingle = parserSingle;
            this.parserPlaylist = parserPlaylist;
            this.url = url;
            string site;

            // At least one parser must be non-null; with both null, the GetSource call on
            // parserPlaylist throws.
            if (parserSingle != null)
            {
                site = parserSingle.GetSource();
            }
            else
            {
                site = parserPlaylist.GetSource();
                // The Instagram label change applies only when there is no single parser.
                if (site == "Instagram")
                    dlPlaylist.Content = this.FindResource("Download_photos_videos").ToString();
            }

            // A site name with no matching case keeps the logo set in the XAML; the last case
            // reuses the main window's icon.
            if (site == "YouTube")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Clipboard/Logos/youtube.png", UriKind.Relative));
            }
            else if (site == "Vimeo")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Clipboard/Logos/vimeo.png", UriKind.Relative));
            }
            else if (site == "DailyMotion")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Clipboard/Logos/dailymotion.png", UriKind.Relative));
            }
            else if (site == "Instagram")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/instagram.png", UriKind.Relative));
            }
            else if (site == "Niconico")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/niconico.png", UriKind.Relative));
            }
            else if (site == "VK")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/vk.png", UriKind.Relative));
            }
            else if (site == "TikTok")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/tiktok.png", UriKind.Relative));
            }
            else if (site == "Facebook")
            {
                logo.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Clipboard/Logos/facebook.png", UriKind.Relative));
            }
            else if(site == "YouTube talmeZo")
            {
                logo.Source = MainWindow.win.Icon;
            }
            lbl1.Content = string.Format(this.FindResource("video_discovered").ToString(), site);
            txtUrl.Text = url;

            this.dlMP3.Content = this.FindResource("Download").ToString() + " " + Configuration.ConfigurationManager.Instance.ChosendAudioFormatStr;
            this.dlMP3.ToolTip = this.FindResource("Download").ToString() + " " + Configuration.ConfigurationManager.Instance.ChosendAudioFormatStr;

            // Audio and video need the single parser, and the playlist button needs the playlist
            // parser. A playlist-only prompt widens its lone button to 200 and shows dontShow;
            // with both parsers, dontShowPlaylist is shown instead.
            if(this.parserSingle != null)
            {
                dlMP3.Visibility = Visibility.Visible;
                dlMP4.Visibility = Visibility.Visible;
            }

            if(this.parserPlaylist != null)
            {
                dlPlaylist.Visibility = Visibility.Visible;
                if(this.parserSingle == null)
                {
                    dontShow.Visibility = Visibility.Visible;
                    dlPlaylist.Width = 200;
                }
                else
                {
                    dontShowPlaylist.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                dontShow.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public bool Remmber
        {
            get
            {
                return this.remmber;
            }
            set
            {
                remmber = value;
            }
        }

        public ChooseFormat Download
        {
            get
            {
                return this.mChooseFormat;
            }
            set
            {
                mChooseFormat = value;
            }
        }


        /// <summary>
        /// Monitoring clipboard option if always do
        /// </summary>
        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // In the limited edition the option is refused: the box is unchecked, and this window
            // is hidden while the upgrade prompt is shown and then made visible again. Remmber is
            // left unchanged.
            if (Configuration.GlobalConfiguration.Instance.Limited)
            {
                this.checkBox1.IsChecked = false;

                this.Visibility = Visibility.Hidden;
                ((MainWindow)MainWindow.win).UpgradeToPremium(Messages.CtrlCExtream);
                this.Visibility = Visibility.Visible;
                return;
            }
            // Remmber follows the box only when not limited.
            this.remmber = (this.checkBox1.IsChecked == true);
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.mChooseFormat = ChooseFormat.Music;
            this.mParser = this.parserSingle;
            this.Close();
        }

        private void DontShowAgainButton_Click(object sender, RoutedEventArgs e)
        {
            // Download is normally still Canceled here, so CtrlCExtream reports Dismiss alongside
            // Remmber true.
            this.remmber = true;
            this.Close();
        }

        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e)
        {
            this.mChooseFormat = ChooseFormat.Video;
            this.mParser = this.parserSingle;
            this.Close();
        }

        private void DownloadPlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            this.mChooseFormat = ChooseFormat.PlayList;
            this.mParser = this.parserPlaylist;
            this.Close();
        }

        private void checkBox2_Checked(object sender, RoutedEventArgs e)
        {
            // Same effect as the don't-show button: remember the choice and close, with no format
            // chosen.
            this.remmber = true;
            this.Close();
        }
    }
}
