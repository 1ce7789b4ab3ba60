using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        public static string appName = ApplicationName;
        public static string EncodingName = ApplicationName;

        /// <summary>
        /// The program's logo, in the sizes the windows show it
        /// </summary>
        public static ImageSource LogoBrush = new BitmapImage(GetThumb());
        public static ImageSource m_RegularSmall = LogoBrush;
        public static ImageSource winIcon2 = LogoBrush;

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

        private AuthenticatorBase m_YouTubeAuthenticator = new GoogleChromeAuthenticator();
        private AuthenticatorBase m_FacebookAuthenticator = new FormAuthenticator("https://www.facebook.com/login.php", "email", "pass", "c_user");
        private AuthenticatorBase m_InstagramAuthenticator = new FormAuthenticator("https://www.instagram.com/accounts/login/", "username", "password", "sessionid");
        private AuthenticatorBase m_NiconicoAuthenticator = new FormAuthenticator("https://account.nicovideo.jp/login", "mail_tel", "password", "user_session");
        private AuthenticatorBase m_VKAuthenticator = new FormAuthenticator("https://vk.com/login", "email", "pass", "remixsid");
        private AuthenticatorBase m_TiktokAuthenticator = new FormAuthenticator("https://www.tiktok.com/login/phone-or-email/email", "username", "password", "sessionid");

        private ParserManager m_ParserManager;
        private TasksManager m_TasksManager;
        private AutoDetectManager m_AutoDetectManager;

        #endregion

        public MainWindow()
        {
            InitializeComponent();
            win = this;
            LanguageManager.Instance.SetLanguage(Resources);
            Title = ApplicationName;
            Icon = LogoBrush;

            m_ParserManager = new ParserManager(m_YouTubeAuthenticator, m_FacebookAuthenticator, m_InstagramAuthenticator,
                m_NiconicoAuthenticator, m_VKAuthenticator, m_TiktokAuthenticator, new CookieAdder());
            m_TasksManager = new TasksManager(m_ParserManager);
            m_AutoDetectManager = new AutoDetectManager(m_ParserManager);
        }

        #region Downloads

        public void DownloadAudio(string url)
        {
            AddTask(url, AudioConfig());
        }

        public void DownloadVideo(string url)
        {
            AddTask(url, VideoConfig());
        }

        /// <summary>
        /// Downloads a playlist with the settings of a task (e.g. the playlist a video belongs to)
        /// </summary>
        public void DownloadPlaylist(Core.Mechanism mechanism, string url, TaskConfig config)
        {
            Core.CoreManager.Instance.AddAction("DownloadPlaylist " + mechanism);
            AddTask(url, config.Clone());
        }

        /// <summary>
        /// The audio settings the user chose
        /// </summary>
        public AudioTaskConfig AudioConfig()
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            return new AudioTaskConfig(cm.ChoosenFolder, cm.ChoosenAudioFormat.ToString().Substring(1), cm.ChoosenAudioQuality);
        }

        private VideoTaskConfig VideoConfig()
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            return new VideoTaskConfig(cm.ChoosenFolder, cm.ChoosenVideoFormat.ToString().Substring(1), cm.ChoosenVideoQuality);
        }

        private void AddTask(string url, TaskConfig config)
        {
            url = ParserManager.FixUrl(url.Trim());
            ParserBase parser = m_ParserManager.GetParserForUrl(url);
            if (parser == null)
            {
                CanDetectMessageBox message = new CanDetectMessageBox();
                message.SetMode(CanDetectMessageBox.SheepMessageMode.CantDetectURL);
                message.ShowDialog();
                return;
            }

            Task task = TaskFactory.CreateTask(parser, config, m_ParserManager, url, m_TasksManager, null);
            TaskControl control = new TaskControl(TasksPanel.Children, this, GetMenuItems, m_TasksManager);
            control.ProgressChanged += new EventHandler(TaskControl_ProgressChanged);
            TasksPanel.Children.Insert(0, control);
            control.SetTask(task);
            m_TasksManager.AddTaskToQueue(task);
        }

        /// <summary>
        /// Shows in the title how many tasks are running
        /// </summary>
        private void TaskControl_ProgressChanged(object sender, EventArgs e)
        {
            int active = ActiveTasks();
            Title = active > 0 ? ApplicationName + " (" + active + ")" : ApplicationName;
        }

        private int ActiveTasks()
        {
            int active = 0;
            foreach (object child in TasksPanel.Children)
            {
                TaskControl control = child as TaskControl;
                if (control != null && control.Task != null && control.Task.IsActive())
                    active++;
            }
            return active;
        }

        /// <summary>
        /// The menu items every task row shows below its own
        /// </summary>
        private List<object> GetMenuItems(bool includeSeperator)
        {
            List<object> items = new List<object>();
            if (includeSeperator)
                items.Add(new Separator());
            MenuItem options = CreateMenuItem(FindResource("Options").ToString());
            options.Click += (s, e) => OpenOptions(false);
            items.Add(options);
            return items;
        }

        public void OpenSearchForSubtitle(Task task)
        {
            string fileName = string.IsNullOrEmpty(task.ResultFilePath)
                ? System.IO.Path.Combine(task.Config.Dir, Utils.MakeValidFileName(task.ParseResult != null ? task.ParseResult.Title : "subtitle"))
                : System.IO.Path.ChangeExtension(task.ResultFilePath, null);
            new SubtitleDownloader(task.Url, "", fileName).Show();
        }

        #endregion

        #region Premium

        /// <summary>
        /// Tells that a feature is premium-only, or that the trial ended
        /// </summary>
        public void CreateMessageBox(Messages.Messages msg)
        {
            TialEnded notice = new TialEnded();
            notice.setMessage(msg);
            notice.Owner = this;
            notice.ShowDialog();
        }

        public void ShowMessage(Messages.Messages msg)
        {
            CreateMessageBox(msg);
        }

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
            string url = AskUrl();
            if (url != "")
                DownloadAudio(url);
        }

        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e)
        {
            string url = AskUrl();
            if (url != "")
                DownloadVideo(url);
        }

        private string AskUrl()
        {
            EnterUrlWindow window = new EnterUrlWindow { Owner = this };
            window.ShowDialog();
            return window.Url.Trim();
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            OpenOptions(false);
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
                if (question.ExitButton != NiceMessageBox.ExitButtonTypes.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            m_TasksManager.SaveAllTasks(true);
        }

        #endregion
    }
}
