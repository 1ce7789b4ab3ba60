using System;
using System.Collections.Generic;
using System.IO;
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

        private ConfigurationManager()
        {
            m_FilePath = FileUtils.GetDataFilePath("Settings.xml");
            Load();
        }

        public static ConfigurationManager Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new ConfigurationManager();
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
