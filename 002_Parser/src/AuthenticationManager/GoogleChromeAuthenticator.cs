namespace AuthenticationManager
{
    /// <summary>
    /// Logs in to the Google account that YouTube uses
    /// </summary>
    public class GoogleChromeAuthenticator : AuthenticatorBase
    {
        protected override string GetLoginUrl()
        {
            return "https://accounts.google.com/ServiceLogin?service=youtube";
        }

        protected override string UserField { get { return "Email"; } }

        protected override string PasswordField { get { return "Passwd"; } }

        protected override string SessionCookie { get { return "SID"; } }
    }
}
