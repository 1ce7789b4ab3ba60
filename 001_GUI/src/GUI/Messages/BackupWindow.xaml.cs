/*
 * Shows the history list with a search box bound to it, and keeps two labels with the total item
 * count and the selected count, refreshed on the list's change events and once at construction.
 * One localized resource, videos_selected, is split at its "(" into the total part and the
 * selected part. The buttons open an email window with the history items, confirm and delete the
 * selected items, toggle the description panel, and pass the restore click on to RestoreClick
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interop;

namespace GUI.Messages
{
	public partial class BackupWindow : Window
	{
		public BackupWindow()
		{
			InitializeComponent();

			this.historyList1.InitGuiHistrotyItems(true);

			LanguageManager.Instance.SetLanguage(this.Resources);
			WinUtils.DropShadowEffectAdd(this);

			this._title.SetTitle(this.FindResource("My_History").ToString());

			this.searchBox1.SearchList = this.historyList1;

			this.historyList1.TotaldChanged += new EventHandler(historyList1_TotaldChanged);
			this.historyList1.SelectedCountChanged += new EventHandler(historyList1_SelectedChanged);

			// Called directly once so both labels show counts before any change event fires.
			historyList1_SelectedChanged(this, null);
			historyList1_TotaldChanged(this, null);
		}

		void historyList1_TotaldChanged(object sender, EventArgs e)
		{
			string videos_selected_message = this.FindResource("videos_selected").ToString();

			// Example: "{0} Videos ({1} Selected)" gives "{0} Videos" here, formatted with the
			// item count; without a "(" or a "{0}" the English fallback text is used.
			if (videos_selected_message.Contains("("))
			{
				videos_selected_message = videos_selected_message.Split('(').First().Trim();

				if (videos_selected_message.Contains("{0}"))
				{
					this.totalLabel.Content = string.Format(videos_selected_message, this.historyList1.HistoryItems.Count.ToString());
					return;
				}
			}

			this.totalLabel.Content = this.historyList1.HistoryItems.Count.ToString() + " Videos";
		}

		void historyList1_SelectedChanged(object sender, EventArgs e)
		{
			string videos_selected_message = this.FindResource("videos_selected").ToString();

			if (videos_selected_message.Contains("("))
			{
				// With the same example the last part "({1} Selected)" has {1} turned into {0},
				// because string.Format receives only one argument.
				videos_selected_message = "(" + videos_selected_message.Split('(').Last().Trim();

				if (videos_selected_message.Contains("{1}"))
				{
					videos_selected_message = videos_selected_message.Replace("{1}", "{0}");
					this.selectedLabel.Content = string.Format(videos_selected_message, this.historyList1.Selected.ToString());
					return;
				}
			}

			this.selectedLabel.Content = "(" + this.historyList1.Selected.ToString() + " Selected)";
		}

		#region Send Backup
		private void SendBackup_Click(object sender, RoutedEventArgs e)
		{
			EnterEmailWindow backupWindow = new EnterEmailWindow(this.historyList1.HistoryItems);
			backupWindow.ShowDialog();
		}
		#endregion

		#region Hide List Navigation

		private void HideDesc_Click(object sender, RoutedEventArgs e)
		{
			if (this.descBorder.Visibility == Visibility.Visible)
			{
				// Hiding the description shrinks the top row from 150 to 54 pixels, and the
				// tooltip switches to the opposite action.
				this.upperRow.Height = new GridLength(54, GridUnitType.Pixel);
				this.descBorder.Visibility = System.Windows.Visibility.Collapsed;
				this.hideButton.ToolTip = this.FindResource("Show_desc_history").ToString();
			}
			else
			{
				this.upperRow.Height = new GridLength(150, GridUnitType.Pixel);
				this.descBorder.Visibility = System.Windows.Visibility.Visible;
				this.hideButton.ToolTip = this.FindResource("Hide_desc_history").ToString();
			}
		}

		#endregion

		#region Delete Backup
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			NiceMessageBox m = new NiceMessageBox();
			m.SetForHistoryDelete(this.historyList1.Selected);
			m.ShowDialog();
			// Only an explicit Yes deletes; any other exit from the dialog leaves the items.
			if (m.ExitButton == NiceMessageBox.ExitButtonTypes.Yes)
				this.historyList1.DeleteSelected();
		}
		#endregion delete

		#region Restore Backup

		public event RoutedEventHandler RestoreClick;

		private void RestoreBackup_Click(object sender, RoutedEventArgs e)
		{
			if (RestoreClick != null)
				RestoreClick(sender, e);
		}
		#endregion
	}
}
