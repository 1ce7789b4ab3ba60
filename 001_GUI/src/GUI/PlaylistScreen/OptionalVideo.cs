/*
 * A bindable row for one playlist entry, holding title, length, selection flag, url, file-system
 * title and track number. The Title getter puts the track number in front of the stored title, so
 * setting ItemNumber raises a change for Title. Url and FileSystemTitle raise no notifications.
 */
using System.ComponentModel;

namespace GUI.PlaylistScreen
{
	public class OptionalVideo : INotifyPropertyChanged
	{
		/// <summary>
		/// IsSelected is set from MarkAsSelected and overrides the field's default of true; the
		/// change events raised here reach no handlers because none can be attached yet.
		/// </summary>
		public OptionalVideo(string title, string length, string url, bool MarkAsSelected, string fileSystemTitle, string trackNumber)
		{
			this.Title = title;
			this.Length = length;
			this.IsSelected = MarkAsSelected;
			this.url = url;
			this.fileSystemTitle = fileSystemTitle;
            this.trackNumber = trackNumber;
		}

        public string Url { get { return url; } }

        string length = "";
        public string Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
                RaisePropertyChanged("Length");
            }
        }

        string title;
        string trackNumber;
        /// <summary>
        /// Joins the two strings: a trackNumber of "03 " and a title of "Intro" give "03 Intro",
        /// and a null trackNumber gives just the title.
        /// </summary>
        public string Title
        {
            get
            {
                return trackNumber + title;
            }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string FileSystemTitle
        {
            get
            {
                return fileSystemTitle;
            }
            set
            {
                fileSystemTitle = value;
            }
        }

        bool isSelected = true;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Reads and writes trackNumber but raises "Title", because the displayed title changes;
        /// bindings to ItemNumber itself get no notification.
        /// </summary>
        public string ItemNumber
        {
            get
            {
                return trackNumber;
            }
            set
            {
                trackNumber = value;
                RaisePropertyChanged("Title");
            }
        }

        private string url;
        private string fileSystemTitle;
    }
}
