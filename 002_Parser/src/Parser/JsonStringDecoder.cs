using System.Globalization;
using System.Text.RegularExpressions;

namespace Parser
{
    internal class JsonStringDecoder
    {
        private static Regex unicodeEscapeRegex = new Regex("\\\\u(?<Value>[0-9a-fA-F]{4})", RegexOptions.Compiled);

        private static Regex escapeRegex = new Regex("\\\\(u[0-9a-fA-F]{4}|[nt\"/\\\\])", RegexOptions.Compiled);

        internal static string Unescape(string str)
        {
            return escapeRegex.Replace(str, m => m.Value == "\\n" ? "\n" : m.Value == "\\t" ? "\t" : m.Value[1] == 'u' ? DecodeUnicodeEscapes(m.Value) : m.Value.Substring(1));
        }

        public static string DecodeUnicodeEscapes(string str)
        {
            return unicodeEscapeRegex.Replace(str, m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }
    }
}
