using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Configuration;

namespace Parser.Tasks
{
    /// <summary>
    /// Starts the tasks, lets only as many download and convert at once as the settings allow, and saves the unfinished ones
    /// </summary>
    public class TasksManager
    {
        #region Members

        private object m_Lock = new object();
        private List<Task> m_Tasks = new List<Task>();
        private List<DownloadTask> m_Downloading = new List<DownloadTask>();
        private List<DownloadTask> m_WaitingToDownload = new List<DownloadTask>();
        private List<DownloadTask> m_Converting = new List<DownloadTask>();
        private List<DownloadTask> m_WaitingToConvert = new List<DownloadTask>();
        private int m_SuspendCount = 0;
        private DateTime m_LastSave = DateTime.MinValue;
        private string m_FilePath;
        private ParserManager m_ParserManager;

        #endregion

        public TasksManager(ParserManager parserManager)
            : this(parserManager, Configuration.FileUtils.GetDataFilePath("Tasks.xml"))
        {
        }

        internal TasksManager(ParserManager parserManager, string filePath)
        {
            m_ParserManager = parserManager;
            m_FilePath = filePath;
        }

        /// <summary>
        /// Gets the parser manager that saved tasks find their parsers with
        /// </summary>
        internal ParserManager ParserManager { get { return m_ParserManager; } }

        #region Queue

        /// <summary>
        /// Starts a task, new or resumed; its download waits for a free place in the queue
        /// </summary>
        public void AddTaskToQueue(Task task)
        {
            lock (m_Lock)
            {
                if (!m_Tasks.Contains(task))
                {
                    m_Tasks.Add(task);
                    task.Complete += (s, e) => RefreshQueueSize();
                    task.Error += (s, e) => RefreshQueueSize();
                    task.OnPause += (s, e) => RefreshQueueSize();
                    task.OnDelete += (s, e) => RefreshQueueSize();
                    task.OnConversionStarted += (s, e) => RefreshQueueSize();
                }
            }
            task.StartTask();
        }

        /// <summary>
        /// Whether the task must wait before it downloads: true puts it in the queue, and it is started again when a place is free
        /// </summary>
        public bool IsAddingTaskToDownloadQueueProblematic(DownloadTask task)
        {
            lock (m_Lock)
            {
                RemoveFinished();
                if (m_Downloading.Contains(task))
                    return false;
                if (m_Downloading.Count < ConfigurationManager.Instance.QueueSize && m_SuspendCount == 0)
                {
                    m_WaitingToDownload.Remove(task);
                    m_Downloading.Add(task);
                    return false;
                }
                if (!m_WaitingToDownload.Contains(task))
                    m_WaitingToDownload.Add(task);
                return true;
            }
        }

        /// <summary>
        /// Whether the conversion of the task must wait: true puts it in the converting queue
        /// </summary>
        public bool AddTaskToConvertingQueueIfNeeded(DownloadTask task)
        {
            lock (m_Lock)
            {
                RemoveFinished();
                if (m_Converting.Contains(task))
                    return false;
                if (m_Converting.Count < ConfigurationManager.Instance.ConvertQueueSize)
                {
                    m_WaitingToConvert.Remove(task);
                    m_Converting.Add(task);
                    return false;
                }
                if (!m_WaitingToConvert.Contains(task))
                    m_WaitingToConvert.Add(task);
                return true;
            }
        }

        /// <summary>
        /// Stops starting waiting tasks until UnsuspendQueue
        /// </summary>
        public void SuspendQueue()
        {
            lock (m_Lock)
            {
                m_SuspendCount++;
            }
        }

        public void UnsuspendQueue()
        {
            lock (m_Lock)
            {
                if (m_SuspendCount > 0)
                    m_SuspendCount--;
            }
        }

        /// <summary>
        /// Starts waiting tasks while the queue sizes allow
        /// </summary>
        public void RefreshQueueSize()
        {
            List<DownloadTask> toStart = new List<DownloadTask>();
            lock (m_Lock)
            {
                RemoveFinished();
                if (m_SuspendCount > 0)
                    return;
                while (m_Downloading.Count < ConfigurationManager.Instance.QueueSize && m_WaitingToDownload.Count > 0)
                {
                    m_Downloading.Add(m_WaitingToDownload[0]);
                    toStart.Add(m_WaitingToDownload[0]);
                    m_WaitingToDownload.RemoveAt(0);
                }
                while (m_Converting.Count < ConfigurationManager.Instance.ConvertQueueSize && m_WaitingToConvert.Count > 0)
                {
                    m_Converting.Add(m_WaitingToConvert[0]);
                    toStart.Add(m_WaitingToConvert[0]);
                    m_WaitingToConvert.RemoveAt(0);
                }
            }
            foreach (DownloadTask task in toStart)
                task.StartTask();
        }

        private void RemoveFinished()
        {
            m_Downloading.RemoveAll(t => t.TaskStatus != TaskStatus.Downloading || t.IsPaused);
            m_WaitingToDownload.RemoveAll(t => t.TaskStatus != TaskStatus.Downloading || t.IsPaused);
            m_Converting.RemoveAll(t => t.TaskStatus != TaskStatus.Converting || t.IsPaused);
            m_WaitingToConvert.RemoveAll(t => t.TaskStatus != TaskStatus.Converting || t.IsPaused);
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the unfinished tasks; unless forced, not more than once a second
        /// </summary>
        public void SaveAllTasks(bool force)
        {
            lock (m_Lock)
            {
                if (!force && DateTime.Now.Subtract(m_LastSave).TotalSeconds < 1)
                    return;
                m_LastSave = DateTime.Now;

                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Tasks");
                doc.AppendChild(root);
                List<Task> inner = m_Tasks.OfType<PlaylistTask>().SelectMany(p => p.InnerTasks).Cast<Task>().ToList();
                foreach (Task task in m_Tasks)
                {
                    if (inner.Contains(task) || task.TaskStatus == TaskStatus.Complete || task.TaskStatus == TaskStatus.Failed || task.TaskStatus == TaskStatus.Deleted)
                        continue;
                    root.AppendChild(task.GetData(doc));
                }
                doc.Save(m_FilePath);
            }
        }

        /// <summary>
        /// Creates again the tasks that were saved unfinished; they start when they are added to the queue
        /// </summary>
        public List<Task> LoadTasks()
        {
            List<Task> tasks = new List<Task>();
            if (!File.Exists(m_FilePath))
                return tasks;
            XmlDocument doc = new XmlDocument();
            doc.Load(m_FilePath);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes)
            {
                Task task = TaskFactory.CreateTask(e, m_ParserManager.GetParserForUrl(GetUrl(e)), this);
                if (task != null)
                    tasks.Add(task);
            }
            return tasks;
        }

        /// <summary>
        /// Gets the url of a saved task
        /// </summary>
        public static string GetUrl(XmlElement taskElement)
        {
            return taskElement.SelectSingleNode("Url").InnerText;
        }

        #endregion
    }
}
