namespace AuthenticationManager
{
    /// <summary>
    /// Logs in to a site whose login page has a plain form: named by the page, the form fields and the session cookie
    /// </summary>
    public class FormAuthenticator : AuthenticatorBase
    {
        private string m_LoginUrl;
        private string m_UserField;
        private string m_PasswordField;
        private string m_SessionCookie;

        public FormAuthenticator(string loginUrl, string userField, string passwordField, string sessionCookie)
        {
            m_LoginUrl = loginUrl;
            m_UserField = userField;
            m_PasswordField = passwordField;
            m_SessionCookie = sessionCookie;
        }

        protected override string GetLoginUrl()
        {
            return m_LoginUrl;
        }

        protected override string UserField { get { return m_UserField; } }

        protected override string PasswordField { get { return m_PasswordField; } }

        protected override string SessionCookie { get { return m_SessionCookie; } }
    }
}
