namespace GUI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Core;

    public partial class DropDown : UserControl
    {
        #region Fields (8) 

        private List<string> values;
        private int choosenItem;
        private bool hasInit;
        private double closedHeight;
        private double height;
        private string background = "/GUI;component/Images/MainToolbar/dropdown/closed-not-focus.png";
        private bool isOpened;
        public event EventHandler SelectedChanged;

        #endregion Fields 

        #region Constructors (1) 

        public DropDown()
        {
            InitializeComponent();
            // This is the collapsed height read right after the markup loads. Close and SelectItem
            // restore it.
            closedHeight = this.Height;
        }

        public void SetTextVisibility(Visibility value)
        {
            this.mainButton.ApplyTemplate();
            try
            {
                Label Label = (Label)this.mainButton.Template.FindName("dropdownLabel", this.mainButton);
                Label.Visibility = value;
            }
            catch{
                CoreManager.Instance.AddError("FindName2", 206);
            }
        }
        #endregion Constructors 

        #region Properties (1) 

        public int ChoosenItem
        {
            get
            {
                return choosenItem;
            }
            set
            {
                choosenItem = value;
                if (values != null)
                {
                    // An index past the end is clamped to the last item, e.g. 7 with three values
                    // becomes 2.
                    if (choosenItem > values.Count - 1)
                        choosenItem = values.Count - 1;

                    // The template must be applied before FindName can locate the label inside it.
                    this.mainButton.ApplyTemplate();

                    try
                    {
                        Label Label = (Label)this.mainButton.Template.FindName("dropdownLabel", this.mainButton);
                        Label.Content = values[choosenItem];
                    }
                    catch {
                        CoreManager.Instance.AddError("FindName3", 207);
                    }

                }
                // The event is raised only after the first Open has built the items, and it fires
                // even if the index did not change.
                if (hasInit)
                    SelectedChanged(this, EventArgs.Empty);
            }
        }

        #endregion Properties 

        #region Methods (9) 

        // Public Methods (3) 

        public void InitValus(List<String> Items, int Choosen)
        {
            // This assigns the field directly, so the label is not updated and no event is raised.
            // MainButton_Loaded pushes the value through the property later.
            values = Items;
            choosenItem = Choosen;
        }

        public void SetDefualtBackground(bool IsMouseOver)
        {
            if (IsMouseOver)
                background = "/GUI;component/Images/MainToolbar/dropdown/closed.png";
            else
                background = "/GUI;component/Images/MainToolbar/dropdown/closed-not-focus.png";

            Image image = (Image)this.mainButton.Template.FindName("dropdownImg", this.mainButton);
            image.Source = new BitmapImage(new Uri(background, UriKind.Relative));
        }


        // Private Methods (6) 
        private void MainButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Reassigning through the setter refreshes the label now that the button's template
            // exists.
            this.ChoosenItem = choosenItem;
        }

        private void MainButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image Image = (Image)this.mainButton.Template.FindName("dropdownImg", this.mainButton);
            Image.Source = new BitmapImage(new Uri("/GUI;component/Images/MainToolbar/dropdown/closed-mo.png", UriKind.Relative));

            Open();
        }

        private void MainButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Close();
        }

        void Close()
        {
            Image Image = (Image)this.mainButton.Template.FindName("dropdownImg", this.mainButton);
            Image.Source = new BitmapImage(new Uri(background, UriKind.Relative));

            // The running height animation must be removed first, or it keeps overriding the
            // height assigned next.
            this.BeginAnimation(UserControl.HeightProperty, null);
            this.Height = closedHeight;

            isOpened = false;
        }

        void Open()
        {
            Image Image = (Image)this.mainButton.Template.FindName("dropdownImg", this.mainButton);
            Image.Source = new BitmapImage(new Uri("/GUI;component/Images/MainToolbar/dropdown/top.png", UriKind.Relative));

            // Items and the open height are built only on the first open and then reused.
            if (!hasInit)
            {
                hasInit = true;
                height = closedHeight;
                DropDownItem LastItem = null;
                foreach (string str in values)
                {
                    DropDownItem it = new DropDownItem(str, this);
                    wp.Children.Add(it);
                    height += it.Height;
                    LastItem = it;
                }
                // The last item grows when IsLast is set, so its old height is subtracted and the
                // new one is added, e.g. 20 becomes 25.
                if (LastItem != null)
                {
                    height -= LastItem.Height;
                    LastItem.IsLast = true;
                    height += LastItem.Height;
                }
            }
            // The duration scales with the item count (5 items take 0.2 s), and the animation
            // starts from the current height.
            var heightAnimation = new DoubleAnimation(Height, height, TimeSpan.FromSeconds(0.04 * values.Count));
            this.BeginAnimation(UserControl.HeightProperty, heightAnimation);

            isOpened = true;
        }

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            if (isOpened)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public void SelectItem(string item)
        {
            // The list collapses at once, without animation, before the selection is applied.
            this.BeginAnimation(UserControl.HeightProperty, null);
            this.Height = closedHeight;
            ChoosenItem = values.IndexOf(item);
        }

        #endregion Methods 
    }
}
