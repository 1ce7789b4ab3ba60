using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Parser.Tasks;

namespace History
{
    /// <summary>
    /// A finished download, as the history list shows it
    /// </summary>
    public class HistoryItem
    {
        public HistoryItem(string url, string songName, string artist, int length, DateTime time)
        {
            Url = url;
            SongName = songName;
            Artist = artist;
            Length = length;
            Time = time;
        }

        /// <summary>
        /// Gets the address of the page the file was downloaded from
        /// </summary>
        public string Url { get; private set; }

        public string SongName { get; private set; }

        public string Artist { get; private set; }

        /// <summary>
        /// Gets the length in seconds
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets when the download finished
        /// </summary>
        public DateTime Time { get; private set; }
    }

    /// <summary>
    /// The finished downloads, newest first, kept in an XML file in the application data folder
    /// </summary>
    public class History
    {
        #region Singleton
        private static History _instance;
        private static object syncRoot = new object();

        internal History(string filePath)
        {
            m_FilePath = filePath;
            if (!File.Exists(m_FilePath))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(m_FilePath);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes)
                    m_Items.Add(new HistoryItem(e.GetAttribute("Url"), e.GetAttribute("SongName"), e.GetAttribute("Artist"),
                        int.Parse(e.GetAttribute("Length")), DateTime.Parse(e.GetAttribute("Time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)));
            }
            catch (Exception e)
            {
                Core.CoreManager.Instance.AddError("History: " + e.Message, 600);
            }
        }

        public static History Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new History(Configuration.FileUtils.GetDataFilePath("History.xml"));
                    return _instance;
                }
            }
        }
        #endregion

        private string m_FilePath;
        private List<HistoryItem> m_Items = new List<HistoryItem>();

        /// <summary>
        /// Gets the finished downloads, newest first
        /// </summary>
        public List<HistoryItem> GetAllHistory()
        {
            lock (m_Items)
            {
                return new List<HistoryItem>(m_Items);
            }
        }

        /// <summary>
        /// Adds a completed task; an earlier download of the same page gives way to it
        /// </summary>
        public void AddToHistory(Task task)
        {
            Parser.Parsers.VideoParseResult result = task.ParseResult as Parser.Parsers.VideoParseResult;
            string title = task.ParseResult != null ? task.ParseResult.Title : Path.GetFileNameWithoutExtension(task.ResultFilePath);
            // a task started by name has the searched words as its url: keep the page that was found
            string url = task.ParseResult != null && !string.IsNullOrEmpty(task.ParseResult.Url) ? task.ParseResult.Url : task.Url;
            lock (m_Items)
            {
                m_Items.RemoveAll(i => i.Url == url);
                m_Items.Insert(0, new HistoryItem(url, title ?? "", result != null ? result.Artist ?? "" : "", task.Length, DateTime.Now));
                Save();
            }
        }

        /// <summary>
        /// Removes the downloads of a page
        /// </summary>
        public void RemoveFromHistory(string url)
        {
            lock (m_Items)
            {
                if (m_Items.RemoveAll(i => i.Url == url) > 0)
                    Save();
            }
        }

        private void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("History");
            doc.AppendChild(root);
            foreach (HistoryItem item in m_Items)
            {
                XmlElement e = doc.CreateElement("Item");
                e.SetAttribute("Url", item.Url);
                e.SetAttribute("SongName", item.SongName);
                e.SetAttribute("Artist", item.Artist);
                e.SetAttribute("Length", item.Length.ToString());
                e.SetAttribute("Time", item.Time.ToString("o", CultureInfo.InvariantCulture));
                root.AppendChild(e);
            }
            doc.Save(m_FilePath);
        }
    }
}
