/*
 * Lets the user pick the interface language: Lang starts as the stored language, the item whose
 * Tag equals it is selected, each selection copies that item's Tag into Lang, and SaveChanges
 * stores and saves it when SaveNeeded finds it differs.
 */
using System.Windows;
using System.Windows.Controls;
using Configuration;

namespace GUI.OptionWindow
{
    /// <summary>
    /// Interaction logic for LangsTab.xaml
    /// </summary>
    public partial class LangsTab : UserControl, OptionScreenTab
    {
        string Lang = "";
        public LangsTab()
        {
            InitializeComponent();

            Lang = ConfigurationManager.Instance.Language;

            // If no item's Tag matches, nothing is selected and Lang keeps the stored value.
            foreach (ComboBoxItem LangItem in comboBox1.Items)
            {
                if ((string)LangItem.Tag == Lang)
                    comboBox1.SelectedItem = LangItem;
            }
        }

        #region OptionScreenTab Members

        public bool SaveNeeded()
        {
            if (Lang != ConfigurationManager.Instance.Language)
            {
                return true;
            }

            return false;
        }

        public void SaveChanges()
        {
            ConfigurationManager.Instance.Language = Lang;
            ConfigurationManager.Instance.Save();
        }
        #endregion
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Lang = (string)((ComboBoxItem)comboBox1.SelectedItem).Tag;
        }
    }
}
