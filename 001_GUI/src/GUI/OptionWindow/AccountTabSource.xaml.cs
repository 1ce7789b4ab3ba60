/*
 * Shows whether a credential is stored for one source name and offers add, edit and delete actions
 * for it. SetSource must be called before any button is used, because the source name and
 * authenticator fields are only set there. Each action ends with UpdateText, which reads the
 * credential store again and switches button visibility to match. Deleting also calls
 * CoreManager.AddAuth for the same source.
 */
using AuthenticationManager;
using Core;
using GUI.Messages;
using Parser.Tasks;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GUI.OptionWindow
{
	/// <summary>
	/// Interaction logic for AccountTabSource.xaml
	/// </summary>
	public partial class AccountTabSource : UserControl
	{
		public AccountTabSource()
		{
			InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
		}

        string source;
        AuthenticationManager.AuthenticatorBase authenticator;
        /// <summary>
        /// Stores both values and refreshes the buttons at once, so the panel shows the right state
        /// as soon as it is bound.
        /// </summary>
        public void SetSource(string source, AuthenticationManager.AuthenticatorBase authenticator)
        {
            this.source = source;
            this.authenticator = authenticator;
            UpdateText();
        }

        private void AddAccountButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the form closes, so the UpdateText call after it sees
            // whatever credential the form saved.
            new GUI.Messages.SetCredentialForm(null, new AuthenticationNeededEventArgs(
                source,
                AuthenticationNeededReason.Add, authenticator
                ), null, null).ShowDialog();
            UpdateText();
        }

        private void DeleteButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            CredentialManager.Instance.RemoveCredential(source);
            UpdateText();

            // Runs after the credential is removed and the view refreshed, passing the same source
            // name with UseCase.Convert and false.
            CoreManager.Instance.AddAuth(source, UseCase.Convert, false);
        }

        private void UpdateText()
        {
            // A non-empty Key means a credential is stored; that key is shown in textBlock5. A
            // GoogleChromeAuthenticator gets only DeleteButtonFacebook, while any other
            // authenticator gets the edit button plus DeleteButtonFacebook2.
            if (CredentialManager.Instance.GetCredentioal(source).Key != "")
            {
                if (authenticator is GoogleChromeAuthenticator)
                {
                    DeleteButtonFacebook.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    EditButtonFacebook.Visibility = Visibility.Visible;
                    DeleteButtonFacebook2.Visibility = System.Windows.Visibility.Visible;
                }
                AddAccountButtonFacebook.Visibility = System.Windows.Visibility.Hidden;
                textBlock5.Visibility = System.Windows.Visibility.Visible;
                textBlock5.Text = CredentialManager.Instance.GetCredentioal(source).Key;
            }
            else
            {
                // All three action buttons are hidden here, so none stays visible from an earlier
                // state where a credential existed.
                EditButtonFacebook.Visibility = Visibility.Hidden;
                DeleteButtonFacebook2.Visibility = System.Windows.Visibility.Hidden;
                DeleteButtonFacebook.Visibility = System.Windows.Visibility.Hidden;
                AddAccountButtonFacebook.Visibility = System.Windows.Visibility.Visible;
                textBlock5.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void EditButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            new GUI.Messages.SetCredentialForm(null, new AuthenticationNeededEventArgs(
                source,
                AuthenticationNeededReason.Overwrite, authenticator
                ), null, null).ShowDialog();
            UpdateText();
        }
	}
}
