/*
 * Provides one reusable dialog window whose header, body, title bar and button captions are filled
 * from localized string resources by a family of Set… methods, one per situation: activation
 * results, proxy, folder and permission errors, updates, cut results and playlist prompts. The
 * caller creates the window, calls a setter, shows it, and then reads ExitButton to learn how it
 * was closed. Each setter overwrites the same controls, so the last one called decides what is
 * shown. Single-button setters hide noButton and zero the two right-hand separator columns,
 * two-button setters relabel noButton instead, and two setters make the window taller when the
 * body text is long.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Configuration;
using System.Diagnostics;


namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for NiceMessageBox.xaml
    /// </summary>
    public partial class NiceMessageBox : Window
    {
        #region Private Members

        /// <summary>
        /// Result of the dialog; the constructor sets it to X, and only the two click handlers
        /// below change it.
        /// </summary>
        ExitButtonTypes _exitButton;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only for callers; stays X when the window is closed by any path other than the two
        /// click handlers, for example from the title bar.
        /// </summary>
        public ExitButtonTypes ExitButton
        {
            get { return _exitButton; }
        }

        #endregion
    

        #region Public Enums

        /// <summary>
        /// X means neither click handler ran before the window closed; Yes and No name the handler
        /// that closed it.
        /// </summary>
        public enum ExitButtonTypes
        {
            X,
            Yes,
            No,
        }

        #endregion

        #region C'tors

        public NiceMessageBox()
        {
            //
            // Required for designer
            //
            InitializeComponent();
            // Runs before the first FindResource call below, so every lookup in this class sees
            // the resources it puts into this.Resources.
            LanguageManager.Instance.SetLanguage(this.Resources);
            // Default result, so a window closed without either handler running reports X.
            this._exitButton = NiceMessageBox.ExitButtonTypes.X;
            // Initial title from the key "Sava_changes"; every setter except SetPartOfPlaylist's
            // siblings that call TitleBar.SetTitle replaces it.
            TitleBar.SetTitle((string)this.FindResource("Sava_changes"));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the success message; the fixed product phrase inside each resource is swapped for
        /// MainWindow.ApplicationName with string.Replace, which is ordinal and case-sensitive, so
        /// a translation that spells the phrase differently keeps its own wording. FindResource
        /// throws when a key is missing, and the string cast throws when the resource is not a
        /// string.
        /// </summary>
        public void SetRegisteredSuccessfully()
        {
            this.Header.Content = ((string)this.FindResource("YouTube_by_Click_Activated")).Replace("YouTube By Click", MainWindow.ApplicationName);
            this.Body.Text = ((string)this.FindResource("Activated_Sucessfully")).Replace("YouTube By Click", MainWindow.ApplicationName);
            this.TitleBar.SetTitle(((string)this.FindResource("YouTube_by_Click_Activated")).Replace("YouTube By Click", MainWindow.ApplicationName));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            // Zeroing both right-hand columns and hiding noButton leaves the left button as the
            // only choice; Hidden alone would still reserve the button's space, which the zero
            // widths remove.
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }
        internal void SetRegisterdFailedSend()
        {
            this.TitleBar.SetTitle((string)this.FindResource("Activation_Failed"));
            this.Header.Content = (string)this.FindResource("email_send_error");
            this.Body.Text = (string)this.FindResource("Contact_support");
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }
        internal void SetRegisterdFailedInvalidLicense()
        {
            this.Header.Content = (string)this.FindResource("YouTube_by_Click_Invalid_License_Header");
            this.Body.Text = (string)this.FindResource("YouTube_by_Click_Invalid_License_Body");
            this.TitleBar.SetTitle((string)this.FindResource("Activation_Failed"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Builds the body from inlines rather than Text so that a clickable link can follow the
        /// localized sentence; the appended space keeps the sentence and the link text apart.
        /// </summary>
        internal void SetRegisterdFailedInUse()
        {
            this.Header.Content = (string)this.FindResource("YouTube_by_Click_License_Inuse_Header");
            this.Body.Text = "";
            var run = new Run((string)this.FindResource("YouTube_by_Click_License_Inuse_Body") + " ");
            var hyperlink = new Hyperlink(new Run((string)this.FindResource("Reset_code"))) { NavigateUri = new Uri("https://www.mediagrab.example/Reset-Activation-Code.php") };
            // A Hyperlink in an ordinary Window does not navigate by itself, so this handler opens
            // the URI with Process.Start; any exception from that call is not caught here.
            hyperlink.RequestNavigate += (o, e) => Process.Start(e.Uri.ToString());
            // Clears what setting Text to an empty string left behind, so the body holds exactly
            // the run and the link.
            this.Body.Inlines.Clear();
            this.Body.Inlines.Add(run);
            this.Body.Inlines.Add(hyperlink);

            this.TitleBar.SetTitle((string)this.FindResource("Activation_Failed"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }
        public void SetErrorProxy()
        {
            this.Header.Content = (string)this.FindResource("Cant_connect_to_proxy");
            this.Body.Text = (string)this.FindResource("Please_check_your_proxy_configuration");
            this.TitleBar.SetTitle((string)this.FindResource("Proxy_error"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Events

        /// <summary>
        /// The result is stored before Close so that code running after ShowDialog returns already
        /// sees Yes.
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            _exitButton = ExitButtonTypes.Yes;
            this.Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Same order as the Yes handler: record No first, then close.
            _exitButton = ExitButtonTypes.No;
            this.Close();
        }

        #endregion


        internal void SetRegisterdFailedExceeded()
        {
            this.Header.Content = (string)this.FindResource("YouTube_by_Click_Invalid_Expired_Header");
            this.Body.Text = (string)this.FindResource("YouTube_by_Click_Invalid_Expired_Body");
            this.TitleBar.SetTitle((string)this.FindResource("Activation_Failed"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Cut messages use the "Ok" caption on the single remaining button, where the error
        /// setters use "Close".
        /// </summary>
        internal void SetCutSuccess()
        {
            this.Header.Content = (string)this.FindResource("YouTube_by_Click_Cut_Success_Header");
            this.Body.Text = (string)this.FindResource("YouTube_by_Click_Cut_Success_Body");
            this.TitleBar.SetTitle((string)this.FindResource("Cut_Success"));
            this.leftButtonText.Content = (string)this.FindResource("Ok");
            this.leftButtonText.ToolTip = (string)this.FindResource("Ok");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }

        internal void CutFailed()
        {
            this.Header.Content = (string)this.FindResource("YouTube_by_Click_Cut_Error_Header");
            this.Body.Text = (string)this.FindResource("YouTube_by_Click_Cut_Error_Body");
            this.TitleBar.SetTitle((string)this.FindResource("Cut_Error"));
            this.leftButtonText.Content = (string)this.FindResource("Ok");
            this.leftButtonText.ToolTip = (string)this.FindResource("Ok");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }

        internal void GotoSite()
        {
            this.Header.Content = (string)this.FindResource("Enter_our_site");
            // The site address is appended after the localized sentence, so the body length, and
            // with it the growth below, depends on the translation.
            this.Body.Text = ((string)this.FindResource("To_Update_Enter_Our_Site")) + " https://www.mediagrab.example";
            this.TitleBar.SetTitle((string)this.FindResource("Enter_our_site"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
            if (this.Body.Text.Length > 100)
            {
                // Grows the height by 0.67 % for every character beyond 100; for a 160-character
                // body the factor is (0.67·60 + 100) / 100 = 1.402. A 100-character body is not
                // resized, and a 101-character one grows by only 1.0067. The window and
                // messageBoxBase are scaled by the same factor so the content keeps fitting.
                double hFactor = ((0.67d * (Body.Text.Length - 100) + 100) / 100);
                this.Height *= hFactor;
                this.messageBoxBase.Height *= hFactor;
            }
        }

        /// <summary>
        /// Two-button form: neither the separators nor noButton are touched, so both buttons stay;
        /// outOfDate picks only the title, header and body, and both branches share the same body
        /// resource.
        /// </summary>
        internal void SetForUpdateing(bool outOfDate)
        {
            if (outOfDate)
            {
                this.TitleBar.SetTitle(((string)this.FindResource("YouTube_by_click_is_out_of_date")).Replace("YouTube By Click", MainWindow.ApplicationName));
                this.Header.Content = (string)this.FindResource("Update_now_to_the_latest_version");
                this.Body.Text = (string)this.FindResource("Update_now_to_get_the_latest_features");
            }
            else
            {
                this.TitleBar.SetTitle((string)this.FindResource("New_version_available"));
                this.Header.Content = ((string)this.FindResource("New_version_of_YouTube_by_click_is_available")).Replace("YouTube By Click", MainWindow.ApplicationName);
                this.Body.Text = (string)this.FindResource("Update_now_to_get_the_latest_features");
            }
            this.leftButtonText.Content = (string)this.FindResource("Update");
            this.leftButtonText.ToolTip = (string)this.FindResource("Update");

            this.noButton.Content = (string)this.FindResource("Later");
            this.noButton.ToolTip = (string)this.FindResource("Later");
        }      

        internal void SetForOutFile(string info)
        {
            this.Header.Content = (string)this.FindResource("Cant_access_to_folder");
            // The resource is a composite format string with info as {0}; the product phrase is
            // replaced before formatting, and stray braces in a translation would make
            // String.Format throw a FormatException.
            this.Body.Text = String.Format(((string)this.FindResource("YouTube_by_click_doesnt_have_write_permissions_to")).Replace("YouTube By Click",MainWindow.ApplicationName), info);
            this.TitleBar.SetTitle((string)this.FindResource("Permission_error"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
            // Same height growth as GotoSite; a long folder path in info is what usually pushes
            // the body past 100 characters.
            if (this.Body.Text.Length > 100)
            {
                double hFactor = ((0.67d * (Body.Text.Length - 100) + 100) / 100);
                this.Height *= hFactor;
                this.messageBoxBase.Height *= hFactor;
            }
        }

        internal void SetNoItemSelected()
        {
            this.Header.Content = (string)this.FindResource("Nothing_is_selected");
            this.Body.Text = (string)this.FindResource("Please_select_atleast_one_item_to_download");
            this.TitleBar.SetTitle((string)this.FindResource("Playlist_download"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            rightBigSeparator.Width = new GridLength(0);
            rightColoredSeparator.Width = new GridLength(0);
            noButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Two-button form with no change to noButton, so that button keeps whatever caption the
        /// XAML gives it.
        /// </summary>
        internal void SetDownloadInProgress()
        {
            this.Header.Content = (string)this.FindResource("Download_in_progress");
            this.Body.Text = (string)this.FindResource("download_is_currently_in_progress_msg");
            this.TitleBar.SetTitle((string)this.FindResource("Exit"));
            this.leftButtonText.Content = (string)this.FindResource("Yes_exit");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
        }

        internal void SetForHistoryDelete(int count)
        {
            // count fills {0} in the header resource; the body is a fixed message.
            this.Header.Content = String.Format((string)this.FindResource("Delete_History_title"), count);
            this.Body.Text = (string)this.FindResource("Delete_History_msg");
            this.TitleBar.SetTitle((string)this.FindResource("Delete_History"));
            this.leftButtonText.Content = (string)this.FindResource("Yes");
            this.leftButtonText.ToolTip = (string)this.FindResource("Yes");
        }

        /// <summary>
        /// Two-button question with Yes and No captions; count fills {0} in the body resource.
        /// </summary>
        internal void SetAlreadyDownloadedInPlaylist(int count)
        {
            this.TitleBar.SetTitle((string)this.FindResource("AlreadyDownloadedInPlaylistMessage_Title"));
            this.Header.Content = (string)this.FindResource("AlreadyDownloadedInPlaylistMessage_H2");
            this.Body.Text = String.Format((string)this.FindResource("AlreadyDownloadedInPlaylistMessage_Description"), count);
            this.leftButtonText.Content = (string)this.FindResource("Yes");
            this.leftButtonText.ToolTip = (string)this.FindResource("Yes");
            this.noButton.Content = (string)this.FindResource("No");
            this.noButton.ToolTip = (string)this.FindResource("No");
        }

        internal void SetForPlaylistPath(string errorMsg)
        {
            this.Header.Content = (string)this.FindResource("Failed_to_write_to_the_folder");
            // The caller's error text comes first and is followed by a period; a null errorMsg
            // concatenates as empty, so the body then starts with ". ".
            this.Body.Text = errorMsg + ". " + (string)this.FindResource("select_different_folder");
            this.TitleBar.SetTitle((string)this.FindResource("Failed_to_access_folder"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            // noButton is relabelled as a second action rather than hidden, so this dialog keeps
            // both buttons.
            this.noButton.Content = (string)this.FindResource("Learn_more");
            this.noButton.ToolTip = (string)this.FindResource("Learn_more");

        }

        internal void SetForPrivateRequest()
        {
            this.Header.Content = (string)this.FindResource("Private_video_not_allow");
            this.Body.Text = (string)this.FindResource("Private_request");
            this.TitleBar.SetTitle((string)this.FindResource("Private_video"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            this.noButton.Content = (string)this.FindResource("Learn_more");
            this.noButton.ToolTip = (string)this.FindResource("Learn_more");
        }

        internal void SetLoginFailed(string hostname)
        {
            // hostname fills {0} in both the header and the body resources.
            this.Header.Content = String.Format((string)this.FindResource("Login_to_needed"), hostname);
            this.Body.Text = String.Format((string)this.FindResource("Login_to_account"), hostname);
            this.TitleBar.SetTitle((string)this.FindResource("Login_required"));
            this.leftButtonText.Content = (string)this.FindResource("Close");
            this.leftButtonText.ToolTip = (string)this.FindResource("Close");
            this.noButton.Content = (string)this.FindResource("Learn_more");
            this.noButton.ToolTip = (string)this.FindResource("Learn_more");
        }

        /// <summary>
        /// Header-less two-button prompt whose button captions name the two download choices.
        /// </summary>
        internal void SetPartOfPlaylist()
        {
            this.Header.Content = "";
            this.Body.Text = (string)this.FindResource("Part_Of_Playlist");
            this.TitleBar.SetTitle((string)this.FindResource("Playlist_available"));
            this.leftButtonText.Content = (string)this.FindResource("Download_single");
            this.leftButtonText.ToolTip = (string)this.FindResource("Download_single");

            this.noButton.Content = (string)this.FindResource("Download_playlist");
            this.noButton.ToolTip = (string)this.FindResource("Download_playlist");
            // Fixed sizes for this compact layout: the base shrinks to 142, the icon row collapses
            // to zero height, the left and right columns get set widths, and both buttons are 28
            // high.
            this.messageBoxBase.Height = 142;
            this.IconSpace.Height = new GridLength(0);
            this.leftSeparator.Width = new GridLength(168);
            this.rightColoredSeparator.Width = new GridLength(138);

            this.leftButtonText.Height = 28;
            this.noButton.Height = 28;
            this.textTopSeprator.Height = new GridLength(13);
        }
    }
}
