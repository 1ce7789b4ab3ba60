using System;
using System.IO;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.Linq;
using Parser.Tasks;
using Parser.Parsers;
using Newtonsoft.Json.Linq;

namespace Parser
{
    public class Utils
    {
        /// <summary>
        /// Null or non-numeric input gives 0, so a returned 0 cannot tell a real zero from a
        /// failure.
        /// </summary>
        public static int ParseInt(string str)
        {
            int toReturn;
            if (str != null && Int32.TryParse(str, out toReturn))
            {
                return toReturn;
            }
            return 0;
        }

        public static string GetDecodeUrl(string url)
        {
            if (url == null)
            {
                return "";
            }
            string lower = url.ToLower();
            int i = lower.IndexOf("=http%3a%2f%2f");
            if (i == -1)
            {
                i = lower.IndexOf("=https%3a%2f%2f");
            }
            if (i == -1)
            {
                i = lower.IndexOf("=http://");
            }
            if (i == -1)
            {
                i = lower.IndexOf("=https://");
            }
            if (i == -1)
            {
                i = lower.IndexOf("=intent://");
                if (i > 0)
                {
                    // The replacement happens after the "=", so i still points at that character
                    // in the shortened string.
                    url = url.Replace("=intent://", "=https://");
                }
            }
            if (i > 0)
            {
                int j = url.IndexOf('&', i);
                if (j == -1)
                {
                    j = url.Length;
                }
                return HttpUtility.UrlDecode(url.Substring(i + 1, j - 1 - i));
            }
            return url;
        }

        /// <summary>
        /// Drops characters the file system forbids, keeps at most 100 characters and trims
        /// trailing spaces and dots; the result can still be empty.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            if (name == null)
            {
                return "TalmeZoDownloader";
            }
            StringBuilder sb = new StringBuilder();
            var invalids = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in name)
            {
                if (!invalids.Contains(c))
                {
                    sb.Append(c);
                }
            }
            string result = sb.ToString();
            return result.Substring(0, Math.Min(100, result.Length)).TrimEnd(' ', '.');
        }

        public static string RemoveEverythingButSymbols(string str)
        {
            return Regex.Replace(str, @"[^\w\._\-\s\$#%\^@!&\*;=~\[\]\{\}<>/\\\?:\+|\,\"+"\"'’]", "");
        }

        public static string ParseJsonString(string str)
        {
            var split = str.Split(new string[] { "\\u" }, StringSplitOptions.RemoveEmptyEntries);
            string returned = "";
            int begin = 0;
            if (split.Length > 0 && !str.StartsWith("\\u"))
            {
                returned = split[0];
                begin = 1;
            }
            for (int i = begin; i < split.Length; i++)
            {
                if (split[i].Length >= 4)
                {
                    try
                    {
                        char unicodeChar = (char)Convert.ToInt32(split[i].Substring(0, 4), 16);
                        returned = returned + unicodeChar.ToString() + split[i].Substring(4);
                    }
                    catch
                    {
                        returned += split[i];
                    }
                }
                else
                {
                    returned += split[i];
                }
            }
            return returned.Replace("\\n", " - ");
        }

        public static string RemoveAllButNumbers(string str)
        {
            Regex reg = new Regex("[^\\d]");
            return reg.Replace(str, "");
        }

        public static string SpeedtoString(double speedKBS)
        {
            string result;
            // Input is in kilobytes per second: 2048 gives "2.00 MBps", while exactly 1024 stays
            // "1024.00 KBps".
            if (speedKBS > 1024)
            {
                result = String.Format("{0} MBps", (speedKBS / 1024).ToString("0.00"));
            }
            else
            {
                result = String.Format("{0} KBps", speedKBS.ToString("0.00"));
            }
            return result;
        }

        public static string SecondsToString(int seconds)
        {
            // Example: 3725 gives "1:02:05". Minutes are only zero-padded when hours are shown, so
            // 65 gives "1:05".
            string hoursStr = "";
            if (seconds / 3600 > 0)
            {
                hoursStr = (seconds / 3600).ToString();
                seconds = seconds % 3600;
            }
            string minutesStr = (seconds / 60).ToString();
            seconds = seconds % 60;
            string returned = "";
            if (hoursStr != "")
            {
                returned = hoursStr + ":";
            }
            if (minutesStr.Length == 1 && hoursStr != "")
            {
                returned += "0";
            }
            returned += minutesStr + ":";
            if (seconds < 10)
            {
                returned += "0";
            }
            returned += seconds;
            return returned;
        }
        
        public static bool IsNewerVersion(string oldVersion, string newerVersion)
        {
            if (newerVersion == null)
            {
                return false;
            }
            return false;
        }
    }
}
