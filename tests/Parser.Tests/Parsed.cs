using System.Linq;
using Parser.Parsers;
using Parser.Parsers.Base;

namespace Parser.Tests
{
    /// <summary>
    /// Parse results as short strings, to compare in one assertion
    /// </summary>
    public static class Parsed
    {
        /// <summary>
        /// Each entry of a playlist as "title|url|time"
        /// </summary>
        public static string[] Entries(ParseResult result)
        {
            // The cast throws InvalidCastException when the result is not a playlist.
            return ((PlaylistParserResult)result).Videos.Select(video => video.Title + "|" + video.VideoUrl + "|" + video.Time).ToArray();
        }

        /// <summary>
        /// Each link of a video as "format height url..."
        /// </summary>
        public static string[] Links(ParseResult result)
        {
            // The urls are joined by spaces, so a link made of segments shows every part in order.
            return ((VideoParseResult)result).VideoLinks.Select(link => link.FormatInfo.Format + " " + link.FormatInfo.Height + " " + string.Join(" ", link.Url)).ToArray();
        }
    }
}
