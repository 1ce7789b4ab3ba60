/*
 * Turns a SoundCloud URL that carries a q= parameter into a search page request and returns the
 * results as a playlist. ParseUrl rewrites the URL before the base fetch. ParserContent then pulls
 * each result's link and name out of the search HTML with a regular expression.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json;
using Parser.Parsers;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
public class Soundcloud : ParserBase
{
	public Soundcloud(AuthenticatorBase authenticator) : base(authenticator) { }

	public override bool IsUrlSupported(string Url)
	{
		// Only URLs with a "?q=" query are accepted, so ParseUrl can always find the search term.
		return base.IsUrlSupported(Url) 
            && Url.Contains("soundcloud.com/")
            && Url.Contains("?q=");
	}

	public override bool IsTitleSupported(string title)
	{
		return false;
	}

	public override string FixTitle(string title)
	{
		return title;
	}

    public override bool IsPlaylist(string Url)
    {
        return true;
    }

	public override string GetSource()
	{
		return "SoundCloud";
	}

    public override ParseResult EmptyParseResult()
    {
        return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NotNeeded, "", true, "", false);
    }

    public override ParseResult ParseUrl(ParseConfig parseConfig)
    {
        // The term runs up to the next & or the end of the URL and stays URL-encoded. For example,
        // "...?q=daft+punk&x=1" gives "daft+punk".
        string query = FindStringBetween(parseConfig.Url, "q=", "&");
        parseConfig.Url = "https://soundcloud.com/search?q=" + query;
        return base.ParseUrl(parseConfig);
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
        // Matches entries shaped like <li><h2><a href="/path">Name</a></h2></li>. The relative
        // href is prefixed with the site root, and the name is HTML-decoded.
        MatchCollection matches = Regex.Matches(parseConfig.PageContent, "<li><h2><a href=\"(?<link>/[^\"]*)\">(?<name>[^<]*)</a></h2></li>");
        
        List<PlaylistVideo> songs = new List<PlaylistVideo>();
        foreach (Match m in matches)
        {
            songs.Add(new PlaylistVideo(HttpUtility.HtmlDecode(m.Groups["name"].Value), "https://soundcloud.com" + m.Groups["link"].Value, "", "", ""));
        }

        // parseConfig.Url is the rewritten search URL at this point, so the title is the decoded
        // search term; "daft+punk" becomes "daft punk".
        string title = HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "q=", "&")).Trim();
        
        return new PlaylistParserResult(songs, title, GetSource(), "", AuthenticationNeededReason.NotNeeded, parseConfig.Url, true, "", false);
    }

    protected override void AddSourceSpecificHeaders(HttpWebRequest req)
    {
        base.AddSourceSpecificHeaders(req);
        req.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
        req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
        req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        req.KeepAlive = true;
    }
    public override bool IsFormatSupported(string format)
    {
        // Every format except mp4 is accepted.
        return format != "mp4";
    }
}
}
