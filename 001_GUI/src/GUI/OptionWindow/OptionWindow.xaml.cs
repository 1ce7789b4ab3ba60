/*
 * Hosts the options tabs, hands each its dependencies (detection manager, authenticators, tasks
 * manager), and switches the visible tab when a side label is clicked. The _tabs list drives
 * saving: Save saves each tab reporting pending changes and then closes, while closing by another
 * path asks through a dialog whether to save first. The window starts on the general tab, or moves
 * to the detection tab once loaded when opened in that mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

using AutoDetect;
using Configuration;
using Core;
using Parser.Tasks;
using AuthenticationManager;
using System.Windows.Media.Animation;
using System.ComponentModel;
using GUI.Messages;

namespace GUI.OptionWindow
{
	public partial class OptionWindow : Window
	{
		private Control _activeTab;
		private Label _activeLabel;

		/// <summary>
		/// The order of this list is the order in which tabs are checked and saved.
		/// </summary>
		private List<OptionScreenTab> _tabs;


		public OptionWindow(bool AutoDetectMode, AutoDetectManager autoDetectManager, AuthenticatorBase facebookAuthenticator, AuthenticatorBase youTubeAuthenticator,
			AuthenticatorBase instagramAuthenticator, AuthenticatorBase niconicoAuthenticator, AuthenticatorBase vkAuthenticator, AuthenticatorBase tiktokAuthenticator,
			TasksManager tasksManager)
		{
			InitializeComponent();

			LanguageManager.Instance.SetLanguage(this.Resources);

			// Init title
			_title.SetTitle(this.FindResource("Options").ToString());

			_autoDetectTab.SetAutoDetectManager(autoDetectManager);
			_accountsTab.SetAuthenticators(facebookAuthenticator, youTubeAuthenticator, instagramAuthenticator, niconicoAuthenticator, vkAuthenticator, tiktokAuthenticator);
			_generalTab.SetTasksManager(tasksManager);

			_tabs = new List<OptionScreenTab>();
			_tabs.Add(this._generalTab);
			_tabs.Add(this._autoDetectTab);
			_tabs.Add(this._connectionsTab);
			_tabs.Add(this._accountsTab);
			_tabs.Add(this._langsTab);

			// SelectTab dereferences both fields, so they must be set before any switch; the
			// general tab is the initial one.
			this._activeTab = this._generalTab;
			this._activeLabel = _generalLabel;

			// In detection mode the switch to that tab happens when the window has loaded, not in
			// the constructor.
			if (AutoDetectMode)
				this.Loaded += new RoutedEventHandler(OptionWindow_Loaded);
		}

		void OptionWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.SelectTab(_autoDetectTab, _autodetectLabel);
		}

		private void SelectTab(Control tab, Label label)
		{
			// Clicking the current tab does nothing; otherwise the old tab is hidden and the label
			// colours swap from grey to green to mark the selection.
			if (this._activeTab != tab)
			{
				this._activeTab.Visibility = Visibility.Hidden;
				this._activeTab = tab;
				this._activeTab.Visibility = Visibility.Visible;

				BrushConverter bc = new BrushConverter();
				this._activeLabel.Foreground = (Brush)bc.ConvertFrom("#FF464646");
				this._activeLabel = label;
				this._activeLabel.Foreground = (Brush)bc.ConvertFrom("#FF3AB446");
			}
		}

		private void generalLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectTab(this._generalTab, (Label)sender);
		}

		private void autodetectLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectTab(this._autoDetectTab, (Label)sender);
		}

		private void accountsLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectTab(this._accountsTab, (Label)sender);
		}

		private void connectionsLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectTab(this._connectionsTab, (Label)sender);
		}

		private void langsLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectTab(this._langsTab, (Label)sender);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			SaveButtonsAction();
			// Saving runs before Close, so the check in Window_Closing sees the tabs after their
			// save.
			this.Close();
		}

		private void SaveButtonsAction()
		{
			foreach (OptionScreenTab tab in _tabs)
			{
				if (tab.SaveNeeded())
					tab.SaveChanges();
			}
		}

		private bool CheckSaveNeeded()
		{
			foreach (OptionScreenTab tab in _tabs)
			{
				if (tab.SaveNeeded())
					return true;
			}

			return false;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Yes saves and lets the window close, No cancels the close and keeps the window open,
			// and any other exit button closes without saving.
			if (CheckSaveNeeded())
			{
				NiceMessageBox niceMessageBox = new NiceMessageBox();
				niceMessageBox.ShowDialog();
				if (niceMessageBox.ExitButton == NiceMessageBox.ExitButtonTypes.Yes)
					SaveButtonsAction();
				else if (niceMessageBox.ExitButton == NiceMessageBox.ExitButtonTypes.No)
					e.Cancel = true;
			}
		}
	}
}
