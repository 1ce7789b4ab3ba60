/*
 * Shows a small prompt in the bottom-right corner that offers to download the page's single item
 * as audio or video, or its playlist, and stores the choice in Download and Parser for the caller
 * to read after the window closes. A 15-second one-shot timer dismisses the prompt unless the
 * mouse is over it. Closes started by the timer, the checkbox or mouse-leave fade out over one
 * second, while closes from the buttons happen at once. Close_Window, Window_Closing and
 * FadeOut_Completed share the b_CloseCalled, b_CloseByButton, b_Closed and b_MouseEnter flags.
 * Window_Closing cancels the first close, unhooks itself and starts the fade. When the fade ends,
 * the window either closes for real or, if the mouse came back during a timer close, rehooks the
 * handler and stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Parser.Parsers.Base;
using Configuration;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for BrowsingAskUser.xaml
    /// </summary>
    public partial class BrowsingAskUser : Window
    {
        private ChooseFormat mChooseFormat;

        /// <summary>
        /// Guards Close_Window so that Close is issued once per closing attempt; Window_Closing
        /// resets it so the real close can pass after the fade.
        /// </summary>
        private bool b_CloseCalled;
        /// <summary>
        /// When true, the next close fades out first; the download and close buttons clear it so
        /// their close happens at once.
        /// </summary>
        private bool b_CloseByButton = false;
        private bool b_NeverShowAgain = false;
        /// <summary>
        /// True while the pointer is over the window; the timer tick and FadeOut_Completed use it
        /// to hold back an automatic close.
        /// </summary>
        private bool b_MouseEnter = false;

        DispatcherTimer dispatcherTimer;

        private ParserBase mParser;
        private ParserBase parserSingle;
        private ParserBase parserPlaylist;
        private string url;
        /// <summary>
        /// Set only by the timer tick, marking the close as automatic, so that moving the mouse
        /// back in can still call it off.
        /// </summary>
        private bool b_Closed = false;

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
        /// Either parser may be null, and each non-null one makes its own buttons visible. Download
        /// starts as Canceled, so closing without a choice leaves Canceled and a null Parser.
        /// </summary>
        public BrowsingAskUser(string title, ParserBase parserSingle, ParserBase parserPlaylist, string url)
            : this()
        {
            NeverShowAgain = false;
            Download = ChooseFormat.Canceled;
            this.parserSingle = parserSingle;
            this.parserPlaylist = parserPlaylist;
            this.url = url;
            label2.Content = title;
            // Closes this prompt when the main window closes. The Closed lambda detaches the
            // handler again, and the new delegate matches the subscribed one because delegates
            // compare by target and method.
            MainWindow.win.Closed += new EventHandler(win_Closed);
            this.Closed += new EventHandler((o, args) => MainWindow.win.Closed -= new EventHandler(win_Closed));

            if (this.parserSingle != null)
            {
                downloadMP3.Visibility = Visibility.Visible;
                downloadMP4.Visibility = Visibility.Visible;
            }

            if (this.parserPlaylist != null)
            {
                downloadPlaylist.Visibility = Visibility.Visible;
                
                if(this.parserPlaylist.GetSource() == "Instagram")
                {
                    downloadPlaylist.Content = this.FindResource("Download_photos_videos").ToString();
                }

                // With both parsers, the three buttons share a wider layout: a 407-wide window
                // with the playlist background. With only a playlist, the lone button is widened
                // to 200 instead.
                if (this.parserSingle != null)
                {
                    VideoIcon.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GUI;component/Images/Screens/Browsing/background-playlist.png")));
                    
                    this.Width = 407.0;
                    VideoIcon.Width = 365.0;
                    label1.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                }
                else
                {
                    downloadPlaylist.Width = 200;
                }
            }
        }

        void win_Closed(object sender, EventArgs e)
        {
            Close_Window();
        }

        public bool NeverShowAgain
        {
            get
            {
                return this.b_NeverShowAgain;
            }
            set
            {
                this.b_NeverShowAgain = value;
            }
        }

        public BrowsingAskUser()
        {
            InitializeComponent();
            MainLogo.Source = MainWindow.LogoBrush;
            LanguageManager.Instance.SetLanguage(Resources);

            // One-shot: the tick handler disables the timer, so a false IsEnabled later tells
            // Grid_MouseLeave that the timeout has already passed.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 15);
            dispatcherTimer.Start();

            this.downloadMP3.Content = this.FindResource("Download").ToString() + " " + Configuration.ConfigurationManager.Instance.ChosendAudioFormatStr;
            this.downloadMP3.ToolTip = this.FindResource("Download").ToString() + " " + Configuration.ConfigurationManager.Instance.ChosendAudioFormatStr;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // If the pointer is over the window, the close is skipped; Grid_MouseLeave starts the
            // fade once the pointer leaves.
            if (!b_MouseEnter)
            {
                b_CloseByButton = true;
                b_Closed = true;

                Close_Window();
            }
            dispatcherTimer.IsEnabled = false;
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


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window flush with the right edge of the work area and 45 px below its
            // bottom, then slides it up 25 px over 1.2 s. For example, a work-area bottom of 1040
            // and a height of 200 give Top 885, animating to 860, which leaves 20 px below the
            // edge.
            Rect resolution = SystemParameters.WorkArea;
            this.Left = resolution.Right - this.Width;
            this.Top = resolution.Bottom - this.Height + 45;

            DoubleAnimation growAnimation = new DoubleAnimation(this.Top, this.Top - 25, TimeSpan.FromMilliseconds(1200));
            this.BeginAnimation(Window.TopProperty, growAnimation);
        }
        private void DontShowAgainCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Records the opt-out and dismisses with a fade; Download is left as it was, normally
            // Canceled.
            this.b_NeverShowAgain = true;
            b_CloseByButton = true;
            Close_Window();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // For a fading close, the first Close is cancelled, the handler removes itself and
            // b_CloseCalled is reset. The Close_Window call from FadeOut_Completed then passes
            // through unhandled and really closes the window. Without the reset, the guard would
            // swallow that second call.
            if (b_CloseByButton)
            {
                this.Closing -= this.Window_Closing;
                e.Cancel = true;
                b_CloseCalled = false;
                DoubleAnimation opacityAnimation = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1.0));
                opacityAnimation.Completed += new EventHandler((o, args) =>
                {
                    this.FadeOut_Completed();
                });
                this.BeginAnimation(Window.OpacityProperty, opacityAnimation);
            }

        }

        private void FadeOut_Completed()
        {
            // A timer close is given up when the pointer is back over the window: the handler is
            // reattached so a later close fades again, and b_CloseCalled is already false so
            // Close_Window works next time.
            if (b_Closed && b_MouseEnter)
            {
                this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
                return;
            }

            Close_Window();
        }

        private void CloseProgram_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the VideoIcon MouseLeave handler stops the pointer leaving during the
            // close from starting a second, fading close. The close then happens at once with
            // Download unchanged.
            this.VideoIcon.MouseLeave -= new MouseEventHandler(this.Grid_MouseLeave);

            this.b_CloseByButton = false;
            Close_Window();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.b_MouseEnter = true;
            // During a timer-started fade, removing the opacity animation restores the base
            // opacity, so the window reappears.
            if (b_Closed)
            {
                this.BeginAnimation(Window.OpacityProperty, null);
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.b_MouseEnter = false;
            // Leaving the window closes it, with a fade, only after the timer has fired; before
            // that, the timer still handles dismissal.
            if(dispatcherTimer.IsEnabled == false)
            {
                b_CloseByButton = true;
                Close_Window();
            }
        }

        private void DownloadMP3Button_Click(object sender, RoutedEventArgs e)
        {
            // Download choices close at once, without a fade, and publish the chosen format
            // together with the single-item parser.
            this.b_CloseByButton = false;
            this.mChooseFormat = ChooseFormat.Music;
            this.mParser = this.parserSingle;
            Close_Window();
        }

        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e)
        {
            this.b_CloseByButton = false;
            this.mChooseFormat = ChooseFormat.Video;
            this.mParser = this.parserSingle;
            Close_Window();
        }


        /// <summary>
        /// Repeated calls from the timer, the mouse handlers and the buttons collapse into one
        /// Close until Window_Closing resets b_CloseCalled.
        /// </summary>
        private void Close_Window()
        {
            if (!b_CloseCalled)
            {
                b_CloseCalled = true;
                this.Close();
            }
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {

        }


        private void DownloadPlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            // The playlist choice publishes the playlist parser rather than the single-item one.
            this.b_CloseByButton = false;
            this.mChooseFormat = ChooseFormat.PlayList;
            this.mParser = this.parserPlaylist;
            Close_Window();
        }
    }
}
