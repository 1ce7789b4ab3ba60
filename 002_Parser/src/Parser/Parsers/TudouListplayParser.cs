using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// A Tudou list (tudou.com/listplay/&lt;code&gt;.html): like an album, its items from the tvp list API
    /// </summary>
    public class TudouListplayParser : TudouAlbumParser
    {
        public TudouListplayParser(AuthenticatorBase authenticator)
            : base(authenticator, ParserId.TudouListplay, @"tudou\.com/listplay/(?<id>[\w-]{11})", "plist.action?lcode=", "list", "listplay/")
        {
        }
    }
}
