using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;
using Configuration;
using Core;
using GUI;
using GUI.Messages;
using Parser;
using Parser.Parsers;
using Parser.Parsers.Base;

namespace AutoDetect
{
    /// <summary>
    /// Watches the clipboard for copied links that a parser supports, and offers or starts their download
    /// as ConfigurationManager.ClipboardAutoDetect says; watches the chosen browsers for a supported page and offers its download
    /// </summary>
    public class AutoDetectManager
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetClipboardOwner();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        private ParserManager m_ParserManager;
        private DispatcherTimer m_Timer;
        private string m_LastText;
        private string m_LastTitle;
        private bool m_Asking;
        private BrowsingAskUser m_BrowsingAskUser;

        public AutoDetectManager(ParserManager parserManager)
        {
            m_ParserManager = parserManager;
            m_LastText = ReadClipboard();
            m_Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            m_Timer.Tick += new EventHandler(Timer_Tick);
            m_Timer.Start();
        }

        /// <summary>
        /// Sets which browsers are watched for supported pages, and keeps the choice in the settings
        /// </summary>
        public void SetBrowsingAutoDetectEnabled(bool ie, bool firefox, bool chrome, bool edge)
        {
            ConfigurationManager.Instance.BrowsingAutoDetectIE = ie;
            ConfigurationManager.Instance.BrowsingAutoDetectFirefox = firefox;
            ConfigurationManager.Instance.BrowsingAutoDetectChrome = chrome;
            ConfigurationManager.Instance.BrowsingAutoDetectEdge = edge;
            ConfigurationManager.Instance.Save();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (m_Asking)
                return;
            WatchClipboard();
            if (!m_Asking && m_BrowsingAskUser == null)
                WatchBrowser();
        }

        #region Clipboard

        private void WatchClipboard()
        {
            string text = ReadClipboard();
            if (text == null || text == m_LastText)
                return;
            m_LastText = text;

            // the program's own copy (a task's Copy URL, made with the detection off) is seen only on a later tick, so it is told by its owner
            uint owner;
            GetWindowThreadProcessId(GetClipboardOwner(), out owner);
            if (owner == Process.GetCurrentProcess().Id)
                return;

            string url = text.Trim();
            AutoDetectMode mode = ConfigurationManager.Instance.ClipboardAutoDetect;
            if (mode == AutoDetectMode.None || url.Contains(" ") || url.Contains("\n")
                || !(url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("www.")))
                return;

            ParserBase single = Supported(m_ParserManager.GetParserForUrl(url, false));
            ParserBase playlist = Supported(m_ParserManager.GetParserForUrl(url, true));
            if (single == null && playlist == null)
                return;

            MainWindow main = (MainWindow)MainWindow.win;
            if (mode == AutoDetectMode.DownloadImmediately && single != null)
                main.DownloadAudio(url);
            else if (mode == AutoDetectMode.DownloadSaveToMain && playlist != null)
                main.DownloadPlaylist(Mechanism.clipboard, url, main.AudioConfig());
            else
                Ask(main, single, playlist, url);
        }

        private void Ask(MainWindow main, ParserBase single, ParserBase playlist, string url)
        {
            m_Asking = true;
            ClipboardAskUser ask = new ClipboardAskUser(single, playlist, url);
            ask.ShowDialog();
            m_Asking = false;

            // in the limited mode the detection stays as it is (the options refuse to turn it off as well)
            if (ask.Remmber && !GlobalConfiguration.Instance.Limited)
            {
                ConfigurationManager.Instance.ClipboardAutoDetect = ask.CtrlCExtream;
                ConfigurationManager.Instance.Save();
            }

            Download(main, ask.Download, url);
        }

        /// <summary>
        /// The parser, unless it is the default one (which takes any page) or refuses the clipboard
        /// </summary>
        private static ParserBase Supported(ParserBase parser)
        {
            return parser != null && !(parser is DefaultParser) && parser.AllowClipboardAutoDetect() ? parser : null;
        }

        private static string ReadClipboard()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : null;
            }
            catch (ExternalException)
            {
                // another program holds the clipboard; the next tick reads it
                return null;
            }
        }

        #endregion

        #region Browsing

        /// <summary>
        /// When the front window of a chosen browser gets a new title that a parser of its address knows, offers the download
        /// </summary>
        private void WatchBrowser()
        {
            string title;
            string url;
            try
            {
                IntPtr window = GetForegroundWindow();
                uint processId;
                GetWindowThreadProcessId(window, out processId);
                if (!IsBrowserWatched(Process.GetProcessById((int)processId).ProcessName))
                    return;

                AutomationElement browser = AutomationElement.FromHandle(window);
                title = browser.Current.Name;
                if (title == m_LastTitle)
                    return;
                m_LastTitle = title;

                // the address bar is the first edit box of the browser's window
                AutomationElement addressBar = browser.FindFirst(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit));
                if (addressBar == null)
                    return;
                url = ((ValuePattern)addressBar.GetCurrentPattern(ValuePattern.Pattern)).Current.Value;
            }
            catch (Exception)
            {
                // the window closed or does not tell its address; the next title is tried
                return;
            }
            if (string.IsNullOrEmpty(url))
                return;

            url = ParserManager.FixUrl(url);
            ParserBase single = ForTitle(m_ParserManager.GetParserForUrl(url, false), title);
            ParserBase playlist = ForTitle(m_ParserManager.GetParserForUrl(url, true), title);
            if (single == null && playlist == null)
                return;

            m_BrowsingAskUser = new BrowsingAskUser((single ?? playlist).FixTitle(title), single, playlist, url);
            m_BrowsingAskUser.Closed += new EventHandler(BrowsingAskUser_Closed);
            m_BrowsingAskUser.Show();
        }

        private void BrowsingAskUser_Closed(object sender, EventArgs e)
        {
            BrowsingAskUser ask = m_BrowsingAskUser;
            m_BrowsingAskUser = null;
            if (ask.NeverShowAgain)
                SetBrowsingAutoDetectEnabled(false, false, false, false);
            Download((MainWindow)MainWindow.win, ask.Download, ask.Url);
        }

        private static bool IsBrowserWatched(string processName)
        {
            ConfigurationManager cm = ConfigurationManager.Instance;
            switch (processName.ToLower())
            {
                case "iexplore":
                    return cm.BrowsingAutoDetectIE;
                case "firefox":
                    return cm.BrowsingAutoDetectFirefox;
                case "chrome":
                    return cm.BrowsingAutoDetectChrome;
                case "msedge":
                case "microsoftedge":
                    return cm.BrowsingAutoDetectEdge;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The parser, if the page title is one of its video pages
        /// </summary>
        private static ParserBase ForTitle(ParserBase parser, string title)
        {
            return parser != null && parser.IsTitleSupported(title) ? parser : null;
        }

        #endregion

        /// <summary>
        /// Starts the download the user chose in a prompt
        /// </summary>
        private static void Download(MainWindow main, ChooseFormat choice, string url)
        {
            if (choice == ChooseFormat.Music)
                main.DownloadAudio(url);
            else if (choice == ChooseFormat.Video)
                main.DownloadVideo(url);
            else if (choice == ChooseFormat.PlayList)
                main.DownloadPlaylist(Mechanism.clipboard, url, main.AudioConfig());
        }
    }
}
