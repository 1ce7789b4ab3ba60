/*
 * Shows a premium upsell dialog for a given Messages value: trial ended, license expired, or a
 * premium-only feature. setMessage fills the title and text from resources keyed by the message
 * name. The buttons open the purchase page or the activation help page. When the window closes,
 * the message name and the button that closed it are reported to CoreManager.AddPremium.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Core;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for TialEnded.xaml
    /// </summary>
    public partial class TialEnded : Window
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam,
                                        int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION after releasing mouse capture makes Windows
        /// treat the press as a title-bar drag, so the window can be moved by label1.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        private string sMessage;
        /// <summary>
        /// Records how the window was left; all three stay false when it closes any other way, and
        /// TialEnded_Closed reports them together.
        /// </summary>
        private bool CloseByButton = false;
        private bool PremiumPress = false;
        private bool someOtherPressed = false;

        public TialEnded()
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(Resources);

            this.Closed += new EventHandler(TialEnded_Closed);
        }

        void TialEnded_Closed(object sender, EventArgs e)
        {
            // sMessage is null unless setMessage ran before the window closed.
            CoreManager.Instance.AddPremium(sMessage, CloseByButton, PremiumPress, someOtherPressed);
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseByButton = true;
            Close();
        }

        internal void setMessage(Messages msg)
        {
            sMessage = msg.ToString();

            // The trial text depends on why the trial ended. A license reason gets a fixed
            // sentence. More than 23 trial hours are shown in whole days, so 72 hours give 3 in
            // the Premium_Details_<msg> text; fewer use the _Hours resource with the raw hour
            // count. The product name in Get_Premium_Now is replaced by
            // MainWindow.ApplicationName.
            if (msg == Messages.TrialEnded || msg == Messages.LicenseExpired)
            {
                string title = this.FindResource("Premium_Title_" + msg.ToString()).ToString();
                string content = "";
                if (msg == Messages.LicenseExpired)
                {
                    content = title + " " + this.FindResource("Get_Premium_Now").ToString().Replace("YouTube TalmeZo", MainWindow.ApplicationName);
                }
                else if (Configuration.GlobalConfiguration.Instance.TrialExpirationReason == Configuration.ExpirationReason.Licence)
                {
                    content = title + ". " + this.FindResource("Get_Premium_Now").ToString().Replace("YouTube TalmeZo", MainWindow.ApplicationName);
                }
                else if (Configuration.GlobalConfiguration.Instance.TotalTrialHours > 23)
                {
                    int totalDays = (int)Configuration.GlobalConfiguration.Instance.TotalTrialHours / 24;
                    content = string.Format(this.FindResource("Premium_Details_" + msg.ToString()).ToString(), totalDays) + " " +
                        this.FindResource("Get_Premium_Now").ToString().Replace("YouTube TalmeZo", MainWindow.ApplicationName);
                }
                else
                {
                    content = string.Format(this.FindResource("Premium_Details_" + msg.ToString() + "_Hours").ToString(), Configuration.GlobalConfiguration.Instance.TotalTrialHours) + " " +
                        this.FindResource("Get_Premium_Now").ToString().Replace("YouTube TalmeZo", MainWindow.ApplicationName);
                }
                label6.Content = title;
                label7.Text = content;
            }
            else
            {
                // Any other message is a locked feature: it gets a generic title and a per-feature
                // description keyed by the message name.
                label6.Content = this.FindResource("Premium_Title_Feature").ToString();

                //feature
                label7.Text = this.FindResource("Premium_Details_" + msg.ToString()).ToString();
            }


        }

        private void PremiumButton_Click(object sender, RoutedEventArgs e)
        {
            // The purchase page gets the message name, the core value and an MD5 of that value
            // with a fixed suffix as query parameters.
            GUI.GuiUtils.SafeStart("https://www.vendor.example/PremiumVersion.php?location=" + sMessage + "&core=" + Configuration.ConfigurationManager.Instance.Core + "&core2=" + Configuration.GlobalConfiguration.MD5(Configuration.ConfigurationManager.Instance.Core + "bye"));
            PremiumPress = true;
            Close();
        }

        private void DirLabel_Click(object sender, RoutedEventArgs e)
        {
            // Opens the activation help page and records that this link, not the premium button,
            // closed the dialog.
            GUI.GuiUtils.SafeStart("https://www.vendor.example/How-to-activate-premium.php");
            this.someOtherPressed = true;
            this.Close();
        }
    }
}
