using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Configuration
{
    /// <summary>
    /// Why the limited mode of the program holds
    /// </summary>
    public enum ExpirationReason
    {
        Time,
        Licence
    }

    /// <summary>
    /// The state of the program's licence, and what the program's server tells about versions
    /// </summary>
    public class GlobalConfiguration
    {
        #region Singleton
        private static GlobalConfiguration _instance;
        private static object syncRoot = new object();

        private GlobalConfiguration()
        {
            m_Limited = true;
            m_Version = ConfigurationManager.Instance.Version;
            m_UpdaterVersion = m_Version;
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

        private volatile bool m_Limited;
        private string m_Version;
        private string m_UpdaterVersion;
        private string m_UpdateUrl = "https://www.mediagrab.example/";
        private double m_TotalTrialHours = 72;
        private ExpirationReason m_TrialExpirationReason = ExpirationReason.Time;
        private bool m_TrialExpired;

        /// <summary>
        /// Gets whether the program runs in the limited (trial) mode: true unless the activation server says this machine is activated
        /// </summary>
        public bool Limited { get { return m_Limited; } }

        /// <summary>
        /// Gets why the limited mode holds
        /// </summary>
        public ExpirationReason TrialExpirationReason { get { return m_TrialExpirationReason; } }

        /// <summary>
        /// Gets how many hours the trial lasts
        /// </summary>
        public double TotalTrialHours { get { return m_TotalTrialHours; } }

        /// <summary>
        /// Gets whether the server's answer told why the trial is over (an expiration line)
        /// </summary>
        public bool TrialExpired { get { return m_TrialExpired; } }

        /// <summary>
        /// Raised, on the loading thread, when the server's answer has been read
        /// </summary>
        public event EventHandler ConfigLoaded;

        /// <summary>
        /// Gets or sets how many downloads by name were made; the limited mode allows a few
        /// </summary>
        public int TotalDownloadsByName
        {
            get { return ConfigurationManager.Instance.DownloadsByName; }
            set
            {
                ConfigurationManager.Instance.DownloadsByName = value;
                ConfigurationManager.Instance.Save();
            }
        }

        /// <summary>
        /// Gets the newest version of the program
        /// </summary>
        public string Version { get { return m_Version; } }

        /// <summary>
        /// Gets the oldest version that can update itself without the updater
        /// </summary>
        public string UpdaterVersion { get { return m_UpdaterVersion; } }

        /// <summary>
        /// Gets the page the newest version is downloaded from
        /// </summary>
        public string UpdateUrl { get { return m_UpdateUrl; } }

        /// <summary>
        /// Asks the activation server, on a thread, about this machine's licence and the newest version.
        /// With no answer nothing changes: the program stays limited.
        /// </summary>
        public void LoadConfigAsync()
        {
            new Thread(LoadConfig) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads the server's answer, lines of name=value: activated=yes, version, updaterversion, updateurl, trialhours, expiration
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                string url = "http://logic.service-host.example/Config.php?machine=" + Uri.EscapeDataString(ConfigurationManager.Instance.MachineId)
                    + "&version=" + Uri.EscapeDataString(ConfigurationManager.Instance.Version);
                string answer;
                using (WebClient client = new WebClient())
                    answer = client.DownloadString(url);

                foreach (string line in answer.Split('\n'))
                {
                    string[] pair = line.Trim().Split(new[] { '=' }, 2);
                    if (pair.Length != 2)
                        continue;
                    double hours;
                    ExpirationReason reason;
                    switch (pair[0])
                    {
                        case "activated": m_Limited = pair[1] != "yes"; break;
                        case "version": m_Version = pair[1]; break;
                        case "updaterversion": m_UpdaterVersion = pair[1]; break;
                        case "updateurl": m_UpdateUrl = pair[1]; break;
                        case "trialhours": if (double.TryParse(pair[1], out hours)) m_TotalTrialHours = hours; break;
                        case "expiration": m_TrialExpired = true; if (Enum.TryParse(pair[1], out reason)) m_TrialExpirationReason = reason; break;
                    }
                }
                if (ConfigLoaded != null)
                    ConfigLoaded(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Core.CoreManager.Instance.AddError("LoadConfig: " + e.Message, 500);
            }
        }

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
