/*
 * Applies process-wide proxy and TLS settings from the configuration. Set builds a WebProxy from
 * the configured address, port and stored credentials. When the proxy is off, or cannot be built,
 * it either clears the default proxy or restores the one captured at startup. It also turns off
 * Expect 100-continue.
 */
using AuthenticationManager;
using Configuration;
using System;
using System.Linq;
using System.Net;

using System.Security;

namespace GUI
{
    static class ProxyUtils
    {
        /// <summary>
        /// Captured on first use of the class, before Set replaces WebRequest.DefaultWebProxy, so
        /// the original proxy can be put back later.
        /// </summary>
        private static IWebProxy m_defaultProxy = WebRequest.DefaultWebProxy;

        public static void Set()
        {
            if (ConfigurationManager.Instance.UseProxy)
            {
                try
                {
                    WebRequest.DefaultWebProxy = new WebProxy(ConfigurationManager.Instance.ProxyIP, ConfigurationManager.Instance.ProxyPort) { Credentials = GetProxyCredentials() };
                }
                catch
                {
                    var message = new Messages.NiceMessageBox();
                    message.SetErrorProxy();

                    // With the option off and saved, the block below falls back at once, and later
                    // runs skip the failing proxy.
                    ConfigurationManager.Instance.UseProxy = false;
                    ConfigurationManager.Instance.Save();

                    message.Show();
                }
            }

            if (!ConfigurationManager.Instance.UseProxy)
            {
                if (!ConfigurationManager.Instance.UseDefaultProxy)
                {
                    WebRequest.DefaultWebProxy = null;
                }
                else
                {
                    WebRequest.DefaultWebProxy = m_defaultProxy;
                }
            }

            ServicePointManager.Expect100Continue = false;
            try
            {
                // The command-line flag skips adding TLS 1.2; the OR keeps protocols already
                // enabled, and any failure is ignored.
                if(!Environment.GetCommandLineArgs().Contains("--ignorevimeofix"))
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch
            {
            }
        }

        private static ICredentials GetProxyCredentials()
        {
            var credentials = CredentialManager.Instance.GetCredentioal("Proxy");

            // An empty stored key falls back to the current user's default network credentials.
            if (credentials.Key == "")
            {
                return CredentialCache.DefaultNetworkCredentials;
            }

            return new NetworkCredential(credentials.Key, credentials.Value);
        }
    }
}
