/*
 * Records one file that a task writes to disk: its size, whether that size is real, whether it is
 * video, and an m3u8 index, offset and link list. It converts to and from an XML DownloadFile
 * element so a saved task can be resumed. GetData writes the fields that the XmlElement
 * constructor reads back. m3u8Index and m3u8Offset are left out when zero and read back as zero
 * when absent, so the round trip keeps them. The m3u8Links list is held only in memory; neither
 * method touches it.
 */
using System.Collections.Generic;
using System.Xml;

namespace Parser.Tasks
{
    public class DownloadFile
    {
        private long fileSize;
        private string downloadFilePath;
        private bool isRealValue;
        private bool isVideo;
        private int m3u8IndexValue;
        private long m3u8OffsetValue;
        private List<string> m3u8LinksValue;

        public bool IsFileSizeRealValue
        {
            get { return isRealValue; }
            set { isRealValue = value; }
        }

        public bool IsVideo
        {
            get { return isVideo; }
            set { isVideo = value; }
        }

        public List<string> m3u8Links
        {
            get
            {
                return m3u8LinksValue;
            }
            set
            {
                m3u8LinksValue = value;
            }
        }

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public int m3u8Index
        {
            get { return m3u8IndexValue; }
            set { m3u8IndexValue = value; }
        }

        public long m3u8Offset
        {
            get { return m3u8OffsetValue; }
            set { m3u8OffsetValue = value; }
        }

        public string DownloadFilePath
        {
            get { return downloadFilePath; }
            set { downloadFilePath = value; }
        }

        /// <summary>
        /// Leaves the m3u8 index and offset at 0 and the link list null.
        /// </summary>
        public DownloadFile(long fileSize, string downloadFilePath, bool isRealValue, bool isVideo)
        {
            this.fileSize = fileSize;
            this.downloadFilePath = downloadFilePath;
            this.isRealValue = isRealValue;
            this.isVideo = isVideo;
        }

        /// <summary>
        /// FileSize and FilePath must be present: a missing one makes the list indexer return null
        /// and the InnerText access throw. A non-numeric size throws from long.Parse.
        /// </summary>
        public DownloadFile(XmlElement t)
        {
            fileSize = long.Parse(t.GetElementsByTagName("FileSize")[0].InnerText);
            downloadFilePath = t.GetElementsByTagName("FilePath")[0].InnerText;
            XmlNodeList nodes = t.GetElementsByTagName("IsFileSizeReal");
            // Without an IsFileSizeReal element the size counts as real only when positive; for
            // example, a stored 0 reads back as false and 1048576 as true.
            if (nodes.Count > 0)
                isRealValue = bool.Parse(nodes[0].InnerText);
            else
                isRealValue = fileSize > 0;
            // A missing IsVideo element defaults to true.
            nodes = t.GetElementsByTagName("IsVideo");
            if (nodes.Count > 0)
                isVideo = bool.Parse(nodes[0].InnerText);
            else
                isVideo = true;

            nodes = t.GetElementsByTagName("m3u8Index");
            if (nodes.Count > 0)
                m3u8IndexValue = int.Parse(nodes[0].InnerText);
            else
                m3u8IndexValue = 0;
            nodes = t.GetElementsByTagName("m3u8Offset");
            if (nodes.Count > 0)
                m3u8OffsetValue = long.Parse(nodes[0].InnerText);
            else
                m3u8OffsetValue = 0;
        }


        public XmlElement GetData(XmlDocument doc)
        {
            XmlElement downloadFile = doc.CreateElement("DownloadFile");
            XmlElement filePath = doc.CreateElement("FilePath");
            filePath.InnerText = downloadFilePath;
            downloadFile.AppendChild(filePath);
            XmlElement fileSize = doc.CreateElement("FileSize");
            fileSize.InnerText = this.fileSize.ToString();
            downloadFile.AppendChild(fileSize);
            XmlElement isFileSizeReal = doc.CreateElement("IsFileSizeReal");
            // bool.ToString writes True or False, which bool.Parse in the XML constructor accepts.
            isFileSizeReal.InnerText = this.isRealValue.ToString();
            downloadFile.AppendChild(isFileSizeReal);
            XmlElement isVideo = doc.CreateElement("IsVideo");
            isVideo.InnerText = this.isVideo.ToString();
            downloadFile.AppendChild(isVideo);
            // Zero is the value the constructor restores when the element is absent, so skipping
            // it loses nothing on reload.
            if (m3u8IndexValue != 0)
            {
                XmlElement m3u8Index = doc.CreateElement("m3u8Index");
                m3u8Index.InnerText = this.m3u8IndexValue.ToString();
                downloadFile.AppendChild(m3u8Index);
            }
            if (m3u8OffsetValue != 0)
            {
                XmlElement m3u8Offset = doc.CreateElement("m3u8Offset");
                m3u8Offset.InnerText = this.m3u8OffsetValue.ToString();
                downloadFile.AppendChild(m3u8Offset);
            }
            return downloadFile;
        }




    }
}
