/*
 * Runs a playlist as one task that owns a list of DownloadTask children. After the base parse
 * yields a PlaylistParserResult, listeners choose videos; AddVideo builds and subscribes one child
 * per chosen URL, and RunTask queues the children with the tasks manager. Every child event feeds
 * fireProgressEvent, which recomputes the playlist's status, percentage and speed from its
 * children and decides completion, failure, pause or progress. Children that need a login are
 * gathered so that only the first raises the event, and AfterAuthentication requeues the rest. The
 * task saves and restores itself, with its unfinished children, as XML.
 */
using System.Collections.Generic;
using System;
using Parser.Tasks.Config;
using Parser.Parsers;
using System.Xml;
using Parser.Parsers.Base;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents a playlist download task
    /// </summary>
    public class PlaylistTask : Task
    {

        /// <summary>
        /// Tracks the shared login across children: NoLogin until the first child asks,
        /// LoginStarted while waiting, and LoginFinished once AfterAuthentication runs. Nothing in
        /// this class sets it back to NoLogin.
        /// </summary>
        private enum LoginState
        {
            NoLogin = 0x0,
            LoginStarted = 0x1,
            LoginFinished = 0x2
        }

        /// <summary>
        /// Only DownloadTask instances enter this list; addTaskToList drops null and any other Task
        /// kind.
        /// </summary>
        private List<DownloadTask> innerTasks;
        public List<DownloadTask> InnerTasks
        {
            get { return innerTasks; }
        }

        /// <summary>
        /// Gets the parse result details
        /// </summary>
        public Parsers.PlaylistParserResult PlaylistParseResult
        {
            get
            {
                return ParseResult as Parsers.PlaylistParserResult;
            }
        }

        /// <summary>
        /// syncRoot guards the first login request and the one-time completion decision;
        /// loginRequestsLock guards loginRequests and the LoginFinished check.
        /// </summary>
        protected object syncRoot = new object();
        protected object loginRequestsLock = new object();
        /// <summary>
        /// Time of the last child progress event that was passed on, used to limit those to one per
        /// 500 ms.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        private LoginState loginState = LoginState.NoLogin;
        /// <summary>
        /// Children waiting for the login in progress. The first login request creates it, so it
        /// stays null until then.
        /// </summary>
        private List<DownloadTask> loginRequests;
        private ParserManager parserManager;

        /// <summary>
        /// Initializes a new instance of the PlaylistTask
        /// </summary>
        public PlaylistTask(Parsers.Base.ParserBase parser, TaskConfig config, string url, ParserManager parserManager, TasksManager tasksManager)
            : base(parser, config, url, tasksManager, null)
        {
            this.parserManager = parserManager;
            // Starts the task marked as in queue with no children; children arrive later through
            // AddVideo.
            initTask();
        }

        /// <summary>
        /// Initilizes a new instance of the PlaylistTask class using a serialized task
        /// </summary>
        /// <param name="t">The root XmlNode of the serializes task</param>
        public PlaylistTask(XmlElement t, Parsers.Base.ParserBase parser, ParserManager parserManager, TasksManager tasksManager) : base(t, parser, tasksManager)
        {
            // The saved Config element selects AudioTaskConfig when it has an AudioQuality child
            // and VideoTaskConfig otherwise.
            this.parserManager = parserManager;

            //Create config
            if (((XmlElement)t.GetElementsByTagName("Config")[0])["AudioQuality"] != null)
                this.m_Config = new AudioTaskConfig((XmlElement)t.GetElementsByTagName("Config")[0]);
            else
                this.m_Config = new VideoTaskConfig((XmlElement)t.GetElementsByTagName("Config")[0]);

            // Must run before the loop below, because addTaskToList adds to the innerTasks list
            // that this call creates.
            initTask();

            // ParseResult is optional in saved data. When present with a non-empty Videos list,
            // Parse later skips the network parse (see isParseResultFull).
            if(t.GetElementsByTagName("ParseResult").Count > 0)
                this.ParseResult = new Parsers.PlaylistParserResult((XmlElement)t.GetElementsByTagName("ParseResult")[0]);

            // Requires an InnerTasks element, which GetData always writes. Each saved child gets a
            // parser looked up from its URL and is rebuilt by TaskFactory; children that do not
            // come back as a DownloadTask are dropped by addTaskToList.
            foreach (XmlElement taskElement in t.GetElementsByTagName("InnerTasks")[0].ChildNodes)
            {
                Parsers.Base.ParserBase p = parserManager.GetParserForUrl(TasksManager.GetUrl(taskElement), null, false);
                Task task = TaskFactory.CreateTask(taskElement, p, base.m_TasksManager);
                addTaskToList(task);
            }

            // Restored children mean a parse already succeeded, so the task resumes in Downloading
            // and RunTask queues them directly. With no children, these fields keep the values the
            // base constructor set.
            if (innerTasks.Count > 0)
            {
                m_TaskStatus = TaskStatus.Downloading;
                m_ParseCompletedSucessfully = true;
            }
        }
        private void initTask()
        {
            m_IsInQueue = true;
            innerTasks = new List<DownloadTask>();
        }

        /// <summary>
        /// Gets an XmlNode which contains all information to resume the taks in XML format
        /// </summary>
        /// <param name="doc">The xml document which defines the scope of returned node</param>
        /// <returns>An XmlNode which contains all information to resume the taks</returns>
        public override XmlElement GetData(XmlDocument doc)
        {
            // The InnerTasks element is appended even when empty, which the XML constructor relies
            // on.
            XmlElement taskElement = base.GetData(doc);

            //saving inner tasks
            XmlElement innerTasks = doc.CreateElement("InnerTasks");
            taskElement.AppendChild(innerTasks);
            // Only unfinished children are saved, so complete, failed and deleted videos are not
            // restored.
            foreach (Task t in this.innerTasks)
                if (t.TaskStatus != TaskStatus.Complete && t.TaskStatus != TaskStatus.Failed && t.TaskStatus != TaskStatus.Deleted)
                    innerTasks.AppendChild(t.GetData(doc));
            return taskElement;
        }

        //Returns true if the ParseResult is not null and contains any inner videos
        private bool isParseResultFull()
        {
            if (m_ParseResult == null)
                return false;
            else if (m_ParseResult is PlaylistParserResult)
                return ((PlaylistParserResult)m_ParseResult).Videos != null && ((PlaylistParserResult)m_ParseResult).Videos.Count > 0;
            else
                return false;
        }

        /// <summary>
        /// Parses the url given
        /// </summary>
        protected override bool Parse()
        {
            // Starts true so that a full restored result goes straight to the video check without
            // parsing again.
            bool parseResult = true;
            if (!isParseResultFull())
                parseResult = base.Parse();

            if (!parseResult)
                return false;

            // A parse that succeeds but yields no videos still fails the task with ParseError.
            // PlaylistChooseNeeded is raised before ParseFinished, so handlers that call AddVideo
            // synchronously fill innerTasks before ParseFinished listeners run.
            if (this.PlaylistParseResult != null && this.PlaylistParseResult.Videos != null && this.PlaylistParseResult.Videos.Count > 0)
            {
                //Choose Needed 
                OnPlaylistChooseNeeded(new PlaylistChooseNeededEventArgs(this.PlaylistParseResult));
                OnParseFinished(new ParsedFinishEventArgs(this.ParseResult, 0, m_Config.Format));
                return true;
            }
            else
            {
                m_TaskStatus=TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
                return false;
            }
        }

        /// <summary>
        /// Force the task to be parsed next time it is ran
        /// </summary>
        public override void ForceParseAgain()
        {
            // Only the status changes. If m_ParseCompletedSucessfully is already true, RunTask
            // skips base.RunTask and goes straight to queueing the children.
            m_TaskStatus = TaskStatus.Parsing;
        }

        
        /// <summary>
        /// Does nothing while paused. In Parsing it runs the base task unless a parse already
        /// succeeded; on success it moves to Downloading and queues every child, giving this task's
        /// config to any child that has none. In Downloading it requeues every child, whatever that
        /// child's status.
        /// </summary>
        protected override void RunTask()
        {
            if (m_Paused)
                return;
            if (m_TaskStatus == TaskStatus.Parsing)
            {
                if (!m_ParseCompletedSucessfully)
                    base.RunTask();
                
                if (m_ParseCompletedSucessfully)
                {
                    m_TaskStatus = TaskStatus.Downloading;
                    foreach (Task t in innerTasks)
                    {
                        if (t.Config == null)
                            t.SetConifg(this.m_Config);


                        m_TasksManager.AddTaskToQueue(t);
                    }
                }
            }
            else if (m_TaskStatus == TaskStatus.Downloading)
                foreach (DownloadTask t in innerTasks)
                {
                    m_TasksManager.AddTaskToQueue(t);
                }
        }

        public void AddVideo(string videoUrl, string prefix, string parentUrl = null)
        {
            // A URL with no parser is reported to CoreManager with code 401 and the playlist and
            // video URLs joined by a vertical bar, and no child is added.
            Parser.Parsers.Base.ParserBase parser = parserManager.GetParserForUrl(videoUrl, null, false);
            if (parser == null)
            {
                Core.CoreManager.Instance.AddError(this.Url + "|" + videoUrl, 401);
                return;
            }
            // Each child gets its own clone of the playlist config, changed only in Prefix.
            TaskConfig config = m_Config.Clone();
            config.Prefix = prefix;

            Task t = TaskFactory.CreateTask(parser, config, parserManager, videoUrl, m_TasksManager, parentUrl);
            addTaskToList(t);
        }

        private void addTaskToList(Task task)
        {
            if (task == null || !(task is DownloadTask))
                return;
            DownloadTask t = task as DownloadTask;
            innerTasks.Add(t);
            addEvents(t);
        }

        /// <summary>
        /// Every child event routes back into this task, so any change in a child re-aggregates the
        /// playlist state through fireProgressEvent.
        /// </summary>
        private void addEvents(DownloadTask task)
        {
            task.ProgressChanged += t_ProgressChanged;
            task.Complete += t_Complete;
            task.Error += t_Error;
            task.OnDelete += t_OnDelete;
            task.OnPause += t_OnPause;
            task.OnResume += t_OnResume;
            task.AuthenticationNeeded += new AuthenticationNeededEventHandler(t_AuthenticationNeeded);
        }
        private void removeEvents(DownloadTask task)
        {
            task.ProgressChanged -= t_ProgressChanged;
            task.Complete -= t_Complete;
            task.Error -= t_Error;
            task.OnDelete -= t_OnDelete;
            task.OnPause -= t_OnPause;
            task.OnResume -= t_OnResume;
        }

        void t_AuthenticationNeeded(object sender, AuthenticationNeededEventArgs e)
        {
            // Requests whose source is Vimeo bypass the shared login and are forwarded every time.
            if (e.Source == "Vimeo")
            {
                FireAuthenticationNeededEvent(sender, e);
                return;
            }
            // Only the request that finds NoLogin raises the event. Later requests wait in
            // loginRequests for AfterAuthentication, or, once the state is LoginFinished, stop
            // with LoginRequiered.
            bool authRequestWasTheFirst = false;
            lock (syncRoot)
            {
                if (loginState == LoginState.NoLogin)
                {
                    loginRequests = new List<DownloadTask>();
                    authRequestWasTheFirst = true;
                    loginState = LoginState.LoginStarted;
                    FireAuthenticationNeededEvent(sender, e);
                }
            }

            if (!authRequestWasTheFirst)
                lock (loginRequestsLock)
                {
                    if (loginState == LoginState.LoginFinished)
                    {
                        ((DownloadTask)sender).Stop(TaskErrors.LoginRequiered);
                        return;
                    }
                    else
                        loginRequests.Add((DownloadTask)sender);
                }
        }


        /// <summary>
        /// Must be called after AuthenticationNeeded 
        /// </summary>
        public override void AfterAuthentication()
        {
            // Marks the login finished and requeues each child that asked while it was in
            // progress. Clearing the list keeps a later call from requeueing them again. The list
            // is still null if no non-Vimeo child ever asked.
            lock (loginRequestsLock)
            {
                loginState = LoginState.LoginFinished;
                if (loginRequests != null)
                {
                    foreach (DownloadTask t in loginRequests)
                    {
                        m_TasksManager.AddTaskToQueue(t);
                    }
                    loginRequests.Clear();
                }
            }
        }

        void t_OnResume(object sender, EventArgs e)
        {
            fireProgressEvent();
        }

        void t_OnPause(object sender, EventArgs e)
        {
            fireProgressEvent();
        }

        void t_OnDelete(object sender, EventArgs e)
        {
            removeEvents((DownloadTask)sender);
            fireProgressEvent();
        }

        void t_Error(object sender, TaskErrorEventArgs e)
        {
            fireProgressEvent();
        }

        void t_Complete(object sender, CompleteEventArgs e)
        {
            fireProgressEvent();
        }

        void t_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Drops progress events that arrive within 500 ms of the last one passed on. With
            // lastTime at 0 ms, events at 300, 600 and 900 ms pass on only the one at 600.
            if (DateTime.Now.Subtract(lastTime).TotalMilliseconds > 500)
            {
                lastTime = DateTime.Now;
                fireProgressEvent();
            }
        }

        //This is fired if complition or pausing of tasks status changes
        private void fireProgressEvent()
        {
            // Each child counts once. Failed children go only into failedTasks, deleted ones are
            // removed from totalTasks, and the rest go into validTasks and at most one of paused,
            // parsing, complete, downloading or converting. pendingTask counts queued children
            // separately from status.
            double totalPercentage = 0;
            int validTasks = 0;
            int failedTasks = 0;
            int pausedTask = 0;
            int pendingTask = 0;
            int completeTask = 0;
            int downloadingTask = 0;
            int convertingTask = 0;
            int parsingTask = 0;
            long downloadedSize = 0;
            double speed = 0;
            int totalTasks = innerTasks.Count;
            foreach (DownloadTask t in innerTasks)
            {
                if (t.TaskStatus == TaskStatus.Failed)
                {
                    failedTasks++;
                    continue;
                }
                else if (t.TaskStatus == TaskStatus.Deleted)
                {
                    totalTasks--;
                    continue;
                }


                validTasks++;
                totalPercentage += t.GeneralPercentage;
                downloadedSize += t.TotalFilesSize;
                if (t.IsInQueue)
                    pendingTask++;
                if (t.IsPaused) pausedTask++;
                else if (t.TaskStatus == TaskStatus.Parsing) parsingTask++;
                else if (t.TaskStatus == TaskStatus.Complete)
                    completeTask++;
                else if (t.TaskStatus == TaskStatus.Downloading)
                {
                    // Speed is summed only from downloading children that are not waiting in the
                    // queue.
                    if (!t.IsInQueue)
                        speed += t.Speed;
                    downloadingTask++;
                }
                else if (t.TaskStatus == TaskStatus.Converting)
                {
                    convertingTask++;
                }
            }

            // The playlist is in queue only when every non-deleted child is. Failed children stay
            // in totalTasks but never count as pending, so one failed child makes this false.
            m_IsInQueue = pendingTask == totalTasks;
            
            // The playlist is finished when every non-deleted child is complete or failed, and a
            // tie goes to Complete: 3 complete and 3 failed end Complete, 2 and 3 end Failed with
            // PartOfPlaylist. With no children, or only deleted ones, 0 equals 0 and the playlist
            // completes.
            if (completeTask + failedTasks == totalTasks)
            {
                // videos that end together all see the last count: the playlist ends once
                lock (syncRoot)
                {
                    // Returns without any event, including the pause-button event at the end, when
                    // an earlier call already decided the outcome.
                    if (m_TaskStatus == TaskStatus.Complete || m_TaskStatus == TaskStatus.Failed)
                        return;
                    m_TaskStatus = completeTask >= failedTasks ? TaskStatus.Complete : TaskStatus.Failed;
                }
                //Complete
                if (completeTask >= failedTasks)
                {
                    m_TaskStatus = TaskStatus.Complete;
                    OnComplete(new CompleteEventArgs("", completeTask, totalTasks));
                }
                else
                {
                    m_TaskStatus = TaskStatus.Failed;
                    OnError(new TaskErrorEventArgs(TaskErrors.PartOfPlaylist, failedTasks, totalTasks));
                }
            }
            else if (pausedTask > 0 && pausedTask == totalTasks - completeTask - failedTasks)
            {
                //Pause
                base.Pause(false);
            }
            else
            {
                // Reached when the playlist is not finished and not every unfinished child is
                // paused. A playlist still marked paused is resumed and announces it first.
                if (m_Paused)
                {
                    m_Paused = false;
                    FireResumeEvent();
                }
                //Downloading or Converting
                if (validTasks != 0)
                {
                    // Shows Converting only when no child downloads or parses and at least one
                    // converts; otherwise it shows Downloading with the summed speed and size. The
                    // percentage is the mean of GeneralPercentage over valid children, complete
                    // and paused ones included: 100, 50 and 0 give 50.
                    if (downloadingTask == 0 && parsingTask == 0 && convertingTask > 0)
                    {
                        m_TaskStatus = TaskStatus.Converting;
                        OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Converting, totalPercentage / validTasks, "", 0));
                    }
                    else
                    {
                        m_TaskStatus = TaskStatus.Downloading;
                        OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Downloading, totalPercentage / validTasks, Utils.SpeedtoString(speed), downloadedSize));
                    }
                }
            }

            // The pause control is disabled only when every child left running is converting. For
            // example, with 4 children, 1 complete and 3 converting, 3 equals 3 and the control is
            // disabled.
            FirePauseDisableEnableEvent(convertingTask != totalTasks - completeTask - failedTasks - pausedTask);
        }

        /// <summary>
        /// Pauses the task
        /// </summary>
        public override void Pause(bool pauseAlsoConverting)
        {
            // The queue is suspended while the children pause, then unsuspended and resized.
            base.Pause(pauseAlsoConverting);
            m_TasksManager.SuspendQueue();
            foreach (Task t in innerTasks)
                if (t.TaskStatus != TaskStatus.Complete && t.TaskStatus != TaskStatus.Failed && t.TaskStatus!=TaskStatus.Deleted)
                    t.Pause(pauseAlsoConverting);
            m_TasksManager.UnsuspendQueue();
            m_TasksManager.RefreshQueueSize();
        }

        /// <summary>
        /// Stops the task, and deletes its files on the disk.
        /// </summary>
        public override void Delete()
        {
            // Children are unhooked before deletion, so their delete events do not run
            // fireProgressEvent again. The list is cleared after the queue resumes, and then base
            // deletes the playlist entry.
            m_TasksManager.SuspendQueue();
            foreach (DownloadTask t in innerTasks)
            {
                if (t.TaskStatus != TaskStatus.Deleted)
                {
                    removeEvents(t);
                    t.Delete();
                }
            }
            m_TasksManager.UnsuspendQueue();
            m_TasksManager.RefreshQueueSize();

            innerTasks.Clear();
            base.Delete();
        }

        /// <summary>
        /// Deletes just playlist entry and inner playlist's tasks still be there
        /// </summary>
        public void DeleteOnlyMain()
        {
            // Leaves innerTasks and their event subscriptions in place.
            base.Delete();
        }

        /// <summary>
        /// Indicates whether or not the task is currently running
        /// </summary>
        /// <returns>Whether or not the task is currently running</returns>
        public override bool IsActive()
        {
            // Active if the base task is, or if any child that is not failed, complete, deleted or
            // converting reports itself active.
            if (base.IsActive())
                return true;

            foreach (DownloadTask t in innerTasks)
                if (t.TaskStatus != TaskStatus.Failed && t.TaskStatus != TaskStatus.Complete && t.TaskStatus != TaskStatus.Deleted && t.TaskStatus != TaskStatus.Converting && t.IsActive())
                    return true;

            return false;
        }

        /// <summary>
        /// Resumes the stopped task
        /// </summary>
        public override void Resume()
        {
            // After a successful parse, resumes each unfinished child. While still parsing, or
            // before any parse has succeeded, it resumes the playlist itself through base.
            if (m_TaskStatus != TaskStatus.Parsing && m_ParseCompletedSucessfully)
            {
                foreach (Task t in innerTasks)
                    if (t.TaskStatus != TaskStatus.Failed && t.TaskStatus != TaskStatus.Complete && t.TaskStatus != TaskStatus.Deleted)
                        t.Resume();
            }
            else
                base.Resume();

        }
    }
}
