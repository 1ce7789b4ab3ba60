/*
 * Shows and edits proxy settings: the constructor copies the stored proxy mode, address, port and
 * "Proxy" credential from ConfigurationManager and CredentialManager into the controls, and the
 * check-box handlers enable or disable the address, port and login fields. SaveNeeded compares the
 * controls with the stored values, and SaveChanges writes them back, saves, then calls
 * ProxyUtils.Set. A stored port of 0 and an empty port box stand for each other in both
 * directions.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Parser;
using GUI.Messages;
using Configuration;
using AuthenticationManager;

namespace GUI.OptionWindow
{
    /// <summary>
    /// Interaction logic for ConnectionsTab.xaml
    /// </summary>
    public partial class ConnectionsTab : UserControl, OptionScreenTab
    {
        public ConnectionsTab()
        {
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            systemDefaultProxyCheckBox.IsChecked = ConfigurationManager.Instance.UseDefaultProxy;
            // The custom-proxy box loads checked only when the default proxy is off, so stored
            // values with both flags true show just the default box checked.
            proxyCheckBox.IsChecked = !ConfigurationManager.Instance.UseDefaultProxy && ConfigurationManager.Instance.UseProxy;
            ipTextBox.Text = ConfigurationManager.Instance.ProxyIP;

            if (ConfigurationManager.Instance.ProxyPort != 0)
                portTextBox.Text = ConfigurationManager.Instance.ProxyPort.ToString();

            KeyValuePair<string, string> cred = CredentialManager.Instance.GetCredentioal("Proxy");

            // An empty user name means no proxy credential is stored; only a non-empty one turns
            // authentication on and fills both fields.
            if (cred.Key != "")
            {
                authCheckBox.IsChecked = true;
                userTxt.Text = cred.Key;
                passwordTxt.Password = cred.Value;
            }
        }

        #region OptionScreenTab Members

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            systemDefaultProxyCheckBox.IsChecked = false;
            ipTextBox.IsEnabled = true;
            portTextBox.IsEnabled = true;
            authCheckBox.IsEnabled = true;
            // The login fields follow the authentication box, so enabling the proxy fields leaves
            // them locked while authentication is off.
            passwordTxt.IsEnabled = authCheckBox.IsChecked == true;
            userTxt.IsEnabled = authCheckBox.IsChecked == true;
        }

        private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
        {
            ipTextBox.IsEnabled = false;
            portTextBox.IsEnabled = false;
            userTxt.IsEnabled = false;
            passwordTxt.IsEnabled = false;
            authCheckBox.IsEnabled = false;
        }

        private void checkBox2_Checked(object sender, RoutedEventArgs e)
        {
            passwordTxt.IsEnabled = true;
            userTxt.IsEnabled = true;
        }

        private void checkBox2_Unchecked(object sender, RoutedEventArgs e)
        {
            passwordTxt.IsEnabled = false;
            userTxt.IsEnabled = false;
        }

        public bool SaveNeeded()
        {
            string oldPort = ConfigurationManager.Instance.ProxyPort.ToString();

            // Maps the stored 0 to the empty text that Initialize shows, so an untouched empty
            // port box is not reported as a change.
            if (oldPort == "0")
                oldPort = "";

            // Any one difference is enough; the last term flags a stored credential that saving
            // with authentication unchecked would blank.
            if (
               ConfigurationManager.Instance.UseProxy != proxyCheckBox.IsChecked ||
               ConfigurationManager.Instance.UseDefaultProxy != systemDefaultProxyCheckBox.IsChecked ||
               ConfigurationManager.Instance.ProxyIP != ipTextBox.Text ||
               oldPort != portTextBox.Text ||
               CredentialManager.Instance.GetCredentioal("Proxy").Key != userTxt.Text ||
               CredentialManager.Instance.GetCredentioal("Proxy").Value != passwordTxt.Password ||
               (CredentialManager.Instance.GetCredentioal("Proxy").Key != "" && authCheckBox.IsChecked == false)
               )
            {
                return true;
            }

            return false;
        }

        public void SaveChanges()
        {
            ConfigurationManager.Instance.UseDefaultProxy = systemDefaultProxyCheckBox.IsChecked == true;
            ConfigurationManager.Instance.UseProxy = proxyCheckBox.IsChecked == true;

            ConfigurationManager.Instance.ProxyIP = ipTextBox.Text;
            // An empty box is stored as 0; the TextChanged handler keeps the text to digits no
            // larger than 65535.
            ConfigurationManager.Instance.ProxyPort = portTextBox.Text != "" ? int.Parse(portTextBox.Text) : 0;

            if (authCheckBox.IsChecked == true)
            {
                CredentialManager.Instance.AddCredentioal(userTxt.Text, passwordTxt.Password, "Proxy");
            }
            else
            {
                // Overwrites the "Proxy" entry with an empty pair, which Initialize later reads as
                // no credential.
                CredentialManager.Instance.AddCredentioal("", "", "Proxy");
            }

            ConfigurationManager.Instance.Save();

            ProxyUtils.Set();
        }
        #endregion

        private void portTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row and numpad digit keys are let through; text that arrives another way,
            // such as a paste, is filtered in portTextBox_TextChanged.
            if ((e.Key < Key.D0 || e.Key > Key.D9) &&
                (e.Key < Key.NumPad0 || e.Key > Key.NumPad9))
                e.Handled = true;
        }

        private void portTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            portTextBox.Text = Utils.RemoveAllButNumbers(portTextBox.Text);

            // Values that fail to parse or exceed 65535 are clamped, e.g. "70000" or "99999999999"
            // becomes "65535"; assigning Text raises this handler again, which then changes
            // nothing.
            if (portTextBox.Text != "" && (!int.TryParse(portTextBox.Text, out int port) || port > 65535))
                portTextBox.Text = "65535";
        }

        private void checkBox3_Checked(object sender, RoutedEventArgs e)
        {
            proxyCheckBox.IsChecked = false;
        }
    }
}
