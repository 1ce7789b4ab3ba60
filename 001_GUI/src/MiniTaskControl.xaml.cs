/*
 * Shows one video task of a playlist as a compact row. SetTask, which must follow the constructor,
 * binds the row's button, title and progress bar to the task. Deleting from the button and the
 * task's own OnDelete both end in Remove, which raises Deleted.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Parser.Tasks;

namespace GUI
{
    /// <summary>
    /// The row of one video inside an expanded playlist row (a small TaskControl)
    /// </summary>
    public partial class MiniTaskControl : UserControl
    {
        private DownloadTask _task;
        private UIElementCollection _myContainer;
        private GetMenuItemsDelegeta _parentMenuItemCreationFunction;

        /// <summary>
        /// Raised when the row has left its playlist row; the sender is the row
        /// </summary>
        public event EventHandler Deleted;

        public MiniTaskControl(UIElementCollection parentContainer, GetMenuItemsDelegeta parentMenuItemCreationFunction, TasksManager tasksManager)
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
            _myContainer = parentContainer;
            _parentMenuItemCreationFunction = parentMenuItemCreationFunction;
            PauseResumeButton.IsMini = true;
            MouseRightButtonDown += new MouseButtonEventHandler(MiniTaskControl_MouseRightButtonDown);
        }

        internal void SetTask(DownloadTask task, TasksManager tasksManager)
        {
            _task = task;
            PauseResumeButton.SetTask(task, tasksManager);
            PauseResumeButton.OnRetryClick += (s, e) => ProgressBar.Retry();
            PauseResumeButton.OnDelete += (s, e) => Delete();
            TitleTextBlock.SetTask(task);
            TitleTextBlock.SetTaskControl(this);
            // The second argument is true only when the task already has a parse result with a
            // non-empty title.
            ProgressBar.SetTask(task, task.ParseResult != null && !string.IsNullOrEmpty(task.ParseResult.Title));
            task.OnDelete += new EventHandler(OnTaskDelete);
        }

        private void MiniTaskControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is built once, on the first right-click, and kept on MainGrid;
            // unsubscribing stops later clicks from appending the parent's items again.
            MouseRightButtonDown -= new MouseButtonEventHandler(MiniTaskControl_MouseRightButtonDown);
            ContextMenu menu = PauseResumeButton.GetTaskContextMenuItems();
            menu.Items.Add(new Separator());
            foreach (object item in _parentMenuItemCreationFunction(true))
                menu.Items.Add(item);
            MainGrid.ContextMenu = menu;
        }

        private void OnTaskDelete(object sender, EventArgs e)
        {
            // When OnDelete is raised off the UI thread, the call is reposted to the row's
            // dispatcher before the container is touched.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler(OnTaskDelete), sender, e);
                return;
            }
            Remove();
        }

        /// <summary>
        /// Deletes the video's task and removes the row
        /// </summary>
        public void Delete()
        {
            _task.Delete();
            Remove();
        }

        private void Remove()
        {
            // Delete and the task's OnDelete can both reach here; this check makes the second call
            // do nothing, so Deleted is raised once per row.
            if (!_myContainer.Contains(this))
                return;
            // Unsubscribing first stops the task from reaching a row that has already left its
            // container.
            _task.OnDelete -= new EventHandler(OnTaskDelete);
            _myContainer.Remove(this);
            Deleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
