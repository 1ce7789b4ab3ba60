/*
 * An options tab that holds six AccountTabSource panels and binds each one to a fixed source name
 * and its authenticator. It takes part in the OptionScreenTab contract but never reports pending
 * changes, because each panel applies credential changes through its own dialogs.
 */
using GUI.PauseResumeButtons;
using System.Windows;
using System.Windows.Controls;

namespace GUI.OptionWindow
{
	/// <summary>
	/// Interaction logic for AccountsTab.xaml
	/// </summary>
	public partial class AccountsTab : UserControl, OptionScreenTab
	{
		public AccountsTab()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Each name string is the key the panel uses for CredentialManager lookups, so changing a
        /// string changes which stored credential that panel shows.
        /// </summary>
        internal void SetAuthenticators(AuthenticationManager.AuthenticatorBase facebookAuthenticator, AuthenticationManager.AuthenticatorBase youTubeAuthenticator, 
            AuthenticationManager.AuthenticatorBase instagramAuthenticator, AuthenticationManager.AuthenticatorBase niconicoAuthenticator, 
            AuthenticationManager.AuthenticatorBase vkAuthenticator, AuthenticationManager.AuthenticatorBase tiktokAuthenticator)
        {
            mAccountTabSourceFacebook.SetSource("Facebook", facebookAuthenticator);
            mAccountTabSourceYouTube.SetSource("YouTube", youTubeAuthenticator);
            mAccountTabSourceInstagram.SetSource("Instagram", instagramAuthenticator);
            mAccountTabSourceNiconico.SetSource("Niconico", niconicoAuthenticator);
            mAccountTabSourceVk.SetSource("VK", vkAuthenticator);
            mAccountTabSourceTikTok.SetSource("TikTok", tiktokAuthenticator);
        }

        #region OptionScreenTab メンバ

        /// <summary>
        /// Always false, which matches SaveChanges having nothing to write.
        /// </summary>
        public bool SaveNeeded()
        {
            return false;
        }

        public void SaveChanges()
        {

        }

        #endregion
    }
}
