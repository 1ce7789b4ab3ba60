namespace GUI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GUI.Messages;
    using Parser.Tasks;

    public partial class FailedTaskProgressBar : UserControl
    {
        #region Fields (2) 

        private TaskErrors error;
        private Task task;

        #endregion Fields 

        #region Constructors (1) 

        public FailedTaskProgressBar()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        public void SetTask(Task task)
        {
            this.task = task;
        }

        #region Methods (3) 

        // Public Methods (2) 

        public void Retry()
        {
            // This only hides the grid. The label text, cursor and click handler stay until the
            // next Error call.
            failedGrid.Visibility = Visibility.Hidden;
        }

        public void Error(TaskErrorEventArgs e, double TaskPercentage)
        {
            bool needQuestion = false;

            this.error = e.Error;

            progressBar.SetProgress(0, ProgressState.Complete);
            failedGrid.Visibility = Visibility.Visible;
            // The handler is removed first so repeated calls don't stack subscriptions. It is
            // re-attached only for errors that offer help.
            failedLabel.MouseDown -= new MouseButtonEventHandler(failedLabel_MouseDown);

            if (e.Error == TaskErrors.BadDest)
            {
                failedLabel.Content = this.FindResource("Failed_to_access_folder").ToString();
                failedLabel.MouseDown += new MouseButtonEventHandler(failedLabel_MouseDown);
                needQuestion = true;
            }

            // BadDest is tested in its own if, and none of the branches below match it, so its
            // text survives. Errors not listed keep the previous label text.
            if (e.Error == TaskErrors.DownloadError)
            {
                // A percentage of zero means nothing was received; any progress means the transfer
                // broke partway.
                if (TaskPercentage == 0)
                    failedLabel.Content = this.FindResource("Download_Failed").ToString();
                else
                    failedLabel.Content = this.FindResource("Failed_to_retrieve_data").ToString();

            }
            else if (e.Error == TaskErrors.LoginNotCalled)
            {
                failedLabel.Content = this.FindResource("Login_required").ToString();
                failedLabel.MouseDown += new MouseButtonEventHandler(failedLabel_MouseDown);
                needQuestion = true;
            }
            else if (e.Error == TaskErrors.PrivateVideo)
            {
                failedLabel.Content = this.FindResource("Private_video").ToString();
                failedLabel.MouseDown += new MouseButtonEventHandler(failedLabel_MouseDown);
                needQuestion = true;
            }
            else if (e.Error == TaskErrors.ConvertError)
                failedLabel.Content = this.FindResource("Conversion_Failed").ToString();
            else if (e.Error == TaskErrors.PlaylistFailed)
                failedLabel.Content = e.ErrorCount + "/" + e.GenralCount + " " + this.FindResource("Failed").ToString();

            // The "(?)" suffix and hand cursor mark the label as clickable. This happens exactly
            // when the click handler is attached.
            if (needQuestion)
            {
                failedLabel.Content = failedLabel.Content + " (?)";
                failedLabel.Cursor = System.Windows.Input.Cursors.Hand;

            }
            else {
                failedLabel.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        // Private Methods (1) 
        private void failedLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The stored error chooses the dialog setup and the help link. SetTask must have been
            // called for the login and folder cases, which read task.
            NiceMessageBox tb = new NiceMessageBox();
            string link = "https://www.tellenor.com?Software=true";

            if (error == TaskErrors.PrivateVideo)
            {
                tb.SetForPrivateRequest();
                link = "https://www.tellenor.com/How-to-download-youtube-facebook-private-videos.php?Software=true#LoggedandPrivate";
            }
            else if (error == TaskErrors.LoginNotCalled)
            {
                tb.SetLoginFailed(task.GetSource());
                link = "https://www.tellenor.com/How-to-download-youtube-facebook-private-videos.php?Software=true";
            }
            else if (error == TaskErrors.BadDest)
            {
                link = "https://www.tellenor.com/where-downloads-saved.php?Software=true";
                tb.SetForPlaylistPath(task.Config.Dir);
            }

            tb.ShowDialog();

            // The help page opens only when the dialog closes with No.
            if (tb.ExitButton == NiceMessageBox.ExitButtonTypes.No)
                GuiUtils.SafeStart(link, null);
        }
        #endregion Methods 
    }
}
