/*
 * Models one download job and its lifecycle: parsing the URL on a worker thread, handling login
 * when the parser reports that authentication is needed, pausing, resuming, deleting, and saving
 * to or restoring from XML. A Task is built either fresh, with a random Id, or from an element
 * written by GetData. StartTask runs RunTask on m_TaskThread. If a previous worker is still alive,
 * a helper thread joins it first. RunTask calls Parse, which may pass through
 * ParsedAuthenticationNeeded and re-enter Parse once after a login. Pause, Delete and Resume flip
 * shared flags that RunTask reads and raise events, and most members are virtual for subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Parser.Parsers.Base;
using System.Xml;
using AuthenticationManager;
using Configuration;
using System.IO;


namespace Parser.Tasks
{
    /// <summary>
    /// Immutable payload for the Complete event: the file name and two counts, fixed at
    /// construction.
    /// </summary>
    public class CompleteEventArgs : EventArgs
    {
        private string m_fileName;
        private int m_completeCount;
        private int m_generalCount;

        public int GenralCount { get { return m_generalCount; } }
        public string FileName { get { return m_fileName; } }
        public int CompleteCount { get { return m_completeCount; } }

        public CompleteEventArgs(string fileName, int completeCount, int generalCount)
            : base()
        {
            m_fileName = fileName;
            m_completeCount = completeCount;
            m_generalCount = generalCount;
        }
    }

    /// <summary>
    /// Holds the output directory, format and optional prefix, and round-trips them through a
    /// "Config" XML element.
    /// </summary>
    public class TaskConfig
    {
        string m_dir;
        string m_format;
        string m_prefix;

        public string Dir { get { return m_dir; } }
        public string Format { get { return m_format; } set { m_format = value; } }
        public string Prefix { get { return m_prefix; } set { m_prefix = value; } }

        public TaskConfig(string dir, string format, string prefix = "")
        {
            m_dir = dir;
            m_format = format;
            m_prefix = prefix;
        }

        /// <summary>
        /// Copies the three strings into a new instance. Strings are immutable, so the clone and
        /// the original never affect each other.
        /// </summary>
        public virtual TaskConfig Clone()
        {
            return new TaskConfig(m_dir, m_format, m_prefix);
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, and indexing an empty XmlNodeList yields
        /// null, so a missing Dir or Format throws a NullReferenceException. A missing Prefix
        /// leaves m_prefix null, unlike the other constructor, which defaults it to "".
        /// </summary>
        public TaskConfig(XmlElement xmlElement)
        {
            m_dir = xmlElement.GetElementsByTagName("Dir")[0].InnerText;
            m_format = xmlElement.GetElementsByTagName("Format")[0].InnerText;
            XmlNodeList prefix = xmlElement.GetElementsByTagName("Prefix");
            if (prefix.Count > 0)
            {
                m_prefix = prefix[0].InnerText;
            }
        }

        /// <summary>
        /// Mirrors the XML constructor. Prefix is always written, so a saved config reloads with a
        /// Prefix element even when it is empty.
        /// </summary>
        internal virtual XmlNode GetData(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement("Config");
            XmlElement dir = doc.CreateElement("Dir");
            dir.InnerText = m_dir;

            XmlElement format = doc.CreateElement("Format");
            format.InnerText = m_format;

            XmlElement prefix = doc.CreateElement("Prefix");
            prefix.InnerText = m_prefix;

            config.AppendChild(dir);
            config.AppendChild(format);
            config.AppendChild(prefix);
            return config;
        }

        public virtual string QualityToString()
        {
            return "";
        }
    }

    public class Task
    {
        protected static Random rand = new Random();

        protected Parsers.Base.ParserBase m_Parser;
        protected TasksManager m_TasksManager;
        protected ParseResult m_ParseResult;
        protected TaskStatus m_TaskStatus;
        /// <summary>
        /// Once true, this stays true across repeated RunTask calls because of the OR there; only
        /// ForceParseAgain resets it.
        /// </summary>
        protected bool m_ParseCompletedSucessfully;
        protected TaskConfig m_Config; 
        protected bool m_Paused;
        protected double m_PrevPercantage;
        protected string m_resultFilePath;

        protected string m_Url;
        protected string m_Referrer;

        /// <summary>
        /// The current worker. IsActive, WaitAndRun and WaitToDeleteTask all depend on it, and it
        /// stays null until StartTask runs.
        /// </summary>
        protected Thread m_TaskThread;
        /// <summary>
        /// Either random in [10000000, Int32.MaxValue) or restored from the saved "Id" element.
        /// </summary>
        private int m_Id;

        public bool IsInQueue { get { return m_IsInQueue; } }

        protected bool m_ConversionNeeded;
        protected bool m_IsMergingVideoAndAudioNeeded;
        protected IsMergingVideoFilesNeeded m_IsMergingVideoFilesNeeded;
        protected bool m_IsInQueue;
        private bool m_deleted;

        /// <summary>
        /// The last event arguments are kept so that code subscribing after the event fired can
        /// still read the outcome.
        /// </summary>
        public CompleteEventArgs LastCompleteEventArgs = null;
        public TaskErrorEventArgs LastErrorEventArgs = null;
        /// <summary>
        /// Lets a GoogleChromeAuthenticator attempt one login even when it already reports
        /// LoggedIn; afterwards that state is treated like any other authenticator's.
        /// </summary>
        private bool m_firstTimeAuthenticating = true;
        protected object m_TaskLock = new object();

        public string ResultFilePath { get { return m_resultFilePath; } }
        public int Id { get { return m_Id; } }
        public TaskConfig Config { get { return m_Config; } }

        protected enum IsMergingVideoFilesNeeded
        {
            NoNeed = 0,
            FFMpegMerge = 1,
            BinaryMerge = 2
        }

        public TaskStatus TaskStatus { get { return m_TaskStatus; } set { m_TaskStatus = value; } }
        public ParseResult ParseResult { get { return m_ParseResult; } set { m_ParseResult = value; } }
        public string Url { get { return m_Url; } }
        public string Referrer { get { return m_Referrer; } }
        public double Percentage { get { return m_PrevPercantage; } }
        /// <summary>
        /// Maps the per-phase percentage to an overall one. With conversion needed, downloading at
        /// 60 gives 30 and converting at 60 gives 50 + 30 = 80. Complete always gives 100, and
        /// other states return the raw value.
        /// </summary>
        public double GeneralPercentage
        {
            get
            {
                if (TaskStatus == TaskStatus.Downloading)
                {
                    if (m_ConversionNeeded)
                        return Percentage / 2;
                    else
                        return Percentage;
                }
                else if (TaskStatus == TaskStatus.Converting)
                {
                    return 50 + (Percentage / 2);
                }
                else if (TaskStatus == TaskStatus.Complete)
                    return 100;
                return Percentage;
            }
        }

        /// <summary>
        /// A parse result, once present, takes precedence over asking the parser.
        /// </summary>
        public string GetSource()
        {
            if (m_ParseResult != null)
                return m_ParseResult.Source;
            return m_Parser.GetSource();
        }

        public virtual int Length { get { return 0; } }
        public bool IsPaused { get { return m_Paused; } }

        public Task(Parsers.Base.ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, string referrer)
        {
            m_Config = config;
            m_Parser = parser;
            m_Paused = false;
            m_PrevPercantage = 0;
            m_Url = url;
            m_Referrer = referrer;
            // The upper bound of Random.Next is exclusive, so an Id is never Int32.MaxValue.
            m_Id = Task.rand.Next(10000000, Int32.MaxValue);
            m_TasksManager = tasksManager;
            m_IsInQueue = false;
        }

        /// <summary>
        /// Restores the fields that GetData wrote. Config and parse result are not read here;
        /// SetConifg and SetParseResult can supply them.
        /// </summary>
        public Task(XmlElement t, Parsers.Base.ParserBase parser, TasksManager tasksManager)
        {
            m_Parser = parser;
            // SelectSingleNode("Url") looks only at direct children, while the other fields use
            // descendant search.
            m_Url = t.SelectSingleNode("Url").InnerText;
            m_Id = Utils.ParseInt(t.GetElementsByTagName("Id")[0].InnerText);
            // Double.Parse here and ToString in GetData both use the current culture, so the saved
            // percentage round-trips only under the same culture.
            m_PrevPercantage = Double.Parse(t.GetElementsByTagName("Percentage")[0].InnerText);
            m_Paused = Boolean.Parse(t.GetElementsByTagName("Paused")[0].InnerText);
            m_TaskStatus = TaskStatus.Parsing;
            m_ParseCompletedSucessfully = false;
            m_IsInQueue = false;
            m_TasksManager = tasksManager;
            XmlNodeList nodes = t.GetElementsByTagName("Converting");
            // A task saved mid-conversion comes back as Converting with parsing marked done and
            // conversion required.
            if (nodes.Count > 0 && Boolean.Parse(nodes[0].InnerText))
            {
                m_TaskStatus = TaskStatus.Converting;
                m_ParseCompletedSucessfully = true;
                m_ConversionNeeded = true;
            }
            // Read after the Converting check so that an explicitly saved ConversionNeeded value
            // overrides the implied true.
            nodes = t.GetElementsByTagName("ConversionNeeded");
            if (nodes.Count > 0)
                m_ConversionNeeded = Boolean.Parse(nodes[0].InnerText);
            nodes = t.GetElementsByTagName("Referrer");
            if (nodes.Count > 0)
                m_Referrer = nodes[0].InnerText;
        }

        /// <summary>
        /// The lock makes the check of IsActive and the thread start atomic with respect to other
        /// StartTask and WaitAndRun calls. A busy task gets a helper thread instead of a second
        /// concurrent worker.
        /// </summary>
        public void StartTask()
        {
            lock (m_TaskLock)
            {
                if (!IsActive())
                {
                    m_TaskThread = new Thread(new ThreadStart(this.RunTask));
                    m_TaskThread.Start();
                }
                else
                {
                    Thread thread = new Thread(new ThreadStart(WaitAndRun));
                    thread.Start();
                    return;
                }
            }
        }

        /// <summary>
        /// Joins the old worker outside the lock so that other callers are not blocked meanwhile.
        /// If several helpers wait, the first one to reach the lock installs itself as
        /// m_TaskThread. The rest then see a live thread and return, so only one reruns the task.
        /// It also gives up if the status has left Parsing, for example after a failure or
        /// deletion.
        /// </summary>
        private void WaitAndRun()
        {
            m_TaskThread.Join();
            lock (m_TaskLock)
            {
                if (m_TaskStatus != TaskStatus.Parsing || m_TaskThread.IsAlive)
                    return;
                // Recording the helper as the worker makes IsActive true and lets WaitToDeleteTask
                // join it.
                m_TaskThread = Thread.CurrentThread;
            }
            RunTask();
        }

        public void SetConifg(TaskConfig config)
        {
            m_Config = config;
        }

        /// <summary>
        /// The element is named after the runtime type, so subclasses are recorded under their own
        /// name. Referrer is omitted when null, and the XML constructor then leaves it null.
        /// </summary>
        public virtual XmlElement GetData(XmlDocument doc)
        {
            XmlElement taskElement = doc.CreateElement(this.GetType().Name);
            if (m_ParseResult != null)
                taskElement.AppendChild(m_ParseResult.GetData(doc));
            taskElement.AppendChild(m_Config.GetData(doc));
            XmlElement url = doc.CreateElement("Url");
            url.InnerText = m_Url;
            taskElement.AppendChild(url);
            XmlElement paused = doc.CreateElement("Paused");
            paused.InnerText = m_Paused.ToString();
            taskElement.AppendChild(paused);

            XmlElement percentage = doc.CreateElement("Percentage");
            percentage.InnerText = m_PrevPercantage.ToString();
            taskElement.AppendChild(percentage);

            XmlElement converting = doc.CreateElement("Converting");
            converting.InnerText = (m_TaskStatus == TaskStatus.Converting).ToString();
            taskElement.AppendChild(converting);

            XmlElement conversionNeeded = doc.CreateElement("ConversionNeeded");
            conversionNeeded.InnerText = m_ConversionNeeded.ToString();
            taskElement.AppendChild(conversionNeeded);

            XmlElement id = doc.CreateElement("Id");
            id.InnerText = m_Id.ToString();
            taskElement.AppendChild(id);

            if (m_Referrer != null)
            {
                XmlElement referrer = doc.CreateElement("Referrer");
                referrer.InnerText = m_Referrer;
                taskElement.AppendChild(referrer);
            }

            return taskElement;
        }

        /// <summary>
        /// Skips parsing once Delete or Pause(true) has set m_deleted. Parse() is evaluated before
        /// the OR, so it always runs. Any success stored in the field during a nested re-parse is
        /// then picked up by the right operand.
        /// </summary>
        protected virtual void RunTask()
        {
            m_TaskStatus = TaskStatus.Parsing;
            if (!m_deleted)
            {
                m_ParseCompletedSucessfully = Parse() || m_ParseCompletedSucessfully;

                m_Res.Add(m_ParseCompletedSucessfully);
            }
        }

        List<bool> m_Res = new List<bool>();

        /// <summary>
        /// Three outcomes. If no authentication is needed, it returns true. For the three
        /// authentication-related results with an authenticator present, the login path takes over
        /// and it returns false; a successful re-parse there reaches RunTask through
        /// m_ParseCompletedSucessfully. Every other result, including those same results without an
        /// authenticator, marks the task Failed and raises ParseError.
        /// </summary>
        protected virtual bool Parse()
        {
            m_ParseResult = m_Parser.ParseUrl(new ParseConfig(m_Url, m_Config, null, null, 0, m_Referrer));
            if (m_ParseResult.Result == AuthenticationManager.AuthenticationNeededReason.AuthenticationNotNeeded)
                return true;
            if (m_ParseResult.Result == AuthenticationManager.AuthenticationNeededReason.AuthenticationNeededToDownload ||
                m_ParseResult.Result == AuthenticationManager.AuthenticationNeededReason.AuthenticationNeededToWatch || 
                m_ParseResult.Result == AuthenticationManager.AuthenticationNeededReason.MatureContent)
            {
                if (m_Parser.Authenticator != null)
                {
                    ParsedAuthenticationNeeded(m_ParseResult);
                    return false;
                }
            }
                
            m_TaskStatus = TaskStatus.Failed;
            OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
            return false;
        }

        /// <summary>
        /// Logs in with stored credentials only when both parts are non-empty, the configuration is
        /// not Limited, and an authenticator exists. If the authenticator already reports LoggedIn,
        /// with the Chrome exception above, the content still requires authentication, so the task
        /// stops as PrivateVideo. Otherwise a successful Login re-runs Parse. If that nested parse
        /// again needs authentication and the authenticator then reports LoggedIn, it stops instead
        /// of looping.
        /// </summary>
        private void ParsedAuthenticationNeeded(ParseResult parseResult)
        {
            KeyValuePair<string, string> cred = CredentialManager.Instance.GetCredentioal(parseResult.Source);
            LoginResult res = new LoginResult(LoginStatus.NotLoggedIn);
            if (cred.Key != "" && cred.Value != "" && !GlobalConfiguration.Instance.Limited && m_Parser.Authenticator != null)
            {
                if (m_Parser.Authenticator.LoggedInState == LoginStatus.LoggedIn &&
                    (!(m_Parser.Authenticator is GoogleChromeAuthenticator) || !m_firstTimeAuthenticating))
                {
                    Stop(TaskErrors.PrivateVideo);
                    res = new LoginResult(LoginStatus.LoggedIn);
                }
                else
                {
                    res = m_Parser.Authenticator.Login(cred.Key, cred.Value);

                    if (res.Result == LoginStatus.LoggedIn)
                    {
                        m_firstTimeAuthenticating = false;
                        m_ParseCompletedSucessfully = Parse();
                    }
                }
            }
            // Listeners are asked only when no login happened (res keeps its NotLoggedIn default)
            // or the result was Ambiguous, in which case the tried credentials and result are
            // passed along. A LoggedIn result raises nothing.
            if (AuthenticationNeeded != null)
            {
                m_firstTimeAuthenticating = false;
                if (res.Result == LoginStatus.NotLoggedIn)
                {
                    AuthenticationNeeded(this, new AuthenticationNeededEventArgs(parseResult.Source, parseResult.Result, m_Parser.Authenticator));
                }
                else if (res.Result == LoginStatus.Ambiguous)
                {
                    AuthenticationNeeded(this, new AuthenticationNeededEventArgs(parseResult.Source, parseResult.Result, m_Parser.Authenticator, cred.Key, cred.Value, res));
                }
            }
        }

        /// <summary>
        /// m_deleted is set first, so a worker that has not yet parsed skips parsing. Finished or
        /// paused tasks are deleted at once. A running task is paused, and a background thread
        /// waits for the worker before deleting.
        /// </summary>
        public virtual void Delete()
        {
            m_deleted = true;
            if (m_TaskStatus != TaskStatus.Complete && m_TaskStatus != TaskStatus.Failed)
            {
                if (!m_Paused)
                {
                    Pause(true);
                    Thread thread = new Thread(new ThreadStart(WaitToDeleteTask));
                    thread.Start();
                }
                else
                    DeleteTask();
            }

            else
                DeleteTask();
        }

        /// <summary>
        /// Nothing to join if the task was never started.
        /// </summary>
        private void WaitToDeleteTask()
        {
            if (m_TaskThread != null)
                m_TaskThread.Join();
            DeleteTask();
        }

        /// <summary>
        /// Marks the task Deleted and raises OnDelete; subclasses can override this to clean up
        /// more.
        /// </summary>
        protected virtual void DeleteTask()
        {
            m_TaskStatus = TaskStatus.Deleted;
            if (OnDelete != null)
                OnDelete(this, EventArgs.Empty);
        }

        /// <summary>
        /// pauseAlsoConverting is stored in m_deleted, so Pause(true) makes the next RunTask skip
        /// parsing and Pause(false) clears the flag.
        /// </summary>
        public virtual void Pause(bool pauseAlsoConverting)
        {
            m_Paused = true;
            m_deleted = pauseAlsoConverting;
            if (OnPause != null)
                OnPause(this, EventArgs.Empty);
        }

        /// <summary>
        /// After clearing the pause and raising OnResume, the task is handed to
        /// TasksManager.AddTaskToQueue.
        /// </summary>
        public virtual void Resume()
        {
            m_Paused = false;
            FireResumeEvent();
            m_TasksManager.AddTaskToQueue(this);
        }

        protected void FireResumeEvent()
        {
            if (OnResume != null)
                OnResume(this, EventArgs.Empty);
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot make the call fail.
        /// </summary>
        protected virtual void OnComplete(CompleteEventArgs e)
        {
            LastCompleteEventArgs = e;
            CompleteEventHandler eve = Complete;
            if (eve != null)
                eve(this, e);
        }

        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// Caches the error for late readers, using the same local-copy pattern as OnComplete.
        /// </summary>
        protected virtual void OnError(TaskErrorEventArgs e)
        {
            LastErrorEventArgs = e;
            ErrorEventHandler eve = Error;
            if (eve != null)
                eve(this, e);
        }

        protected virtual void OnParseFinished(ParsedFinishEventArgs e)
        {
            ParserFinishEventHandler eve = ParseFinished;
            if (eve != null)
            {
                eve(this, e);
            }
        }

        protected virtual void OnNewRecommendeds(NewRecommendedsEventArgs e)
        {
            NewRecommendedsEventHandler eve = NewRecommendeds;
            if (eve != null)
            {
                eve(this, e);
            }
        }

        protected virtual void OnPlaylistChooseNeeded(PlaylistChooseNeededEventArgs e)
        {
            PlaylistChooseNeededEventHandler eve = PlaylistChooseNeeded;
            if (eve != null)
            {
                eve(this, e);
            }
        }

        protected void FireConversionStartedEvent()
        {
            if(OnConversionStarted != null)
                OnConversionStarted(this, EventArgs.Empty);
        }

        protected void FirePauseDisableEnableEvent(bool enable)
        {
            if (PauseDisableEnable != null)
                PauseDisableEnable(this, new PauseDisableEnableEventArgs(enable));
        }

        /// <summary>
        /// Takes an explicit sender so that subclasses can relay authentication requests raised by
        /// other objects.
        /// </summary>
        protected void FireAuthenticationNeededEvent(object sender, AuthenticationNeededEventArgs e)
        {
            if (AuthenticationNeeded != null)
                AuthenticationNeeded(sender, e);
        }

        public event AuthenticationNeededEventHandler AuthenticationNeeded;

        public event ParserFinishEventHandler ParseFinished;

        public event ErrorEventHandler Error;

        public event ProgressChangedEventHandler ProgressChanged;

        public event CompleteEventHandler Complete;

        public event EventHandler OnDelete;

        public event EventHandler OnPause;

        public event EventHandler OnResume;

        public event EventHandler OnConversionStarted;

        public event PlaylistChooseNeededEventHandler PlaylistChooseNeeded;

        public event NewRecommendedsEventHandler NewRecommendeds;

        public event PauseDisableEnableEventHandler PauseDisableEnable;

        /// <summary>
        /// Only changes the status and raises Error; the worker thread is left running.
        /// </summary>
        public void Stop(TaskErrors error)
        {
            m_TaskStatus = TaskStatus.Failed;
            OnError(new TaskErrorEventArgs(error));
        }

        /// <summary>
        /// Clearing the success flag keeps a previous success from carrying through the OR in
        /// RunTask.
        /// </summary>
        public virtual void ForceParseAgain()
        {
            m_TaskStatus = TaskStatus.Parsing;
            m_ParseCompletedSucessfully = false;
        }

        public virtual bool IsActive()
        {
            return m_TaskThread != null && m_TaskThread.IsAlive;
        }

        /// <summary>
        /// A VideoParseResult is stored as the base ParseResult; from then on, GetSource and
        /// GetData use it.
        /// </summary>
        public void SetParseResult(Parsers.VideoParseResult res)
        {
            m_ParseResult = res;
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to act once authentication is done.
        /// </summary>
        public virtual void AfterAuthentication()
        {
           
        }
    }
}
