using System.Xml;
using Parser.Parsers.Base;
using Parser.Tasks.Config;

namespace Parser.Tasks
{
    /// <summary>
    /// Downloads a video in the quality and format of its configuration
    /// </summary>
    public class VideoTask : DownloadTask
    {
        public VideoTask(ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, string referrer = null) :
                        base(parser, config, url, tasksManager, referrer)
        {
        }

        public VideoTask(XmlElement t, ParserBase parser, TasksManager tasksManager) :
                        base(t, parser, tasksManager)
        {
            m_Config = new VideoTaskConfig((XmlElement)t.GetElementsByTagName("Config")[0]);
        }

        #region Overriden methods

        /// <summary>
        /// The highest video that is not higher than the configured quality (the lowest one when all are higher), in the configured format when it has one;
        /// it is converted to the configured format unless the options say never to convert videos
        /// </summary>
        public override VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            VideoLink videoLink = base.FindBestVideoLinkAccordingToConfiguration();
            if (videoLink != null) return videoLink;

            int height = ((VideoTaskConfig)m_Config).Height;
            VideoLink best = null;
            foreach (VideoLink link in VidParseResult.VideoLinks)
            {
                if (link.FormatInfo != null && (best == null || IsBetter(link.FormatInfo, best.FormatInfo, height)))
                    best = link;
            }
            if (best == null) return null;
            m_ConversionNeeded = best.FormatInfo.Format != m_Config.Format && !Configuration.ConfigurationManager.Instance.NeverConvertVideo;
            return best;
        }

        public override string GetConversionParams(string originalFile, string convertedFilePath)
        {
            return "-i \"" + originalFile + "\" -y \"" + convertedFilePath + "\"";
        }

        #endregion

        #region Private methods

        private bool IsBetter(FormatInfo candidate, FormatInfo best, int height)
        {
            bool candidateFits = candidate.Height > 0 && candidate.Height <= height;
            bool bestFits = best.Height > 0 && best.Height <= height;
            if (candidateFits != bestFits)
                return candidateFits;
            if (candidate.Height != best.Height)
                return candidateFits ? candidate.Height > best.Height : (best.Height == 0 || (candidate.Height > 0 && candidate.Height < best.Height));
            return candidate.Format == m_Config.Format && best.Format != m_Config.Format;
        }

        #endregion
    }
}
