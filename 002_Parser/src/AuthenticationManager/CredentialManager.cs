using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace AuthenticationManager
{
    /// <summary>
    /// The user names and passwords stored for each site, kept in an XML file in the application data folder;
    /// the passwords are encrypted for the Windows user (DPAPI)
    /// </summary>
    public class CredentialManager
    {
        #region Singleton
        private static CredentialManager _instance;
        private static object syncRoot = new object();

        internal CredentialManager(string filePath)
        {
            m_FilePath = filePath;
            if (File.Exists(m_FilePath))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(m_FilePath);
                    foreach (XmlElement e in doc.DocumentElement.SelectNodes("Credential"))
                        m_Credentials[e.GetAttribute("Source")] = new KeyValuePair<string, string>(e.GetAttribute("User"), Unprotect(e.GetAttribute("Password")));
                }
                catch (Exception e)
                {
                    Core.CoreManager.Instance.AddError("Credentials: " + e.Message, 601);
                }
            }
        }

        public static CredentialManager Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new CredentialManager(Configuration.FileUtils.GetDataFilePath("Credentials.xml"));
                    return _instance;
                }
            }
        }
        #endregion

        private string m_FilePath;
        private Dictionary<string, KeyValuePair<string, string>> m_Credentials = new Dictionary<string, KeyValuePair<string, string>>();

        /// <summary>
        /// Gets the user name (key) and password (value) stored for a site; both empty when none is stored
        /// </summary>
        public KeyValuePair<string, string> GetCredentioal(string source)
        {
            lock (m_Credentials)
            {
                KeyValuePair<string, string> cred;
                if (source != null && m_Credentials.TryGetValue(source, out cred))
                    return cred;
                return new KeyValuePair<string, string>("", "");
            }
        }

        /// <summary>
        /// Stores the user name and password of a site
        /// </summary>
        public void AddCredentioal(string userName, string password, string source)
        {
            lock (m_Credentials)
            {
                m_Credentials[source] = new KeyValuePair<string, string>(userName, password);
                Save();
            }
        }

        /// <summary>
        /// Forgets the user name and password of a site
        /// </summary>
        public void RemoveCredential(string source)
        {
            lock (m_Credentials)
            {
                if (m_Credentials.Remove(source))
                    Save();
            }
        }

        private void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Credentials");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, KeyValuePair<string, string>> pair in m_Credentials)
            {
                XmlElement e = doc.CreateElement("Credential");
                e.SetAttribute("Source", pair.Key);
                e.SetAttribute("User", pair.Value.Key);
                e.SetAttribute("Password", Protect(pair.Value.Value));
                root.AppendChild(e);
            }
            doc.Save(m_FilePath);
        }

        /// <summary>
        /// The password encrypted for the Windows user, in base64; an empty password (a proxy without login) stays empty
        /// </summary>
        private static string Protect(string password)
        {
            if (password == "")
                return "";
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string password)
        {
            if (password == "")
                return "";
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
        }
    }
}
