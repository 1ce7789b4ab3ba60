namespace AuthenticationManager
{
    /// <summary>
    /// Logs in to Vimeo, for private videos
    /// </summary>
    public class VimeoAuthenticator : AuthenticatorBase
    {
        protected override string GetLoginUrl()
        {
            return "https://vimeo.com/log_in";
        }

        protected override string UserField { get { return "email"; } }

        protected override string PasswordField { get { return "password"; } }

        protected override string SessionCookie { get { return "vimeo"; } }
    }
}
