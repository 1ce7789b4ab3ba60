/*
 * Provides a small custom title bar that shows the shared logo from MainWindow, closes its host
 * window from the close button, and lets the user drag that window by holding the left mouse
 * button over the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Core;

namespace GUI
{
    /// <summary>
    /// Interaction logic for MiniTitleBar.xaml
    /// </summary>
    public partial class MiniTitleBar : UserControl
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        public const int WM_NCLBUTTONDOWN = 0xA1;

        public const int HT_CAPTION = 0x2;

        public Window ParentWindow
        {
            get
            {
                // Depends on a fixed tree of this control inside a Grid, inside a Border, inside
                // the Window; any other nesting throws on the casts.
                return (Window)((Border)((Grid)this.Parent).Parent).Parent;
            }
        }

        public MiniTitleBar()
        {
            this.InitializeComponent();

            this.Logo.Source = MainWindow.LogoBrush;
        }

        private void CloseProgram_Click(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.Close();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Releasing WPF's mouse capture and then sending WM_NCLBUTTONDOWN with HT_CAPTION
            // makes Windows treat the press as a click on the title bar, which starts its native
            // window drag.
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this.ParentWindow).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }
    }
}
