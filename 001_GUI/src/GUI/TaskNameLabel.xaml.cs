/*
 * Shows a task's title in a label, shortened to the control's width, and keeps it current as the
 * task parses, fails, resumes and completes. SetTask must be called first: it stores the task,
 * subscribes to its events and computes the initial text. DesiredName holds the full text, which
 * each handler replaces and then passes through GuiUtils.ShrinkVideoName into the label, while the
 * tooltip keeps the unshortened name. Most handlers re-post themselves to the UI dispatcher
 * through TryInvoke when raised from another thread. Once the task completes with a file name, the
 * label becomes a link that opens the result file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Parser.Tasks;

namespace GUI
{
    /// <summary>
    /// Interaction logic for TaskNameLabel.xaml
    /// </summary>
    public partial class TaskNameLabel : UserControl
    {
        private Parser.Tasks.Task ParentTask;
        /// <summary>
        /// Full, unshortened text; the label's Content only gets a shortened copy of it.
        /// </summary>
        private string DesiredName = "";

        public TaskNameLabel()
        {
            this.InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
        }

        internal void SetTask(Parser.Tasks.Task task)
        {
            ParentTask = task;
            RegisterEvents();
            // A parsed, non-empty title is shown with the configured prefix; otherwise a localized
            // placeholder is chosen by whether the task is paused.
            if ((task.ParseResult != null) && task.ParseResult.Title != "" 
                && task.ParseResult.Title != null)
            {
                DesiredName = task.Config.Prefix + task.ParseResult.Title;
            }
            else
            {
                if (!task.IsPaused)
                {
                    DesiredName = this.FindResource("Retrieving_data").ToString();
                }
                else
                {
                    DesiredName = this.FindResource("Download_paused").ToString();
                }
            }
            NameLabel.ToolTip = DesiredName;
            Container_SizeChanged();
        }

        /// <summary>
        /// Re-shortens the title whenever the surrounding container is resized.
        /// </summary>
        internal void SetTaskControl(UserControl Container)
        {
            Container.SizeChanged+=new SizeChangedEventHandler(Container_SizeChanged);
        }

        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Container_SizeChanged();
        }

        private void RegisterEvents()
        {
            ParentTask.Error += new ErrorEventHandler(OnError);
            ParentTask.ParseFinished += new ParserFinishEventHandler(OnParseFinished);
            ParentTask.Complete += new CompleteEventHandler(OnTaskComplete);
            ParentTask.OnResume += new EventHandler(OnTaskResume);
        }

        private void Container_SizeChanged()
        {
            // Uses this control's own ActualWidth, not the size of the container that raised the
            // event.
            NameLabel.Content = GuiUtils.ShrinkVideoName(NameLabel,DesiredName,ActualWidth);
        }

        private void OnError(object sender, TaskErrorEventArgs e)
        {
            // Off the UI thread, the same handler is posted asynchronously to the dispatcher and
            // this call stops, since controls may only be changed on their dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                ErrorEventHandler method = new ErrorEventHandler(OnError);
                TryInvoke(method, false, sender, e);
                return;
            }

            // A parse error replaces the name only if nothing has downloaded yet; error kinds not
            // listed here leave the name as it is but still re-shorten it.
            if (e.Error == TaskErrors.PARSE_ERROR)
            {
                if (ParentTask.Percentage == 0)
                {
                    DesiredName = this.FindResource("Failed_to_retrieve_data").ToString();
                }
            }
            else if (e.Error == TaskErrors.LOGIN_REQUIRED)
            {
                DesiredName = this.FindResource("Login_required").ToString();
            }
            else if (e.Error == TaskErrors.PRIVATE_VIDEO)
            {
                DesiredName = this.FindResource("Private_video").ToString();
            }
            Container_SizeChanged();
        }

        private void OnParseFinished(object sender, ParsedFinishEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ParserFinishEventHandler method = new ParserFinishEventHandler(OnParseFinished);
                TryInvoke(method, false, sender, e);
                return;
            }

            DesiredName = ParentTask.Config.Prefix + e.Result.Title;
            NameLabel.ToolTip = DesiredName;
            Container_SizeChanged();
        }

        private void OnTaskResume(object sender, EventArgs e)
        {
            // Resets to the placeholder only when no title was parsed, so a known title survives a
            // pause and resume.
            if ((ParentTask.ParseResult == null) || ParentTask.ParseResult.Title == "" || ParentTask.ParseResult.Title == null)
            {
                DesiredName = this.FindResource("Retrieving_data").ToString();
                Container_SizeChanged();
            }
        }

        private void OnTaskComplete(object sender, CompleteEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                CompleteEventHandler method = new CompleteEventHandler(OnTaskComplete);
                TryInvoke(method, false, sender, e);
                return;
            }

            // Takes the text after the last backslash; with no backslash LastIndexOf gives -1, so
            // the whole string is kept. An empty result, such as a path ending in a backslash,
            // leaves the label unclickable.
            string FileName = e.FileName.Substring(e.FileName.LastIndexOf('\\') + 1);
            if (FileName != "")
            {
                NameLabel.Click += new RoutedEventHandler(NameLabel_Click);
                NameLabel.Cursor = Cursors.Hand;
                NameLabel.Style = (Style)this.FindResource("HoverUnderlineNameLabelStyle");
                NameLabel.ToolTip = FileName;
            }
        }

        private void NameLabel_Click(object sender, RoutedEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("PlaySongName");
            GuiUtils.OpenFile(ParentTask.ResultFilePath);
        }

        /// <summary>
        /// With synchronize false, BeginInvoke returns at once with the pending operation. An
        /// InvalidOperationException from the dispatcher is swallowed and null is returned.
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
