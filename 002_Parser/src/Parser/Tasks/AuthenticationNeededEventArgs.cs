using System;
using AuthenticationManager;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the AuthenticationNeeded event
    /// </summary>
    public class AuthenticationNeededEventArgs : EventArgs
    {
        private string source;
        private AuthenticationManager.AuthenticationNeededReason reason;
        private AuthenticationManager.AuthenticatorBase authenticator;
        private string userName;
        private string password;
        private LoginResult loginResult;

        /// <summary>
        /// Gets the site which was requesting login
        /// </summary>
        public string Source { get { return source; } }

        /// <summary>
        /// Gets the reason of the need to login
        /// </summary>
        public AuthenticationManager.AuthenticationNeededReason Reason { get { return reason; } }

        /// <summary>
        /// Gets the authenticator in charge of authenticate requests
        /// </summary>
        public AuthenticationManager.AuthenticatorBase Authenticator { get { return authenticator; } }

        /// <summary>
        /// Gets the user name
        /// </summary>
        public string UserName { get { return userName; } }

        /// <summary>
        /// Gets the password
        /// </summary>
        public string Password { get { return password; } }

        /// <summary>
        /// Gets the result of the user name and password check
        /// </summary>
        public LoginResult LoginResult { get { return loginResult; } }

        /// <summary>
        /// User name and password are optional and stay null when the event only asks for
        /// credentials.
        /// </summary>
        public AuthenticationNeededEventArgs(string source, AuthenticationManager.AuthenticationNeededReason reason,
            AuthenticationManager.AuthenticatorBase authenticator, string userName = null,
            string password = null, LoginResult loginResult = null)
        {
            this.source = source;
            this.reason = reason;
            this.authenticator = authenticator;
            this.userName = userName;
            this.password = password;
            this.loginResult = loginResult;
            // LoginResult is never null. When none is passed it defaults to InvalidCredentials
            // with null details, so handlers that read it see a failed login rather than a null
            // reference.
            if (this.loginResult == null)
                this.loginResult = new LoginResult(LoginStatus.InvalidCredentials, null, null);
        }
    }
}
