/*
 * A tile for one recommended video showing its thumbnail, shortened name and length. Hovering
 * shows play and download buttons. Downloads are handed to the owning MainWindow, while play opens
 * the link. DisableButtons turns the buttons off and starts a background thread. That thread
 * sleeps, then marshals EnableButtons back to the UI thread through TryInvoke.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Configuration;
using Parser;
using System.Threading;

namespace GUI
{
    public partial class RecommendedVideo : UserControl
    {
        #region Private Fields

        Recommendation m_recommendedVideo;
        MainWindow m_mainWindow;
        /// <summary>
        /// Milliseconds to wait before re-enabling, read by the background thread in EnableButtons.
        /// </summary>
        int m_timeDisable;

        #endregion

        #region Constructors

        public RecommendedVideo()
        {
            this.InitializeComponent();
        }

        public RecommendedVideo(Recommendation recommended, MainWindow mainWindow)
            : this()
        {
            LanguageManager.Instance.SetLanguage(Resources);
            m_recommendedVideo = recommended;
            m_mainWindow = mainWindow;

            // The image URL must be absolute, or the Uri constructor throws.
            videoImage.Source = new BitmapImage(new Uri(m_recommendedVideo.ImageUrl, UriKind.Absolute));
            // The full name stays available as the tooltip when the shown text is shortened to the
            // label width.
            containerVideoName.Content = GuiUtils.ShrinkVideoName(containerVideoName, m_recommendedVideo.VideoName, containerVideoName.Width);
            containerVideoName.ToolTip = m_recommendedVideo.VideoName;
            videoLength.Content = Utils.SecondsToString(recommended.Length);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Disables the play buttons
        /// </summary>
        /// <param name="time">The miliseconds that the button should be disabled</param>
        public void DisableButtons(int time)
        {
            playButtons.IsEnabled = false;
            m_timeDisable = time;
            Thread t = new Thread(EnableButtons);
            t.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs twice. On the background thread it sleeps, then queues itself on the dispatcher
        /// without waiting. On the UI thread it re-enables the buttons.
        /// </summary>
        private void EnableButtons()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                Thread.Sleep(m_timeDisable);
                EmptyEventHandler d = new EmptyEventHandler(EnableButtons);
                TryInvoke(d, false);
                return;
            }

            playButtons.IsEnabled = true;
        }

        #endregion

        /// <summary>
        /// When synchronize is true, this waits and returns the method's result. Otherwise it
        /// returns the queued operation. An InvalidOperationException from the dispatcher yields
        /// null.
        /// </summary>
        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                if (synchronize)
                {
                    return this.Dispatcher.Invoke(method, args);
                }
                return this.Dispatcher.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private void ImageContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            playButtons.Visibility = System.Windows.Visibility.Visible;
        }

        private void ImageContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden rather than Collapsed keeps the buttons' layout space.
            playButtons.Visibility = System.Windows.Visibility.Hidden;
        }

        private void PlayVideo_Click(object sender, RoutedEventArgs e)
        {
            GuiUtils.SafeStart(m_recommendedVideo.Link, null);
        }

        private void DownloadAudio_Click(object sender, RoutedEventArgs e)
        {
            m_mainWindow.DownloadAudio(m_recommendedVideo.Link);
        }

        private void DownloadVideo_Click(object sender, RoutedEventArgs e)
        {
            m_mainWindow.DownloadVideo(m_recommendedVideo.Link);
        }
    }
}
