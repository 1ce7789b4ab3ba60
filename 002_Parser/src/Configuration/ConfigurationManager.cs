using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// The user's settings, kept in an XML file in the application data folder
    /// </summary>
    public class ConfigurationManager
    {
        #region Singleton
        private static ConfigurationManager _instance;
        private static object syncRoot = new object();

        internal ConfigurationManager(string filePath)
        {
            m_FilePath = filePath;
            Load();
        }

        public static ConfigurationManager Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new ConfigurationManager(FileUtils.GetDataFilePath("Settings.xml"));
                    return _instance;
                }
            }
        }
        #endregion

        #region Members
        private string m_FilePath;
        private Dictionary<string, string> m_Values = new Dictionary<string, string>();
        #endregion

        #region Settings

        public SpeedLimit SpeedLimit
        {
            get { return GetEnum("SpeedLimit", SpeedLimit.Disabled); }
            set { SetValue("SpeedLimit", value.ToString()); }
        }

        public bool AttachImageToMp3
        {
            get { return GetBool("AttachImageToMp3", true); }
            set { SetValue("AttachImageToMp3", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets how many tasks may download at once
        /// </summary>
        public int QueueSize
        {
            get { return GetInt("QueueSize", 3); }
            set { SetValue("QueueSize", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets how many tasks may convert at once
        /// </summary>
        public int ConvertQueueSize
        {
            get { return GetInt("ConvertQueueSize", 1); }
            set { SetValue("ConvertQueueSize", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the folder the downloads are saved in
        /// </summary>
        public string ChoosenFolder
        {
            get { return GetValue("ChoosenFolder") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"); }
            set { SetValue("ChoosenFolder", value); }
        }

        public AudioFormat ChoosenAudioFormat
        {
            get { return GetEnum("ChoosenAudioFormat", AudioFormat._mp3); }
            set { SetValue("ChoosenAudioFormat", value.ToString()); }
        }

        public VideoFormat ChoosenVideoFormat
        {
            get { return GetEnum("ChoosenVideoFormat", VideoFormat._mp4); }
            set { SetValue("ChoosenVideoFormat", value.ToString()); }
        }

        /// <summary>
        /// Gets the chosen audio format as the user reads it, e.g. MP3
        /// </summary>
        public string ChosendAudioFormatStr
        {
            get { return ChoosenAudioFormat.ToString().Substring(1).ToUpper(); }
        }

        public Quality ChoosenQuality
        {
            get { return GetEnum("ChoosenQuality", Quality.Normal); }
            set { SetValue("ChoosenQuality", value.ToString()); }
        }

        public AudioQuality ChoosenAudioQuality
        {
            get { return GetEnum("ChoosenAudioQuality", AudioQuality.Standard); }
            set { SetValue("ChoosenAudioQuality", value.ToString()); }
        }

        public VideoQuality ChoosenVideoQuality
        {
            get { return GetEnum("ChoosenVideoQuality", VideoQuality.p720); }
            set { SetValue("ChoosenVideoQuality", value.ToString()); }
        }

        public AudioQuality CustomAudioQuality
        {
            get { return GetEnum("CustomAudioQuality", AudioQuality.High); }
            set { SetValue("CustomAudioQuality", value.ToString()); }
        }

        public VideoQuality CustomVideoQuality
        {
            get { return GetEnum("CustomVideoQuality", VideoQuality.p1080); }
            set { SetValue("CustomVideoQuality", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets whether the videos of a playlist get their number before the name
        /// </summary>
        public bool AddNumbering
        {
            get { return GetBool("AddNumbering", false); }
            set { SetValue("AddNumbering", value.ToString()); }
        }

        public LiveVideoMode LiveVideoMode
        {
            get { return GetEnum("LiveVideoMode", LiveVideoMode.Video); }
            set { SetValue("LiveVideoMode", value.ToString()); }
        }

        public bool NeverConvertVideo
        {
            get { return GetBool("NeverConvertVideo", false); }
            set { SetValue("NeverConvertVideo", value.ToString()); }
        }

        public bool RemoveCompleted
        {
            get { return GetBool("RemoveCompleted", false); }
            set { SetValue("RemoveCompleted", value.ToString()); }
        }

        public bool DownloadStartedBalloon
        {
            get { return GetBool("DownloadStartedBalloon", true); }
            set { SetValue("DownloadStartedBalloon", value.ToString()); }
        }

        public bool DownloadFinishedBalloon
        {
            get { return GetBool("DownloadFinishedBalloon", true); }
            set { SetValue("DownloadFinishedBalloon", value.ToString()); }
        }

        public bool MinimizeToTray
        {
            get { return GetBool("MinimizeToTray", false); }
            set { SetValue("MinimizeToTray", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets whether the download-by-name box is shown
        /// </summary>
        public bool SearchShown
        {
            get { return GetBool("SearchShown", false); }
            set { SetValue("SearchShown", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets what happens when the user copies a supported link
        /// </summary>
        public AutoDetectMode ClipboardAutoDetect
        {
            get { return GetEnum("ClipboardAutoDetect", AutoDetectMode.AddToCommentCollectionAndDownload); }
            set { SetValue("ClipboardAutoDetect", value.ToString()); }
        }

        public bool BrowsingAutoDetectIE
        {
            get { return GetBool("BrowsingAutoDetectIE", false); }
            set { SetValue("BrowsingAutoDetectIE", value.ToString()); }
        }

        public bool BrowsingAutoDetectFirefox
        {
            get { return GetBool("BrowsingAutoDetectFirefox", false); }
            set { SetValue("BrowsingAutoDetectFirefox", value.ToString()); }
        }

        public bool BrowsingAutoDetectChrome
        {
            get { return GetBool("BrowsingAutoDetectChrome", false); }
            set { SetValue("BrowsingAutoDetectChrome", value.ToString()); }
        }

        public bool BrowsingAutoDetectEdge
        {
            get { return GetBool("BrowsingAutoDetectEdge", false); }
            set { SetValue("BrowsingAutoDetectEdge", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets whether the proxy of ProxyIP and ProxyPort is used
        /// </summary>
        public bool UseProxy
        {
            get { return GetBool("UseProxy", false); }
            set { SetValue("UseProxy", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets whether, with no proxy of its own, the program uses the system's proxy
        /// </summary>
        public bool UseDefaultProxy
        {
            get { return GetBool("UseDefaultProxy", true); }
            set { SetValue("UseDefaultProxy", value.ToString()); }
        }

        public string ProxyIP
        {
            get { return GetValue("ProxyIP") ?? ""; }
            set { SetValue("ProxyIP", value); }
        }

        public int ProxyPort
        {
            get { return GetInt("ProxyPort", 8080); }
            set { SetValue("ProxyPort", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the language of the texts, read once at start
        /// </summary>
        public string Language
        {
            get { return GetValue("Language") ?? "English"; }
            set { SetValue("Language", value); }
        }

        /// <summary>
        /// Gets or sets the IP address activation falls back to when the activation server's names do not answer
        /// </summary>
        public string ActivationServerIP
        {
            get { return GetValue("ActivationServerIP") ?? "127.0.0.1"; }
            set { SetValue("ActivationServerIP", value); }
        }

        /// <summary>
        /// Gets or sets how many downloads by name were made (GlobalConfiguration.TotalDownloadsByName)
        /// </summary>
        internal int DownloadsByName
        {
            get { return GetInt("DownloadsByName", 0); }
            set { SetValue("DownloadsByName", value.ToString()); }
        }

        /// <summary>
        /// Gets the id of this machine, made once and kept in the settings
        /// </summary>
        public string MachineId
        {
            get
            {
                lock (m_Values)
                {
                    if (GetValue("MachineId") == null)
                    {
                        SetValue("MachineId", Guid.NewGuid().ToString("N"));
                        Save();
                    }
                    return GetValue("MachineId");
                }
            }
        }

        /// <summary>
        /// Gets the id this user is known by at the program's site
        /// </summary>
        public string Core
        {
            get { return MachineId; }
        }

        /// <summary>
        /// Gets the version of the program
        /// </summary>
        public string Version
        {
            get { return typeof(ConfigurationManager).Assembly.GetName().Version.ToString(); }
        }

        #endregion

        #region Lists

        /// <summary>
        /// The audio formats, as file extensions
        /// </summary>
        public List<string> AllAudioFormats()
        {
            return Enum.GetNames(typeof(AudioFormat)).Select(n => n.Substring(1)).ToList();
        }

        /// <summary>
        /// The video formats, as file extensions
        /// </summary>
        public List<string> AllVideoFormats()
        {
            return Enum.GetNames(typeof(VideoFormat)).Select(n => n.Substring(1)).ToList();
        }

        /// <summary>
        /// The audio qualities in the order of AudioQuality: the index of each is its (int) value
        /// </summary>
        public List<string> AllAudioQualities()
        {
            return Enum.GetValues(typeof(AudioQuality)).Cast<AudioQuality>()
                .Select(q => ((Parser.VideoQuality.AudioBitrate)q).ToString().Substring(1) + " kbps").ToList();
        }

        /// <summary>
        /// The video qualities in the order of VideoQuality: the index of each is its (int) value
        /// </summary>
        public List<string> AllVideoQualities()
        {
            return Enum.GetValues(typeof(VideoQuality)).Cast<VideoQuality>().Select(q => q.ToString().Substring(1) + "p").ToList();
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Writes the settings to their file
        /// </summary>
        public void Save()
        {
            lock (m_Values)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Settings");
                doc.AppendChild(root);
                foreach (KeyValuePair<string, string> pair in m_Values)
                {
                    XmlElement e = doc.CreateElement(pair.Key);
                    e.InnerText = pair.Value;
                    root.AppendChild(e);
                }
                doc.Save(m_FilePath);
            }
        }

        private void Load()
        {
            if (!File.Exists(m_FilePath))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(m_FilePath);
                foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                    if (n is XmlElement)
                        m_Values[n.Name] = n.InnerText;
            }
            catch (XmlException)
            {
                // a damaged file gives the default settings
            }
        }

        private string GetValue(string name)
        {
            lock (m_Values)
            {
                string value;
                return m_Values.TryGetValue(name, out value) ? value : null;
            }
        }

        private void SetValue(string name, string value)
        {
            lock (m_Values)
            {
                m_Values[name] = value;
            }
        }

        private bool GetBool(string name, bool defaultValue)
        {
            bool b;
            return bool.TryParse(GetValue(name), out b) ? b : defaultValue;
        }

        private int GetInt(string name, int defaultValue)
        {
            int i;
            return int.TryParse(GetValue(name), out i) ? i : defaultValue;
        }

        private T GetEnum<T>(string name, T defaultValue) where T : struct
        {
            T e;
            return Enum.TryParse(GetValue(name), out e) ? e : defaultValue;
        }

        #endregion
    }
}
