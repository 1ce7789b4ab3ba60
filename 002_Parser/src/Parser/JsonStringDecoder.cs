using System.Globalization;
using System.Text.RegularExpressions;

namespace Parser
{
    internal class JsonStringDecoder
    {
        private static Regex unicodeEscapeRegex = new Regex("\\\\u(?<Value>[a-zA-Z0-9]{4})", RegexOptions.Compiled);

        internal static string Unescape(string str)
        {
            return DecodeUnicodeEscapes(str.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\"", "\"").Replace("\\/", "/"));
        }

        public static string DecodeUnicodeEscapes(string str)
        {
            return unicodeEscapeRegex.Replace(str, m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }
    }
}
