/*
 * Rebuilds a playlist from a file given by path in parseConfig.Url. The file is read as an Open
 * Packaging Conventions package whose first part holds XML. Each <item> element supplies a title,
 * URL and length in seconds, and the root's <Name> child names the playlist. ParseUrl does all the
 * work itself and catches any failure, reporting a "History Error" through CoreManager and
 * returning an empty playlist.
 */
using AuthenticationManager;
using Configuration;
using Core;
using Parser.Parsers.Base;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Xml;

namespace Parser.Parsers
{
    public class HistoryParser : ParserBase
    {
        public HistoryParser()
            : base(null)
        {
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override bool IsUrlSupported(string Url)
        {
            return true;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            try
            {
                string xml;
                // The package is opened read-only, and the XML is read into a string before it is
                // disposed.
                using (Package pkg = Package.Open(parseConfig.Url, FileMode.Open, FileAccess.Read))
                {
                    // Only the first part returned by GetParts is read. A package with no parts
                    // throws here and lands in the catch.
                    PackagePart packagePart = new List<PackagePart>(pkg.GetParts())[0];
                    xml = StreamToString(packagePart.GetStream());
                }


                XmlDocument document = new XmlDocument();
                // With a null resolver, LoadXml will not fetch external DTDs or entities
                // referenced by the file.
                document.XmlResolver = null;
                document.LoadXml(xml);

                XmlNodeList items = document.GetElementsByTagName("item");
                List<PlaylistVideo> videos = new List<PlaylistVideo>();

                foreach (XmlElement item in items)
                {
                    Dictionary<string, string> info = ParseItem(item);
                    // Every item needs Title, Url and Length children, and Length must parse as an
                    // int. A missing key or bad number throws and aborts the whole load, not just
                    // that item.
                    videos.Add(new PlaylistVideo(info["Title"], info["Url"], Utils.SecondsToString(int.Parse(info["Length"])), "", ""));
                }

                // The playlist's location is the directory holding the history file.
                string name = document.DocumentElement.SelectSingleNode("Name").InnerText;
                return new PlaylistParserResult(videos, name, GetSource(), "", AuthenticationNeededReason.None, Path.GetDirectoryName(parseConfig.Url), false, "", false);
            }
            catch
            {
                // Any exception, including file access, package, XML or missing-field errors, ends
                // up here.
                CoreManager.Instance.AddError("History Error", 800);
                return EmptyParseResult();
            }
        }

        public static string StreamToString(Stream stream)
        {
            // Rewinds before reading, so the stream must be seekable. Disposing the reader also
            // disposes the stream.
            stream.Position = 0;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private Dictionary<string, string> ParseItem(XmlElement item)
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            foreach (XmlNode child in item.ChildNodes)
            {
                // Dictionary.Add throws on a repeated child element name, which also sends
                // ParseUrl to its catch.
                info.Add(child.Name, child.InnerText);
            }
            return info;
        }

        /// <summary>
        /// ParseUrl is overridden and never calls this.
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            return null;
        }

        public override string GetSource()
        {
            return "Restore";
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
    }
}
