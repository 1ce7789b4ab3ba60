/*
 * A WPF dialog that collects login details for a source site, runs the authenticator's Login on a
 * background thread and, on success, queues the waiting task and closes. The constructor picks the
 * icon, the main and secondary buttons and the texts from the source name and from the reason
 * authentication was needed. A Google Chrome authenticator gets a layout without credential
 * fields. A failed attempt switches to a retry view, or to a PIN field when a two-factor code is
 * asked for, and the worker's UI updates go through the Dispatcher. On closing, the outcome is
 * reported to CoreManager and the after-close action runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AuthenticationManager;
using Core;
using Parser.Tasks;

namespace GUI.Messages
{
    public partial class SetCredentialForm : Window
    {
        public delegate void EmptyDelegate();

        /// <summary>
        /// May be null, in which case there is no task to queue and Window_Closing reports the
        /// AddToDownloadQueue use case instead of WatchToDownload.
        /// </summary>
        private Task m_task;
        private AuthenticatorBase m_auth;
        private Button MainButton;
        private Button SecondaryButton;
        private string source;
        private TasksManager tasksManager;
        /// <summary>
        /// Runs at the end of Window_Closing whatever the outcome, and only if it is not null.
        /// </summary>
        private Action AfterCloseAction;
        /// <summary>
        /// Username, password, PIN and the save flag are copied from the controls on the UI thread,
        /// so that AllowAccessImpl can read them from its worker thread.
        /// </summary>
        private string m_username;
        private string password;
        private string pin;
        private bool m_SaveCredential;
        /// <summary>
        /// Becomes true after a successful login or an OnLogingIn event. Window_Closing reads it to
        /// decide between a cancelled and a completed authentication.
        /// </summary>
        private bool loggingIn;
        /// <summary>
        /// Starts as the result that triggered the dialog and is replaced after each attempt. After
        /// a two-factor request it holds the Continuation and PostParams that the PIN attempt sends
        /// back.
        /// </summary>
        private LoginResult m_loginResult;

        private bool isYoutube = true;
        public SetCredentialForm(Task task,AuthenticationNeededEventArgs e,
            TasksManager tasksManager,Action AfterAuthenticate)
        {

            m_loginResult = e.LoginResult;
            this.tasksManager = tasksManager;
            m_auth = e.Authenticator;
            // The Chrome layout depends on the authenticator type, not on the source string. So a
            // "YouTube" source with another authenticator gets the YouTube icon and buttons, but
            // its credential fields stay visible.
            isYoutube = m_auth is GoogleChromeAuthenticator;
            m_task = task;
            source = e.Source;
            AfterCloseAction = AfterAuthenticate;
            // The dialog subscribes only when a task exists, so the handler can always queue that
            // task. The handler and AllowAccess both unsubscribe again.
            if (m_task != null)
            {
                e.Authenticator.OnLogingIn += new EventHandler(authenticator_OnLogingIn);
            }

            // The named controls exist only after InitializeComponent, so every control access
            // below must come after it.
            InitializeComponent();

            LanguageManager.Instance.SetLanguage(Resources);
#region sizes optimization for different sites

            // Only "YouTube" uses the YouTube button pair. Every other source, known or not, uses
            // the Facebook pair and the same title colour, and unknown names fall back to the
            // Facebook icon.
            if (source == "YouTube")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/youtube.png", UriKind.Relative));
                MainButton = buttonYouTube2;
                SecondaryButton = buttonTryAgainYouTube;
            }
            else if (source == "Facebook")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/facebook.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;
                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }
            else if (source =="Niconico")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/niconico.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }
            else if (source == "Vimeo")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/vimeo.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }
            else if(source == "Instagram"){
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/instagram.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }
            else if (source == "VK")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/vk.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }
            else if (source == "TikTok")
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/tiktok.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }else
            {
                YouTubeIcon.Source = new BitmapImage(new Uri("/GUI;component/Images/Screens/Credential/facebook.png", UriKind.Relative));
                MainButton = buttonFacebook;
                SecondaryButton = buttonTryAgainFacebook;
                buttonFacebook.Visibility = Visibility.Visible;

                var bc = new BrushConverter();
                LogIn.Foreground = (Brush)bc.ConvertFrom("#FF3B5997");
            }


            // In password mode the email box is hidden and its label reads "Video", because
            // AllowAccess then uses the task's URL as the username.
            if (e.Authenticator.PasswordMode())
            {
                CheckedBoxSavedCredential.Visibility = Visibility.Hidden;
                CheckedBoxSavedCredential.IsChecked = false;
                labelEmail.Content = "Video";
                TextBoxEmail.Visibility= Visibility.Hidden;
            }

            // The "XXX" placeholder in the resource text is replaced by the source name. The
            // PersonalAccountRequired branch overwrites this text again.
            ReadMe.Text = this.FindResource("Requries_Chrome_Explanation").ToString().Replace("XXX", source);
            if (e.Reason == AuthenticationNeededReason.NoStoredCredential)
            {
                if (isYoutube)
                {
                    LogIn.Content = this.FindResource("Access_chrome").ToString();
                }
                else
                {
                    LogIn.Content = this.FindResource("Please_enter_your").ToString() +
                        " " + source.ToLower() + " " + this.FindResource("credential").ToString();
                }
                MainButton.Content = this.FindResource("Add").ToString();
                CheckedBoxSavedCredential.Visibility = Visibility.Hidden;

                
            }
            else if (e.Reason == AuthenticationNeededReason.StoredCredentialFailed)
            {
                if (isYoutube)
                {
                    LogIn.Content = this.FindResource("Access_chrome").ToString();
                }
                else
                {
                    LogIn.Content = this.FindResource("Please_enter_your").ToString() +
                        " " + source.ToLower() + " " + this.FindResource("credential").ToString();
                }

                // When a stored credential failed, the form is prefilled with it, using the pair's
                // Key as the username and its Value as the password.
                TextBoxEmail.Text = CredentialManager.Instance.GetCredentioal(e.Source).Key;
                PasswordTextBox.Password = CredentialManager.Instance.GetCredentioal(e.Source).Value;
                
                MainButton.Content = this.FindResource("Save").ToString();

                CheckedBoxSavedCredential.Visibility = Visibility.Hidden;
            }
            else if (e.Reason == AuthenticationNeededReason.PersonalAccountRequired)
            {

                LogIn.Content = this.FindResource("Access_chrome").ToString();
                ReadMe.Text = this.FindResource("Requries_Chrome_Explanation2").ToString();

            }


            MainButton.Visibility = Visibility.Visible;

            // The window widens with long label texts. For example, a 20-character label gives
            // ((20 - 8) / 2 + 10) / 10 = 1.6 times the width, while labels of 10 characters or
            // fewer, such as "Video", leave it unchanged.
            if (labelEmail.Content.ToString().Length>10)
            {
                var delta = ((labelEmail.Content.ToString().Length-8d)/2+10)/10d;
                Width *= delta;
                GridContainer.Width *= delta;
                titleBar.Width *= delta;
            }

            // When a two-factor code is already needed, the username and password from the event
            // are restored and the PIN field is shown, so the next submit sends the PIN along with
            // the continuation.
            if (e.LoginResult.Result == LoginStatus.FailedTwoFactorCodeNeeded)
            {
                TextBoxEmail.Text = e.UserName;
                PasswordTextBox.Password = e.Password;
                FailedCodeUI();
            }

            // The Chrome layout hides all credential inputs, enlarges the window by 100 by 50, and
            // moves the main and secondary buttons to column 3, spanning three columns.
            if (isYoutube)
            {
                labelEmail.Visibility = Visibility.Hidden;
                TextBoxEmail.Visibility = Visibility.Hidden;
                labelPassword.Visibility = Visibility.Hidden;
                PasswordTextBox.Visibility = Visibility.Hidden;
                ReadMe.Visibility = Visibility.Visible;
                CheckedBoxSavedCredential.Visibility = Visibility.Hidden;

                GridContainer.Width +=100d;
                GridContainer.Height += 50d;
                Height += 50d;
                Width += 100d;

                RowTitle.Height = new GridLength(37);
                RowTitleContainer.Height = new GridLength(37);
                RowUsernameLabel.Height=new GridLength(45);
                colLogo.Width = new GridLength(30);
                RowMessageSize.Height = new GridLength(41);
                MainButton.Content = this.FindResource("Allow_access").ToString();

                MainButton.Width = 150;
                TryAgainMessage.Margin = new Thickness(75,23,0,0);
                TryAgainMessage.Height = 67;
                MainButton.Tag = buttonFacebook.Tag;
                MainButton.SetValue(Grid.ColumnProperty,3);
                MainButton.SetValue(Grid.ColumnSpanProperty,3);
                SecondaryButton.SetValue(Grid.ColumnProperty, 3);
                SecondaryButton.SetValue(Grid.ColumnSpanProperty, 3);
                SecondaryButton.Width = 150;

            }

#endregion

        }

        /// <summary>
        /// The handler unsubscribes first so it runs only once. It marks the login as done before
        /// closing, so that Window_Closing records success instead of stopping the task.
        /// </summary>
        private void authenticator_OnLogingIn(object sender, EventArgs e)
        {
            m_auth.OnLogingIn -= authenticator_OnLogingIn;
            loggingIn = true;
            if(m_task !=null)
            {
            tasksManager.AddTaskToQueue(m_task);
            CloseThis();
            }
        }

        public SetCredentialForm()
        {
            InitializeComponent();
        }



        /// <summary>
        /// True once a login succeeded or the authenticator raised OnLogingIn.
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return loggingIn;
            }

        }

        /// <summary>
        /// Unsubscribing here keeps the OnLogingIn event from queueing the task a second time while
        /// a manual login runs. The whole window is disabled until the worker either closes it or
        /// re-enables it.
        /// </summary>
        private void AllowAccess()
        {
            m_auth.OnLogingIn -= authenticator_OnLogingIn;
            IsEnabled = false;
            // Re-enables the boxes that FailedCodeUI locked, so a later retry view can be edited
            // again.
            PasswordTextBox.IsEnabled = true;
            TextBoxEmail.IsEnabled = true;
            LabelPin.Visibility = Visibility.Hidden;
            TextBoxPin.Visibility = Visibility.Hidden;
            if (m_auth.PasswordMode())
            {
                // In password mode the task's URL is the username, so this path relies on m_task
                // being set.
                m_username = m_task.ParseResult.Url;
            }
            else if (isYoutube)
            {
                m_username = "Google Chrome";
            }else
            {
                m_username = TextBoxEmail.Text;
            }
            if(isYoutube)
            {
                password = "Google Chrome";
            }else
            {
                password = PasswordTextBox.Password;
            }
            // IsChecked is a nullable bool, so an unset (null) state counts as not saving.
            m_SaveCredential = CheckedBoxSavedCredential.IsChecked == true;

            // The PIN is read only when the previous result asked for a two-factor code. Otherwise
            // the earlier value stays, and AllowAccessImpl passes null instead of it.
            if(m_loginResult.Result == LoginStatus.FailedTwoFactorCodeNeeded)
            {
                pin = TextBoxPin.Text;
            }

            // Login runs off the UI thread, so each UI change it triggers goes through a method
            // that re-invokes itself on the Dispatcher.
            System.Threading.Thread thread = new System.Threading.Thread(AllowAccessImpl);
            thread.Start();
        }


        private void AllowAccessImpl()
        {
            // A two-factor attempt hands back the continuation and post parameters of the previous
            // result together with the PIN. Any other attempt starts a fresh login with nulls.
            if (m_loginResult.Result == LoginStatus.FailedTwoFactorCodeNeeded)
            {
                m_loginResult = m_auth.Login(m_username, password,
                    m_loginResult.Continuation, m_loginResult.PostParams,pin);
            }
            else
            {
                m_loginResult = m_auth.Login(m_username, password, null, null, null);
            }
            if (m_loginResult.Result == LoginStatus.OK)
            {
                // The credential is stored only on success and only if the user ticked the box.
                if (m_SaveCredential)
                {
                    CredentialManager.Instance.AddCredentioal(m_username, password, source);
                }
                // The flag must be set before CloseThis, because Window_Closing reads it to decide
                // whether the task is stopped.
                loggingIn = true;
                if (m_task != null)
                {
                    tasksManager.AddTaskToQueue(m_task);
                }
                CloseThis();
                return;
            }
            else if (m_loginResult.Result == LoginStatus.FailedTwoFactorCodeNeeded)
            {
                // A further two-factor request returns to the PIN view without showing an error.
                FailedCodeUI();
                return;
            }

            // Every status other than OK or a two-factor request ends in the retry view.
            UnsuccessfullLogin();
        }

        /// <summary>
        /// Called from the worker thread or from the constructor. Off the UI thread it re-runs
        /// itself synchronously through Dispatcher.Invoke.
        /// </summary>
        private void FailedCodeUI()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EmptyDelegate(FailedCodeUI));
                return;
            }


            IsEnabled = true;
            // Locks username and password so that the PIN is sent with the same credentials, and
            // clears any earlier PIN.
            PasswordTextBox.IsEnabled = false;
            TextBoxEmail.IsEnabled = false;
            TextBoxPin.Text = "";
            LabelPin.Visibility = Visibility.Visible;
            TextBoxPin.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Hides every input and the main button and shows only the secondary button and a failure
        /// message. buttonTryAgainYouTube_Click restores the input view.
        /// </summary>
        private void UnsuccessfullLogin()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EmptyDelegate(UnsuccessfullLogin));
                return;
            }

            IsEnabled = true;
            PasswordTextBox.Password = "";
            CheckedBoxSavedCredential.Visibility = Visibility.Hidden;
            TextBoxEmail.Visibility = Visibility.Hidden;
            labelEmail.Visibility = Visibility.Hidden;
            labelPassword.Visibility = Visibility.Hidden;
            PasswordTextBox.Visibility = Visibility.Hidden;
            MainButton.Visibility = Visibility.Hidden;
            ReadMe.Visibility = Visibility.Hidden;
            SecondaryButton.Visibility = Visibility.Visible;
            if (isYoutube)
            {
                // The Chrome variant explains that Chrome could not be read. The others name the
                // site and report wrong credentials.
                TryAgainMessage.Text = this.FindResource("Cant_read_chorome").ToString() + Environment.NewLine +
                    this.FindResource("chrome_make_sure").ToString().Replace("XXX",source);
            }else
            {
                TryAgainMessage.Text = this.FindResource("Cant_login_to").ToString() + " " + source + Environment.NewLine +
                    this.FindResource("Incorrect_username_or_password").ToString();
            }
            TryAgainMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closing runs Window_Closing on the UI thread, so calls from the worker or from the
        /// authenticator's event are marshalled first.
        /// </summary>
        private void CloseThis()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EmptyDelegate(CloseThis));
                return;
            }
            Close();
        }

        /// <summary>
        /// Pressing Enter in the password box submits, just like clicking the main button.
        /// </summary>
        private void PasswordTextBox_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AllowAccess();
            }
        }

        private void PinTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AllowAccess();
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            AllowAccess();
        }

        /// <summary>
        /// Restores the input view hidden by UnsuccessfullLogin. The save checkbox returns only
        /// with a task and outside password mode, and the email box only outside password mode.
        /// </summary>
        private void buttonTryAgainYouTube_Click(object sender, RoutedEventArgs e)
        {
            if (isYoutube)
            {
                ReadMe.Visibility = Visibility.Visible;
                CheckedBoxSavedCredential.Visibility = Visibility.Hidden;
            }
            else
            {
                if (m_task != null && !m_auth.PasswordMode())
                {
                    CheckedBoxSavedCredential.Visibility = Visibility.Visible;
                }
                if (!m_auth.PasswordMode())
                {
                    TextBoxEmail.Visibility = Visibility.Visible;
                }
                labelEmail.Visibility = Visibility.Visible;
                labelPassword.Visibility = Visibility.Visible;
                PasswordTextBox.Visibility = Visibility.Visible;
            }
            
          


            MainButton.Visibility = Visibility.Visible;
            SecondaryButton.Visibility = Visibility.Hidden;
            TryAgainMessage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// With a task, a close without login stops the task with UserExit and records a cancelled
        /// authentication without auto-store. A successful login records completion and stores as
        /// the user chose. Without a task, cancellation follows the login flag and auto-store is
        /// always requested.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(m_task!=null)
            {
                // Unsubscribes so that a late OnLogingIn cannot queue the task after the window
                // has closed.
                m_auth.OnLogingIn -= authenticator_OnLogingIn;
                if(!loggingIn)
                {
                    m_task.Stop(TaskErrors.UserExit);
                    CoreManager.Instance.AddAuth(source, UseCase.WatchToDownload, true, false);
                }
                else
                {
                    CoreManager.Instance.AddAuth(source, UseCase.WatchToDownload, false, m_SaveCredential);
                }

            }else
            {
                CoreManager.Instance.AddAuth(source, UseCase.AddToDownloadQueue,canceled: !loggingIn,autoStore:true);
            }

            if (AfterCloseAction != null)
            {
                AfterCloseAction();
            }

        }
    }
}
