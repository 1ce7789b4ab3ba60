using System;
using System.Collections.Generic;
using System.IO;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A local media file, for a task that only converts it: one "file:" link, which the DownloadTask copies before converting
    /// </summary>
    public class ConversionParser : ParserBase
    {
        public ConversionParser() : base(null)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return File.Exists(GetPath(Url));
        }

        public override string GetSource()
        {
            return "Local";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        /// <summary>
        /// Reads the file itself: nothing is fetched
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        /// <summary>
        /// The file as one link in its own format, titled with its name; its length and sizes when TagLib reads the format
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string path = GetPath(parseConfig.Url);
            if (!File.Exists(path))
            {
                return EmptyParseResult();
            }

            int length = 0;
            int height = 0;
            int audioQuality = 0;
            try
            {
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    length = (int)file.Properties.Duration.TotalSeconds;
                    height = file.Properties.VideoHeight;
                    audioQuality = file.Properties.AudioBitrate;
                }
            }
            catch (Exception)
            {
                // a format TagLib does not read: the length stays unknown
            }

            List<VideoLink> links = new List<VideoLink> { new VideoLink("file:" + path, new FormatInfo(Path.GetExtension(path).TrimStart('.').ToLower(), height, audioQuality)) };
            return new VideoParseResult(null, links, null, GetSource(), Path.GetFileNameWithoutExtension(path), length, "", "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        private static string GetPath(string url)
        {
            if (url.StartsWith("file://"))
            {
                return new Uri(url).LocalPath;
            }
            if (url.StartsWith("file:"))
            {
                return url.Substring("file:".Length);
            }
            return url;
        }
    }
}
