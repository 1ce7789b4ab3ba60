/*
 * Hosts a grid of download-history entries that the user can tick, filter and delete, and reports
 * changes through three events. InitGuiHistrotyItems loads every entry from the History store,
 * wraps each one in a GuiHistoryItem and subscribes to that item's IsSelected changes, so the
 * selected count stays current. The AllParticepent box and the Selected property keep each other
 * in step as a tri-state control. DeleteSelected removes the ticked entries from both the store
 * and the list, then lowers the count by the number removed.
 */
using History;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GUI.Messages
{
    /// <summary>
    /// Interaction logic for HistoryList.xaml
    /// </summary>
    public partial class HistoryList : UserControl
    {
        private ICollectionView dataGridItems;
        private List<GuiHistoryItem> historyItems;
        /// <summary>
        /// Count of items whose IsSelected is true. Per-item changes adjust it by one, and bulk
        /// operations set it outright.
        /// </summary>
        private int selected;
        /// <summary>
        /// True only while AllParticepent_Checked loops over the items, so Selected_PropertyChanged
        /// ignores the changes that loop makes.
        /// </summary>
        private bool isBulkUpdating;
        private EventHandler selectedCountChanged;
        private EventHandler totalChanged;
        private EventHandler selectedChanged;

        /// <summary>
        /// 显示在表格的数据
        /// </summary>
        public ICollectionView DataGridItems
        {
            get
            {
                return this.dataGridItems;
            }
            private set
            {
                this.dataGridItems = value;
            }
        }
        public List<GuiHistoryItem> HistoryItems
        {
            get
            {
                return this.historyItems;
            }
        }
        public int Selected
        {
            get
            {
                return this.selected;
            }
            // Maps the count onto the select-all box. For example, with 10 items a count of 0
            // clears it, 10 ticks it, and 3 leaves it indeterminate (null). SelectedCountChanged
            // is raised only when the value actually changes.
            set
            {
                int oldSelected = this.selected;
                this.selected = value;
                if (this.selected == 0)
                {
                    this.AllParticepent.IsChecked = new bool?(false);
                }
                else
                {
                    if (this.selected == this.historyItems.Count)
                    {
                        this.AllParticepent.IsChecked = new bool?(true);
                    }
                    else
                    {
                        this.AllParticepent.IsChecked = null;
                    }
                }
                if (this.selected != oldSelected)
                {
                    this.OnSelectedCountChanged();
                }
            }
        }

        public Visibility AllParticepentVisible
        {
            get
            {
                return this.AllParticepent.Visibility;
            }
            set
            {
                this.AllParticepent.Visibility = value;
            }
        }

        public HistoryList()
        {
            // SetLanguage runs before the header lookups, so FindResource returns text in the
            // active language.
            this.InitializeComponent();
            LanguageManager.Instance.SetLanguage(this.Resources);
            this.Title.Header = this.FindResource("Title").ToString();
            this.TimeLength.Header = this.FindResource("Length").ToString();
            this.DownloadTime.Header = this.FindResource("Download_Date").ToString();
            this.Artist.Header = this.FindResource("Artist").ToString();
            ContextMenu cm = new ContextMenu();
            MenuItem menuItem = MainWindow.CreateMenuItem(this.FindResource("Open_url").ToString());
            menuItem.Click += new RoutedEventHandler(this.URL_Click);
            MainWindow.SetMeunImage(menuItem, "/GUI;component/Images/ContextMenu/url.png");
            cm.Items.Add(menuItem);
            base.ContextMenu = cm;
        }

        private void URL_Click(object sender, RoutedEventArgs e)
        {
            this.OpenUrl();
        }

        public void OpenUrl()
        {
            // Does nothing when the grid has no current item or that item is not a GuiHistoryItem.
            GuiHistoryItem historyItem = this.ItemList.CurrentItem as GuiHistoryItem;
            if (historyItem != null)
            {
                GuiUtils.SafeStart(historyItem.Url, null);
            }
        }

        /// <summary>
        /// Each call builds a new list and view, replacing any earlier ones. The handler on each
        /// item is what keeps Selected in step with per-row ticks.
        /// </summary>
        public void InitGuiHistrotyItems(bool AllSelected)
        {
            List<HistoryItem> allHistoryItems = History.History.Instance.GetAllHistory();
            this.historyItems = new List<GuiHistoryItem>();
            foreach (HistoryItem historyItem in allHistoryItems)
            {
                GuiHistoryItem guiItem = new GuiHistoryItem(historyItem, AllSelected);
                this.historyItems.Add(guiItem);
                guiItem.PropertyChanged += new PropertyChangedEventHandler(this.Selected_PropertyChanged);
            }
            if (AllSelected)
            {
                this.Selected = historyItems.Count;
            }
            else
            {
                this.Selected = 0;
            }
            // DataContext is set to the control itself, so XAML bindings such as DataGridItems
            // resolve against these properties.
            this.DataContext = this;
            this.DataGridItems = CollectionViewSource.GetDefaultView(this.historyItems);
        }

        private void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // During a bulk update this handler is skipped. Without that, Selected would move by
            // one per item and SelectedChanged would fire for every row.
            if (!this.isBulkUpdating && e.PropertyName == "IsSelected")
            {
                GuiHistoryItem historyItem = sender as GuiHistoryItem;
                if (historyItem != null)
                {
                    if (historyItem.IsSelected)
                    {
                        this.Selected++;
                    }
                    else
                    {
                        this.Selected--;
                    }

                    // The event sender is the changed item, not this control.
                    this.OnSelectedChanged(sender);
                }
            }
        }

        private void AllParticepent_Checked(object sender, RoutedEventArgs e)
        {
            if (this.historyItems != null)
            {
                // An indeterminate (null) state counts as unchecked here, so it clears every item.
                bool bCheck = AllParticepent.IsChecked == true;
                this.isBulkUpdating = true;
                foreach (GuiHistoryItem historyItem in this.historyItems)
                {
                    historyItem.IsSelected = bCheck;
                }
                this.isBulkUpdating = false;
                // The count is set once after the loop, because the suppressed handler did not
                // track the individual changes.
                if (bCheck)
                {
                    this.Selected = this.historyItems.Count;
                }
                else
                {
                    this.Selected = 0;
                }
            }
        }

        private string filter = "";

        public string Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.filter = value;
                // Assigning the predicate makes the view evaluate every row again against the new
                // text.
                this.DataGridItems.Filter = new Predicate<object>(this.MatchesFilter);
                // The select-all box is hidden while any filter text is present.
                // AllParticepent_Checked changes every item in historyItems, including rows the
                // filter hides.
                if (this.filter != "")
                {
                    this.AllParticepent.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.AllParticepent.Visibility = Visibility.Visible;
                }
            }
        }

        private bool MatchesFilter(object item)
        {
            if (this.filter == "")
            {
                return true;
            }
            GuiHistoryItem historyItem = item as GuiHistoryItem;
            if (historyItem == null)
            {
                return false;
            }
            // Splitting on single spaces leaves empty words wherever spaces repeat. An empty word
            // matches any title through IndexOf, so it never excludes a row.
            string[] words = this.filter.Split(new char[]
            {
                ' '
            });
            bool matches = true;
            int i = 0;
            // Every word must occur, case-insensitively, in either Title or Artist. For example,
            // the filter "love queen" keeps a row only if both "love" and "queen" are found
            // somewhere in those two fields.
            while (matches)
            {
                if (i >= words.Length)
                {
                    break;
                }
                if (historyItem.Title.IndexOf(words[i], StringComparison.OrdinalIgnoreCase) < 0 && historyItem.Artist.IndexOf(words[i], StringComparison.OrdinalIgnoreCase) < 0)
                {
                    matches = false;
                }
                i++;
            }
            return matches;
        }

        public void DeleteSelected()
        {
            int deleted = 0;
            // The loop walks backwards so RemoveAt shifts only entries that have already been
            // visited.
            for (int i = this.HistoryItems.Count - 1; i >= 0; i--)
            {
                if (this.HistoryItems[i].IsSelected)
                {
                    deleted++;
                    // The entry is removed from the persistent History store by URL, and then
                    // removed from the in-memory list.
                    History.History.Instance.RemoveFromHistory(this.HistoryItems[i].Url);
                    this.HistoryItems.RemoveAt(i);
                }
            }
            if (deleted > 0)
            {
                // The plain List raises no change notifications, so the view must be refreshed by
                // hand. For example, deleting 2 of 5 ticked rows lowers Selected by 2 and raises
                // TotaldChanged once.
                this.DataGridItems.Refresh();
                this.Selected -= deleted;
                this.OnTotalChanged();
            }
        }

        public event EventHandler SelectedCountChanged
        {
            add
            {
                this.selectedCountChanged += value;
            }
            remove
            {
                this.selectedCountChanged -= value;
            }
        }

        private void OnSelectedCountChanged()
        {
            if (this.selectedCountChanged != null)
            {
                this.selectedCountChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raised only by DeleteSelected, and only when at least one entry was removed.
        /// </summary>
        public event EventHandler TotaldChanged
        {
            add
            {
                this.totalChanged += value;
            }
            remove
            {
                this.totalChanged -= value;
            }
        }

        private void OnTotalChanged()
        {
            if (this.totalChanged != null)
            {
                this.totalChanged(this, new EventArgs());
            }
        }

        public event EventHandler SelectedChanged
        {
            add
            {
                this.selectedChanged += value;
            }
            remove
            {
                this.selectedChanged -= value;
            }
        }

        /// <summary>
        /// Forwards the item that raised the change, so handlers receive the GuiHistoryItem rather
        /// than this list.
        /// </summary>
        private void OnSelectedChanged(object sender)
        {
            if (this.selectedChanged != null)
            {
                this.selectedChanged(sender, new EventArgs());
            }
        }
    }
}
