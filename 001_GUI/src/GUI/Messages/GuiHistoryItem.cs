/*
 * Wraps a history record for data binding, passes its fields through as read-only properties and
 * adds a selection flag. Only IsSelected has a setter, and it is the only property that raises
 * PropertyChanged. The email backup reads IsSelected and GetFullTitle to choose and name the items
 * it sends.
 */
using System;
using History;
using System.ComponentModel;
using Parser;

namespace GUI.Messages
{
    /// <summary>
    /// It's a ~clone of the class HistoryItem but with INotifyPropertyChanged for the UI
    /// </summary>
    public class GuiHistoryItem : INotifyPropertyChanged
    {
        private HistoryItem item;

        public string Url
        {
            get
            {
                return item.Url;
            }
        }

        public string Time
        {
            get
            {
                // Formats the time with the short date pattern of the current culture.
                return item.Time.ToString("d");
            }
        }

        public string Title
        {
            get
            {
                return item.SongName;
            }
        }

        public string Artist
        {
            get
            {
                return item.Artist;
            }
        }

        public int Length
        {
            get
            {
                return item.Length;
            }
        }

        public string LengthView
        {
            get
            {
                // Length is treated as seconds and turned into display text by the parser's
                // helper.
                return Parser.Utils.SecondsToString(item.Length);
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public string GetFullTitle()
        {
            if (String.IsNullOrEmpty(item.Artist))
            {
                return item.SongName;
            }
            else
            {
                // Artist and song are joined by one space, so artist A and song B give A B; an
                // empty or null artist gives the song name alone.
                return item.Artist + " " + item.SongName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GuiHistoryItem(HistoryItem item, bool isSelected)
        {
            this.item = item;
            // Going through the property raises PropertyChanged, but no handler can be attached
            // yet during construction.
            IsSelected = isSelected;
        }

        private void NotifyPropertyChanged(String propertyName)
        {

            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }

    }
}
