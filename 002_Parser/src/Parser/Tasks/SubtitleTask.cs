using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Parser.Parsers;

namespace Parser.Tasks
{
    /// <summary>
    /// Downloads a subtitle track into a SubRip (.srt) file beside the video
    /// </summary>
    public class SubtitleTask
    {
        private string m_Url;
        private string m_FilePath;

        /// <summary>
        /// Raised when the download ended: Complete when the file is written, else Error
        /// </summary>
        public event ProgressChangedEventHandler OnComplete;

        /// <summary>
        /// The subtitle goes to the video's file (fileName) with the srt extension, or to "urlId.srt" when there is no file name
        /// </summary>
        public SubtitleTask(SubtitleTrack track, string urlId, string fileName, string url)
        {
            m_Url = url ?? track.Url;
            m_FilePath = Path.ChangeExtension(string.IsNullOrEmpty(fileName) ? urlId : fileName, "srt");
        }

        /// <summary>
        /// Downloads on a background thread
        /// </summary>
        public void BackgroundDownload()
        {
            new Thread(Download) { IsBackground = true }.Start();
        }

        private void Download()
        {
            ProgressState state = ProgressState.Complete;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    File.WriteAllText(m_FilePath, ToSrt(client.DownloadString(m_Url)), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                state = ProgressState.Error;
            }
            if (OnComplete != null)
            {
                OnComplete(this, new ProgressChangedEventArgs(state, 100, "", 0));
            }
        }

        /// <summary>
        /// YouTube's timedtext XML (text elements with their start and duration in seconds) as SubRip; any other subtitle as it is
        /// </summary>
        private static string ToSrt(string subtitle)
        {
            MatchCollection texts = Regex.Matches(subtitle, "<text start=\"(?<start>[\\d.]+)\"(?: dur=\"(?<dur>[\\d.]+)\")?[^>]*>(?<text>.*?)</text>", RegexOptions.Singleline);
            if (texts.Count == 0)
            {
                return subtitle;
            }
            StringBuilder srt = new StringBuilder();
            for (int i = 0; i < texts.Count; i++)
            {
                double start = double.Parse(texts[i].Groups["start"].Value, CultureInfo.InvariantCulture);
                double duration = texts[i].Groups["dur"].Success ? double.Parse(texts[i].Groups["dur"].Value, CultureInfo.InvariantCulture) : 2;
                srt.Append(i + 1).Append("\r\n")
                    .Append(ToSrtTime(start)).Append(" --> ").Append(ToSrtTime(start + duration)).Append("\r\n")
                    .Append(WebUtility.HtmlDecode(WebUtility.HtmlDecode(texts[i].Groups["text"].Value))).Append("\r\n\r\n");
            }
            return srt.ToString();
        }

        private static string ToSrtTime(double seconds)
        {
            return TimeSpan.FromSeconds(seconds).ToString("hh\\:mm\\:ss\\,fff");
        }
    }
}
