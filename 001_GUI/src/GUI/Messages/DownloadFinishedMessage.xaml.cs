/*
 * Shows a notice in the bottom-right corner naming a finished song, which hides itself after six
 * seconds with a one-second fade unless the pointer rests on it. The timer, the mouse-enter flag
 * and the fading flag decide between fading, closing at once, or waiting until the pointer leaves.
 * Clicking the window brings the main window forward, the folder link shows the file, and the
 * check box turns these notices off in the configuration. Every close goes through Exit, and the
 * notice also closes when the main window does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Configuration;

namespace GUI.Messages
{
    public partial class DownloadFinishedMessage
    {
        #region Members

        private DispatcherTimer dispatcherTimer;

        private Window m_MainWindow;
        /// <summary>
        /// Cleared by the click handlers, so a later timer tick closes without starting a fade.
        /// </summary>
        private bool m_CanDisappear = true;
        private bool m_MouseEnter = false;
        private string filePath;
        private string dirPath;
        private bool m_FadingOut = false;

        #endregion

        #region Constructor

        /// <param name="mainWindow">The main window instance</param>
        /// <param name="songName">The name of the downloaded song</param>
        /// <param name="filePath">The path into the file itself</param>
        /// <param name="dirPath">The directory in which the file is</param>
        public DownloadFinishedMessage(Window mainWindow, string songName, string filePath, string dirPath)
        {
            InitializeComponent();

            LanguageManager.Instance.SetLanguage(Resources);

            m_MainWindow = mainWindow;

            m_Label.Content = songName;

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 6);
            dispatcherTimer.Start();

            this.filePath = filePath;
            this.dirPath = dirPath;

            m_MainWindow.Closed += m_MainWindow_Closed;
            // Unhooking on close stops the main window's event from holding a reference to this
            // notice and from calling Exit on it after it is gone.
            Closed += (x, y) => m_MainWindow.Closed -= m_MainWindow_Closed;

            m_DirLink.ToolTip = dirPath;
        }

        #endregion

        #region Main Window events

        /// <summary>
        /// Close when the main window does
        /// </summary>
        private void m_MainWindow_Closed(object sender, EventArgs e)
        {
            Exit();
        }

        #endregion

        #region Handling events
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is over the notice, the tick only stops the timer; Grid_MouseLeave
            // later sees the disabled timer and closes.
            if (!m_MouseEnter)
            {
                m_FadingOut = true;
                if (m_CanDisappear)
                {
                    // Animates opacity from its current value to 0 over one second;
                    // DisappearAnimation then closes unless the pointer came back in the meantime.
                    DoubleAnimation da = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1));
                    da.Completed += (x, y) =>
                                        {
                                            DisappearAnimation();
                                        };
                    this.BeginAnimation(UIElement.OpacityProperty, da);
                }
                else
                {
                    Exit();
                }
            }

            // Disabling here makes the timer fire once, and it tells Grid_MouseLeave that the six
            // seconds are over.
            dispatcherTimer.IsEnabled = false;
        }

        private void DisappearAnimation()
        {
            if (!m_MouseEnter)
            {
                Exit();
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            // Aligns the right edge with the work area and lets the bottom 20 units hang below it;
            // with a work-area bottom of 1040 and a height of 100, Top is 960.
            this.Top = workingArea.Bottom - this.Height + 20;
        }
        #endregion

        #region Mouse events on Window
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_MainWindow.WindowState == WindowState.Minimized)
                m_MainWindow.WindowState = WindowState.Normal;

            else
                m_MainWindow.Focus();

            m_CanDisappear = false;
            Exit();

        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            ConfigurationManager.Instance.DownloadFinishedBalloon = false;
            ConfigurationManager.Instance.Save();
        }

        private void DirLabel_Click(object sender, RoutedEventArgs e)
        {
            GuiUtils.OpenFolderAndSelectFileIfDownloadCompelte(filePath, dirPath);
            Core.CoreManager.Instance.AddAction("ShowInFolderBallon");

            m_CanDisappear = false;
            Exit();
        }
        #endregion

        #region Mouse events on Grid
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            m_MouseEnter = true;
            // Removing the animation returns Opacity to its base value, so the notice becomes
            // fully visible again.
            if (m_FadingOut)
            {
                // Stop the fade-out animation
                this.BeginAnimation(UIElement.OpacityProperty, null);
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            m_MouseEnter = false;
            // An enabled timer means the six seconds have not passed, so leaving the notice early
            // keeps it open until the tick.
            if (!dispatcherTimer.IsEnabled)
            {
                Exit();
            }
        }
        #endregion

        #region Others

        /// <summary>
        /// Exits the window
        /// </summary>
        private bool closing;
        private void Exit()
        {
            // The flag makes repeated calls from the timer, the animation, the mouse handlers and
            // the main window's Closed event close the window only once.
            if (!closing)
            {
                closing = true;
                Close();
            }
        }
        #endregion
    }
}
