namespace AuthenticationManager
{
    /// <summary>
    /// Keeps the cookies a site sets between its requests, for sites that need their session cookie but no login
    /// </summary>
    public class CookieAdder : AuthenticatorBase
    {
        public override bool AddCookieContainer()
        {
            return true;
        }

        public override bool IsLimitedInTrial()
        {
            return false;
        }

        public override LoginResult Login(string user, string password, string continuation = null, System.Collections.Generic.Dictionary<string, string> postParams = null, string pin = null)
        {
            return new LoginResult(LoginStatus.NotLoggedIn);
        }

        protected override string GetLoginUrl()
        {
            return null;
        }

        protected override string UserField { get { return null; } }

        protected override string PasswordField { get { return null; } }

        protected override string SessionCookie { get { return null; } }
    }
}
