/*
 * Picks an audio download link for a task and builds the converter arguments that turn the
 * downloaded file into the configured audio format. FindBestVideoLinkAccordingToConfiguration
 * first defers to the base class; only when that finds nothing does it sort the parsed links with
 * AudioQualityComparer and take the last one. It also sets m_ConversionNeeded, which starts true
 * in both constructors, to match the chosen link. GetConversionParams then picks its argument
 * string from the target format and the downloaded file's extension.
 */
using Parser.Parsers.Base;
using Parser.Tasks.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Parser.Tasks
{
    public class AudioTask : DownloadTask
    {
        public AudioTask(Parsers.Base.ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, string referrer = null) :
                        base(parser, config, url, tasksManager, referrer)
        { m_ConversionNeeded = true; }

        /// <summary>
        /// Restores a task from XML; the config is read from the first descendant element named
        /// Config.
        /// </summary>
        public AudioTask(XmlElement t, Parsers.Base.ParserBase parser, TasksManager tasksManager) :
                        base(t, parser, tasksManager) 
        {
            m_ConversionNeeded = true;
            m_Config = new AudioTaskConfig((XmlElement)t.GetElementsByTagName("Config")[0]);
        }

        #region Private methods
        
        /// <summary>
        /// Ranks container formats for the final tie-break; a higher number wins, so m4a is
        /// preferred for m4a, aac and wav targets and mp4 for any other target.
        /// </summary>
        private Dictionary<string, int> SequenceIndex(AudioTaskConfig config)
        {
            Dictionary<string, int> res = new Dictionary<string, int>();
            if (config.Format != "m4a" && config.Format != "aac" && config.Format != "wav")
            {
                res.Add("m4a", 1);
                res.Add("webm", 2);
                res.Add("mp4", 3);
            }
            else
            {
                res.Add("m4a", 3);
                res.Add("webm", 2);
                res.Add("mp4", 1);
            }

            return res;
        }

        /// <summary>
        /// Ascending order under this comparer puts the preferred link last, which is why the
        /// caller takes LastOrDefault.
        /// </summary>
        private class AudioQualityComparer : IComparer<VideoLink>
        {
            private int m_AudioQuality;
            private Dictionary<string, int> m_SequenceIndex;

            public AudioQualityComparer(int quality, Dictionary<string, int> index)
            {
                m_AudioQuality = quality;
                m_SequenceIndex = index;
            }

            /// <summary>
            /// Each later step runs only when the earlier one ties and both links carry format
            /// info.
            /// </summary>
            public int Compare(VideoLink x, VideoLink y)
            {
                FormatInfo firstFormat = x.FormatInfo;
                FormatInfo secondFormat = y.FormatInfo;
                int res = Compare(firstFormat, secondFormat);
                if (res == 0 && firstFormat != null && secondFormat!=null)
                    res = CompareByResolution(firstFormat, secondFormat);
                if (res == 0 && firstFormat != null && secondFormat != null)
                    res = CompareByFileSequence(firstFormat, secondFormat);
                return res;
            }

            /// <summary>
            /// Null info sorts lowest. A link meeting the requested quality beats one below it.
            /// Between two links below the threshold, the higher quality wins. Two links that both
            /// meet it tie here and go on to the resolution step.
            /// </summary>
            private int Compare(FormatInfo first, FormatInfo second)
            {
                if (first == null && second == null) return 0;
                if (first == null) return -1;
                if (second == null) return 1;

                if (first.AudioQuality < m_AudioQuality && second.AudioQuality >= m_AudioQuality)
                    return -1;

                if (first.AudioQuality >= m_AudioQuality && second.AudioQuality < m_AudioQuality)
                    return 1;

                if (first.AudioQuality < m_AudioQuality && second.AudioQuality < m_AudioQuality)
                    return first.AudioQuality - second.AudioQuality;

                return 0;
            }

            /// <summary>
            /// The lower sum of audio quality and height ranks higher, so among adequate links the
            /// smallest one wins. For example, qualities 128 and 160 with height 0 give 160 - 128 =
            /// 32, so the 128 link sorts later and is chosen.
            /// </summary>
            private int CompareByResolution(FormatInfo first, FormatInfo second)
            {
                int firstResolution = first.AudioQuality + first.Height;
                return second.AudioQuality + second.Height - firstResolution;
            }

            private int CompareByFileSequence(FormatInfo first, FormatInfo second)
            {
                // Formats missing from the index tie rather than throw.
                if (m_SequenceIndex.ContainsKey(first.Format) && m_SequenceIndex.ContainsKey(second.Format))
                    return m_SequenceIndex[first.Format] - m_SequenceIndex[second.Format];
                return 0;
            }
        }

        #endregion

        #region Overriden methods

        public override VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            VideoLink videoLink = base.FindBestVideoLinkAccordingToConfiguration();
            // A link found by the base selection is returned as is, and m_ConversionNeeded is left
            // unchanged.
            if (videoLink != null) return videoLink;
            

            // Drops the first character of the configured quality's text and parses the rest as an
            // integer, which throws if the rest is not numeric.
            var quality = int.Parse(((AudioTaskConfig)m_Config).AudioQuality.ToString().Substring(1));
            VidParseResult.VideoLinks.Sort(new AudioQualityComparer(quality, SequenceIndex((AudioTaskConfig)m_Config)));
            var link = VidParseResult.VideoLinks.LastOrDefault();
            if (link == null || link.FormatInfo == null) return null;
            // Conversion is skipped only when the link already has the target format and that
            // format is not m4a.
            m_ConversionNeeded = (!m_Config.Format.Equals(link.FormatInfo.Format) || link.FormatInfo.Format == "m4a");
            return link;
        }

        public override string GetConversionParams(string originalFile, string convertedFilePath)
        {
            // With no dot in the name, LastIndexOf returns -1, so the whole name is treated as the
            // extension.
            string origFileExt = originalFile.Substring(originalFile.LastIndexOf('.') + 1);
            int quality = int.Parse(((AudioTaskConfig)m_Config).AudioQuality.ToString().Substring(1));
            if (m_Config.Format == "wav")
            {
                return "-i \"" + originalFile + "\" -y \"" + convertedFilePath + "\"";
            }
            else if (m_Config.Format == "m4a")
            {
                if (origFileExt == "mp3")
                {
                    return "-i \"" + originalFile + "\" -c:a aac -b:a " + quality.ToString() + "k -strict -2 \"" + convertedFilePath + "\"";
                }
                else if (origFileExt == "m4a")
                { 
                    return "-i \"" + originalFile + "\" -vn -c:a copy \"" + convertedFilePath + "\"";
                }
                else if (origFileExt == "webm")
                {
                    return "-i \"" + originalFile + "\" -vn -ab " + quality.ToString() + "k -strict -2 -y \"" + convertedFilePath + "\"";
                }
                else
                {
                    return "-i \"" + originalFile + "\" -vn -c:a copy \"" + convertedFilePath + "\"";
                }
            }
            else if (m_Config.Format == "aac")
            {
                if (origFileExt == "webm")
                {
                    return "-i \"" + originalFile + "\" -vn -ab " + quality.ToString() + "k -strict -2 -y \"" + convertedFilePath + "\"";
                }
                else if (origFileExt == "mp3")
                {
                     return "-i \"" + originalFile + "\" -strict experimental -c:a aac -b:a " + quality.ToString() + "k \"" + convertedFilePath + "\"";
                }
                else
                {
                    return "-i \"" + originalFile + "\" -acodec copy \"" + convertedFilePath + "\"";
                }
            }
            else
            {
                // Any target other than wav, m4a or aac is encoded with libmp3lame at the parsed
                // quality in kbit/s.
                return "-i \"" + originalFile + "\" -y -acodec libmp3lame -ab " + quality.ToString() + "k  \"" + convertedFilePath + "\"";
            }
        }

        #endregion
    }
}
