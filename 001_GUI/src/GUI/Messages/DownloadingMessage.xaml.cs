/*
 * Shows a notice in the bottom-right corner that a download has started, keeps it for five seconds
 * and then fades it out. Close requests from the timer, the main window closing or the check box
 * pass through Exit. Window_Closing turns the first close into a one-second fade followed by a
 * real close. A left click skips the fade and brings the main window forward.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Configuration;


namespace GUI.Messages
{
    public partial class DownloadingMessage
    {
        private DispatcherTimer dispatcherTimer;
        private Window m_Window;
        private bool m_CanDisappear = true;
        private bool isClosing;

        public DownloadingMessage(Window window)
        {
            InitializeComponent();

            LanguageManager.Instance.SetLanguage(Resources);

            m_Window = window;
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();

            window.Closed += window_Closed;
            // On close, the timer is stopped and the handler is removed from the main window, so
            // neither can call Exit on a closed notice.
            Closed += (x, y) => { dispatcherTimer.Stop(); m_Window.Closed -= window_Closed; };
        }

        /// <summary>
        /// When the current process ends, this method will be called
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Removes the sheep
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Exit();
        }


        /// <summary>
        /// Sets the display location
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height + 20;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing first lets the Close issued after the fade go through instead of being
            // cancelled again.
            Closing -= Window_Closing;
            // When a click has cleared m_CanDisappear, the close is not cancelled and happens at
            // once.
            if (m_CanDisappear)
            {
                e.Cancel = true;
                // Resetting the guard lets the Exit after the animation call Close a second time.
                isClosing = false;

                DoubleAnimation da = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1));
                da.Completed += (x, y) =>
                {
                    Exit();
                };

                this.BeginAnimation(UIElement.OpacityProperty, da);
            }
        }

        /// <summary>
        /// Handles the click event by focusing the main window
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_Window.WindowState == WindowState.Minimized)
                m_Window.WindowState = WindowState.Normal;

            else
                m_Window.Focus();

            m_CanDisappear = false;
            Exit();

        }

        /// <summary>
        /// Handles the event that the user selected to remove the future alert
        /// </summary>
        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // The choice to stop these notices is saved at once, and the current notice closes as
            // well.
            ConfigurationManager.Instance.DownloadStartedBalloon = false;
            ConfigurationManager.Instance.Save();
            Exit();
        }

        /// <summary>
        /// Exits the window
        /// </summary>
        private void Exit()
        {
            if (!isClosing)
            {
                isClosing = true;
                Close();
            }
        }
    }
}
