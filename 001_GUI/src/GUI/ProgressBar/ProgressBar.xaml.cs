/*
 * A progress bar control that stores the latest value and recolors its bar by task state.
 * SetProgress and SetProgressState both pass through SetAppearance, which changes the brush only
 * when the state changes. It then pushes the stored value to the inner bar, and a resize replays
 * the same step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Parser.Tasks;

namespace GUI
{
    public partial class ProgressBar : UserControl
    {
        private double m_currentProgress;
        private ProgressState m_currentState;

        public ProgressBar()
        {
            InitializeComponent();
        }

        public void SetProgress(double prog, ProgressState state)
        {
            m_currentProgress = prog;
            SetAppearance(state);
        }

        public void SetProgressState(ProgressState state)
        {
            SetAppearance(state);
        }

        /// <summary>
        /// Returns the stored value even when SetAppearance did not apply it, for example -1.
        /// </summary>
        public double Value { get { return m_currentProgress; } }

        #region Private Methods

        private void SetAppearance(ProgressState state)
        {
            if (state != m_currentState)
            {
                m_currentState = state;
                // States with no branch here keep whatever brush was set last.
                if (m_currentState == ProgressState.Downloading)
                {
                    barColor.Foreground = new SolidColorBrush(Color.FromRgb(0x01, 0xD3, 0x28));
                }
                else if (m_currentState == ProgressState.Post)
                {
                    barColor.Foreground = new SolidColorBrush(Color.FromRgb(0x3D, 0xDA, 0xFF));
                }
                else if (m_currentState == ProgressState.Paused || m_currentState == ProgressState.Waiting)
                {
                    barColor.Foreground = new SolidColorBrush(Color.FromRgb(0x99, 0x9D, 0xA8));
                }
            }

            // Values of -1 or below and infinities are stored but not shown, so the bar keeps its
            // previous value.
            if (m_currentProgress > -1 && !double.IsInfinity(m_currentProgress))
            {
                barColor.Value = m_currentProgress;
            }
        }

        #endregion

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetAppearance(m_currentState);
        }
    }
}
