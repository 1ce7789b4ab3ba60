/*
 * A retry button styled by Init that hides itself when clicked and then raises OnRetryClick, so it
 * stays hidden until some handler sets Visibility again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GUI.PauseResumeButtons
{
	/// <summary>
	/// Interaction logic for RetryButton.xaml
	/// </summary>
	public partial class RetryButton : UserControl
	{
        public RetryButton()
		{
			InitializeComponent();
		}

        public void Init(bool IsMini)
        {
            if (IsMini)
                MainButton.Style = (Style)this.FindResource("MiniRetry");
            else
                MainButton.Style = (Style)this.FindResource("RegularRetry");
        }

		public event EventHandler OnRetryClick;
		private void RetryButton_Click(object sender, RoutedEventArgs e)
		{
			// Hiding comes before the event is raised, so a handler that shows the button again
			// has the final say.
			Visibility = System.Windows.Visibility.Hidden;
			if (OnRetryClick != null)
				OnRetryClick(this, EventArgs.Empty);
		}

	}
}
