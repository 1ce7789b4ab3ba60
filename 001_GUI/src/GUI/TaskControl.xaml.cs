/*
 * Drives one row of the download list: it binds to a Task, mirrors the task's settings, parse
 * result and state into labels, images and buttons, and removes itself from the container it was
 * given when the task goes away. SetTask has to run after construction, because it subscribes to
 * the task's events through HandleTask. Each event handler first re-posts itself to the UI thread
 * through TryInvoke, then updates controls and raises ProgressChanged. For playlist tasks,
 * ExpandPlaylist adds MiniTaskControl children in batches of ten on a 20 ms timer and grows the
 * row's height; ExpandPlaylist_Click switches the row between its collapsed and expanded heights.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Parser;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using System.Windows.Media.Animation;
using Configuration;
using System.Windows.Media.Effects;

namespace GUI
{
    public partial class TaskControl
    {
        /// <summary>
        /// Null until SetTask runs; most handlers and both delete methods dereference it.
        /// </summary>
        private Task _task;
        /// <summary>
        /// The collection this row removes itself from on deletion, passed in by whoever creates
        /// the row.
        /// </summary>
        private UIElementCollection _myContainer;
        /// <summary>
        /// Compared against in ApplyImage to skip repeats; an error event carrying NoError resets
        /// it to null.
        /// </summary>
        private string _existingImage;
        private MainWindow _mainWindow;
        /// <summary>
        /// Collapsed height, taken from the XAML-defined Height in the constructor;
        /// ExpandPlaylist_Click compares Height against it to decide whether to open or close.
        /// </summary>
        private double _minHeight;
        /// <summary>
        /// Height the row reaches with the mini rows added so far; kept in step by ExpandPlaylist
        /// and NewMini_Deleted.
        /// </summary>
        private double _expandedHeight;
        /// <summary>
        /// Backing delegate of the ProgressChanged event; the task handlers invoke it with this row
        /// as sender.
        /// </summary>
        private EventHandler _progressChanged;
        /// <summary>
        /// When true, each mini row added by ExpandPlaylist also raises the visible Height, not
        /// just _expandedHeight.
        /// </summary>
        private bool _supposeToOpenWhenCompleted;
        private TasksManager _tasksManager;

        /// <summary>
        /// Called with true to get the shared menu entries, and handed on to every MiniTaskControl.
        /// </summary>
        private GetMenuItemsDelegeta _parentMenuItemCreationFunction;
        /// <summary>
        /// Set by HandleLinkToOriginal and passed to DownloadPlaylist when the related-playlist
        /// button is clicked.
        /// </summary>
        private string _relatedPlaylist;

        /// <summary>
        /// Index of the next inner task to wrap, which is also the number of mini rows added so
        /// far.
        /// </summary>
        private int _currentAddedPlaylistVideos;
        /// <summary>
        /// Created on the first ExpandPlaylist call; each tick adds the next batch until every
        /// inner task has a mini row.
        /// </summary>
        private System.Windows.Forms.Timer _myTimer;
        /// <summary>
        /// True only while Source_Changed is attached to a downloading bitmap, so the handler
        /// detaches from that bitmap alone.
        /// </summary>
        private bool _waitForImageDownload;
        /// <summary>
        /// Starts empty, so HandleSource ignores an empty source and applies any other.
        /// </summary>
        private string _source = "";

        public TaskControl(UIElementCollection parentContainer, MainWindow mainWindow, GetMenuItemsDelegeta parentMenuItemCreationFunction, TasksManager tasksManager)
        {
            
            InitializeComponent();
            this._tasksManager = tasksManager;
            LanguageManager.Instance.SetLanguage(this.Resources);
            _myContainer = parentContainer;
            _mainWindow = mainWindow;
            // Must follow InitializeComponent, because Height only holds the XAML value after it
            // runs.
            this._minHeight = this.Height;
            this._parentMenuItemCreationFunction = parentMenuItemCreationFunction;
            // The context menu is built on the first right click, not here.
            MouseRightButtonDown += new MouseButtonEventHandler(TaskControl_MouseRightButtonDown);
        }

        private void TaskControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler removes itself, so the menu is built once; later right clicks use the
            // menu already attached to ProgressIndicatorGrid.
            this.MouseRightButtonDown -= new MouseButtonEventHandler(TaskControl_MouseRightButtonDown);

            this.SetContextMenu();
        }

        public Task Task
        {
            get { return _task; }
        }

 

        /// <summary>
        /// Binds the row to a task: fills the labels from its config, subscribes to its events,
        /// wires the pause/resume button and title, and applies whatever parse result already
        /// exists. A task still being parsed gets its image, format, length and playlist state
        /// later, from OnParseFinished.
        /// </summary>
        internal void SetTask(Task task)
        {
            this._task = task;
            // The tooltip keeps the full directory, while the label shows the shortened form.
            DirLabel.Content = GuiUtils.ShrinkFolderName(task.Config.Dir, 12);
            DirLabel.ToolTip = task.Config.Dir;
            FormatLabel.Content = task.Config.Format.ToUpper();
            QualityLabel.Content = task.Config.QualityToString();
            HandleTask();
            HandleSource(task.GetSource());
            this.PauseResumeButton.SetTask(_task, this._tasksManager);
            this.PauseResumeButton.OnRetryClick += new EventHandler(pauseResumeButton_OnRetryClick);
            this.PauseResumeButton.OnDelete += new EventHandler(pauseResumeButton_OnDelete);
            this.TitleTextBlock.SetTask(task);
            this.TitleTextBlock.SetTaskControl(this);
            // The progress bar receives true only when a parse result exists and has a non-empty
            // title.
            if (task.ParseResult != null && task.ParseResult.Title != "" && task.ParseResult.Title != null)
            {
                this.ProgressBar.SetTask(task, true);
            }
            else
            {
                this.ProgressBar.SetTask(task, false);
            }

            // Before parsing there is no image to show; OnParseFinished applies it later.
            if (task.ParseResult != null)
            {
                this.ApplyImage(task.ParseResult.Image);
            }

            this.LengthLabel.Content = Utils.SecondsToString(task.Length);
            // Both calls are safe with a null ParseResult, since their type checks fail on null
            // and nothing happens.
            this.HandlePlaylist(task.ParseResult);
            this.HandleLinkToOriginal(task.ParseResult);
        }

        void pauseResumeButton_OnDelete(object sender, EventArgs e)
        {
            this.Delete();
        }

        private void SetContextMenu()
        {
            // The menu starts with the pause/resume button's own items, followed by a separator,
            // the subtitle item, another separator and then the shared items.
            ContextMenu targetContextMenu = this.PauseResumeButton.GetTaskContextMenuItems();
            List<object> sharedMenuItems = this._parentMenuItemCreationFunction(true);

            targetContextMenu.Items.Add(new Separator());  // set separator

            var SubtitleDownload = MainWindow.CreateMenuItem(this.FindResource("Download_subtitle").ToString());
            SubtitleDownload.Click += new RoutedEventHandler(SubtitleDownload_Click);

            MainWindow.SetMeunImage(SubtitleDownload, "/GUI;component/Images/ContextMenu/subtitle.png");

            targetContextMenu.Items.Add(SubtitleDownload);


            targetContextMenu.Items.Add(new Separator());  // set separator
            foreach (var item in sharedMenuItems) { targetContextMenu.Items.Add(item); }

            this.ProgressIndicatorGrid.ContextMenu = targetContextMenu;
        }

        /// <summary>
        /// Opens the main window's subtitle search for this row's task.
        /// </summary>
        private void SubtitleDownload_Click(object sender, RoutedEventArgs e)
        { 
            ((MainWindow)MainWindow.win).OpenSearchForSubtitle(this._task);  // open in subtitle section
        }
        
        /// <summary>
        /// Subscribes the seven task events the row reacts to; StopHandleTask removes the same
        /// seven.
        /// </summary>
        private void HandleTask()
        {
            this._task.OnDelete += new EventHandler(OnTaskDelete);
            this._task.ParseFinished += new ParserFinishEventHandler(OnParseFinished);
            this._task.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
            this._task.Complete += new CompleteEventHandler(OnTaskComplete);
            this._task.AuthenticationNeeded += new AuthenticationNeededEventHandler(OnAuthenticationNeeded);
            this._task.Error += new ErrorEventHandler(OnTaskError);
            this._task.PlaylistChooseNeeded += new PlaylistChooseNeededEventHandler(OnPlaylistChooseNeeded);
        }

        private void StopHandleTask()
        {
            // Removing a fresh delegate still works, because delegates compare equal when they
            // have the same target and method.
            this._task.OnDelete -= new EventHandler(OnTaskDelete);
            this._task.ParseFinished -= new ParserFinishEventHandler(OnParseFinished);
            this._task.ProgressChanged -= new ProgressChangedEventHandler(OnProgressChanged);
            this._task.Complete -= new CompleteEventHandler(OnTaskComplete);
            this._task.AuthenticationNeeded -= new AuthenticationNeededEventHandler(OnAuthenticationNeeded);
            this._task.Error -= new ErrorEventHandler(OnTaskError);
            this._task.PlaylistChooseNeeded -= new PlaylistChooseNeededEventHandler(OnPlaylistChooseNeeded);
        }

        /// <summary>
        /// Runs when the task itself reports deletion: it detaches from the task, leaves the
        /// container and tells listeners. Off the UI thread it re-posts itself asynchronously and
        /// returns at once.
        /// </summary>
        private void OnTaskDelete(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(OnTaskDelete);
                TryInvoke(method, false, sender, e);
                return;
            }
            this.StopHandleTask();
            this._myContainer.Remove(this);
            _progressChanged(this, new EventArgs());
        }

        /// <summary>
        /// True when part occurs at least twice, because the first and last match positions then
        /// differ; for whole "a|x|b|x|" and part "|x|", IndexOf gives 1 and LastIndexOf gives 5, so
        /// the result is true.
        /// </summary>
        private bool appearsTwice(string whole, string part)
        {
            int index = whole.IndexOf(part);
            return ((index != -1) && (index != whole.LastIndexOf(part)));
        }

        /// <summary>
        /// A playlist with one video is added straight to the sending PlaylistTask without a
        /// dialog, on whatever thread raised the event. The one exception is the special-cased
        /// source when that video's URL holds the marker string twice.
        /// </summary>
        private void OnPlaylistChooseNeeded(object sender, PlaylistChooseNeededEventArgs e)
        {
            if (e.PlaylistDetails.Videos.Count == 1 && (e.PlaylistDetails.Source != "Instagram" || (e.PlaylistDetails.Source == "Instagram" && !appearsTwice(e.PlaylistDetails.Videos[0].VideoUrl, "|(@@)|"))))
            {
                ((PlaylistTask)sender).AddVideo(e.PlaylistDetails.Videos[0].VideoUrl, "", ((PlaylistTask)sender).Url);
            }
            else
            {
                // The choice dialog needs the UI thread, and synchronize is true here, so the
                // raising thread waits until the modal dialog closes.
                if (!this.Dispatcher.CheckAccess())
                {
                    PlaylistChooseNeededEventHandler method = new PlaylistChooseNeededEventHandler(OnPlaylistChooseNeeded);
                    TryInvoke(method, true, sender, e);
                    return;
                }

                PlaylistChooseForm playlistForm = new PlaylistChooseForm(this, (PlaylistTask)sender, e.PlaylistDetails);
                playlistForm.ShowDialog();
            }
        }

        /// <summary>
        /// The helper receives the sender, which may be an inner task; the callback then resumes
        /// this row's own task and refreshes listeners.
        /// </summary>
        private void OnAuthenticationNeeded(object sender, AuthenticationNeededEventArgs e)
        {
            // a playlist hands on the request of its video: the login is for the video that asked
            TaskAuthenticationUtils.SafeViewAuthenticationNeeded(this, (Task)sender, this._tasksManager, e, () => { this._task.AfterAuthentication(); _progressChanged(this, new EventArgs()); });
        }

        private void OnTaskError(object sender, TaskErrorEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ErrorEventHandler method = new ErrorEventHandler(OnTaskError);
                TryInvoke(method, false, sender, e);
                return;
            }
            // The error label copies the open-file label's current visibility rather than simply
            // being made visible.
            ErrorLabel.Visibility = OpenFileLabel.Visibility;
            // An aborted task is not logged as an error; every other code is logged with the task
            // URL and the enum's integer value.
            if (e.Error != TaskErrors.Aborted)
            {
                Core.CoreManager.Instance.AddError(this._task.Url, (int)e.Error);
            }
            // Clearing the remembered image lets the next ApplyImage call with a non-null image
            // take effect again.
            if (e.Error == TaskErrors.NoError)
            {
                this._existingImage = null;
            }
            _progressChanged(this, new EventArgs());
        }

        /// <summary>
        /// On completion the delete button's tooltip changes to remove-from-list; when the
        /// RemoveCompleted setting is on, the row also fades out over two seconds and then deletes
        /// itself.
        /// </summary>
        private void OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                CompleteEventHandler method = new CompleteEventHandler(OnTaskComplete);
                TryInvoke(method, false, sender, e);
                return;
            }
            DeleteButton.ToolTip = this.FindResource("Remove_from_list").ToString();
            _progressChanged(this, new EventArgs());
            if (ConfigurationManager.Instance.RemoveCompleted)
            {
                this.DeleteWithEffect(2);
            }
        }

        /// <summary>
        /// Fades opacity from 1 to 0 over the given number of seconds; the row stays in the
        /// container until anim_Completed calls Delete.
        /// </summary>
        public void DeleteWithEffect(int time)
        {
            DoubleAnimation anim = new DoubleAnimation(1.0, 0.0, TimeSpan.FromSeconds(time));
            anim.Completed += new EventHandler(anim_Completed);
            this.BeginAnimation(UIElement.OpacityProperty, anim);
        }

        void anim_Completed(object sender, EventArgs e)
        {
            this.Delete();
        }

        /// <summary>
        /// Only relays task progress to this row's listeners, after moving onto the UI thread.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                ProgressChangedEventHandler method = new ProgressChangedEventHandler(OnProgressChanged);
                TryInvoke(method, false, sender, e);
                return;
            }
            _progressChanged(this, new EventArgs());
        }

        /// <summary>
        /// With synchronize true, Dispatcher.Invoke blocks and returns the delegate's result;
        /// otherwise BeginInvoke queues it and returns the DispatcherOperation. An
        /// InvalidOperationException from either call makes the method return null instead of
        /// throwing.
        /// </summary>
        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                if (synchronize) { return this.Dispatcher.Invoke(method, args); }
                else { return this.Dispatcher.BeginInvoke(method, args); }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Refreshes every parse-dependent part of the row from the finished result: logo, image,
        /// format, length, playlist children and related-playlist button.
        /// </summary>
        private void OnParseFinished(object sender, ParsedFinishEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                ParserFinishEventHandler method = new ParserFinishEventHandler(OnParseFinished);
                TryInvoke(method, false, sender, e);
                return;
            }
            HandleSource(e.Result.Source);
            ApplyImage(e.Result.Image);
            FormatLabel.Content = e.Format.ToUpper();
            LengthLabel.Content = Utils.SecondsToString(e.SongLength);
            HandlePlaylist(e.Result);
            HandleLinkToOriginal(e.Result);

        }

        /// <summary>
        /// Acts only when both the result and the task are playlist types. Playlists with up to 100
        /// inner tasks open automatically; with 250 inner tasks the row stays collapsed and the
        /// button reads "250 videos" until clicked.
        /// </summary>
        private void HandlePlaylist(ParseResult result)
        {
            if (result is PlaylistParserResult && this._task is PlaylistTask)
            {
                PlaylistTask playlist = this._task as PlaylistTask;

                if (playlist.InnerTasks.Count < 101)
                {
                    this._supposeToOpenWhenCompleted = true;
                    this.ExpandPlaylist();
                }
                PlaylistButton.Content = playlist.InnerTasks.Count.ToString() + " videos";
                PlaylistButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds up to ten mini rows per call. For 25 inner tasks, the first call adds 0 to 9 and
        /// starts the timer, the next tick adds 10 to 19, and the following tick adds 20 to 24,
        /// after which the index reaches 25 and the timer stops.
        /// </summary>
        private void ExpandPlaylist()
        {
            PlaylistTask playlist = this._task as PlaylistTask;
            int numToDo = 10;

            while (numToDo > 0)
            {
                if (this._currentAddedPlaylistVideos >= playlist.InnerTasks.Count) { break; }
                DownloadTask task = playlist.InnerTasks[_currentAddedPlaylistVideos];
                // Each mini row lives in this row's Content panel, and its Deleted event shrinks
                // this row again.
                MiniTaskControl miniTaskControl = new MiniTaskControl(this.Content.Children, this._parentMenuItemCreationFunction, this._tasksManager);
                miniTaskControl.Deleted += new EventHandler(NewMini_Deleted);
                miniTaskControl.SetTask(task, this._tasksManager);
                this.Content.Children.Add(miniTaskControl);
                double newHeight = this.Height + miniTaskControl.Height;
                // The visible height grows only while the row is meant to be open; _expandedHeight
                // is recorded either way so a later click can restore it.
                if (this._supposeToOpenWhenCompleted) { this.Height = newHeight; }
                this._expandedHeight = newHeight;
                numToDo--;
                this._currentAddedPlaylistVideos++;
            }
            // The timer is created on the first call, and 8 is added to Height only at that
            // moment.
            if (_myTimer == null)
            {
                this.Height = this.Height + 8;
                this._myTimer = new System.Windows.Forms.Timer();
                this._myTimer.Tick += new EventHandler(myTimer_Tick);
                this._myTimer.Interval = 20;
            }

            // Once every inner task has a mini row the timer is stopped; otherwise it stays
            // enabled so the next tick adds another batch.
            if (this._currentAddedPlaylistVideos >= playlist.InnerTasks.Count)
            {
                this._myTimer.Enabled = false;
                this._myTimer.Stop();
                return;
            }
            else
            {
                this._myTimer.Enabled = true;
            }
        }

        void myTimer_Tick(object sender, EventArgs e)
        {
            this.ExpandPlaylist();
        }

        /// <summary>
        /// Shrinks both the current and the expanded height by the removed mini row's height, and
        /// relabels the button with the number of children left in the Content panel. When none
        /// remain, the playlist header row removes itself as well.
        /// </summary>
        void NewMini_Deleted(object sender, EventArgs e)
        {
            this.Height = this.Height - ((MiniTaskControl)sender).Height;
            this._expandedHeight = this._expandedHeight - ((MiniTaskControl)sender).Height;
            this.PlaylistButton.Content = this.Content.Children.Count.ToString() + " videos";
            if (this.Content.Children.Count == 0)
            {
                this.DeletePlaylistHeader();


            }
        }

        /// <summary>
        /// Shows the related-playlist button only for video results that carry a related playlist.
        /// A value without an "http" prefix is treated as a name and formatted into the More_of_x
        /// text, while a value starting with the channel URL prefix gets the channel text. Any
        /// other http value leaves the button text unchanged but still makes the button visible.
        /// </summary>
        private void HandleLinkToOriginal(ParseResult pr)
        {

            if (pr is VideoParseResult)
            {
                VideoParseResult vpr = pr as VideoParseResult;
                if (vpr.RelatedPlaylist != null)
                {
                    this._relatedPlaylist = vpr.RelatedPlaylist;


                    if (!this._relatedPlaylist.StartsWith("http"))
                    {
                        this.RelatedPlaylistButton.Content = GuiUtils.ShrinkVideoName(this.RelatedPlaylistButton, string.Format((string)this.FindResource("More_of_x"), this._relatedPlaylist), 120);
                        this.RelatedPlaylistButton.ToolTip = string.Format((string)this.FindResource("Download_more_of_x"), this._relatedPlaylist);
                    }
                    else if (this._relatedPlaylist.StartsWith("https://www.youtube.com/channel/")) //relatedplaylist is youtube channel
                    {
                        this.RelatedPlaylistButton.Content = string.Format((string)this.FindResource("Download_channel"), this._relatedPlaylist);
                        this.RelatedPlaylistButton.ToolTip = string.Format((string)this.FindResource("Download_channel_tooltip"), this._relatedPlaylist);
                    }

                    this.RelatedPlaylistButton.Visibility = Visibility.Visible;

                }
            }
        }

        /// <summary>
        /// A null image or one equal to _existingImage changes nothing. Any exception, such as the
        /// UriFormatException that a non-absolute string causes, is logged with the task URL and
        /// code 400 instead of being thrown.
        /// </summary>
        private void ApplyImage(string image)
        {
            if (this._existingImage != image)
            {
                if (image != null)
                {
                    try
                    {
                       
                        // Inside the null check this catches only the empty string, which shows
                        // the window icon at natural size; Source_Changed is called right away
                        // because there is nothing to download.
                        if (String.IsNullOrEmpty(image))
                        {
                            SongImage.Stretch = Stretch.None;
                            SongImage.Source = MainWindow.win.Icon;
                            Source_Changed(this, EventArgs.Empty);
                        }
                        else
                        {
                            BitmapImage bmpImage = new BitmapImage();

                            bmpImage.BeginInit();
                            bmpImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            bmpImage.UriSource = new Uri(image, UriKind.Absolute);
                          
                            bmpImage.EndInit();

                            this.SongImage.Source = bmpImage;
                            // A downloading bitmap raises Changed as it updates; Source_Changed
                            // then hides the placeholder and detaches itself.
                            this.SongImage.Source.Changed += new EventHandler(Source_Changed);
                            _waitForImageDownload = true;
                        }
                    }
                    catch
                    {
                        Core.CoreManager.Instance.AddError(_task.Url, 400);
                    }
                }
            }
        }

        /// <summary>
        /// Known source names map to bundled logos. An unrecognised name keeps the previous logo
        /// but still updates the two tooltips with that name.
        /// </summary>
        private void HandleSource(string source)
        {
            if (_source != source)
            {
                if (source == "Vimeo") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/vimeo.png",UriKind.Relative)); }
                else if (source == "DailyMotion") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/dailymotion.png", UriKind.Relative)); }
                else if (source == "Facebook") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/facebook.png", UriKind.Relative)); }
                else if (source == "Twitter") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/twitter.png", UriKind.Relative)); }
                else if (source == "FC2") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/fc2.png", UriKind.Relative)); }
                else if (source == "Break") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/break.png", UriKind.Relative)); }
                else if (source == "Instagram") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/instagram.png", UriKind.Relative)); }
                else if (source == "MyVideo") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/myvideo.png", UriKind.Relative)); }
                else if (source == "Rutube") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/rutube.png", UriKind.Relative)); }
                else if (source == "SoundCloud") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/soundcloud.png", UriKind.Relative)); }
                else if (source == "Tumblr") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/tumblr.png", UriKind.Relative)); }
                else if (source == "Veoh") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/veoh.png", UriKind.Relative)); }
                else if (source == "Viki") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/viki.png", UriKind.Relative)); }
                else if (source == "Vine") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/vine.png", UriKind.Relative)); }
                else if (source == "Izlesene") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/izlesene.png", UriKind.Relative)); }
                else if (source == "Zapkolik") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/zapkolik.png", UriKind.Relative)); }
                else if (source == "YouKu") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/youku.png", UriKind.Relative)); }
                else if (source == "Flickr") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/flickr.png", UriKind.Relative)); }
                else if (source == "LiveLeak") {LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/liveleak.png", UriKind.Relative)); }
                else if (source == "MetaCafe") {LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/metacafe.png", UriKind.Relative)); }
                else if (source == "Niconico") {LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/niconico.png", UriKind.Relative)); }
                else if (source == "bilibili") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/bilibili.png", UriKind.Relative)); }
                else if (source == "QQ") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/qq_video.png", UriKind.Relative)); }
                else if (source == "TikTok") { LinkToOriginal.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/Logos/tiktok.png", UriKind.Relative)); }

                // The image and the length label both open the original page (see
                // SongImage_MouseDown and TimeLabel_MouseDown), so both tooltips name the source.
                this.SongImage.ToolTip = string.Format((string)this.FindResource("Watch_on_"), source);
                this.LengthLabel.ToolTip = string.Format((string)this.FindResource("Watch_on_"), source);
                
            }
        }

        /// <summary>
        /// Hides the open-file label, and shows the length only when it is non-zero. Detaching
        /// happens only for a downloading bitmap, so the direct call made for an empty image leaves
        /// no handler to remove.
        /// </summary>
        private void Source_Changed(object sender, EventArgs e)
        {
            OpenFileLabel.Visibility = Visibility.Hidden;
            if (_task.Length != 0) { LengthLabel.Visibility = Visibility.Visible; }
            if (this._waitForImageDownload && this.SongImage.Source != null)
            {
                this.SongImage.Source.Changed -= new EventHandler(Source_Changed);
                this._waitForImageDownload = false;
            }
        }

        /// <summary>
        /// A retry clears the error label before restarting the progress bar.
        /// </summary>
        private void pauseResumeButton_OnRetryClick(object sender, EventArgs e)
        {
            ErrorLabel.Visibility = Visibility.Hidden;
            ProgressBar.Retry();
        }

        /// <summary>
        /// Logs the button-specific action before running the shared deletion path.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("DeleteFromX");
            Delete();
        }

        /// <summary>
        /// Logs an extra action when a task is deleted before it completes, then deletes the task
        /// and removes the row.
        /// </summary>
        public void Delete()
        {
            if (_task.TaskStatus != Parser.Tasks.TaskStatus.Completed)
            {
                Core.CoreManager.Instance.AddAction("DeleteBeofreCompletion");
            }
            _task.Delete();
             this._myContainer.Remove(this);
        }

        /// <summary>
        /// Unlike Delete, this removes the row first, and calls DeleteOnlyMain on a playlist task
        /// instead of Delete; a non-playlist task falls back to Delete.
        /// </summary>
        public void DeletePlaylistHeader()
        {
            if (_task.TaskStatus != Parser.Tasks.TaskStatus.Completed)
            {
                Core.CoreManager.Instance.AddAction("DeleteBeofreCompletion");
            }
            this._myContainer.Remove(this);

            var playlistTask = this._task as PlaylistTask;

            if (playlistTask != null)
            {
                playlistTask.DeleteOnlyMain();
            }
            else
            {
                _task.Delete();
            }
        }

        /// <summary>
        /// Clicking the image and clicking the length label both log the same action and open the
        /// task URL through the pause/resume button.
        /// </summary>
        private void SongImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("OpenUrlImage");
            this.PauseResumeButton.OpenUrl();
        }

        private void TimeLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("OpenUrlImage");
            this.PauseResumeButton.OpenUrl();
        }

        /// <summary>
        /// Swaps all nine background pieces to their -mo hover variants; UserControl_MouseLeave
        /// puts the plain images back.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.backgroundlefttop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundlefttop-mo.png", UriKind.Relative)); 
            this.backgroundleft.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundleft-mo.png", UriKind.Relative)); 
            this.backgroundleftbottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundleftbottom-mo.png", UriKind.Relative)); 
            this.backgroundrighttop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundrighttop-mo.png", UriKind.Relative)); 
            this.backgroundright.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundright-mo.png", UriKind.Relative)); 
            this.backgroundrightbottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundrightbottom-mo.png", UriKind.Relative)); 
            this.backgroundmiddletop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddletop-mo.png", UriKind.Relative)); 
            this.backgroundmiddle.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddle-mo.png", UriKind.Relative)); 
            this.backgroundmiddlebottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddlebottom-mo.png", UriKind.Relative)); 
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.backgroundlefttop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundlefttop.png", UriKind.Relative)); 
            this.backgroundleft.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundleft.png", UriKind.Relative)); 
            this.backgroundleftbottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundleftbottom.png", UriKind.Relative)); 
            this.backgroundrighttop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundrighttop.png", UriKind.Relative)); 
            this.backgroundright.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundright.png", UriKind.Relative)); 
            this.backgroundrightbottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundrightbottom.png", UriKind.Relative)); 
            this.backgroundmiddletop.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddletop.png", UriKind.Relative)); 
            this.backgroundmiddle.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddle.png", UriKind.Relative)); 
            this.backgroundmiddlebottom.Source = new BitmapImage(new Uri(@"/GUI;component/Images/TaskControl/background/backgroundmiddlebottom.png", UriKind.Relative));
        }

        /// <summary>
        /// Logs the action, then lets the pause/resume button open the task's folder.
        /// </summary>
        private void DirLabel_Click(object sender, RoutedEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("ShowInFolderDirLabel");
            this.PauseResumeButton.OpenFolderAndSelectFileIfDownloadCompelte();
        }

        /// <summary>
        /// Listeners are stored in _progressChanged, which every task handler invokes after
        /// updating the row.
        /// </summary>
        public event EventHandler ProgressChanged
        {
            add { _progressChanged += value; }
            remove { _progressChanged -= value; }
        }

        /// <summary>
        /// Starts a download of the related playlist or channel with this task's configuration.
        /// </summary>
        private void ReleatedPlaylist_Click(object sender, RoutedEventArgs e)
        {
            this._mainWindow.DownloadPlaylist(Core.Mechanism.playlistSearchButton, this._relatedPlaylist, this._task.Config);
        }

        /// <summary>
        /// Opens the row only when Height exactly equals the collapsed height, and collapses it
        /// otherwise. The first opening with no mini rows added yet starts the batched expansion,
        /// then jumps straight to the expanded height.
        /// </summary>
        private void ExpandPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (this.Height == this._minHeight)
            {
                _supposeToOpenWhenCompleted = true;
                if (this._currentAddedPlaylistVideos == 0) { this.ExpandPlaylist(); }
                this.Height = this._expandedHeight;
            
            }
            else
            {
                // Clearing the flag also stops batches still coming from the timer from growing
                // the collapsed row.
                this.Height = this._minHeight;
                _supposeToOpenWhenCompleted = false;
            }

             
        }
    }
}
