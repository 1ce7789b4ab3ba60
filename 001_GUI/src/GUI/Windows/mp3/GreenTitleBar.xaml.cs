namespace GUI
{
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Interop;

	public partial class GreenTitleBar
	{
		#region Fields (2) 

		public const int WM_NCLBUTTONDOWN = 0xA1;
		public const int HT_CAPTION = 0x2;
		#endregion Fields 

		#region Methods (5) 

		// Public Methods (3) 

        public void SetTitle(string title)
        {
            this.titleCol.Width = new GridLength(0);
            titleLabel.Content = title;        
        }

        /// <summary>
        /// Walks the logical parents up to the nearest Window. Outside a window the walk reaches a
        /// null parent and throws.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                FrameworkElement parent = this;

                while (!(parent is Window))
                    parent = (FrameworkElement)parent.Parent;
                return (Window)parent;
            }
        }

        [DllImport("user32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        public GreenTitleBar()
        {
            InitializeComponent();
        }

        // Private Methods (2)
        private void CloseProgram_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.Close();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Releases the capture, then makes Windows treat the press as a caption press, so the
            // window is dragged by the system move loop.
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(ParentWindow).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }
        #endregion Methods 
    }
}
