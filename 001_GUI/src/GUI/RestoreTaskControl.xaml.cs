/*
 * A control offering to restore previously saved tasks. It shows a localized message and a
 * thumbnail. Two sets of background images swap on hover. Delete removes the control and saves the
 * task list. Download removes the control, then raises OnRestore so the subscriber performs the
 * restore.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Parser;
using Parser.Tasks;


namespace GUI
{
    /// <summary>
    /// Interaction logic for RestoreTaskControl.xaml
    /// </summary>
    public partial class RestoreTaskControl : UserControl
    {
        /// <summary>
        /// The panel children collection that holds this control, used to remove it.
        /// </summary>
        private UIElementCollection m_parent;
        private TasksManager m_manager;

        public RestoreTaskControl(UIElementCollection parentContainer, TasksManager manager)
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);

            // A fixed name in the resource text is replaced with the application name.
            this.infoText.Text = this.FindResource("Restore_Download_Message").ToString().Replace("YouTube By Click", MainWindow.ApplicationName);

            m_parent = parentContainer;
            m_manager = manager;

            // A missing or unreadable thumbnail is ignored, leaving the image empty.
            try
            {
                taskThumbnail.Source = new BitmapImage(MainWindow.GetThumb());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Swaps all nine background pieces to their mouse-over images; MouseLeave restores the
        /// plain ones.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            backgroundLeftTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundlefttop-mo.png", UriKind.Relative));
            backgroundLeft.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundleft-mo.png", UriKind.Relative));
            backgroundLeftBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundleftbottom-mo.png", UriKind.Relative));
            backgroundRightTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundrighttop-mo.png", UriKind.Relative));
            backgroundRight.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundright-mo.png", UriKind.Relative));
            backgroundRightBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundrightbottom-mo.png", UriKind.Relative));
            backgroundMiddleTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddletop-mo.png", UriKind.Relative));
            backgroundMiddle.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddle-mo.png", UriKind.Relative));
            backgroundMiddleBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddlebottom-mo.png", UriKind.Relative));
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            backgroundLeftTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundlefttop.png", UriKind.Relative));
            backgroundLeft.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundleft.png", UriKind.Relative));
            backgroundLeftBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundleftbottom.png", UriKind.Relative));
            backgroundRightTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundrighttop.png", UriKind.Relative));
            backgroundRight.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundright.png", UriKind.Relative));
            backgroundRightBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundrightbottom.png", UriKind.Relative));
            backgroundMiddleTop.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddletop.png", UriKind.Relative));
            backgroundMiddle.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddle.png", UriKind.Relative));
            backgroundMiddleBottom.Source = new BitmapImage(new Uri("/GUI;component/Images/TaskControl/background/backgroundmiddlebottom.png", UriKind.Relative));
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveTask();
            // Saves the task list after the control is removed, through the manager passed in.
            m_manager.SaveAllTasks(true);
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // The control leaves the panel before subscribers are notified.
            this.RemoveTask();
            this.RestoreTask();
        }

        private void RemoveTask()
        {
            m_parent.Remove(this);
        }

        public event EventHandler OnRestore;

        /// <summary>
        /// Without a subscriber, this does nothing.
        /// </summary>
        private void RestoreTask()
        {
            if (this.OnRestore != null)
            {
                this.OnRestore(this, new EventArgs());
            }
        }
    }
}
