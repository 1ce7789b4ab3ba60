/*
 * Drives the per-task action area of a download list row: one XAML pause button, lazily built
 * play, resume and retry buttons, and a context menu whose items mirror those buttons. SetTask
 * stores the task and its manager and subscribes to the task's events; each event handler moves to
 * the UI thread and changes which button is visible. Menu items tied to a button through
 * BindMenuItemToButton follow that button's visibility and enabled state, so the menu changes
 * along with the buttons. User clicks log an action name to CoreManager, then call into the task,
 * the manager or GuiUtils.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Parser;
using Parser.Tasks;
using GUI.PauseResumeButtons;
using Configuration;
using Core;

namespace GUI
{
    /// <summary>
    /// Interaction logic for PauseResumeButton.xaml
    /// </summary>
    public partial class PauseResumeButton : UserControl
    {
        /// <summary>
        /// Set only by SetTask; it is null before that, so the context menu and every click handler
        /// need SetTask to have run first.
        /// </summary>
        private Task _task;
        private TasksManager _manager;

        private MenuItem CutMP3MenuItems;
        private MenuItem ItunesMenuItems;
        private MenuItem PlayMenuItems;
        private MenuItem UrlMenuItems;

        private MenuItem CopyToClipboardMenuItem;
        private MenuItem ShowInFolderMenuItem;
        private MenuItem RemoveFromListMenuItem;

        private MenuItem PauseMenuItem;
        private MenuItem CancelMenuItem;
        private MenuItem ResumeMenuItem;

        /// <summary>
        /// Tracks whether the pause button is enabled. It starts true to match the enabled XAML
        /// button, which lets OnPauseDisableEnable skip requests that would not change anything.
        /// </summary>
        private bool _isActive;

        private bool _isMini;

        /// <summary>
        /// The play, resume and retry buttons are built on first access through their Active…
        /// properties, not in the constructor.
        /// </summary>
        private GUI.PauseResumeButtons.PlayResumeButton _playButton;
        private GUI.PauseResumeButtons.PlayResumeButton _resumeButton;
        private GUI.PauseResumeButtons.RetryButton _retryButton;

        /// <summary>
        /// Backing delegate for the OnRetryClick event, raised at the end of RetryButton_Click.
        /// </summary>
        private EventHandler _onRetryClickDelegate;

        public PauseResumeButton()
        {
            this.InitializeComponent();
          
            this._isActive = true;

            // Menu captions come from FindResource lookups, so the language resources have to be
            // loaded into this.Resources before the items below are created.
            LanguageManager.Instance.SetLanguage(this.Resources);

            this.PlayMenuItems = MainWindow.CreateMenuItem(this.FindResource("Play").ToString());
            this.CutMP3MenuItems = MainWindow.CreateMenuItem(this.FindResource("Cut_Mp3").ToString());
            this.ItunesMenuItems = MainWindow.CreateMenuItem(this.FindResource("Export_to_iTunes").ToString());
            this.UrlMenuItems = MainWindow.CreateMenuItem(this.FindResource("Open_url").ToString());

            this.CopyToClipboardMenuItem = MainWindow.CreateMenuItem(this.FindResource("Copy_url").ToString());
            this.ShowInFolderMenuItem = MainWindow.CreateMenuItem(this.FindResource("Show_in_folder").ToString());
            this.RemoveFromListMenuItem = MainWindow.CreateMenuItem(this.FindResource("Remove_from_list").ToString());

            this.PauseMenuItem = MainWindow.CreateMenuItem(this.FindResource("Pause").ToString());
            this.CancelMenuItem = MainWindow.CreateMenuItem(this.FindResource("Cancel_download").ToString());
            this.ResumeMenuItem = MainWindow.CreateMenuItem(this.FindResource("Resume").ToString());

            // These items start hidden. Once BindMenuItemToButton binds them, the binding drives
            // their visibility instead. Cancel, Pause and Copy URL start visible.
            this.PlayMenuItems.Visibility = Visibility.Collapsed;
            this.CutMP3MenuItems.Visibility = Visibility.Collapsed;
            this.ItunesMenuItems.Visibility = Visibility.Collapsed;
            this.ShowInFolderMenuItem.Visibility = Visibility.Collapsed;
            this.UrlMenuItems.Visibility = Visibility.Collapsed;
            this.ResumeMenuItem.Visibility = Visibility.Collapsed;
            this.RemoveFromListMenuItem.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Both bindings are one-way from the button to the menu item. Visibility goes through a
        /// BindingVisibilityHelper wrapped around the button, while IsEnabled reads the button
        /// directly.
        /// </summary>
        private void BindMenuItemToButton(MenuItem menuItem, Button button)
        {
            Binding visibilityBinding = new Binding("Visibility");
            visibilityBinding.Mode = BindingMode.OneWay;
            visibilityBinding.Source = new BindingVisibilityHelper(button);

            menuItem.SetBinding(MenuItem.VisibilityProperty, visibilityBinding);

            Binding enableBinding = new Binding("IsEnabled");
            enableBinding.Mode = BindingMode.OneWay;
            enableBinding.Source = button;
            menuItem.SetBinding(MenuItem.IsEnabledProperty, enableBinding);
        }

        /// <summary>
        /// Builds a new ContextMenu from the shared item fields. It reads _task.Config.Format, so
        /// SetTask must be called first. Each call attaches the Click handlers to those same item
        /// instances again.
        /// </summary>
        public ContextMenu GetTaskContextMenuItems()
        {
            ContextMenu menu = new ContextMenu();

            this.PlayMenuItems.Icon = new Image() { Source = new BitmapImage(new Uri("/GUI;component/Images/ContextMenu/play.png", UriKind.Relative)) };
            this.PlayMenuItems.Click += new RoutedEventHandler(Play_Click);
            MainWindow.SetMeunImage(PlayMenuItems, @"/GUI;component/Images/ContextMenu/play.png");
            menu.Items.Add(this.PlayMenuItems);

            // Only an "mp3" task gets the cutter item. "mp3" and "mp4" both get the iTunes item,
            // and any other format gets neither, so an "mp4" menu has the iTunes item but no
            // cutter.
            if (this._task.Config.Format == "mp3")
            {
                this.CutMP3MenuItems.Icon = new Image() { Source = new BitmapImage(new Uri("/GUI;component/Images/ContextMenu/OpenEditor_mediumIcon.png", UriKind.Relative)) };
                this.CutMP3MenuItems.Click += new RoutedEventHandler(Mp3CutterOpenFromContextMenu);
                MainWindow.SetMeunImage(CutMP3MenuItems, @"/GUI;component/Images/ContextMenu/OpenEditor_mediumIcon.png");
                menu.Items.Add(this.CutMP3MenuItems);
            }

            if (this._task.Config.Format == "mp3" || this._task.Config.Format == "mp4")
            {
                this.ItunesMenuItems.Icon = new Image() { Source = new BitmapImage(new Uri("/GUI;component/Images/ContextMenu/itunes_mediumIcon.png", UriKind.Relative)) };
                this.ItunesMenuItems.Click += new RoutedEventHandler(ItunesButton_Click);
                MainWindow.SetMeunImage(ItunesMenuItems, @"/GUI;component/Images/ContextMenu/itunes_mediumIcon.png");
                menu.Items.Add(this.ItunesMenuItems);
            }

            this.ShowInFolderMenuItem.Click += new RoutedEventHandler(ShowInFolder_Click);
            MainWindow.SetMeunImage(ShowInFolderMenuItem, @"/GUI;component/Images/ContextMenu/folder.png");
            menu.Items.Add(this.ShowInFolderMenuItem);

            this.UrlMenuItems.Click += new RoutedEventHandler(URL_Click);
            MainWindow.SetMeunImage(UrlMenuItems, @"/GUI;component/Images/ContextMenu/url.png");
            menu.Items.Add(this.UrlMenuItems);

            this.ResumeMenuItem.Click += new RoutedEventHandler(Resume_Click);
            MainWindow.SetMeunImage(ResumeMenuItem, @"/GUI;component/Images/ContextMenu/resume.png");
            menu.Items.Add(this.ResumeMenuItem);

            this.PauseMenuItem.Click += new RoutedEventHandler(Pause_Click);
            MainWindow.SetMeunImage(PauseMenuItem, @"/GUI;component/Images/ContextMenu/pause.png");
            menu.Items.Add(this.PauseMenuItem);

            // From here the Pause item shows, hides, enables and disables together with the pause
            // button.
            this.BindMenuItemToButton(this.PauseMenuItem, this.ActivePauseButton);

            this.CancelMenuItem.Click += new RoutedEventHandler(CancelMenuItem_Click);
            MainWindow.SetMeunImage(CancelMenuItem, @"/GUI;component/Images/ContextMenu/delete.png");
            menu.Items.Add(this.CancelMenuItem);

            this.CopyToClipboardMenuItem.Click += new RoutedEventHandler(CopyUrlMenuItem_Click);
            MainWindow.SetMeunImage(CopyToClipboardMenuItem, @"/GUI;component/Images/ContextMenu/copy.png");
            menu.Items.Add(this.CopyToClipboardMenuItem);

            this.RemoveFromListMenuItem.Click += new RoutedEventHandler(RemoveFromList_Click);
            MainWindow.SetMeunImage(RemoveFromListMenuItem, @"/GUI;component/Images/ContextMenu/clear.png");
            menu.Items.Add(this.RemoveFromListMenuItem);

            return menu;
        }

        /// <summary>
        /// Raised by both the Cancel and the Remove from list items. OnTaskComplete swaps which of
        /// the two is visible.
        /// </summary>
        public event EventHandler OnDelete;

        private void ItunesButton_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("ExportToItunes");
            ItunesExporter.Instance.ExportToiTunes(this._task);
        }

        private void CancelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("DeleteFromContextMenu");
            if (this.OnDelete != null)
            {
                this.OnDelete(this, EventArgs.Empty);
            }
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("PauseContextMenu");
            this._task.Pause(false);

        }

        private void Resume_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("ResumeContextMenu");
            this._task.Resume();
        }

        private void ShowInFolder_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("ShowInFolderContextMenu");
            this.OpenFolderAndSelectFileIfDownloadCompelte();
        }

        /// <summary>
        /// The cutter opens only once the task has a result file. With no result path it records a
        /// "cutter" error through CoreManager, and no window opens.
        /// </summary>
        private void Mp3CutterOpenFromContextMenu(object sender, RoutedEventArgs e)
        {
            if (this._task.ResultFilePath != null)
            {
                CoreManager.Instance.AddEditorAction("EditorOpened");
                GUI.Messages.MP3CutterWindow window = new Messages.MP3CutterWindow(this._task.ResultFilePath, this._task.ParseResult.Title, this._task.Length, this._task.Config.Format, this._task.Config.Dir);
                window.Show();
            }
            else
            {
                CoreManager.Instance.AddError("cutter", 211);
            }
        }

        public void OpenFolderAndSelectFileIfDownloadCompelte()
        {
            GuiUtils.OpenFolderAndSelectFileIfDownloadCompelte(this._task.ResultFilePath, this._task.Config.Dir);
        }

        private void RemoveFromList_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("RemoveFromListContextMenu");
            if (this.OnDelete != null)
            {
                this.OnDelete(this, EventArgs.Empty);
            }
        }

        private void Play()
        {
            GuiUtils.OpenFile(this._task.ResultFilePath);
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("PlayContextMenu");
            this.Play();
        }

        private void URL_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("OpenUrlContextMenu");
            this.OpenUrl();
        }

        public void OpenUrl()
        {
            GuiUtils.SafeStart(this._task.Url, null);
        }

        /// <summary>
        /// Clipboard auto-detection is set to NO while the task URL is written, and the previous
        /// mode is put back right afterwards, so the copy runs with detection off.
        /// </summary>
        private void CopyUrlMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AutoDetectMode autoDetectMode = ConfigurationManager.Instance.ClipboardAutoDetect;
            ConfigurationManager.Instance.ClipboardAutoDetect = AutoDetectMode.NO;
            Clipboard.SetDataObject(this._task.Url);
            ConfigurationManager.Instance.ClipboardAutoDetect = autoDetectMode;
        }

        /// <summary>
        /// Events are subscribed before the paused check. A task that is already paused gets the
        /// same resume-visible, pause-hidden state that OnTaskPause would set.
        /// </summary>
        internal void SetTask(Task task, TasksManager manager)
        {
            this._task = task;
            this._manager = manager;
            this.InitTask();

            if (task.IsPaused)
            {
                this.ActiveResumeButton.Visibility = Visibility.Visible;
                this.ActivePauseButton.Visibility = Visibility.Hidden;
            }
        }

        public bool IsMini
        {
            get
            {
                return this._isMini;
            }
            // Only the XAML pause button is restyled here. The play, resume and retry buttons read
            // IsMini once, when they are first built, so later changes do not reach them.
            set
            {
                this._isMini = value;
                if (this._isMini)
                {
                    this.ActivePauseButton.Style = (Style)this.FindResource("MiniPauseButton");
                }
                else
                {
                    this.ActivePauseButton.Style = (Style)this.FindResource("RegularPauseButton");
                }
            }
        }

        private Button ActivePauseButton
        {
            get
            {
                return this.PauseButton;
            }
        }

        /// <summary>
        /// Reading this property the first time builds the play button, hooks its click, and adds
        /// it to LayoutRoot. It also binds the Play, Show in folder, Cut, iTunes and Open URL items
        /// to the button, which is what makes those items appear. In this code, the first read
        /// happens in OnTaskComplete.
        /// </summary>
        private Button ActivePlayButton
        {
            get
            {
                if (this._playButton == null)
                {
                    this._playButton = new GUI.PauseResumeButtons.PlayResumeButton();
                    this._playButton.Init(this.IsMini, this.FindResource("Play").ToString());
                    this._playButton.OnButtonClick += new EventHandler(PlayButton_Click);

                    BindMenuItemToButton(this.PlayMenuItems, this._playButton.MainButton);
                    BindMenuItemToButton(this.ShowInFolderMenuItem, this._playButton.MainButton);
                    BindMenuItemToButton(this.CutMP3MenuItems, this._playButton.MainButton);
                    BindMenuItemToButton(this.ItunesMenuItems, this._playButton.MainButton);
                    BindMenuItemToButton(this.UrlMenuItems, this._playButton.MainButton);

                    LayoutRoot.Children.Add(this._playButton);
                }
                return this._playButton.MainButton;
            }
        }

        /// <summary>
        /// Built on first read, like ActivePlayButton. Only the Resume menu item is bound to it, so
        /// that item stays collapsed until a pause or SetTask on a paused task creates the button.
        /// </summary>
        private Button ActiveResumeButton
        {
            get
            {
                if (this._resumeButton == null)
                {
                    this._resumeButton = new GUI.PauseResumeButtons.PlayResumeButton();
                    this._resumeButton.Init(this.IsMini, this.FindResource("Resume").ToString());
                    this._resumeButton.OnButtonClick += new EventHandler(ResumeButton_Click);

                    BindMenuItemToButton(this.ResumeMenuItem, this._resumeButton.MainButton);

                    LayoutRoot.Children.Add(this._resumeButton);
                }
                return this._resumeButton.MainButton;
            }
        }

        /// <summary>
        /// Built on first read, in OnTaskError. No menu item is bound to it.
        /// </summary>
        private RetryButton ActiveRetryButton
        {
            get
            {
                if (this._retryButton == null)
                {
                    this._retryButton = new GUI.PauseResumeButtons.RetryButton();
                    this._retryButton.Init(this.IsMini);
                    this._retryButton.OnRetryClick += new EventHandler(this.RetryButton_Click);

                    LayoutRoot.Children.Add(this._retryButton);
                }
                return this._retryButton;
            }
        }

        /// <summary>
        /// Each handler subscribed here may be raised on a worker thread, which is why every one of
        /// them first checks Dispatcher access.
        /// </summary>
        private void InitTask()
        {
            this._task.OnConversionStarted += new EventHandler(this.OnTaskConversionStarted);
            this._task.Complete += new CompleteEventHandler(this.OnTaskComplete);
            this._task.OnPause += new EventHandler(this.OnTaskPause);
            this._task.OnResume += new EventHandler(this.OnTaskResume);
            this._task.Error += new ErrorEventHandler(this.OnTaskError);
            this._task.PauseDisableEnable += new PauseDisableEnableEventHandler(this.OnPauseDisableEnable);
        }

        private void OnPauseDisableEnable(object sender, PauseDisableEnableEventArgs e)
        {
            // The comparison happens on the calling thread, before any marshaling. For example,
            // with _isActive true and e.Enable true nothing happens; with e.Enable false the
            // update is posted to the UI thread.
            if (this._isActive != e.Enable)
            {
                // Off the UI thread, the handler posts itself to the dispatcher without waiting
                // and returns. The second run passes the access check and applies the change. The
                // other task handlers below follow the same pattern.
                if (!this.Dispatcher.CheckAccess())
                {
                    PauseDisableEnableEventHandler method = new PauseDisableEnableEventHandler(this.OnPauseDisableEnable);
                    this.TryInvoke(method, false, sender, e);
                    return;
                }
                this.UpdateEnableDisablePauseButton(e.Enable);
            }
            return;
        }

        private void OnTaskConversionStarted(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(this.OnTaskConversionStarted);
                this.TryInvoke(method, false, sender, e);
                return;
            }
            // Conversion start always disables pause and sets _isActive to false, so a later
            // PauseDisableEnable event with Enable true will enable it again.
            this.UpdateEnableDisablePauseButton(false);
        }

        private void UpdateEnableDisablePauseButton(bool enable)
        {
            this._isActive = enable;
            this.ActivePauseButton.IsEnabled = enable;
        }

        private void OnTaskError(object sender, TaskErrorEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ErrorEventHandler method = new ErrorEventHandler(this.OnTaskError);
                this.TryInvoke(method, false, sender, e);
                return;
            }

            // Error shows the retry button in place of the pause button.
            this.ActiveRetryButton.Visibility = Visibility.Visible;
            ActivePauseButton.Visibility = Visibility.Hidden;
        }

        private void OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                CompleteEventHandler method = new CompleteEventHandler(this.OnTaskComplete);
                this.TryInvoke(method, false, sender, e);
                return;
            }
            // Completion shows play in place of pause. It also switches the menu from Cancel
            // download to Remove from list, since both raise OnDelete.
            this.ActivePlayButton.Visibility = Visibility.Visible;
            this.ActivePauseButton.Visibility = Visibility.Hidden;

            this.RemoveFromListMenuItem.Visibility = Visibility.Visible;
            this.CancelMenuItem.Visibility = Visibility.Collapsed;
        }

        private void OnTaskPause(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(this.OnTaskPause);
                this.TryInvoke(method, false, sender, e);
                return;
            }
            this.ActiveResumeButton.Visibility = Visibility.Visible;
            this.ActivePauseButton.Visibility = Visibility.Hidden;
        }

        private void OnTaskResume(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(this.OnTaskResume);
                this.TryInvoke(method, false, sender, e);
                return;
            }
            this.ActiveResumeButton.Visibility = Visibility.Hidden;
            this.ActivePauseButton.Visibility = Visibility.Visible;
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("Pause");
            this._task.Pause(false);
        }

        /// <summary>
        /// Resume is requested only while the task reports it is not active, so clicks on an
        /// already running task are ignored. The Resume menu item calls Resume without this check.
        /// </summary>
        private void ResumeButton_Click(object sender, EventArgs e)
        {
            if (!this._task.IsActive())
            {
                CoreManager.Instance.AddAction("Resume");
                this._task.Resume();
            }
        }

        private void PlayButton_Click(object sender, EventArgs e)
        {
            CoreManager.Instance.AddAction("Play");
            this.Play();
        }

        /// <summary>
        /// Explicit accessors store subscribers in _onRetryClickDelegate, so the event can be
        /// raised from RetryButton_Click.
        /// </summary>
        public event EventHandler OnRetryClick
        {
            add
            {
                this._onRetryClickDelegate += value;
            }
            remove
            {
                this._onRetryClickDelegate -= value;
            }
        }

        /// <summary>
        /// The task is parsed again and put back in the manager's queue before the pause button
        /// reappears. Subscribers to OnRetryClick run last, after the task is already queued.
        /// </summary>
        private void RetryButton_Click(object sender, EventArgs e)
        {
            this._task.ForceParseAgain();
            this._manager.AddTaskToQueue(this._task);
            this.ActivePauseButton.Visibility = Visibility.Visible;

            if (this._onRetryClickDelegate != null)
            {
                this._onRetryClickDelegate(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With synchronize true, it waits on Dispatcher.Invoke and returns the method's result.
        /// With false, it returns the DispatcherOperation from BeginInvoke at once. Every caller
        /// here passes false. An InvalidOperationException from the dispatcher is swallowed and
        /// null returned, so the UI update is simply dropped.
        /// </summary>
        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                if (synchronize)
                {
                    return this.Dispatcher.Invoke(method, args);
                }
                return this.Dispatcher.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
