/*
 * Hosts a removable panel where the user types a video name and either downloads it directly or
 * searches for it, chosen by two radio buttons. The text box shows a mode-specific placeholder.
 * The focus handlers and the radio-button handlers swap that placeholder in and out, and Search
 * compares against it so a placeholder is never submitted. A submitted query goes to OnSearch
 * subscribers. In limited mode, a shared by-name counter blocks further queries. Deleting clears
 * the SearchShown setting, removes the control from the container given at construction, and then
 * raises OnDelete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Configuration;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GUI.Messages;

namespace GUI
{
    public partial class SearchTaskControl : UserControl
    {
        /// <summary>
        /// The collection this control lives in, kept so Delete can remove the control from it; the
        /// control does not add itself.
        /// </summary>
        private UIElementCollection parentContainer;
        #region Events

        /// <summary>
        /// Raised by Search with the query text and whether search mode (radioButton2) is selected;
        /// with no subscribers, Search submits nothing and does not count a download.
        /// </summary>
        public event SearchEventHandler OnSearch;
        public event EventHandler OnDelete;

        #endregion

        public SearchTaskControl(UIElementCollection parentContainer)
        {
            InitializeComponent();

            // this sets the default menu strings
            LanguageManager.Instance.SetLanguage(this.Resources);

            // Stored only for Delete, which calls Remove on it.
            this.parentContainer = parentContainer;

            // The handlers are attached after InitializeComponent, so they react only to later
            // changes of mode.
            radioButton1.Checked += new RoutedEventHandler(radioButton1_Checked);
            radioButton2.Checked += new RoutedEventHandler(radioButton2_Checked);

            // In order to load a default place holder
            queryTextBox.Text = this.FindResource("Download_by_video_name_place_holder").ToString();

            // The focus handlers together make the placeholder behave as a hint: it is cleared on
            // entry and put back when the box is left empty.
            queryTextBox.GotFocus += new RoutedEventHandler(QueryTextBoxGotFocus);
            queryTextBox.LostFocus += new RoutedEventHandler(QueryTextBoxLostFocus);
        }

        #region QueryContainer init

        public void QueryTextBoxGotFocus(object sender, EventArgs e)
        {
            // Only the placeholder of the current mode is cleared, so real user text survives a
            // refocus.
            if (queryTextBox.Text == GetQueryTextBoxText())
            {
                queryTextBox.Text = "";
            }
        }

        public void QueryTextBoxLostFocus(object sender, EventArgs e)
        {
            if (queryTextBox.Text == "")
            {
                queryTextBox.Text = GetQueryTextBoxText();
            }
        }

        private string GetQueryTextBoxText()
        {
            // IsChecked is a nullable bool, so the comparison with true treats null as unchecked,
            // which selects the search placeholder.
            if (radioButton1.IsChecked == true)
            {
                return this.FindResource("Download_by_video_name_place_holder").ToString();
            }
            else
            {
                return this.FindResource("Search_by_video_name_place_holder").ToString();
            }
        }

        #endregion

        #region Mouse Events

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each of the nine background pieces is swapped for its "-mo" image; MouseLeave
            // restores the same nine without the suffix.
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
        #endregion
        // Delete button handler
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The control is removed and the setting is updated before subscribers hear of the
            // deletion.
            Delete();
            if(OnDelete != null)
                OnDelete(this, EventArgs.Empty);
        }

        /// <summary>
        /// This function delete the control from its container
        /// </summary>
        private void Delete()
        {
            // Update config
            ConfigurationManager.Instance.SearchShown = false;

            // remove the control
            parentContainer.Remove(this);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void Search()
        {
            // This check runs before the text is validated, so in limited mode the limit message
            // can appear even for an empty box. Example: with the counter at 2, the check passes
            // because 2 > 2 is false, a successful search raises it to 3, and every later attempt
            // is blocked.
            if (GlobalConfiguration.Instance.Limited && GlobalConfiguration.Instance.TotalDownloadsByName > 2)
            {
                // Reaches the main window through the static MainWindow.win field and casts it, so
                // it must be a MainWindow.
                MainWindow mw = (MainWindow)MainWindow.win;
                mw.CreateMessageBox(Messages.Messages.ByName);
                return; // we have reached our limit, return from this function without searching
            }

            if (OnSearch != null)
            {
                // Rejects both an empty box and the current mode's placeholder, so only real input
                // is counted and sent.
                if (queryTextBox.Text != "" && queryTextBox.Text != GetQueryTextBoxText())
                {
                    GlobalConfiguration.Instance.TotalDownloadsByName++;
                    OnSearch(this, new SearchEventArgs(queryTextBox.Text, radioButton2.IsChecked == true));
                    // The box is cleared after sending, and the placeholder comes back only when
                    // focus is lost.
                    queryTextBox.Text = "";
                }
            }
        }

        private void queryTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            { // Start searching if Enter key is pressed
                Search();
            }
        }

        #region RadioButton changed
        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            // Relabels the button and help tooltip for download mode, and swaps the placeholder
            // only if the search-mode one is showing, so typed text is kept.
            searchButton.Content = this.FindResource("Download").ToString();
            infoButton.ToolTip = this.FindResource("DownloadByNameHelp").ToString();
            // QueryTextBox
            if (queryTextBox.Text == this.FindResource("Search_by_video_name_place_holder").ToString())
            {
                queryTextBox.Text = this.FindResource("Download_by_video_name_place_holder").ToString();
            }
        }

        private void radioButton2_Checked(object sender, RoutedEventArgs e)
        {
            // The mirror of radioButton1_Checked for search mode.
            searchButton.Content = this.FindResource("Search").ToString();
            infoButton.ToolTip = this.FindResource("SearchByNameHelp").ToString();
            // QueryTextBox
            if (queryTextBox.Text == this.FindResource("Download_by_video_name_place_holder").ToString())
            {
                queryTextBox.Text = this.FindResource("Search_by_video_name_place_holder").ToString();
            }
        }
        #endregion
    }
}
