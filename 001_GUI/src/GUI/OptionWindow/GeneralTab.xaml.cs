/*
 * Edits general download options: the constructor loads balloon, tray, removal, conversion,
 * live-video and queue settings from ConfigurationManager into the controls, SaveNeeded compares
 * them with the stored values, and SaveChanges stores and saves them, asking the TasksManager to
 * refresh when a queue limit grows. Queue limits are stored as int.MaxValue for unlimited, and
 * queue() and convertqueue() turn each check box and text box into that form. When
 * GlobalConfiguration reports Limited, the image-to-MP3 option is neither loaded nor saved and
 * checking it is undone with a message. SetTasksManager has to supply the TasksManager before
 * SaveChanges raises a limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Configuration;
using Parser;
using Parser.Tasks;

namespace GUI.OptionWindow
{
    /// <summary>
    /// Interaction logic for GeneralTab.xaml
    /// </summary>
    public partial class GeneralTab : UserControl, OptionScreenTab
    {
        /// <summary>
        /// Set through SetTasksManager and used only in SaveChanges to refresh queue limits.
        /// </summary>
        TasksManager tm;

        public GeneralTab()
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);

            string trayText = FindResource("Minimize_button_minimizes_YouTube_by_Click_to_tray").ToString();
            // Replaces a fixed name inside the localized tray text with MainWindow.appName.
            trayText = trayText.Replace("YouTube By Click", MainWindow.appName);

            mintraytext.Text = trayText;

            downloadStartedCheckBox.IsChecked = ConfigurationManager.Instance.DownloadStartedBalloon;
            downloadCompletedCheckBox.IsChecked = ConfigurationManager.Instance.DownloadFinishedBalloon;
            mintotrayCheckBox.IsChecked = ConfigurationManager.Instance.MinimizeToTray;
            removeCompletedCheckBox.IsChecked = ConfigurationManager.Instance.RemoveCompleted;
            neverconvertvideo.IsChecked = ConfigurationManager.Instance.NeverConvertVideo;
            radioVideo.IsChecked = ConfigurationManager.Instance.LiveVideoMode == LiveVideoMode.Video;
            radioAudio.IsChecked = ConfigurationManager.Instance.LiveVideoMode == LiveVideoMode.Audio;

            if (!GlobalConfiguration.Instance.Limited)
                imagemp3checkbox.IsChecked = ConfigurationManager.Instance.AttachImageToMp3;

            // A stored size below int.MaxValue means a limit is on; int.MaxValue means unlimited.
            queueCheckBox.IsChecked = ConfigurationManager.Instance.QueueSize < int.MaxValue;
            convertqueueCheckBox.IsChecked = ConfigurationManager.Instance.ConvertQueueSize < int.MaxValue;

            if (GlobalConfiguration.Instance.Limited)
                imagemp3checkbox.Checked +=new RoutedEventHandler(checkBox6_Checked);

            // With no stored limit, the disabled box is prefilled with 10 (4 for conversions) as
            // the starting value if the user turns the limit on.
            if (queueCheckBox.IsChecked == true)
                queueTextBox.Text = ConfigurationManager.Instance.QueueSize.ToString();
            else
                queueTextBox.Text = "10";

            queueTextBox.IsEnabled = queueCheckBox.IsChecked == true;

            if (convertqueueCheckBox.IsChecked == true)
                convertqueueTextBox.Text = ConfigurationManager.Instance.ConvertQueueSize.ToString();
            else
                convertqueueTextBox.Text = "4";

            convertqueueTextBox.IsEnabled = convertqueueCheckBox.IsChecked == true;
        }

        private int queue()
        {
            // Returns int.MaxValue when the limit is off or the text is empty, non-numeric or 0;
            // e.g. checked with "5" gives 5, checked with "0" gives int.MaxValue.
            if (queueCheckBox.IsChecked == true && int.TryParse(queueTextBox.Text, out int size) && size > 0)
                return size;
            else
                return int.MaxValue;
        }

        /// <summary>
        /// Same rule as queue(), for the conversion queue.
        /// </summary>
        private int convertqueue()
        {
            if (convertqueueCheckBox.IsChecked == true && int.TryParse(convertqueueTextBox.Text, out int size) && size > 0)
                return size;
            else
                return int.MaxValue;
        }

        #region OptionScreenTab Members

        public bool SaveNeeded()
        {
            // Only when every field matches is there nothing to save; the image option is skipped
            // in limited mode because it is never written, and queue sizes are compared in stored
            // form, so an unchecked box matches a stored int.MaxValue.
            if (ConfigurationManager.Instance.DownloadStartedBalloon == downloadStartedCheckBox.IsChecked &&
                ConfigurationManager.Instance.DownloadFinishedBalloon == downloadCompletedCheckBox.IsChecked &&
                ConfigurationManager.Instance.MinimizeToTray == mintotrayCheckBox.IsChecked &&
                ConfigurationManager.Instance.RemoveCompleted == removeCompletedCheckBox.IsChecked &&
                ConfigurationManager.Instance.NeverConvertVideo == neverconvertvideo.IsChecked &&
                (GlobalConfiguration.Instance.Limited || ConfigurationManager.Instance.AttachImageToMp3 == imagemp3checkbox.IsChecked) &&
                queue() == ConfigurationManager.Instance.QueueSize &&
                convertqueue() == ConfigurationManager.Instance.ConvertQueueSize &&
                ConfigurationManager.Instance.LiveVideoMode == GetLiveVideoMode()
                )
            {
                return false;
            }

            return true;
        }

        LiveVideoMode GetLiveVideoMode()
        {
            // Every state other than the video radio being checked counts as audio.
            return (radioVideo.IsChecked == true ? LiveVideoMode.Video : LiveVideoMode.Audio);
        }

        public void SaveChanges()
        {
            // Computed before the new sizes overwrite the stored ones; only growth counts, e.g. 10
            // → 20 or 10 → unlimited triggers a refresh, while 10 → 5 does not.
            bool reinstTM = (queue() > ConfigurationManager.Instance.QueueSize);
            bool reinstTM2 = (convertqueue() > ConfigurationManager.Instance.ConvertQueueSize);

            ConfigurationManager.Instance.DownloadStartedBalloon = downloadStartedCheckBox.IsChecked == true;
            ConfigurationManager.Instance.DownloadFinishedBalloon = downloadCompletedCheckBox.IsChecked == true;
            ConfigurationManager.Instance.MinimizeToTray = mintotrayCheckBox.IsChecked == true;
            ConfigurationManager.Instance.RemoveCompleted = removeCompletedCheckBox.IsChecked == true;
            ConfigurationManager.Instance.NeverConvertVideo = neverconvertvideo.IsChecked == true;

            if (!GlobalConfiguration.Instance.Limited)
                ConfigurationManager.Instance.AttachImageToMp3 = imagemp3checkbox.IsChecked == true;

            ConfigurationManager.Instance.QueueSize = queue();
            ConfigurationManager.Instance.ConvertQueueSize = convertqueue();
            ConfigurationManager.Instance.LiveVideoMode = GetLiveVideoMode();
            ConfigurationManager.Instance.Save();

            if (reinstTM || reinstTM2)
            {
                // tm must already have been set through SetTasksManager.
                tm.RefreshQueueSize();
            }
        }
        #endregion

        private void checkBox5_Checked(object sender, RoutedEventArgs e)
        {
            queueTextBox.IsEnabled = true;
        }

        private void checkBox5_Unchecked(object sender, RoutedEventArgs e)
        {
            queueTextBox.IsEnabled = false;
        }

        private void queueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps only digits; an empty or zero value is turned into unlimited by queue().
            queueTextBox.Text = Utils.RemoveAllButNumbers(queueTextBox.Text);
        }

        private void checkBox7_Checked(object sender, RoutedEventArgs e)
        {
            convertqueueTextBox.IsEnabled = true;
        }

        private void checkBox7_Unchecked(object sender, RoutedEventArgs e)
        {
            convertqueueTextBox.IsEnabled = false;
        }

        private void ConvertqueueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            convertqueueTextBox.Text = Utils.RemoveAllButNumbers(convertqueueTextBox.Text);
        }

        internal void SetTasksManager(TasksManager tm)
        {
            this.tm = tm;
        }

        private Window ParentWindow
        {
            get
            {
                // Walks up the logical Parent chain until it reaches a Window, so the control must
                // be hosted inside one.
                FrameworkElement e = this;

                while (!(e is Window))
                {
                    e = (FrameworkElement)e.Parent;
                }

                return (Window)e;                
            }
        }

        private void checkBox6_Checked(object sender, RoutedEventArgs e)
        {
            if (GlobalConfiguration.Instance.Limited)
            {
                // Undoes the check first, then hides the options window while the tags message is
                // shown and shows it again afterwards.
                this.imagemp3checkbox.IsChecked = false;

                ParentWindow.Visibility = Visibility.Hidden;
                ((MainWindow)MainWindow.win).ShowMessage(Messages.Messages.Tags);
                ParentWindow.Visibility = Visibility.Visible;
            }
        }
    }
}
