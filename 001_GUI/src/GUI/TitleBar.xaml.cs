/*
 * Custom title bar for a borderless window. Dragging it moves the window through a native caption
 * message, and a double click or the maximize button toggles the maximized state. Other buttons
 * minimize the window, raise ExitClick or ContextMenuClick for the host, or open external pages.
 * The window is reached through a fixed Grid, Border, Window parent chain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

using Parser;
using Configuration;

namespace GUI
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : UserControl
    {
        // Mouse Events
        public const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Hit-test value for the caption; sent with WM_NCLBUTTONDOWN it makes Windows treat the
        /// press as one on the title area.
        /// </summary>
        public const int HT_CAPTION = 0x2;

        // Declare this function to allow dragging the borderless window
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        public event EventHandler ContextMenuClick;
        /// <summary>
        /// Backing field for ExitClick; its explicit accessors let CloseProgram_Click invoke the
        /// delegate directly.
        /// </summary>
        private EventHandler m_ExitClick;
        public event EventHandler ExitClick
        {
            add
            {
                m_ExitClick += value;
                
            }
            remove
            {
                m_ExitClick -= value;
                
            }
        }

        /// <summary>
        /// The casts throw InvalidCastException, or a null parent gives NullReferenceException,
        /// unless the control sits inside a Grid inside a Border that is the window's content.
        /// </summary>
        public Window ParentWindow { get { return (Window)((Border)((Grid)Parent).Parent).Parent; } }

        public void ShowPremiumButton(Visibility value)
        {
            UpgradePremium.Visibility = value;
        }

        public TitleBar()
        {
            this.InitializeComponent();
            AppImage.Source = MainWindow.m_RegularSmall;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Releasing mouse capture first lets the native move loop take over; the message then
            // starts a system drag of the window while the button stays down.
            ReleaseCapture();
            SendMessage(new System.Windows.Interop.WindowInteropHelper(ParentWindow).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click toggles; a single press is left to the drag in
            // TitleBar_MouseMove.
            if (e.ClickCount == 2)
            {
                ToggleMaximized();
            }
        }

        private void ToggleMaximized()
        {
            if (ParentWindow.WindowState == WindowState.Maximized)
                ParentWindow.WindowState = WindowState.Normal;
            else
                ParentWindow.WindowState = WindowState.Maximized;
        }

        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            Core.CoreManager.Instance.AddAction("Facebook");
            GuiUtils.SafeStart("https://www.facebook.com/pages/Example-App/000000000000000");
        }

        private void CloseProgram_Click(object sender, RoutedEventArgs e)
        {
            if (m_ExitClick != null)
            {
                m_ExitClick(sender, EventArgs.Empty);
            }
        }

        private void Maximized_Click(object sender, RoutedEventArgs e)
        {
            ToggleMaximized();
        }

        private void Miniimized_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.WindowState = WindowState.Minimized;
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu button and the image both raise the same event, with the clicked element as
            // sender.
            if(ContextMenuClick!=null)
                ContextMenuClick(sender, EventArgs.Empty);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ContextMenuClick != null)
                ContextMenuClick(sender, EventArgs.Empty);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Opens the premium page with the configured core value and the value
            // GlobalConfiguration.MD5 returns for it plus a fixed suffix, then records the action
            // through CoreManager.
            GuiUtils.SafeStart("https://www.app.example/PremiumVersion.php?location=title&core=" + ConfigurationManager.Instance.Core 
                + "&core2=" + GlobalConfiguration.MD5(ConfigurationManager.Instance.Core.ToString()+"SALT_PLACEHOLDER"));
            Core.CoreManager.Instance.AddPremium("Title", false, true,false);
        }

    }
}
