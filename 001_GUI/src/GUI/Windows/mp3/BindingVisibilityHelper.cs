namespace GUI
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This exposes a button's visibility as a bindable property. Hidden maps to Collapsed, so
    /// bound elements give up their layout space.
    /// </summary>
    public class BindingVisibilityHelper : INotifyPropertyChanged
    {
        #region Fileds (1) 

        Visibility visibility;

        #endregion Fileds 

        #region Constructors (1) 

        public BindingVisibilityHelper(Button button)
        {
            button.IsVisibleChanged += ButtonIsVisibleChanged;
            // This sets the initial value so bindings are correct before any change event.
            ButtonIsVisibleChanged(button.Visibility);
        }

        #endregion Constructors 

        #region Methods (3) 

        // Private Methods (2) 

        void ButtonIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged reports on IsVisible, so the button's Visibility property is read
            // again here.
            ButtonIsVisibleChanged(((Button)sender).Visibility);
        }

        void ButtonIsVisibleChanged(Visibility value)
        {
            if (value == Visibility.Collapsed || value == Visibility.Hidden)
                visibility = Visibility.Collapsed;
            else
                visibility = Visibility.Visible;

            OnPropertyChanged("Visibility");
        }

        // Protected Methods (1) 

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion Methods 

        #region Properties (1) 

        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
        }

        #endregion Properties 

        #region Events (1) 

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events 
    }
}
