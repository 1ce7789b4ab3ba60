/*
 * Holds one playable media link found by a parser: one or more URL strings with their FormatInfo,
 * an optional itag and referer, and flags plus an optional separate audio link that tell later
 * steps how to combine the pieces. The string constructors wrap the single URL in a one-element
 * list and delegate, so Url is a list whenever it is built through them.
 */
using System.Collections.Generic;

namespace Parser.Parsers.Base
{
    public class VideoLink
    {
        private FormatInfo info;
        private List<string> url;
        private string referer;
        private int itag;
        private bool isLive;
        private VideoLink audio;
        private bool isFirstFileIsMetaDataFile;
        private bool webmCanBeMergedWithM4A;
        private bool binaryMerge;
        private List<string> imageNames;

        public FormatInfo FormatInfo { get { return info; } }
        public bool IsLive { get { return isLive; } set { isLive = value; } }
        public List<string> Url { get { return url; } }
        public int Itag { get { return itag; } }
        public bool IsFirstFileIsMetaDataFile { get { return isFirstFileIsMetaDataFile; } set { isFirstFileIsMetaDataFile = value; } }
        public bool WebmCanBeMergedWithM4A { get { return webmCanBeMergedWithM4A; } set { webmCanBeMergedWithM4A = value; } }
        public string Referer { get { return referer; } }
        public List<string> ImageNames
        {
            get { return imageNames; }
            set { imageNames = value; }
        }

        public bool BinaryMerge
        {
            get { return binaryMerge; }
            set { binaryMerge = value; }
        }

        /// <summary>
        /// Leaves itag at 0 and referer null; only this overload and its single-string form skip
        /// those two values.
        /// </summary>
        public VideoLink(List<string> url, FormatInfo formatInfo)
        {
            this.url = url;
            this.info = formatInfo;
            audio = null;
        }

        public VideoLink(List<string> url, FormatInfo formatInfo, int itag, string referer = null)
        {
            this.url = url;
            this.info = formatInfo;
            this.itag = itag;
            this.audio = null;
            this.referer = referer;
        }

        public VideoLink(string url, FormatInfo formatInfo, int itag, string referer = null) :
            this(new List<string> { url }, formatInfo, itag, referer)
        {
        }

        public VideoLink(string url, FormatInfo formatInfo) :
            this(new List<string> { url }, formatInfo)
        {
        }

        /// <summary>
        /// A second VideoLink for a separate audio stream; it is null after construction until a
        /// caller sets it.
        /// </summary>
        public VideoLink Audio { get { return audio; } set { audio = value; } }

    }
}
