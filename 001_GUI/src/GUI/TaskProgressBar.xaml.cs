/*
 * Drives the progress area of one task row: a progress bar, a state label and a speed label,
 * updated from the task's events. SetTask stores the task, subscribes to seven events and, when
 * the caller flags the task as possibly finished, replays the stored completion or error or shows
 * the current queued, paused or retrieving state. Progress events are thinned by
 * ShouldUpdateProgress before being marshalled to the UI thread. Completion or an error hides the
 * progress area in favour of a lazily created completed or failed bar added to MainContainer.
 * OnTaskDelete removes every subscription again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Parser.Tasks;

namespace GUI
{
    /// <summary>
    /// Interaction logic for TaskProgressBar.xaml
    /// </summary>
    public partial class TaskProgressBar : UserControl
    {
        private Parser.Tasks.Task ParentTask;
        /// <summary>
        /// Created on first access, bound to ParentTask and added to MainContainer, so SetTask must
        /// have run before it is used; later reads return the same instance.
        /// </summary>
        private FailedTaskProgressBar FaildProgressBar
        {
            get
            {
                if (m_FaildProgressBar == null)
                {
                    m_FaildProgressBar = new FailedTaskProgressBar();
                    m_FaildProgressBar.SetTask(ParentTask);
                    MainContainer.Children.Add(m_FaildProgressBar);
                }
                return m_FaildProgressBar;
            }
        }
        private FailedTaskProgressBar m_FaildProgressBar;

        /// <summary>
        /// Also created and added on first access; it receives its task later through
        /// OnTaskComplete.
        /// </summary>
        private CompleteTaskProgressBar CompleteProgressBar
        {
            get
            {
                if (m_DoneProgressBar == null)
                {
                    m_DoneProgressBar = new CompleteTaskProgressBar();
                    MainContainer.Children.Add(m_DoneProgressBar);
                }
                return m_DoneProgressBar;
            }
        }
        /// <summary>
        /// Time of the last accepted progress event, used to throttle speed-only updates.
        /// </summary>
        private DateTime lastUpdateTime = DateTime.Now;
        private CompleteTaskProgressBar m_DoneProgressBar;
        /// <summary>
        /// State currently shown by the label; each event is compared with it so the label text
        /// changes only when the state switches.
        /// </summary>
        private ProgressState LastProgressState;
        /// <summary>
        /// Last speed text shown. It starts as null, which differs from the empty string, so the
        /// first event without a speed is accepted and clears the speed label.
        /// </summary>
        private string m_CurrentSpeed;

        public TaskProgressBar()
        {
            this.InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
        }

        internal void SetTask(Parser.Tasks.Task task, bool IsTaskAlreadyCompelte)
        {
            ParentTask = task;
            RegisterEvents();

            // Replays the last completion or error arguments kept on the task, so a control built
            // after the task ended shows the same final view as one that saw the event live.
            if (IsTaskAlreadyCompelte)
            {
                if (task.TaskStatus == TaskStatus.TASK_COMPLETE)
                {
                    if (task.LastCompleteEventArgs != null)
                        OnTaskComplete(this, task.LastCompleteEventArgs);
                }
                else if (task.TaskStatus == TaskStatus.TASK_ERROR)
                {
                    if (task.LastErrorEventArgs != null)
                        OnError(this, task.LastErrorEventArgs);
                }
                else
                {
                    //If the download hasn't finished yet
                    ProgressContainer.Visibility = Visibility.Visible;

                    if (!task.IsPaused)
                    {
                        if (task.IsInQueue)
                        {
                            ProgressLabel.Content = this.FindResource("In_Queue").ToString();
                        }
                        else
                        {
                            ProgressLabel.Content = this.FindResource("Retrieving_data").ToString();
                        }                        
                    }
                    else
                    {
                        ProgressLabel.Content = this.FindResource("Paused").ToString();
                    }
                    // An unfinished task is drawn in the paused style until a progress event
                    // supplies its real state.
                    MainProgressBar.SetProgress(task.Percentage, ProgressState.PAUSED);
                }
            }
        }

        private void RegisterEvents()
        {
            ParentTask.OnDelete += new EventHandler(OnTaskDelete);
            ParentTask.ParseFinished += new ParserFinishEventHandler(OnParseFinished);
            ParentTask.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
            ParentTask.Complete += new CompleteEventHandler(OnTaskComplete);
            ParentTask.Error += new ErrorEventHandler(OnError);
            ParentTask.OnPause += new EventHandler(OnTaskPause);
            ParentTask.OnResume += new EventHandler(OnTaskResume);
        }

        /// <summary>
        /// Removing freshly created delegates works because delegates compare equal when they point
        /// at the same method on the same instance.
        /// </summary>
        private void DeRegisterEvents()
        {
            ParentTask.OnDelete -= new EventHandler(OnTaskDelete);
            ParentTask.ParseFinished -= new ParserFinishEventHandler(OnParseFinished);
            ParentTask.ProgressChanged -= new ProgressChangedEventHandler(OnProgressChanged);
            ParentTask.Complete -= new CompleteEventHandler(OnTaskComplete);
            ParentTask.Error -= new ErrorEventHandler(OnError);
            ParentTask.OnPause -= new EventHandler(OnTaskPause);
            ParentTask.OnResume -= new EventHandler(OnTaskResume);
        }

        /// <summary>
        /// Reading FaildProgressBar creates it if no error was shown yet; the progress area is then
        /// shown again.
        /// </summary>
        public void Retry()
        {
            FaildProgressBar.Retry();
            ProgressContainer.Visibility = Visibility.Visible;
        }

        private void OnTaskDelete(object sender, EventArgs e)
        {
            DeRegisterEvents();
        }

        private void OnParseFinished(object sender, ParsedFinishEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ParserFinishEventHandler method = new ParserFinishEventHandler(OnParseFinished);
                TryInvoke(method, false, sender, e);
                return;
            }
            // After parsing, a paused or queued task gets its label and a paused-style bar;
            // otherwise the label waits for the next progress event. The progress area is shown in
            // every case.
            if (ParentTask.IsPaused)
            {
                ProgressLabel.Content = this.FindResource("Paused").ToString();
                MainProgressBar.SetProgress(ParentTask.Percentage, ProgressState.PAUSED);
            }
            else if (ParentTask.IsInQueue)
            {
                ProgressLabel.Content = this.FindResource("In_Queue").ToString();
                MainProgressBar.SetProgress(ParentTask.Percentage, ProgressState.PAUSED);
            }
            ProgressContainer.Visibility = Visibility.Visible;
        }

        private bool ShouldUpdateProgress(ProgressChangedEventArgs e)
        {
            // Accepts an event when the percentage moved more than half a point from the bar, e.g.
            // 40.3 to 40.9, or when the state changed.
            if ((Math.Abs(e.Percantage - MainProgressBar.Value) > 0.5) || LastProgressState != e.ProgressState)
                return true;

            // Speed-only changes are accepted at most once per two seconds. An event with no speed
            // is accepted while a speed is still displayed, so the label can be cleared.
            if ((e.Speed != "") && (DateTime.Now.Subtract(lastUpdateTime).TotalMilliseconds > 2000))
                return true;
            else if(e.Speed == "" && m_CurrentSpeed != "")
                return true;

            return false;
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ShouldUpdateProgress(e))
            {
                // Stamped before dispatching, so the throttle counts from when the event was
                // accepted, not from when the UI thread draws it.
                lastUpdateTime = DateTime.Now;
                if (!this.Dispatcher.CheckAccess())
                {
                    // Posts OnProgressChangedEx directly rather than this method, because the
                    // filter has already accepted the event.
                    ProgressChangedEventHandler method = new ProgressChangedEventHandler(OnProgressChangedEx);
                    TryInvoke(method, false, sender, e);
                    return;
                }
                OnProgressChangedEx(sender, e);
            }
        }

        private void OnProgressChangedEx(object sender, ProgressChangedEventArgs e)
        {
            MainProgressBar.SetProgress(e.Percantage,e.ProgressState);
            if (LastProgressState != e.ProgressState)
            {
                if (e.ProgressState == ProgressState.RECONNECTING)
                {
                    ProgressLabel.Content = this.FindResource("Reconnecting").ToString();
                }
                else if (e.ProgressState == ProgressState.DOWNLOADING)
                {
                    ProgressLabel.Content = this.FindResource("Downloading").ToString();
                }
                else if (e.ProgressState == ProgressState.CONVERTING)
                {
                    ProgressLabel.Content = this.FindResource("Converting").ToString();
                }
                else if (e.ProgressState == ProgressState.PAUSED)
                {
                    ProgressLabel.Content = this.FindResource("Paused").ToString();
                }
                else
                    ProgressLabel.Content = "";
                // Stored only on a switch, so the label text is looked up once per state change;
                // states other than the four listed clear the label.
                LastProgressState = e.ProgressState;
            }
            if (e.Speed != "")
            {
                m_CurrentSpeed = e.Speed;
                // Speed is followed by downloaded and total megabytes, or by nothing for files of
                // 1 MB or less.
                MainSpeedLabel.Content = e.Speed + "   " + GetDownloadedPercentage(e.TotalFileSize, e.Percantage);
            }
            else if (m_CurrentSpeed != "")
            {
                m_CurrentSpeed = "";
                MainSpeedLabel.Content = "";
            }
        }

        private string GetDownloadedPercentage(long TotalFileSize, double Percentage)
        {
            // 1048576 bytes is one mebibyte. Example: TotalFileSize 10485760 at 25 percent gives
            // 2.5/10 MB; the downloaded part is formatted with one decimal, the total with default
            // number formatting.
            double Bound = 1048576d;
            if (TotalFileSize > Bound)
            {
                return (Math.Round((TotalFileSize * (Percentage / 100.0)) / Bound, 1)).ToString("0.0") + "/" + Math.Round((TotalFileSize) / Bound, 1) + " MB";
            }

            return "";

        }

        private void OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                CompleteEventHandler method = new CompleteEventHandler(OnTaskComplete);
                TryInvoke(method, false, sender, e);
                return;
            }

            // The progress area is hidden and the completed bar, created on first use, takes over
            // the row.
            ProgressContainer.Visibility = Visibility.Hidden;

            CompleteProgressBar.OnTaskComplete(ParentTask,e);
        }

        private void OnError(object sender, TaskErrorEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ErrorEventHandler method = new ErrorEventHandler(OnError);
                TryInvoke(method, false, sender, e);
                return;
            }

            ProgressContainer.Visibility = Visibility.Hidden;

            // Passes the percentage reached so the failed bar can reflect how far the download
            // got.
            FaildProgressBar.Error(e,ParentTask.Percentage);
        }

        private void OnTaskPause(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(OnTaskPause);
                TryInvoke(method, false, sender, e);
                return;
            }

            // Only the bar's state changes here; its percentage stays as it was.
            MainProgressBar.SetProgressState(ProgressState.PAUSED);
            ProgressLabel.Content = this.FindResource("Paused").ToString();

        }

        private void OnTaskResume(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                EventHandler method = new EventHandler(OnTaskResume);
                TryInvoke(method, false, sender, e);
                return;
            }

            // With a parsed title, a queued task shows the queue text and a paused-style bar and
            // returns; otherwise the label follows TaskStatus, and statuses other than init,
            // downloading and converting leave it unchanged. Without a title the task is shown as
            // still retrieving data.
            if ((ParentTask.ParseResult != null) && ParentTask.ParseResult.Title != "" && ParentTask.ParseResult.Title != null)
            {
                if (ParentTask.IsInQueue)
                {
                    ProgressLabel.Content = this.FindResource("In_Queue").ToString();
                    MainProgressBar.SetProgress(ParentTask.Percentage, ProgressState.PAUSED);
                    return;
                }

                if (ParentTask.TaskStatus == Parser.Tasks.TaskStatus.TASK_INIT)
                {
                    ProgressLabel.Content = this.FindResource("Retrieving_data").ToString();
                }
                else if (ParentTask.TaskStatus == Parser.Tasks.TaskStatus.TASK_DOWNLOADING)
                {
                    ProgressLabel.Content = this.FindResource("Downloading").ToString();
                }
                else if (ParentTask.TaskStatus == Parser.Tasks.TaskStatus.TASK_CONVERTING)
                {
                    ProgressLabel.Content = this.FindResource("Converting").ToString();
                }
            }
            else
            {
                ProgressLabel.Content = this.FindResource("Retrieving_data").ToString();
            }
        }

        /// <summary>
        /// Same dispatcher helper as in TaskNameLabel: an asynchronous post when synchronize is
        /// false, and null when the dispatcher throws InvalidOperationException.
        /// </summary>
        public object TryInvoke(Delegate method, bool synchronize, params object[] args)
        {
            try
            {
                if (synchronize)
                    return Dispatcher.Invoke(method, args);

                return Dispatcher.BeginInvoke(method, args);
            }
            catch (InvalidOperationException) { }
            return null;
        }

    }
}
