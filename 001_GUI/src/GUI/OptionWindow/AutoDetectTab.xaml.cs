/*
 * Maps the stored clipboard auto-detect mode onto three radio buttons and four browser-watch flags
 * onto check boxes, reports whether the controls differ from the configuration, and writes them
 * back. SetAutoDetectManager must run first, because it loads the controls and SaveChanges uses
 * the stored manager for the browser flags. Three modes share radioButton1, so SaveNeeded and
 * SaveChanges both count any of the three as unchanged rather than resetting the mode to None.
 * Browser flags are applied through the manager rather than written to the configuration here.
 */
using System.Windows;
using System.Windows.Controls;

namespace GUI.OptionWindow
{
	/// <summary>
	/// Interaction logic for AutoDetectTab.xaml
	/// </summary>
	public partial class AutoDetectTab : UserControl, OptionScreenTab
	{
		public AutoDetectTab()
		{
			InitializeComponent();
		}

        AutoDetect.AutoDetectManager autoDetectManager;
        public void SetAutoDetectManager(AutoDetect.AutoDetectManager autoDetectManager)
        {
            this.autoDetectManager = autoDetectManager;
            InitializeSetting();
        }

        /// <summary>
        /// Mapping: None, DownloadImmediately and DownloadSaveToMain all check radioButton1,
        /// AddToCommentCollection checks radioButton3, and any other value checks radioButton2,
        /// which SaveChanges writes back as AddToCommentCollectionAndDownload.
        /// </summary>
        private void InitializeSetting()
        {

            // クリップボード自動検出
            switch (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect)
            {
                case Configuration.AutoDetectMode.None:
                case Configuration.AutoDetectMode.DownloadImmediately:
                case Configuration.AutoDetectMode.DownloadSaveToMain:
                    radioButton1.IsChecked = true;
                    break;
                case Configuration.AutoDetectMode.AddToCommentCollection:
                    radioButton3.IsChecked = true;
                    break;
                default:
                    radioButton2.IsChecked = true;
                    break;
            }

            // The check box numbers do not follow browser order: checkBox3 is Chrome and checkBox2
            // is Firefox, and SaveChanges passes them to the manager in the order IE, Firefox,
            // Chrome, Edge.
            checkBox1.IsChecked = Configuration.ConfigurationManager.Instance.BrowsingAutoDetectIE;
            checkBox3.IsChecked = Configuration.ConfigurationManager.Instance.BrowsingAutoDetectChrome;
            checkBox2.IsChecked = Configuration.ConfigurationManager.Instance.BrowsingAutoDetectFirefox;
            checkBox4.IsChecked = Configuration.ConfigurationManager.Instance.BrowsingAutoDetectEdge;
        }


        public bool SaveNeeded()
        {
            // True when any control disagrees with the configuration. For example, a stored
            // DownloadImmediately with radioButton1 checked counts as no change, while the same
            // stored value with radioButton3 checked counts as a change.
            if (((radioButton1.IsChecked == true) && ((Configuration.ConfigurationManager.Instance.ClipboardAutoDetect != Configuration.AutoDetectMode.None) && (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect != Configuration.AutoDetectMode.DownloadImmediately) && (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect != Configuration.AutoDetectMode.DownloadSaveToMain))) || ((radioButton2.IsChecked == true) && (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect != Configuration.AutoDetectMode.AddToCommentCollectionAndDownload)) || ((radioButton3.IsChecked == true) && (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect != Configuration.AutoDetectMode.AddToCommentCollection)) || (Configuration.ConfigurationManager.Instance.BrowsingAutoDetectIE != (checkBox1.IsChecked == true)) || (Configuration.ConfigurationManager.Instance.BrowsingAutoDetectChrome != (checkBox3.IsChecked == true)) || (Configuration.ConfigurationManager.Instance.BrowsingAutoDetectFirefox != (checkBox2.IsChecked == true)) || Configuration.ConfigurationManager.Instance.BrowsingAutoDetectEdge != (checkBox4.IsChecked == true))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public void SaveChanges()
        {
            // クリップボード自動検出
            switch (radioButton1.IsChecked)
            {
                // IsChecked is a nullable bool, so a null value falls to default just like false.
                case true:
                    if ((Configuration.ConfigurationManager.Instance.ClipboardAutoDetect == Configuration.AutoDetectMode.DownloadImmediately) || (Configuration.ConfigurationManager.Instance.ClipboardAutoDetect == Configuration.AutoDetectMode.DownloadSaveToMain))
                    {
                        // オートダウンロードの場合は、自動ダウンロードを有効にまでは行なわない
                        ;
                    }
                    else
                    {
                        // Only reached when the stored mode is not one of the two download modes,
                        // for example AddToCommentCollection, which becomes None.
                        Configuration.ConfigurationManager.Instance.ClipboardAutoDetect = Configuration.AutoDetectMode.None;
                    }
                    break;
                default:
                    switch (radioButton2.IsChecked)
                    {
                        case true:
                            Configuration.ConfigurationManager.Instance.ClipboardAutoDetect = Configuration.AutoDetectMode.AddToCommentCollectionAndDownload;
                            break;
                        // Reached whenever neither radioButton1 nor radioButton2 is true, so
                        // radioButton3 is assumed to be the checked one.
                        default:
                            Configuration.ConfigurationManager.Instance.ClipboardAutoDetect = Configuration.AutoDetectMode.AddToCommentCollection;
                            break;
                    }
                    break;
            }

            // ブラウザ監視（自動キャプチャ）
            this.autoDetectManager.SetBrowsingAutoDetectEnabled((checkBox1.IsChecked == true), (checkBox2.IsChecked == true), (checkBox3.IsChecked == true), (checkBox4.IsChecked == true));

        }

        /// <summary>
        /// Walks up the logical Parent chain from this control to the first Window, which is the
        /// Options window hosting the tab.
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                // Optionsウインドウ
                FrameworkElement fe = this;
                while (!(fe is Window))
                    fe = (FrameworkElement)(fe.Parent);

                return fe as Window;
            }
        }

        /// <summary>
        /// In the limited edition, choosing radioButton1 is undone by switching to radioButton2,
        /// and a message is shown while the options window is hidden.
        /// </summary>
        private void radioButton1_Checked_1(object sender, RoutedEventArgs e)
        {
            // 小容量版ではこの選択を抑止する
            if ((radioButton1.IsChecked == true) && (Configuration.GlobalConfiguration.Instance.Limited))
            {
                radioButton1.IsChecked = false;
                radioButton2.IsChecked = true;

                // GUIを非表示にする
                ParentWindow.Visibility = Visibility.Hidden;
                ((MainWindow)(MainWindow.win)).ShowMessage(GUI.Messages.Messages.CtrlCExtream);

                // Shows the options window again once ShowMessage returns.
                ParentWindow.Visibility = Visibility.Visible;
            }

        }


	}
}
