namespace GUI
{
	/// <summary>
	/// Interaction logic for PlaylistChooseForm.xaml
	/// </summary>
	public partial class PlaylistChooseForm
	{
		private Parser.Parsers.PlaylistParserResult playlist;
		private Parser.Tasks.PlaylistTask task;
		private TaskControl taskContainer;
		private System.Collections.Generic.List<PlaylistScreen.OptionalVideo> optionalVideoList;

        #region fields
		private bool okButtonPressed;
		private System.Windows.Controls.MenuItem reverseListMenuItem;
		private System.Windows.Controls.MenuItem unselectMenuItem;
		private System.Windows.Controls.MenuItem selectMenuItem;
		private System.ComponentModel.ICollectionView _optionalVideos;
		private bool listReverse;
		private bool addNumbering;
		private bool changeByCode;
		#endregion

		#region properties
		public System.ComponentModel.ICollectionView OptionalVideos
		{
		    get { return this._optionalVideos; }
		    private set { this._optionalVideos = value; }
		}
		private string _baseFolder = "";
		private Configuration.VideoQuality _choosenVideoQuality;
		private Configuration.AudioQuality _choosenAudioQuality;
		private Configuration.VideoQuality _customVideoQuality;
		private Configuration.AudioQuality _customAudioQuality;
		#endregion
		#region init

		private bool changeQualityListByUser = true;
		public PlaylistChooseForm()
		{
			this.InitializeComponent();

			LanguageManager.Instance.SetLanguage(this.Resources);
		}
        #endregion

		private void UpdateTracksSelected()
		{
			this.TracksSelected.Text = string.Format(this.FindResource("videos_selected").ToString(), playlist.Videos.Count, SelectedItemsCount());
		}

		private int SelectedItemsCount()
		{
		    int selected = 0;
		    foreach (PlaylistScreen.OptionalVideo item in optionalVideoList)
		    {
		        if (item.IsSelected)
		            selected++;
		    }
		    return selected;
		}

		private System.Collections.Generic.List<string> GetFilenames(System.IO.DirectoryInfo directory)
		{
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			if (directory.Exists)
			{
				foreach (System.IO.FileInfo file in directory.GetFiles("*.*"))
				{
					int dotIndex = file.Name.LastIndexOf('.');
					if (dotIndex > 0)
						names.Add(file.Name.Substring(0, dotIndex));
				}
			}
			return names;
		}

		private bool FileListContainsTitle(System.Collections.Generic.List<string> files, string title, bool trimLeadingZeros)
		{
			foreach (string file in files)
			{
				string name = file;
				if (trimLeadingZeros)
					name = name.TrimStart('0');
				if (name.EndsWith(title))
					return true;
			}
			return false;
		}

		#region EventHandlers

		public PlaylistChooseForm(TaskControl taskContainer, Parser.Tasks.PlaylistTask task, Parser.Parsers.PlaylistParserResult playlist)
		{
			this.playlist = playlist;
			this.task = task;
			this.taskContainer = taskContainer;
			// Records that the playlist window was shown before any other setup runs.
			Core.CoreManager.Instance.AddAction("DownloadPlayListWindowShow");
			InitializeComponent();
			LanguageManager.Instance.SetLanguage(this.Resources);
			this.TitleColumn.Header = this.FindResource("Title").ToString();
			this.LengthColumn.Header = this.FindResource("Length").ToString();
			gtTitle.SetTitle(this.FindResource("Playlist").ToString());
			tbPlaylistName.Text = playlist.Title;
			// _baseFolder must be set before NewFolderName, because the setter truncates to
			// MaxFolderLength, which depends on _baseFolder.
			_baseFolder = task.Config.Dir;
			NewFolderName = Parser.Utils.MakeValidFileName(playlist.Title);
			tbDirectoryCreateFolderName.MaxLength = MaxFolderLength;
			ChangePath();
			if (task.Config is Parser.Tasks.Config.AudioTaskConfig)
			{
				tbIsAudioFormat.IsChecked = true;
				tbIsVideoFormat.IsChecked = false;
			}
			else
			{
				tbIsAudioFormat.IsChecked = false;
				tbIsVideoFormat.IsChecked = true;
			}
			if (Configuration.ConfigurationManager.Instance.ChoosenQuality == Configuration.Quality.Normal)
			{
				tbIsNormalQuality.IsChecked = false;
				tbIsBestQuality.IsChecked = true;
				tbIsCustomQuality.IsChecked = false;
			}
			else if (Configuration.ConfigurationManager.Instance.ChoosenQuality == Configuration.Quality.Best)
			{
				tbIsNormalQuality.IsChecked = true;
				tbIsBestQuality.IsChecked = false;
				tbIsCustomQuality.IsChecked = false;
			}
		    else
			{
				tbIsNormalQuality.IsChecked = false;
				tbIsBestQuality.IsChecked = false;
				tbIsCustomQuality.IsChecked = true;
			}
			System.IO.DirectoryInfo directoryInfo, baseDirectory;
			// DirectoryInfo throws on a malformed path; in that case the base folder falls back to
			// the user's music folder and the path is rebuilt.
			try
			{
				directoryInfo = new System.IO.DirectoryInfo(ChoosenFolderPath);
				baseDirectory = new System.IO.DirectoryInfo(_baseFolder);
			}
			catch (System.Exception)
			{
				_baseFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
				ChangePath();
				directoryInfo = new System.IO.DirectoryInfo(ChoosenFolderPath);
				baseDirectory = new System.IO.DirectoryInfo(_baseFolder);
			}
			this.optionalVideoList = new System.Collections.Generic.List<PlaylistScreen.OptionalVideo>();
			int playlistVideoPosition = 1;
			this.addNumbering = Configuration.ConfigurationManager.Instance.AddNumbering;

			// Digit count of the playlist size, used to zero-pad item numbers; e.g. 12 videos give
			// 1 + floor(log10 12) = 2 digits.
			int formatedNumberLength = 1 + (int)System.Math.Floor(System.Math.Log10(playlist.Videos.Count));

			System.Collections.Generic.List<string> filesList = GetFilenames(directoryInfo);
			System.Collections.Generic.List<string> dirList = GetFilenames(baseDirectory);

			foreach (Parser.Parsers.Base.PlaylistVideo video in playlist.Videos)
			{
				string title = Parser.Utils.MakeValidFileName(video.Title);
				string itemNumber = "";
				int itemNumberLength = 0;
				if (addNumbering)
				{
					itemNumber = playlistVideoPosition + ". ";
					itemNumberLength = formatedNumberLength + 2;
				}
                bool item_contains = false;
                try
				{
				    // Exact match on the bare title in either folder marks the video as already
				    // present; any match leaves it unselected.
				    bool item_contains_dir = filesList.Contains(title) || dirList.Contains(title);
				    item_contains = item_contains_dir;

				    if (!item_contains_dir)
				    {
				        // The file list is matched without trimming and the base folder list with
				        // leading zeros trimmed, so a file named "07. Title" still ends with the
				        // unpadded "7. Title".
				        item_contains = FileListContainsTitle(filesList, itemNumber + title, false) ||
				                              FileListContainsTitle(dirList, itemNumber + title, true);
				    }
				}
				catch (System.IO.IOException)
				{
					Core.CoreManager.Instance.AddError("GetFiles", 999);
				}
				catch
				{
					Core.CoreManager.Instance.AddError("GetFiles", 9999);
				}
				// The number is padded on the left to the full width, so with 12 videos "7. "
				// (length 3) padded to 4 becomes "07. ".
				PlaylistScreen.OptionalVideo viedoRecord = new PlaylistScreen.OptionalVideo(video.Title, video.Time, video.VideoUrl, !item_contains, title, itemNumber.PadLeft(itemNumberLength, '0'));
				viedoRecord.PropertyChanged += item_PropertyChanged;

				this.optionalVideoList.Add(viedoRecord);
				playlistVideoPosition++;
			}

            this.DataContext = this;
            this.OptionalVideos = System.Windows.Data.CollectionViewSource.GetDefaultView(optionalVideoList);

			// Called with null arguments to set the selected-count text and the tri-state "all"
			// box once; a null event never triggers renumbering.
			item_PropertyChanged(null, null);

			// The initial state is set before the handlers are attached, because the handlers use
			// reverseListMenuItem, which is still null at this point.
			AddNumbering.IsChecked = Configuration.ConfigurationManager.Instance.AddNumbering;
			AddNumbering.Checked += AddNumbering_Checked;
			AddNumbering.Unchecked += AddNumbering_Unchecked;
			var menu = new System.Windows.Controls.ContextMenu();
			selectMenuItem = new System.Windows.Controls.MenuItem();
			selectMenuItem.Click += SelectMenuItem_Click;
			selectMenuItem.Header = this.FindResource("Select").ToString();
			menu.Items.Add(selectMenuItem);
			unselectMenuItem = new System.Windows.Controls.MenuItem();
			unselectMenuItem.Click += UnselectMenuItem_Click;
			unselectMenuItem.Header = this.FindResource("Unselect").ToString();
			menu.Items.Add(unselectMenuItem);

			menu.Items.Add(new System.Windows.Controls.Separator());

			reverseListMenuItem = new System.Windows.Controls.MenuItem();
			reverseListMenuItem.Click += reverseListMenuItem_Click;
			reverseListMenuItem.Header = this.FindResource("Reverse_tracks_numbers").ToString();
			reverseListMenuItem.IsEnabled = addNumbering;
			menu.Items.Add(reverseListMenuItem);

			dataGrid1.ContextMenu = menu;
			dataGrid1.ContextMenuOpening += context_ContextMenuOpening;
		}

		void context_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			unselectMenuItem.IsEnabled = checkSelectedRowsSelection(true);
			selectMenuItem.IsEnabled = checkSelectedRowsSelection(false);
		}

		void UnselectMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			selectedRowsChangeSelection(false);
		}
		void SelectMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			selectedRowsChangeSelection(true);
		}

		void reverseListMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.listReverse = !this.listReverse;
			reorderList();
		}

		void reorderList()
		{
			int i = 1;
			// Only selected items get numbers, so the count, and therefore the padding width,
			// follows the current selection.
			int playlistSize = SelectedItemsCount();
			// Reversed numbering counts down from the selected count; with 3 selected rows they
			// get "3. ", "2. ", "1. ".
			if (listReverse)
				i = playlistSize;

			int formatedNumberLength = 1 + (int)System.Math.Floor(System.Math.Log10(playlistSize));

			foreach (PlaylistScreen.OptionalVideo optVid in optionalVideoList)
			{
				if (addNumbering && optVid.IsSelected)
				{
					optVid.ItemNumber = i.ToString().PadLeft(formatedNumberLength, '0') + ". ";
					if (listReverse)
					{
						i--;
					}
					else
					{
						i++;
					}
				}
				else
				{
					// Unselected items, and all items while numbering is off, have an empty
					// number.
					optVid.ItemNumber = "";
				}
			}

		}

		void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// changeByCode suppresses per-item handling during a bulk toggle; the caller updates
			// the count and renumbers once afterwards.
			if (!changeByCode)
			{
				UpdateTracksSelected();
				int selCount = SelectedItemsCount();
				// The "all" box is tri-state: false for none, true for all, null for a partial
				// selection.
				if (selCount == 0)
				{
					tbAllParticepent.IsChecked = false;
				}
				else if (selCount == this.optionalVideoList.Count)
				{
					tbAllParticepent.IsChecked = true;
				}
				else
				{
					tbAllParticepent.IsChecked = null;
				}

				// Renumbering is needed only when selection changes, since numbers are assigned to
				// selected items only.
				if (e != null && e.PropertyName == "IsSelected")
					reorderList();
			}
		}
		private void DownloadButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			DownloadSelectedItems();
		}

		private void DownloadSelectedItems()
		{
			// This path closes without setting okButtonPressed, so OnClosed still deletes the task
			// container.
			if (Configuration.GlobalConfiguration.Instance.Limited && playlist.Source.ToLower() == "youtube" && playlist.OnlyInPremium)
			{
				Close();
				((MainWindow)MainWindow.win).AddTab(Messages.Messages.Playlist);
				return;
			}

			if (SelectedItemsCount() <= 0)
			{
				var nice_message = new Messages.NiceMessageBox();
				nice_message.SetNoItemSelected();
				nice_message.Show();
				return;
			}

			if (tbIsCreateFolder.IsChecked == true)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ChoosenFolderPath);
				}
				catch
				{
					// On failure the form stays open and nothing is queued.
					System.Windows.MessageBox.Show(string.Format(this.FindResource("Cant_access_to_folder").ToString() + System.Environment.NewLine + ChoosenFolderPath));
					return;
				}
			}
			// The numbering preference is written and saved only when it differs from the stored
			// value.
			if (Configuration.ConfigurationManager.Instance.AddNumbering != (AddNumbering.IsChecked == true))
			{
				Configuration.ConfigurationManager.Instance.AddNumbering = AddNumbering.IsChecked == true;
				Configuration.ConfigurationManager.Instance.Save();
			}
			Parser.Tasks.TaskConfig config;
			if (tbIsAudioFormat.IsChecked == true)
			{
				config = new Parser.Tasks.Config.AudioTaskConfig(tbDirectoryPath.Text,
					m_format.ToLower(),
					_choosenAudioQuality, "");

			}
			else
			{
				config = new Parser.Tasks.Config.VideoTaskConfig(tbDirectoryPath.Text,
					 m_videoFormat.ToLower(),
					_choosenVideoQuality, "");
			}
			task.SetConifg(config);
            
            // The list is reversed in place, so videos are queued in the reversed order that
            // matches the countdown numbering; the form closes right after.
            if (listReverse)
			{
				optionalVideoList.Reverse();
			}
			foreach (PlaylistScreen.OptionalVideo video in optionalVideoList)
			{
				if (video.IsSelected)
					task.AddVideo(video.Url, video.ItemNumber, task.Url);
			}
			// Must be set before Close, otherwise OnClosed treats the dialog as cancelled and
			// deletes the task container.
			okButtonPressed = true;
			Close();

		}

		protected override void OnClosed(System.EventArgs e)
		{
			// Any close other than a completed download discards the task container.
			if (!okButtonPressed)
			{
				taskContainer.Delete();
			}
			base.OnClosed(e);
		}

		private void AllParticepent_Changed(object sender, System.Windows.RoutedEventArgs e)
		{
			if (optionalVideoList != null)
			{
				changeByCode = true;
				foreach (PlaylistScreen.OptionalVideo video in optionalVideoList)
				{
					video.IsSelected = tbAllParticepent.IsChecked == true;
				}
				changeByCode = false;
				UpdateTracksSelected();
                reorderList();
			}

		}

		private void AudioFormat_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// Checked can fire while the XAML is being loaded, before the other toggle field is
			// assigned, hence the null check.
			if (tbIsVideoFormat != null)
			{
				tbIsVideoFormat.IsChecked = !tbIsAudioFormat.IsChecked;
				UpdateFormatList();
				tbIsVideoFormat.IsEnabled = true;
				// The active toggle is disabled so it cannot be unchecked, which makes the pair
				// act like radio buttons.
				tbIsAudioFormat.IsEnabled = false;
			}
		}

		private void VideoFormat_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbIsAudioFormat != null)
			{
				tbIsVideoFormat.IsEnabled = false;
				tbIsAudioFormat.IsEnabled = true;
				tbIsAudioFormat.IsChecked = !tbIsVideoFormat.IsChecked;
				UpdateFormatList();
			}
		}

		private string m_format;
		private string m_videoFormat;
		private void ChooseFormat_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// The first character of each enum name is dropped; the rest is what UpdateFormatList
			// selects and what the task config receives in lowercase.
			m_format = Configuration.ConfigurationManager.Instance.ChoosenAudioFormat.ToString().Remove(0, 1);
			m_videoFormat = Configuration.ConfigurationManager.Instance.ChoosenVideoFormat.ToString().Remove(0, 1);
			UpdateFormatList();
		}

		private void ChooseFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (ChooseFormat.SelectedValue != null)
			{
				if (tbIsVideoFormat.IsChecked == true)
					m_videoFormat = ChooseFormat.SelectedValue.ToString();
				else
					m_format = ChooseFormat.SelectedValue.ToString();
			}
		}

		private void UpdateFormatList()
		{
			if (tbIsVideoFormat.IsChecked == true)
			{
				ChooseFormat.ItemsSource = Configuration.ConfigurationManager.Instance.AllVideoFormats();
				ChooseFormat.SelectedValue = m_videoFormat;
			}
			else
			{
				ChooseFormat.ItemsSource = Configuration.ConfigurationManager.Instance.AllAudioFormats();
				ChooseFormat.SelectedValue = m_format;
			}
			UpdateQualityList();
		}

		private string ChoosenFolderPath
		{
			get
			{
				return tbDirectoryPath.Text;
			}
			set
			{
				_baseFolder = value;
				tbDirectoryPath.Text = _baseFolder + "\\" + NewFolderName;
			}
		}

		private string NewFolderName
		{
			get
			{
				return Parser.Utils.MakeValidFileName(tbDirectoryCreateFolderName.Text);
			}
			set
			{
				string newName = Parser.Utils.MakeValidFileName(value);
				if (newName.Length > MaxFolderLength)
				{
					newName = newName.Substring(0, MaxFolderLength);
				}
				tbDirectoryCreateFolderName.Text = newName;
			}
		}

		private int MaxFolderLength
		{
			get
			{
				// For a 100-character base folder this gives min(158, 247) = 158; for an
				// 8-character one it is capped at 247.
				return System.Math.Min(258 - _baseFolder.Length, 247);
			}
		}

		private void ChangePath()
		{
			if (tbIsCreateFolder.IsChecked == true)
			{
				tbDirectoryPath.Text = _baseFolder + "\\" + NewFolderName;
			}
			else
			{
				tbDirectoryPath.Text = _baseFolder;
			}
		}

		private void ChangeDirectoryButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
			fd.SelectedPath = Configuration.ConfigurationManager.Instance.ChoosenFolder;
			if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				if (GuiUtils.CanAcceessPath(fd.SelectedPath))
				{
					_baseFolder = fd.SelectedPath;
					ChangePath();
					WarnDeletedVideo();
				}
				else
				{
					Messages.NiceMessageBox nmBox = new Messages.NiceMessageBox();
					nmBox.SetForOutFile(fd.SelectedPath);
					nmBox.Show();
				}
			}
		}

		private void IsCreateFolder_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbDirectoryCreateFolderName != null)
			{
				tbDirectoryCreateFolderName.IsEnabled = true;
				ChangePath();
			}
		}

		private void IsCreateFolder_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbDirectoryCreateFolderName != null)
			{
				tbDirectoryCreateFolderName.IsEnabled = false;
				ChangePath();
			}
		}

		private void CreateFolderName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			ChangePath();
		}

		private void WarnDeletedVideo()
		{
            try
            {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(ChoosenFolderPath);
                    System.IO.DirectoryInfo baseDirectory = new System.IO.DirectoryInfo(_baseFolder);
                    System.Collections.Generic.List<bool> newSelection = new System.Collections.Generic.List<bool>();
                    int skipCounter = 0;
                    foreach (PlaylistScreen.OptionalVideo video in optionalVideoList)
                    {
                        // A video counts as downloaded when any file named after its title, with
                        // any extension, exists in the target or base folder.
                        bool alreadyDownloaded = (dirInfo.Exists && dirInfo.GetFiles(video.FileSystemTitle + ".*").Length > 0 ||
                                     (baseDirectory.Exists && baseDirectory.GetFiles(video.FileSystemTitle + ".*").Length > 0));
                        if (alreadyDownloaded)
                            skipCounter++;
                        // The new selection is computed up front and applied only if the user
                        // answers Yes; its indexes line up with optionalVideoList.
                        newSelection.Add(video.IsSelected && !alreadyDownloaded);
                    }
                    if (skipCounter > 0)
                    {
                        Messages.NiceMessageBox nmBox = new Messages.NiceMessageBox();
                        nmBox.SetAlreadyDownloadedInPlaylist(skipCounter);
                        nmBox.ShowDialog();
                        if (nmBox.ExitButton == Messages.NiceMessageBox.ExitButtonTypes.Yes)
                        {
                            for (int i = 0; i < optionalVideoList.Count; i++)
                            {
                                // Each assignment raises item_PropertyChanged, which refreshes the
                                // counter and renumbers.
                                optionalVideoList[i].IsSelected = newSelection[i];
                            }
                        }
                    }
                    
            }
		    catch (System.IO.IOException)
            {
                Core.CoreManager.Instance.AddError("GetFiles", 998);
            }

        }
        #endregion

		private void ChooseQuality_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			_choosenAudioQuality = Configuration.ConfigurationManager.Instance.ChoosenAudioQuality;
			_choosenVideoQuality = Configuration.ConfigurationManager.Instance.ChoosenVideoQuality;
			_customAudioQuality = Configuration.ConfigurationManager.Instance.CustomAudioQuality;
			_customVideoQuality = Configuration.ConfigurationManager.Instance.CustomVideoQuality;
			UpdateQualityList();
		}

		private void ChooseQuality_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// UpdateQualityList clears this flag so that selections made by code do not switch the
			// mode to custom; it is reset here after every change.
			if (changeQualityListByUser)
			{
				if (ChooseQuality.SelectedValue != null)
				{
					if (tbIsVideoFormat.IsChecked == true)
					{
						// SelectedIndex is cast straight to the enum, so the quality list order
						// must match the enum values.
						_customVideoQuality = (Configuration.VideoQuality)ChooseQuality.SelectedIndex;
						_choosenVideoQuality = _customVideoQuality;
					}
					else
					{
						_customAudioQuality = (Configuration.AudioQuality)ChooseQuality.SelectedIndex;
						_choosenAudioQuality = _customAudioQuality;
					}
				}
				tbIsCustomQuality.IsChecked = true;
				// Called directly because IsChecked may already be true, in which case the Checked
				// event does not fire again.
				CustomQuality_Checked(this, null);
			}
			changeQualityListByUser = true;
		}

		private void UpdateQualityList()
		{
			// The flag stays false until the next SelectionChanged resets it.
			changeQualityListByUser = false;
			if (tbIsVideoFormat.IsChecked == true)
			{
				ChooseQuality.ItemsSource = Configuration.ConfigurationManager.Instance.AllVideoQualities();
				if (tbIsCustomQuality.IsChecked == true)
					ChooseQuality.SelectedIndex = (int)_customVideoQuality;
				else
					ChooseQuality.SelectedValue = null;
			}
			else
			{
				ChooseQuality.ItemsSource = Configuration.ConfigurationManager.Instance.AllAudioQualities();
				if (tbIsCustomQuality.IsChecked == true)
					ChooseQuality.SelectedIndex = (int)_customAudioQuality;
				else
					ChooseQuality.SelectedValue = null;
			}
		}

		private void NormalQuality_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbIsNormalQuality != null && tbIsCustomQuality != null)
			{
				tbIsBestQuality.IsChecked = !tbIsNormalQuality.IsChecked;
				tbIsCustomQuality.IsChecked = !tbIsNormalQuality.IsChecked;
				tbIsBestQuality.IsEnabled = true;
				tbIsCustomQuality.IsEnabled = true;
				tbIsNormalQuality.IsEnabled = false;
				_choosenVideoQuality = Configuration.VideoQuality.p720;
				_choosenAudioQuality = Configuration.AudioQuality.Standard;
				UpdateQualityList();
			}
		}

		private void BestQuality_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbIsNormalQuality != null && tbIsCustomQuality != null)
			{
				tbIsNormalQuality.IsChecked = !tbIsBestQuality.IsChecked;
				tbIsCustomQuality.IsChecked = !tbIsBestQuality.IsChecked;
				tbIsBestQuality.IsEnabled = false;
				tbIsCustomQuality.IsEnabled = true;
				tbIsNormalQuality.IsEnabled = true;
				_choosenVideoQuality = Configuration.VideoQuality.p400;
				_choosenAudioQuality = Configuration.AudioQuality.Low;
				UpdateQualityList();
			}
		}
		private void CustomQuality_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tbIsNormalQuality != null && tbIsCustomQuality != null)
			{
				tbIsNormalQuality.IsChecked = !tbIsCustomQuality.IsChecked;
				tbIsBestQuality.IsChecked = !tbIsCustomQuality.IsChecked;
				tbIsBestQuality.IsEnabled = true;
				tbIsCustomQuality.IsEnabled = false;
				tbIsNormalQuality.IsEnabled = true;
				_choosenVideoQuality = _customVideoQuality;
				_choosenAudioQuality = _customAudioQuality;
				UpdateQualityList();
			}
		}

		private void AddNumbering_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.addNumbering = true;
			this.reverseListMenuItem.IsEnabled = true;
			reorderList();
		}

		private void AddNumbering_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.addNumbering = false;
			this.reverseListMenuItem.IsEnabled = false;
			reorderList();
		}

		void dataGrid1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Space && dataGrid1.SelectedItem is PlaylistScreen.OptionalVideo)
			{
				bool toCheck = !(dataGrid1.SelectedItem as PlaylistScreen.OptionalVideo).IsSelected;
				selectedRowsChangeSelection(toCheck);
			}
		}

		private void selectedRowsChangeSelection(bool toCheck)
		{
			PlaylistScreen.OptionalVideo highestItem = null;
			// SelectedCells yields one entry per cell, and cells of the same row are consecutive,
			// so comparing with the previous item acts once per row.
			foreach (System.Windows.Controls.DataGridCellInfo item in dataGrid1.SelectedCells)
			{
				if (item.Item as PlaylistScreen.OptionalVideo != highestItem)
				{
					highestItem = item.Item as PlaylistScreen.OptionalVideo;
					highestItem.IsSelected = toCheck;
				}
			}
		}
		/// <summary>
		/// Returns true if any selected row already has IsSelected equal to toCheck; this enables
		/// the menu item that would change it.
		/// </summary>
		private bool checkSelectedRowsSelection(bool toCheck)
		{
			PlaylistScreen.OptionalVideo highestItem = null;
			foreach (System.Windows.Controls.DataGridCellInfo item in dataGrid1.SelectedCells)
			{
				if (item.Item as PlaylistScreen.OptionalVideo != highestItem)
				{
					highestItem = item.Item as PlaylistScreen.OptionalVideo;
					if (highestItem.IsSelected == toCheck)
						return true;
				}
			}
			return false;
		}

		private void dataGrid1_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
		{
			if (e.Column.SortMemberPath == "Length")
			{
				System.Windows.Controls.DataGridColumn column = e.Column;
				System.Collections.IComparer comparer = null;

				// Prevent the built-in sort from sorting
				e.Handled = true;

				// Alternates the direction, starting with ascending when the column is unsorted or
				// descending.
				System.ComponentModel.ListSortDirection direction =
					(column.SortDirection != System.ComponentModel.ListSortDirection.Ascending)
						? System.ComponentModel.ListSortDirection.Ascending
						: System.ComponentModel.ListSortDirection.Descending;

				column.SortDirection = direction;

				System.Windows.Data.ListCollectionView lcv =
					(System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid1.ItemsSource);

				comparer = new ResultSort(direction);
				lcv.CustomSort = comparer;
			}
		}

		private void dataGrid1_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			(sender as System.Windows.Controls.DataGrid).SelectedIndex = 0;
			(sender as System.Windows.Controls.DataGrid).MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
		}

		private void dataGrid1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				DownloadSelectedItems();
			}
		}
	}
}
