/*
 * Adds a video quality to the shared task settings and keeps it through cloning and saving.
 * GetData appends a VideoQuality element holding the enum name, and the XML constructor parses
 * that same name back.
 */
using System;
using System.Xml;

namespace Parser.Tasks.Config
{
    /// <summary>
    /// The settings of a task that downloads a video
    /// </summary>
    public class VideoTaskConfig : TaskConfig
    {
        /// <summary>
        /// Height reads this member's name after its first character: a member P720 gives 720, and
        /// a name whose rest is not a number makes Height throw.
        /// </summary>
        Configuration.VideoQuality m_Quality;

        /// <summary>
        /// Gets the largest video height wanted
        /// </summary>
        public int Height { get { return int.Parse(m_Quality.ToString().Substring(1)); } }

        public VideoTaskConfig(string dir, string format, Configuration.VideoQuality quality, string prefix = "")
            : base(dir, format, prefix)
        {
            m_Quality = quality;
        }

        public VideoTaskConfig(XmlElement xmlElement)
            : base(xmlElement)
        {
            // A missing VideoQuality element, or an unknown member name, throws here.
            m_Quality = (Configuration.VideoQuality)Enum.Parse(typeof(Configuration.VideoQuality), xmlElement["VideoQuality"].InnerText);
        }

        public override TaskConfig Clone()
        {
            return new VideoTaskConfig(Dir, Format, m_Quality, Prefix);
        }

        internal override XmlNode GetData(XmlDocument doc)
        {
            XmlNode config = base.GetData(doc);
            XmlElement quality = doc.CreateElement("VideoQuality");
            quality.InnerText = m_Quality.ToString();
            config.AppendChild(quality);
            return config;
        }

        public override string QualityToString()
        {
            // Built from Height, so a 720 limit reads 720p.
            return Height + "p";
        }
    }
}
