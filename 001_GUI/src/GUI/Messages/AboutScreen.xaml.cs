/*
 * Builds the about window: it localizes its resources, fills in the version and update-status
 * text, and opens external pages from its links and image. Closing is intercepted once so the
 * window fades out over 850 ms before it really closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Configuration;
using System.Windows.Input;
using Core;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.ComponentModel;

namespace GUI.Messages
{
	public partial class AboutScreen : Window
	{
		public AboutScreen()
		{
			InitializeComponent();

			LanguageManager.Instance.SetLanguage(this.Resources);

			// The localized strings contain a fixed product phrase that is replaced with
			// MainWindow.ApplicationName, so one resource text serves whatever name the app runs
			// under.
			this.upToDateBlock.Text = this.FindResource("There_is_a_new_version_of_YouTube_by_Click_available").ToString().Replace("By Click Downloader", MainWindow.ApplicationName);
			this.upToDateLabel.Content = this.FindResource("YouTube_by_Click_is_up_to_date").ToString().Replace("By Click Downloader", MainWindow.ApplicationName);

			this._title.SetTitle(this.FindResource("About_us").ToString());

			this.versionLabel.Content = this.FindResource("Version").ToString() + " " + ConfigurationManager.Instance.Version;

			// Only one of the two status elements is made visible here, chosen by whether a newer
			// version exists.
			if (GuiUtils.NewVersionExist())
				this.versionErrorText.Visibility = System.Windows.Visibility.Visible;
			else
				this.upToDateLabel.Visibility = System.Windows.Visibility.Visible;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void facebookImage_MouseDown(object sender, MouseButtonEventArgs e)
		{
			GuiUtils.SafeStart("https://www.facebook.com/pages/product-page");
			CoreManager.Instance.AddAction("Facebook");
		}

		private void win_Closing(object sender, CancelEventArgs e)
		{
			// Unsubscribing first means the Close() in the animation's Completed handler is not
			// cancelled again; without it the window would keep fading and never close.
			this.Closing -= new CancelEventHandler(win_Closing);
			e.Cancel = true;

			// Animates Opacity from its current value down to 0.
			DoubleAnimation a = new DoubleAnimation(0, TimeSpan.FromMilliseconds(850));
			a.Completed += (o, p) =>
			{
				this.Close();
			};
			this.BeginAnimation(Window.OpacityProperty, a);
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			GuiUtils.SafeStart("https://www.product-site.example/");
		}

		private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
		{
			GuiUtils.SafeStart(GlobalConfiguration.Instance.UpdateUrl);
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			GuiUtils.SafeStart(e.Uri.ToString());
		}
	}
}
