/*
 * Wraps one inner button whose style Init picks, either the mini or the regular resource, and
 * passes its clicks on as OnButtonClick with this control as the sender. MainButton exposes the
 * inner button so callers can change it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GUI.PauseResumeButtons
{
	/// <summary>
	/// Interaction logic for PlayResumeButton.xaml
	/// </summary>
	public partial class PlayResumeButton : UserControl
	{
		public PlayResumeButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// FindResource throws if the style key cannot be found, so both style names must exist in
		/// the control's resources.
		/// </summary>
		public void Init(bool IsMini, string Tooltip)
		{
			if (IsMini)
				MainButton.Style = (Style)this.FindResource("MiniButton");
			else
				MainButton.Style = (Style)this.FindResource("RegularButton");
            MainButton.ToolTip = Tooltip;
		}

				
		public Button MainButton
		{
			get { return this.mainButton; }
		}


		public event EventHandler OnButtonClick;
		private void PlayResume_Click(object sender, RoutedEventArgs e)
		{
			// The event is raised only when a handler is attached.
			if (OnButtonClick != null)
				OnButtonClick(this, EventArgs.Empty);
		}
	}
}
