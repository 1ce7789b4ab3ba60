/*
 * Describes one entry offered in a playlist: its title, address, duration text, preview image,
 * author and media kind, plus whether it starts out selected. Title, address, image, author and
 * media kind are fixed at construction; only Time and CheckedByDefault can change later.
 */
namespace Parser.Parsers.Base
{
    public enum MediaType
    {
        Video,
        Photo,
        Audio
    }

    public class PlaylistVideo
    {
        string title;
        string videoUrl;
        string time;
        string preview;
        string author;

        /// <summary>
        /// Left at Video, the first enum value, when the constructor without a media argument is
        /// used.
        /// </summary>
        MediaType mediaType;
        bool checkedByDefault;

        public MediaType MediaType
        {
            get { return mediaType; }
        }

        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        public string Title
        {
            get { return title; }
        }

        public string VideoUrl
        {
            get { return videoUrl; }
        }

        /// <summary>
        /// Exposes the preview field under a different name.
        /// </summary>
        public string Image
        {
            get { return preview; }
        }

        public string Author
        {
            get { return author; }
        }

        public bool CheckedByDefault
        {
            get { return checkedByDefault; }
            set { checkedByDefault = value; }
        }
        
        /// <summary>
        /// Every entry starts selected, and image and author default to empty strings rather than
        /// null.
        /// </summary>
        public PlaylistVideo(string title, string videoUrl, string time, string image = "", string author = "")
        {
            this.title = title;
            this.videoUrl = videoUrl;
            this.time = time;
            checkedByDefault = true;
            this.preview = image;
            this.author = author;
        }

        /// <summary>
        /// Runs the common constructor first, then records the media kind.
        /// </summary>
        public PlaylistVideo(MediaType media, string title, string videoUrl, string time, string image = "", string author = "")
            : this(title, videoUrl, time, image, author)
        {
            this.mediaType = media;
        }
    }
}
