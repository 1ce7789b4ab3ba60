/*
 * Shows a dialog of speed-limit radio buttons that starts with the current
 * ConfigurationManager.Instance.SpeedLimit selected and writes the chosen value back when Done is
 * clicked. When GlobalConfiguration.Instance.Limited is false, the four selectable speeds are
 * shown and enabled, and the alternative elements and the premium control are hidden. A separate
 * handler opens an external page that carries the current speed setting and core value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Configuration;


namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for SelectSpeedScreen.xaml
    /// </summary>
    public partial class SelectSpeedScreen : Window
    {
        #region C'tors

        public SelectSpeedScreen()
        {
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
            this.TitleBar.SetTitle((string)this.FindResource("SelectSpeed"));
            // Only the unlimited case changes the visibility here; when Limited is true, the
            // buttons keep the state set in the XAML.
            if (GlobalConfiguration.Instance.Limited == false)
            {
                FreeRB.Visibility = Visibility.Visible;
                FreeRB.IsEnabled = true;
                LowRB.Visibility = Visibility.Visible;
                LowRB.IsEnabled = true;
                AverageRB.Visibility = Visibility.Visible;
                AverageRB.IsEnabled = true;
                FastRB.Visibility = Visibility.Visible;
                FastRB.IsEnabled = true;

                FreeSP.Visibility = Visibility.Hidden;
                LowSP.Visibility = Visibility.Hidden;
                AverageSP.Visibility = Visibility.Hidden;
                FastSP.Visibility = Visibility.Hidden;
                premium.Visibility = Visibility.Hidden;
            }

            // Selects the button for the stored limit; any value other than Free, Fast, Average,
            // Low or Demo, including Normal, selects NRateRB.
            if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Free)
                FreeRB.IsChecked = true;
            else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Fast)
                FastRB.IsChecked = true;
            else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Average)
                AverageRB.IsChecked = true;
            else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Low)
                LowRB.IsChecked = true;
            else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Demo)
                DemoRB.IsChecked = true;
            else
                NRateRB.IsChecked = true;
        }

       
        #endregion

        #region Events

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Reverses the constructor's mapping; when none of the five named buttons is checked,
            // the limit becomes Normal, so a stored Normal makes the round trip unchanged.
            if (FreeRB.IsChecked == true)
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Free;
            else if (FastRB.IsChecked == true)
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Fast;
            else if (AverageRB.IsChecked == true)
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Average;
            else if (LowRB.IsChecked == true)
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Low;
            else if (DemoRB.IsChecked == true)
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Demo;
            else
                ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Normal;
            this.Close();
        }

        private void Premium_Click(object sender, RoutedEventArgs e)
        {
            // Opens the page through GuiUtils.SafeStart; the query carries
            // MainWindow.Options.SpeedLimit, the raw core value, and an MD5 hash computed from the
            // core value plus a fixed suffix.
            GuiUtils.SafeStart("https://www.mediagrab.example/PremiumVersion.php?location=" + MainWindow.Options.SpeedLimit.ToString() + "&core=" + ConfigurationManager.Instance.Core + "&core2=" + GlobalConfiguration.MD5(ConfigurationManager.Instance.Core + "bye"));
        }
        #endregion
    }
}
