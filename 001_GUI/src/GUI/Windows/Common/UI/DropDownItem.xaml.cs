namespace GUI
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class DropDownItem : UserControl
    {
        #region Fields (2) 

        private string value;
        private DropDown dropDownParent;

        #endregion Fields 

        #region Constructors (1) 

        public DropDownItem(string Content, DropDown DropDownParent)
        {
            value = Content;
            dropDownParent = DropDownParent;

            InitializeComponent();
        }

        #endregion Constructors 


        #region Properties (1) 

        /// <summary>
        /// Only true has an effect, and each true assignment adds 5 more. DropDown.Open sets it
        /// once on the final item and then re-reads its height.
        /// </summary>
        public bool IsLast
        {
            set
            {
                if (value)
                    this.Height += 5; // Small fix
            }
        }

        #endregion Properties 

        #region Methods (2) 


        // Private Methods (2) 

        private void dropdownLabel_Loaded(object sender, RoutedEventArgs e)
        {
            ((Label)sender).Content = value;
        }
        
        /// <summary>
        /// The parent selects by value through IndexOf, so duplicate strings resolve to the first
        /// match.
        /// </summary>
        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            dropDownParent.SelectItem(value);
        }
        #endregion Methods 
    }
}
