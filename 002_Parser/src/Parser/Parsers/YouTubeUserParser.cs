using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Parses the videos page of a YouTube channel or user (/channel/, /user/, /c/, /@) into a playlist of its uploads
    /// </summary>
    public class YouTubeUserParser : OfficalYoutubePlaylistParser
    {
        private static readonly Regex ChannelUrl = new Regex("youtube\\.com/(?<channel>(channel/|user/|c/|@)[^/?#&|]+)", RegexOptions.IgnoreCase);

        public YouTubeUserParser(AuthenticatorBase authenticator) : base(authenticator, null)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return ChannelUrl.IsMatch(Url);
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeUser;
        }

        /// <summary>
        /// Parses the channel's videos tab, whichever tab of the channel the url names
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            parseConfig.Url = "https://www.youtube.com/" + ChannelUrl.Match(parseConfig.Url).Groups["channel"].Value + "/videos";
            return base.ParseUrl(parseConfig);
        }
    }
}
