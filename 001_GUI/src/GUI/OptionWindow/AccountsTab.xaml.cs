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

        internal void SetAuthenticators(AuthenticationManager.AuthenticatorBase m0, AuthenticationManager.AuthenticatorBase m1, 
            AuthenticationManager.AuthenticatorBase m2, AuthenticationManager.AuthenticatorBase m3, 
            AuthenticationManager.AuthenticatorBase m4, AuthenticationManager.AuthenticatorBase m5)
        {
            mAccountTabSourceFacebookTwitter.SetSource("Facebook", m0);
            mAccountTabSourceTwitter.SetSource("YouTube", m1);
            mAccountTabSourceNiconico.SetSource("Instagram", m2);
            mAccountTabSourceTumblr.SetSource("Niconico", m3);
            mAccountTabSourceTwitter2.SetSource("VK", m4);
            mAccountTabSourceVk.SetSource("TikTok", m5);
        }

        #region OptionScreenTab メンバ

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
