/*
 * Acts as a search field with placeholder text: the first focus clears the field, and leaving it
 * empty restores the localized "Search" prompt. Typed text is pushed into the Filter of an
 * optional HistoryList, but only while real input is shown, so the prompt text is never applied as
 * a filter.
 */
using System.Windows;
using System.Windows.Controls;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        #region C'tors

        public SearchBox()
        {
            //
            // Required for designer
            //
            InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
        }
        #endregion

        /// <summary>
        /// True while the box shows the prompt rather than user input; this flag gates both the
        /// clearing on focus and the filtering.
        /// </summary>
        bool m_firstGotFoucs = true;
        /// <summary>
        /// The list that receives the filter text; while it is null, typing filters nothing.
        /// </summary>
        HistoryList m_searchList = null;

        #region Public Properties

        public HistoryList SearchList
        {
            get
            {
                return m_searchList;
            }
            set
            {
                m_searchList = value;
            }
        }

        #endregion

        #region Events


        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before Text is emptied, so the resulting TextChanged passes an
            // empty string to the filter and resets it.
            if (m_firstGotFoucs)
            {
                m_firstGotFoucs = false;
                TextBox.Text = "";
            }
        }

        private void SearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox.Text == "")
            {
                // The flag is set back before the prompt is written, so the TextChanged that
                // follows does not push the prompt text into the filter.
                m_firstGotFoucs = true;
                TextBox.Text = (string)this.FindResource("Search");
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_firstGotFoucs && SearchList != null)
            {
                SearchList.Filter = TextBox.Text;

            }
        }
        #endregion
    }
}
