using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// The state of the program's licence
    /// </summary>
    public class GlobalConfiguration
    {
        #region Singleton
        private static GlobalConfiguration _instance;
        private static object syncRoot = new object();

        private GlobalConfiguration()
        {
            m_Limited = true;
        }

        public static GlobalConfiguration Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new GlobalConfiguration();
                    return _instance;
                }
            }
        }
        #endregion

        private bool m_Limited;

        /// <summary>
        /// Gets whether the program runs in the limited (trial) mode: true unless this machine was activated
        /// </summary>
        public bool Limited { get { return m_Limited; } }

        /// <summary>
        /// The hexadecimal MD5 hash of a string
        /// </summary>
        public static string MD5(string s)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
