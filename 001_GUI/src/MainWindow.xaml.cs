using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AuthenticationManager;
using AutoDetect;
using Configuration;
using GUI.Messages;
using Parser;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;

namespace GUI
{
    /// <summary>
    /// The main window: the list of tasks, and what the other windows reach through MainWindow.win
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Statics

        /// <summary>
        /// The running main window
        /// </summary>
        public static Window win;

        /// <summary>
        /// The name of the product, put into the texts in place of the names they were written with
        /// </summary>
        public static string ApplicationName = "YouTube By Click";
        /// <summary>
        /// Copied when the type initializes; a later assignment to ApplicationName does not change
        /// it.
        /// </summary>
        public static string appName = ApplicationName;

        /// <summary>
        /// The program's logo, in the sizes the windows show it
        /// </summary>
        public static ImageSource LogoBrush = new BitmapImage(GetThumb());
        /// <summary>
        /// The same image object as LogoBrush; TitleBar reads it in its constructor.
        /// </summary>
        public static ImageSource m_RegularSmall = LogoBrush;

        /// <summary>
        /// Places in the options that open the premium offer, named in its address
        /// </summary>
        public enum Options
        {
            SpeedLimit
        }

        public static MenuItem CreateMenuItem(string header)
        {
            return new MenuItem { Header = header };
        }

        /// <summary>
        /// Shows the image of a pack URI beside a menu item
        /// </summary>
        public static void SetMeunImage(MenuItem item, string packUri)
        {
            item.Icon = new Image { Source = new BitmapImage(new Uri(packUri, UriKind.Relative)), Width = 16, Height = 16 };
        }

        /// <summary>
        /// The picture of a task that has none of its own
        /// </summary>
        public static Uri GetThumb()
        {
            return new Uri("pack://application:,,,/GUI;component/Images/logo.png");
        }

        #endregion

        #region Members

        /// <summary>
        /// These instances are handed both to ParserManager and to the options window, so both work
        /// with the same objects.
        /// </summary>
        private AuthenticatorBase m_YouTubeAuthenticator = new GoogleChromeAuthenticator();
        private AuthenticatorBase m_FacebookAuthenticator = new FormAuthenticator("https://www.facebook.com/login.php", "email", "pass", "c_user");
        private AuthenticatorBase m_InstagramAuthenticator = new FormAuthenticator("https://www.instagram.com/accounts/login/", "username", "password", "sessionid");
        private AuthenticatorBase m_NiconicoAuthenticator = new FormAuthenticator("https://account.nicovideo.jp/login", "mail_tel", "password", "user_session");
        private AuthenticatorBase m_VKAuthenticator = new FormAuthenticator("https://vk.com/login", "email", "pass", "remixsid");
        private AuthenticatorBase m_TiktokAuthenticator = new FormAuthenticator("https://www.tiktok.com/login/phone-or-email/email", "username", "password", "sessionid");

        private ParserManager m_ParserManager;
        private TasksManager m_TasksManager;
        private AutoDetectManager m_AutoDetectManager;
        private SearchTaskControl m_SearchTaskControl;
        private System.Windows.Forms.NotifyIcon m_TrayIcon;

        #endregion

        public MainWindow()
        {
            // The named XAML elements (titleBar, the panels, the drop-downs) are null until this
            // has run.
            InitializeComponent();
            // Set first, so windows opened from here on can reach the main window.
            win = this;
            LanguageManager.Instance.SetLanguage(Resources);
            Title = ApplicationName;
            Icon = LogoBrush;

            m_ParserManager = new ParserManager(m_YouTubeAuthenticator, m_FacebookAuthenticator, m_InstagramAuthenticator,
                m_NiconicoAuthenticator, m_VKAuthenticator, m_TiktokAuthenticator, new CookieAdder());
            m_TasksManager = new TasksManager(m_ParserManager);
            m_AutoDetectManager = new AutoDetectManager(m_ParserManager);

            m_TrayIcon = new System.Windows.Forms.NotifyIcon();
            // The tray shows the icon of the running executable.
            m_TrayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            m_TrayIcon.Text = ApplicationName;
            m_TrayIcon.Click += new EventHandler(TrayIcon_Click);

            titleBar.ShowPremiumButton(GlobalConfiguration.Instance.Limited ? Visibility.Visible : Visibility.Collapsed);
            GlobalConfiguration.Instance.ConfigLoaded += new EventHandler(GlobalConfiguration_ConfigLoaded);
            InitDropDowns();
            if (ConfigurationManager.Instance.SearchShown)
                ShowSearch();
            // Last: the row that offers resuming goes under whatever the panel already holds.
            RestoreTasks();
        }

        /// <summary>
        /// The licence server answered: the Upgrade button follows Limited, and a trial that it says is over is told
        /// </summary>
        private void GlobalConfiguration_ConfigLoaded(object sender, EventArgs e)
        {
            // The handler marshals to the UI thread, so it works whichever thread raises
            // ConfigLoaded.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                titleBar.ShowPremiumButton(GlobalConfiguration.Instance.Limited ? Visibility.Visible : Visibility.Collapsed);
                if (GlobalConfiguration.Instance.Limited && GlobalConfiguration.Instance.TrialExpired)
                    CreateMessageBox(Messages.Messages.TrialEnded);
            }));
        }

        #region Downloads

        public void DownloadAudio(string url)
        {
            url = ParserManager.FixUrl(url.Trim());
            StartTask(m_ParserManager.GetParserForUrl(url), url, AudioConfig());
        }

        public void DownloadVideo(string url)
        {
            url = ParserManager.FixUrl(url.Trim());
            StartTask(m_ParserManager.GetParserForUrl(url), url, VideoConfig());
        }

        /// <summary>
        /// Downloads a playlist with the settings of a task (e.g. the playlist a video belongs to);
        /// words that are no address (e.g. "More of" an artist) are searched on YouTube
        /// </summary>
        public void DownloadPlaylist(Core.Mechanism mechanism, string url, TaskConfig config)
        {
            Core.CoreManager.Instance.AddAction("DownloadPlaylist " + mechanism);
            url = ParserManager.FixUrl(url.Trim());
            // Words that match no address fall back to the YouTube search result parser. The
            // config is cloned so the new task does not share the settings object of the task it
            // came from.
            StartTask(m_ParserManager.GetParserForUrl(url, m_ParserManager.GetYouTubeSearchResultParser(), true), url, config.Clone());
        }

        /// <summary>
        /// The audio settings the user chose
        /// </summary>
        public AudioTaskConfig AudioConfig()
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            // Drops the first character of the enum's name; a name such as _aac would give "aac".
            return new AudioTaskConfig(cm.ChoosenFolder, cm.ChoosenAudioFormat.ToString().Substring(1), cm.ChoosenAudioQuality);
        }

        private VideoTaskConfig VideoConfig()
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            return new VideoTaskConfig(cm.ChoosenFolder, cm.ChoosenVideoFormat.ToString().Substring(1), cm.ChoosenVideoQuality);
        }

        /// <summary>
        /// Creates the task of a url with its parser, shows its row and starts it; a url no parser takes is told to the user
        /// </summary>
        private void StartTask(ParserBase parser, string url, TaskConfig config)
        {
            if (parser == null)
            {
                CanDetectMessageBox message = new CanDetectMessageBox();
                message.SetMode(CanDetectMessageBox.SheepMessageMode.CantDetectURL);
                message.ShowDialog();
                return;
            }

            // The row is shown and subscribed before the task is queued, so the queue cannot start
            // it before its events have listeners.
            Task task = TaskFactory.CreateTask(parser, config, m_ParserManager, url, m_TasksManager, null);
            ShowTask(task);
            m_TasksManager.AddTaskToQueue(task);
            if (ConfigurationManager.Instance.DownloadStartedBalloon)
                new DownloadingMessage(this).Show();
        }

        private void ShowTask(Task task)
        {
            TaskControl control = new TaskControl(TasksPanel.Children, this, GetMenuItems, m_TasksManager);
            // Newest task on top.
            TasksPanel.Children.Insert(0, control);
            control.SetTask(task);
            task.Complete += new CompleteEventHandler(Task_Complete);
            task.NewRecommendeds += new NewRecommendedsEventHandler(Task_NewRecommendeds);
        }

        /// <summary>
        /// Shows the videos a task's site recommends, in place of the ones shown before
        /// </summary>
        private void Task_NewRecommendeds(object sender, NewRecommendedsEventArgs e)
        {
            // Copied and sorted on the raising thread; the UI thread only rebuilds the panel from
            // the sorted copy.
            List<Recommendation> recommendeds = new List<Recommendation>(e.Recommendeds);
            recommendeds.Sort(new RecommendationComparer());
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RecommendedPanel.Children.Clear();
                foreach (Recommendation recommended in recommendeds)
                    RecommendedPanel.Children.Add(new RecommendedVideo(recommended, this));
            }));
        }

        /// <summary>
        /// Tells, once for each task, that its download finished, if the options say so
        /// </summary>
        private void Task_Complete(object sender, CompleteEventArgs e)
        {
            Task task = (Task)sender;
            // Removal matches by target and method, so the fresh delegate removes the one ShowTask
            // added. This runs before the option check, so a task is never told twice.
            task.Complete -= new CompleteEventHandler(Task_Complete);
            if (!ConfigurationManager.Instance.DownloadFinishedBalloon)
                return;
            // A task without a parse result is announced with an empty title.
            string title = task.ParseResult != null ? task.ParseResult.Title : "";
            Dispatcher.BeginInvoke(new Action(() => new DownloadFinishedMessage(this, title, task.ResultFilePath, task.Config.Dir).Show()));
        }

        /// <summary>
        /// Offers to resume the downloads that were saved unfinished
        /// </summary>
        private void RestoreTasks()
        {
            List<Task> tasks;
            try
            {
                tasks = m_TasksManager.LoadTasks();
            }
            catch (Exception e)
            {
                // a damaged list is not offered; the next save writes it anew
                Core.CoreManager.Instance.AddError("LoadTasks " + e.Message, 212);
                return;
            }
            if (tasks.Count == 0)
                return;

            RestoreTaskControl restore = new RestoreTaskControl(TasksPanel.Children, m_TasksManager);
            // The loaded list is kept in the closure and is resumed only if the user accepts the
            // offer.
            restore.OnRestore += (s, e) => ResumeTasks(tasks);
            TasksPanel.Children.Add(restore);
        }

        private void ResumeTasks(List<Task> tasks)
        {
            foreach (Task task in tasks)
            {
                ShowTask(task);
                // A paused task resumes itself; any other task waits in the queue.
                if (task.IsPaused)
                    task.Resume();
                else
                    m_TasksManager.AddTaskToQueue(task);
            }
        }

        private int ActiveTasks()
        {
            int active = 0;
            foreach (object child in TasksPanel.Children)
            {
                // Only TaskControl rows count; the restore and other rows are skipped.
                TaskControl control = child as TaskControl;
                if (control != null && control.Task != null && control.Task.IsActive())
                    active++;
            }
            return active;
        }

        /// <summary>
        /// The program's menu: the title bar shows it, and every task row below its own items
        /// </summary>
        private List<object> GetMenuItems(bool includeSeperator)
        {
            // Built anew on each call: a WPF menu item can belong to one menu only, so every menu
            // needs its own items.
            List<object> items = new List<object>();
            if (includeSeperator)
                items.Add(new Separator());
            items.Add(MenuItemFor("Options", (s, e) => OpenOptions(false)));
            items.Add(MenuItemFor("SelectSpeed", (s, e) => OpenSelectSpeed()));
            items.Add(MenuItemFor("My_History", (s, e) => OpenHistory()));
            // Offered only while the copy is limited.
            if (GlobalConfiguration.Instance.Limited)
                items.Add(MenuItemFor("Activate", (s, e) => OpenActivation()));
            items.Add(MenuItemFor("About_us", (s, e) => new AboutScreen { Owner = this }.ShowDialog()));
            return items;
        }

        private MenuItem MenuItemFor(string textKey, RoutedEventHandler click)
        {
            // FindResource throws when the key is missing from the resources.
            MenuItem item = CreateMenuItem(FindResource(textKey).ToString());
            item.Click += click;
            return item;
        }

        /// <summary>
        /// The subtitle goes beside the downloaded file, with its name; before the download ends, into the task's folder with its title
        /// </summary>
        public void OpenSearchForSubtitle(Task task)
        {
            string fileName = string.IsNullOrEmpty(task.ResultFilePath)
                ? System.IO.Path.Combine(task.Config.Dir, Utils.MakeValidFileName(task.ParseResult != null ? task.ParseResult.Title : "subtitle") + ".srt")
                : task.ResultFilePath;
            // a task started by name has the searched words as its url: the page is the one that was found
            string url = task.ParseResult != null && !string.IsNullOrEmpty(task.ParseResult.Url) ? task.ParseResult.Url : task.Url;
            new SubtitleDownloader(url, "", fileName).Show();
        }

        #endregion

        #region Search

        private void ShowSearch()
        {
            m_SearchTaskControl = new SearchTaskControl(SearchPanel.Children);
            m_SearchTaskControl.OnSearch += new SearchEventHandler(SearchTaskControl_OnSearch);
            m_SearchTaskControl.OnDelete += new EventHandler(SearchTaskControl_OnDelete);
            SearchPanel.Children.Add(m_SearchTaskControl);
        }

        /// <summary>
        /// Downloads the first YouTube result of the words, or lists the results to choose from
        /// </summary>
        private void SearchTaskControl_OnSearch(object sender, SearchEventArgs e)
        {
            // ShowResults lists the results to choose from; otherwise the first result is
            // downloaded. Searches always use the audio settings.
            ParserBase parser = e.ShowResults ? (ParserBase)m_ParserManager.GetYouTubeSearchResultParser() : m_ParserManager.GetYoutubeSearchParser();
            StartTask(parser, e.Query, AudioConfig());
        }

        /// <summary>
        /// The box took itself away and cleared SearchShown
        /// </summary>
        private void SearchTaskControl_OnDelete(object sender, EventArgs e)
        {
            // Cleared so the search button can show the box again.
            m_SearchTaskControl = null;
            ConfigurationManager.Instance.Save();
        }

        #endregion

        #region Premium

        /// <summary>
        /// Tells that a feature is premium-only, or that the trial ended
        /// </summary>
        public void CreateMessageBox(Messages.Messages msg)
        {
            // Modal: the caller waits until the notice is closed.
            TialEnded notice = new TialEnded();
            notice.setMessage(msg);
            notice.Owner = this;
            notice.ShowDialog();
        }

        public void ShowMessage(Messages.Messages msg)
        {
            CreateMessageBox(msg);
        }

        /// <summary>
        /// SelectTab, AddTab, UpgradeToPremium and ShowMessage all only show this same notice.
        /// </summary>
        public void SelectTab(Messages.Messages msg)
        {
            CreateMessageBox(msg);
        }

        public void AddTab(Messages.Messages msg)
        {
            CreateMessageBox(msg);
        }

        public void UpgradeToPremium(Messages.Messages msg)
        {
            CreateMessageBox(msg);
        }

        #endregion

        #region Events

        private void DownloadAudioButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadTypedUrl(AudioConfig());
        }

        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadTypedUrl(VideoConfig());
        }

        /// <summary>
        /// Downloads the url the user types; a video that is part of a playlist asks whether to download the video or the playlist
        /// </summary>
        private void DownloadTypedUrl(TaskConfig config)
        {
            EnterUrlWindow window = new EnterUrlWindow { Owner = this };
            window.ShowDialog();
            // ShowDialog blocks, so Url is read after the window closes; an empty or blank entry
            // does nothing.
            if (window.Url.Trim() == "")
                return;

            string url = ParserManager.FixUrl(window.Url.Trim());
            ParserBase parser = m_ParserManager.GetParserForUrl(url);
            ParserBase playlist = m_ParserManager.GetParserForUrl(url, true);
            // Asks only when the url's own parser takes it as a single video and a playlist parser
            // other than DefaultParser also matches. X cancels, No downloads the playlist, Yes
            // keeps the video.
            if (parser != null && !parser.IsPlaylist(url) && playlist != null && !(playlist is Parser.Parsers.DefaultParser))
            {
                NiceMessageBox question = new NiceMessageBox();
                question.SetPartOfPlaylist();
                question.ShowDialog();
                if (question.ExitButton == NiceMessageBox.ExitButtonTypes.X)
                    return;
                if (question.ExitButton == NiceMessageBox.ExitButtonTypes.No)
                    parser = playlist;
            }
            StartTask(parser, url, config);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // At most one search box is shown.
            if (m_SearchTaskControl != null)
                return;
            // Saved, so the next start shows the box again.
            ConfigurationManager.Instance.SearchShown = true;
            ConfigurationManager.Instance.Save();
            ShowSearch();
        }

        private void InitDropDowns()
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            // The chosen enum values go in as int, and DropDown_SelectedChanged casts ChoosenItem
            // straight back to these enums.
            audioFormatDropDown.InitValus(cm.AllAudioFormats(), (int)cm.ChoosenAudioFormat);
            audioQualityDropDown.InitValus(cm.AllAudioQualities(), (int)cm.ChoosenAudioQuality);
            videoFormatDropDown.InitValus(cm.AllVideoFormats(), (int)cm.ChoosenVideoFormat);
            videoQualityDropDown.InitValus(cm.AllVideoQualities(), (int)cm.ChoosenVideoQuality);
        }

        /// <summary>
        /// The formats and qualities chosen in the toolbar are those of the next downloads
        /// </summary>
        private void DropDown_SelectedChanged(object sender, EventArgs e)
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            // All four choices are stored and saved, whichever drop-down changed.
            cm.ChoosenAudioFormat = (AudioFormat)audioFormatDropDown.ChoosenItem;
            cm.ChoosenAudioQuality = (AudioQuality)audioQualityDropDown.ChoosenItem;
            cm.ChoosenVideoFormat = (VideoFormat)videoFormatDropDown.ChoosenItem;
            cm.ChoosenVideoQuality = (VideoQuality)videoQualityDropDown.ChoosenItem;
            cm.Save();
        }

        private void TitleBar_ContextMenuClick(object sender, EventArgs e)
        {
            ContextMenu menu = new ContextMenu();
            foreach (object item in GetMenuItems(false))
                menu.Items.Add(item);
            // The menu opens under the element that was clicked, the menu button or the image.
            menu.PlacementTarget = (UIElement)sender;
            menu.IsOpen = true;
        }

        private void TitleBar_ExitClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OpenSelectSpeed()
        {
            new SelectSpeedScreen { Owner = this }.ShowDialog();
            // Saved after the dialog closes, keeping what it changed.
            ConfigurationManager.Instance.Save();
        }

        private void OpenHistory()
        {
            BackupWindow history = new BackupWindow { Owner = this };
            history.RestoreClick += new RoutedEventHandler(BackupWindow_RestoreClick);
            history.ShowDialog();
        }

        /// <summary>
        /// Opens a backup of the history (the file "Send Backup" made) as a playlist, to choose what to download again
        /// </summary>
        private void BackupWindow_RestoreClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() == true)
                StartTask(new Parser.Parsers.HistoryParser(), dialog.FileName, AudioConfig());
        }

        private void OpenActivation()
        {
            new ActivationWindow { Owner = this }.ShowDialog();
            // Activation may change Limited, so the Upgrade button is set again.
            titleBar.ShowPremiumButton(GlobalConfiguration.Instance.Limited ? Visibility.Visible : Visibility.Collapsed);
        }

        private void OpenOptions(bool autoDetectMode)
        {
            new OptionWindow.OptionWindow(autoDetectMode, m_AutoDetectManager, m_FacebookAuthenticator, m_YouTubeAuthenticator, m_InstagramAuthenticator,
                m_NiconicoAuthenticator, m_VKAuthenticator, m_TiktokAuthenticator, m_TasksManager) { Owner = this }.ShowDialog();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ActiveTasks() > 0)
            {
                NiceMessageBox question = new NiceMessageBox();
                question.SetDownloadInProgress();
                question.ShowDialog();
                // Anything but Yes, the X included, keeps the window open.
                if (question.ExitButton != NiceMessageBox.ExitButtonTypes.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // the running downloads stop here (no waiting one starts in their place) and are saved as paused;
            // the next start offers to resume them
            m_TasksManager.SuspendQueue();
            foreach (object child in TasksPanel.Children)
            {
                TaskControl control = child as TaskControl;
                if (control != null && control.Task != null && control.Task.IsActive())
                    control.Task.Pause(true);
            }
            // Saved after pausing, so the running downloads are recorded as paused.
            m_TasksManager.SaveAllTasks(true);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A NotifyIcon that is not disposed can stay in the notification area after the
            // program exits.
            m_TrayIcon.Dispose();
        }

        /// <summary>
        /// Minimized, the window goes to the tray if the options say so
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized && ConfigurationManager.Instance.MinimizeToTray)
            {
                Hide();
                m_TrayIcon.Visible = true;
            }
            else if (m_TrayIcon.Visible)
            {
                m_TrayIcon.Visible = false;
                Show();
            }
        }

        private void TrayIcon_Click(object sender, EventArgs e)
        {
            Show();
            // Setting Normal raises StateChanged, which hides the tray icon.
            WindowState = WindowState.Normal;
            Activate();
        }

        #endregion
    }
}
