using System.Collections.Generic;

namespace AuthenticationManager
{
    /// <summary>
    /// The outcome of a login, with what a second step (a two factor code) must send on
    /// </summary>
    public class LoginResult
    {
        private LoginStatus m_Result;
        private string m_Continuation;
        private Dictionary<string, string> m_PostParams;

        /// <summary>
        /// Gets the login status
        /// </summary>
        public LoginStatus Result { get { return m_Result; } }

        /// <summary>
        /// Gets the address the second step of the login is sent to
        /// </summary>
        public string Continuation { get { return m_Continuation; } }

        /// <summary>
        /// Gets the form fields the second step of the login sends back
        /// </summary>
        public Dictionary<string, string> PostParams { get { return m_PostParams; } }

        public LoginResult(LoginStatus result, string continuation = null, Dictionary<string, string> postParams = null)
        {
            m_Result = result;
            m_Continuation = continuation;
            m_PostParams = postParams;
        }
    }
}
