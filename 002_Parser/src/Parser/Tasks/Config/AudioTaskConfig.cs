/*
 * Adds an audio quality to the shared task settings and keeps it through cloning and saving.
 * GetData appends an AudioQuality element holding the enum name, and the XML constructor parses
 * that same name back.
 */
using System;
using System.Xml;
using Parser.VideoQuality;

namespace Parser.Tasks.Config
{
    /// <summary>
    /// The settings of a task that downloads the audio of a video
    /// </summary>
    public class AudioTaskConfig : TaskConfig
    {
        /// <summary>
        /// Stored as the configuration enum and cast by value to AudioBitrate when read, so the two
        /// enums have to line up value for value.
        /// </summary>
        Configuration.AudioQuality m_Quality;

        /// <summary>
        /// Gets the bit rate to convert to
        /// </summary>
        public AudioBitrate AudioQuality { get { return (AudioBitrate)m_Quality; } }

        public AudioTaskConfig(string dir, string format, Configuration.AudioQuality quality, string prefix = "")
            : base(dir, format, prefix)
        {
            m_Quality = quality;
        }

        public AudioTaskConfig(XmlElement xmlElement)
            : base(xmlElement)
        {
            // A missing AudioQuality element, or a name that is not a member of the enum, throws
            // here.
            m_Quality = (Configuration.AudioQuality)Enum.Parse(typeof(Configuration.AudioQuality), xmlElement["AudioQuality"].InnerText);
        }

        public override TaskConfig Clone()
        {
            return new AudioTaskConfig(Dir, Format, m_Quality, Prefix);
        }

        internal override XmlNode GetData(XmlDocument doc)
        {
            XmlNode config = base.GetData(doc);
            XmlElement quality = doc.CreateElement("AudioQuality");
            quality.InnerText = m_Quality.ToString();
            config.AppendChild(quality);
            return config;
        }

        public override string QualityToString()
        {
            // Drops the first character of the AudioBitrate member's name and adds the unit, so a
            // member named X128 would show as 128 kbps.
            return AudioQuality.ToString().Substring(1) + " kbps";
        }
    }
}
