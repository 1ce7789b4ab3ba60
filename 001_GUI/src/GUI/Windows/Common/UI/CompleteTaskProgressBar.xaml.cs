namespace GUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Core;
    using GUI.Messages;
    using Parser.Tasks;

    public partial class CompleteTaskProgressBar : UserControl
    {
        #region Fields (1) 

        private Task task;

        #endregion Fields 

        #region Constructors (1) 

        public CompleteTaskProgressBar()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Methods (4) 

        // Public Methods (1) 

        public void OnTaskComplete(Task task, CompleteEventArgs e)
        {
            this.task = task;
            this.progressBar.SetProgress(0, ProgressState.Complete);
            // AdjustWidth reads task.Config, so the task field must be assigned before this call.
            AdjustWidth();
            this.label.Opacity = 0;
            this.image.Opacity = 0;

            this.completeGrid.Visibility = Visibility.Visible;

            // A single animation object drives both elements. Opacity is set to 0 before the grid
            // is shown, so the label and image fade from 0 to 1 over one second without flashing
            // first.
            var fadeInAnimation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1));
            this.label.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            this.image.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            // The text is replaced only for a partial result, e.g. 3 of 5 gives "3/5 Complete". A
            // full result keeps the label's existing content.
            if (e.CompleteCount < e.GenralCount)
                this.label.Content = e.CompleteCount + "/" + e.GenralCount + " Complete";
        }

        // Private Methods (3) 

        private void AdjustWidth()
        {
            // Any format other than "mp3" hides the share button and narrows the side columns to
            // 48 and 31.
            if (task.Config.Format != "mp3")
            {
                this.shareButton.Visibility = Visibility.Hidden;
                this.startCol.Width = new GridLength(48);
                this.endCol.Width = new GridLength(31);
            }
        }

        private void EditorButton_Click(object sender, RoutedEventArgs e)
        {
            // With no result file, error 211 is logged and the cutter window is not opened.
            if (task.ResultFilePath != null)
            {
                CoreManager.Instance.AddEditorAction("EditorOpened");
                MP3CutterWindow window = new MP3CutterWindow(task.ResultFilePath, this.task.ParseResult.Title, this.task.Length, this.task.Config.Format, this.task.Config.Dir);
                window.Show();
            }
            else
                CoreManager.Instance.AddError("cutter", 211);
        }


        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            CoreManager.Instance.AddAction("ShowInFolder");
            GuiUtils.OpenFolderAndSelectFileIfDownloadCompelte(task.ResultFilePath, task.Config.Dir);
        }
        #endregion Methods 
    }
}
