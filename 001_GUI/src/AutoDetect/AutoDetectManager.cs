using System;
using System.Runtime.InteropServices;
using System.Windows;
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
    /// as ConfigurationManager.ClipboardAutoDetect says; keeps the switches of the browsers to watch
    /// </summary>
    public class AutoDetectManager
    {
        private ParserManager m_ParserManager;
        private DispatcherTimer m_Timer;
        private string m_LastText;
        private bool m_Asking;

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
            string text = ReadClipboard();
            if (text == null || text == m_LastText)
                return;
            m_LastText = text;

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

            if (ask.Download == ChooseFormat.Music)
                main.DownloadAudio(url);
            else if (ask.Download == ChooseFormat.Video)
                main.DownloadVideo(url);
            else if (ask.Download == ChooseFormat.PlayList)
                main.DownloadPlaylist(Mechanism.clipboard, url, main.AudioConfig());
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
    }
}
