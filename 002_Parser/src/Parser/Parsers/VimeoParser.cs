/*
 * Extracts video links, title, thumbnail and duration from Vimeo pages. ParseUrl rewrites the
 * requested address to either a canonical vimeo.com address or the address as given, passes it to
 * base.ParseUrl, and retries once with the other address when that yields no links and is not a
 * Forbidden result. ParserContent checks the page title for private or password-protected markers,
 * then gets a player config: player pages already hold it, and for other pages FindConfigUrl
 * locates it and RetrieveURLWithVimeoAuth downloads it. Links and duration are read from that
 * config text, and the thumbnail from the page or the config. Ids come from the last long
 * all-digit path segment, with channel and review paths as fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
	public class VimeoParser : ParserBase
	{
		#region Constructor
		public VimeoParser(AuthenticationManager.AuthenticatorBase authenticator)
			: base(authenticator)
		{
		}
		#endregion

		#region Get Id and Validation
		public override string GetId(string url)
		{
			// A vimeopro.com address gets a "vp" prefix, so the same clip reached from vimeo.com
			// and vimeopro.com gives distinct ids, e.g. "123456789" versus "vp123456789".
			string vId = GetVideoIdFromUrl(url);
			if (url.ToLower().Contains("vimeopro.com/"))
				return "vp" + vId;
			return vId;
		}

		private string GetVideoIdFromUrl(string url)
		{
			url = url.Split(new char[] { '#' })[0];
			url = url.Split(new char[] { '?' })[0];

			string[] splitted = url.Split('/');
			for (int i = splitted.Length - 1; i > 0; i--)
			{
				if (splitted[i].Length > 5 && IsAllDigits(splitted[i]))
				{
					return splitted[i];
				}
			}
			if (url.Contains("channels/"))
				return "channels/" + url.Split(new string[] { "channels/" }, StringSplitOptions.RemoveEmptyEntries)[1];
			if (url.Contains("review/"))
				return "review/" + url.Split(new string[] { "review/" }, StringSplitOptions.RemoveEmptyEntries)[1];

			// An empty id means "not recognised"; IsUrlSupported and ParseUrl both depend on this
			// value.
			return "";
		}

        public override ParserId GetParserId()
        {
            return ParserId.Vimeo;
        }

		/// <summary>
		/// Accepts a URL only when the base check passes, the host text names vimeo.com or
		/// vimeopro.com, and an id can be extracted.
		/// </summary>
		public override bool IsUrlSupported(string Url)
		{
			if (base.IsUrlSupported(Url))
			{
				if (Url.ToLower().Contains("vimeopro.com/") || Url.ToLower().Contains("vimeo.com/"))
				{
					return GetVideoIdFromUrl(Url) != "";
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts ASCII digits only; an empty string returns true, which callers guard against by
		/// requiring length above five.
		/// </summary>
		private bool IsAllDigits(string s)
		{
			foreach (char c in s)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}
		#endregion

		public override string GetSource()
		{
			return "Vimeo";
		}

		public override bool IsTitleSupported(string title)
		{
			return title.Contains(" on Vimeo");
		}

        public override string FixTitle(string title)
        {
            return title.Replace(" on Vimeo", "");
        }

		public override ParseResult EmptyParseResult()
		{
			return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationManager.AuthenticationNeededReason.None, "", "", "");
		}

		private bool IsPlayerUrl(string url)
		{
			string pattern = @"https?://player.vimeo.com/video/\d+";
			Regex rgx = new Regex(pattern);

			return rgx.Match(url).Success;
		}

		#region Parse
		public override ParseResult ParseUrl(ParseConfig parseConfig)
		{
			string url = parseConfig.Url;
			// Only the fragment is removed here; the query string stays on addresses fetched as
			// given.
			url = url.Split(new char[] { '#' })[0];

			string realVideoUrl = null;
			string playerUrl;
			if (!IsPlayerUrl(url) && !url.ToLower().Contains("vimeopro.com/") && !url.ToLower().Contains("/review/"))
			{
				playerUrl = "https://vimeo.com/" + GetVideoIdFromUrl(url);
				realVideoUrl = url;
			}
			else
			{
				playerUrl = url;
				if (IsPlayerUrl(url))
					realVideoUrl = "https://vimeo.com/" + GetVideoIdFromUrl(url);
			}

			// parseConfig is changed in place, so the caller sees the address last fetched.
			parseConfig.Url = playerUrl;
			VideoParseResult result = base.ParseUrl(parseConfig) as VideoParseResult;
			// A second fetch happens only when a fallback exists, the first result is a
			// VideoParseResult without links, and it is not Forbidden; a 403 result is returned
			// without retrying.
			if (realVideoUrl != null && result != null && result.VideoLinks == null && result.Result != AuthenticationManager.AuthenticationNeededReason.Forbidden)
			{
				parseConfig.Url = realVideoUrl;
				return base.ParseUrl(parseConfig);
			}
			return result;
		}

		public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
		{
			if (e is System.Net.WebException)
			{
				// The 403 status is recognised only from the exception message text; any other
				// failure goes to the base handler.
				string message = (e as System.Net.WebException).Message;
				if (message != null && message.Contains("403"))
				{
					return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationManager.AuthenticationNeededReason.Forbidden, url, "", "");
				}
			}
			return base.HandleParseException(e, url, lastUrl);
		}

		protected override ParseResult ParserContent(ParseConfig parseConfig)
		{
			string testResult = DefaultParser.FindTitle(parseConfig.PageContent);
			if (!string.IsNullOrEmpty(testResult))
			{
				testResult = testResult.ToLower();
				// The title was lowercased, so these markers match regardless of case.
				if (testResult.Contains("private video on vimeo") || testResult.Contains("this is a password protected album on vimeo"))
				{
					return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationManager.AuthenticationNeededReason.Private, parseConfig.Url, "", "");
				}
			}

			// The title comes from the fetched page, while links and duration come from the config
			// text; FindImage looks at both.
			string videoTitle = FindTitle(parseConfig.PageContent);
			string vimeoPageForParsing = GetVimeoPageForParsing(parseConfig.PageContent, parseConfig.Url);
			string thumbnailUrl = FindImage(parseConfig.PageContent, vimeoPageForParsing);
			int duration = FindDuration(vimeoPageForParsing);

			return new VideoParseResult(null,
				FindVimeoVideoLinks(vimeoPageForParsing),
				null,
				GetSource(),
				videoTitle,
				duration,
				thumbnailUrl,
				"",
				AuthenticationManager.AuthenticationNeededReason.None,
				parseConfig.Url,
				"",
				"")
			{
				IsVevo = true
			};
		}

		private string GetVimeoPageForParsing(string pageContent, string url)
		{
			// Player pages already embed their config, so no extra request is made.
			if (IsPlayerUrl(url))
				return pageContent;

			string configUrl = FindConfigUrl(pageContent, url);
			// The vimeopro referer is sent only when the page address is on vimeopro.com.
			return RetrieveURLWithVimeoAuth(configUrl, url.Contains("vimeopro.com/"));
		}

		private List<VideoLink> FindVimeoVideoLinks(string vimeoPageForParsing)
		{
			var result = new List<VideoLink>();
			MatchCollection matches = Regex.Matches(vimeoPageForParsing, "{\"profile\"\\s*:[^\\}]*\"url\"\\s*:\\s*\"(?<url>[^\"]*)\"[^\\}]*\"height\"\\s*:\\s*(?<quality>\\d+)[^d]");
			if (matches.Count == 0)
			{
				matches = Regex.Matches(vimeoPageForParsing, "{\"profile\"\\s*:[^\\}]*\"height\"\\s*:\\s*(?<quality>\\d+)[^d][^\\}]*\"url\"\\s*:\\s*\"(?<url>[^\"]*)\"");
			}
			foreach (Match match in matches)
			{
				// The height value is used as the quality of the link.
				result.Add(new VideoLink(match.Groups["url"].Value, new FormatInfo("mp4", int.Parse(match.Groups["quality"].Value), 128, false, false)));
			}

			return result;
		}

		private string FindConfigUrl(string pageContent, string url)
		{
			// vimeopro pages are served only through their embedded player iframe; the
			// protocol-relative src gets "https:" and an empty string is returned when no iframe
			// matches.
			if (url.Contains("vimeopro.com/"))
			{
				Match embedUrlMatch = Regex.Match(pageContent, "<iframe\\s+src=\"(?<url>//player.vimeo.com/video/[^\"]*)\"[^>]*>");
				if (embedUrlMatch.Success)
				{
					return "https:" + embedUrlMatch.Groups["url"].Value;
				}
				return "";
			}

			string configUrl = FindStringBetween(pageContent, "data-config-url=\"", '"');
			if (configUrl != null)
			{
				// The attribute value is HTML-encoded, so entities such as &amp; are decoded
				// before use.
				return WebUtility.HtmlDecode(configUrl);
			}

			Match urlMatch = Regex.Match(pageContent, "\"config_url\"\\s*:\\s*\"(?<url>[^\"]*)\"");
			if (urlMatch.Success == false)
			{
				urlMatch = Regex.Match(pageContent, "\"configUrl\"\\s*:\\s*\"(?<url>[^\"]*)\"");
			}
			if (urlMatch.Success)
			{
				// JSON escapes slashes, so "\/" is turned back into "/".
				return urlMatch.Groups["url"].Value.Replace("\\/", "/");
			}

			// Review pages load their data from a "/review/data/" sibling, e.g.
			// ".../review/123456789/abcdef/" becomes ".../review/data/123456789/abcdef/"; the
			// recursive call ends because "/review/data/" no longer matches "/review/" followed by
			// digits.
			Match reviewUrlMatch = Regex.Match(url, "/review/\\d+/");
			if (reviewUrlMatch.Success)
			{
				string reviewDataUrl = url.Replace("/review/", "/review/data/");
				string data = RetrieveURL(reviewDataUrl);
				return FindConfigUrl(data, reviewDataUrl);
			}

			Match showcaseUrlMatch = Regex.Match(url, "https://vimeo.com/(?<id1>[0-9]+)/(?<id2>[0-9a-f]+)");
			if (showcaseUrlMatch.Success)
			{
				string jwt = FindStringBetween(RetrieveURL("https://vimeo.com/_rv/viewer"), "\"jwt\":\"", "\"");
				return RequestVimeoConfigUrlWithJwt(jwt, showcaseUrlMatch.Groups["id1"].Value, showcaseUrlMatch.Groups["id2"].Value);
			}

			// Last resort: the player config endpoint built from the video id.
			return "https://player.vimeo.com/config/" + GetVideoIdFromUrl(url);
		}

		private string RequestVimeoConfigUrlWithJwt(string jwt, string showcaseId, string videoId)
		{
			// Requests only the embed_player_config_url field for the combined "id1:id2" video
			// key.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://api.vimeo.com/videos/" + showcaseId + ":" + videoId + "?fields=embed_player_config_url");
			AddSourceSpecificHeaders(request);
			request.Headers.Set("Authorization", "jwt " + jwt);
			if (m_Authenticator != null)
			{
				if (m_Authenticator.AddCookieContainer())
				{
					// Cookies are attached unless the global configuration is Limited and the
					// authenticator reports a limited trial.
					if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
					{
						request.CookieContainer = m_Authenticator.GetCookieContainer();
					}
				}
			}
			request.Referer = "http://vimeo.com";

			var configMatch = Regex.Match(GetResponse(request), "\"embed_player_config_url\"\\s*:\\s*\"(?<url>[^\"]*)\"");
			if (configMatch.Success)
				return configMatch.Groups["url"].ToString();

			// Returns null when the API response has no embed_player_config_url field.
			return null;
		}

		/// <summary>
		/// Tries, in order: a "thumbnailUrl" attribute with a space after it (its first quoted
		/// value), a JSON "thumbnailUrl" value, the image of the first clip list item, then the
		/// thumbs object in the config; returns an empty string if none matches.
		/// </summary>
		private string FindImage(string pageContent, string vimeoPageForParsing)
		{
			var image = FindStringBetween(pageContent, "\"thumbnailUrl\" ", '>');
			if (!string.IsNullOrEmpty(image))
			{
				return FindStringBetween(image, "\"", '"');
			}
			else
			{
				image = FindStringBetween(pageContent, "\"thumbnailUrl\":\"", '"');
				if (!string.IsNullOrEmpty(image))
				{
					return image.Replace("\\/", "/");
				}
			}

			string[] clipsAfterCat = pageContent.Split(new string[] { "<li id=\"clip_" }, StringSplitOptions.RemoveEmptyEntries);
			if (clipsAfterCat.Length > 1)
			{
				string imageUrl = FindStringBetween(clipsAfterCat[1], "img src=\"", '"');
				if (imageUrl != null)
				{
					return WebUtility.HtmlDecode(imageUrl);
				}
			}

			// Takes the first http(s) value inside the thumbs object, so which size is picked
			// depends on key order in the config.
			Match imageMatch = Regex.Match(vimeoPageForParsing, "\"thumbs\"\\s*:\\s*\\{[^\\}]*\"[^\"]*\":\"(?<image>https?://[^\"]*)\"[^\\}]*\\}");
			if (imageMatch.Success)
			{
				return imageMatch.Groups["image"].Value;
			}
			return "";
		}

		private int FindDuration(string vimeoParsePage)
		{
			// Uses the last "duration": occurrence, cut at the next comma or brace and reduced to
			// digits, e.g. ..."duration":125},... gives 125; missing keys or a FormatException
			// give 0.
			string[] splitted = vimeoParsePage.Split(new string[] { "\"duration\":" }, StringSplitOptions.RemoveEmptyEntries);
			if (splitted.Count() > 1)
			{
				string duration = splitted.Last();
				duration = duration.Split(',')[0].Split('}')[0];
				try
				{
					return Utils.ParseInt(Utils.RemoveAllButNumbers(duration));
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}

		protected override void AddSourceSpecificHeaders(HttpWebRequest req)
		{
			// Base headers are set first, so the values below replace any the base sets for the
			// same headers.
			base.AddSourceSpecificHeaders(req);

			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			req.UserAgent = AuthenticationManager.AuthenticatorBase.GetDefaultUserAgent();
			req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
			req.KeepAlive = true;
		}

		private string RetrieveURLWithVimeoAuth(string url, bool vimeoProReferer)
		{
			/*
			 * The vimeo page content is used for parsing of the Video's data
			 */

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			AddSourceSpecificHeaders(request);
			if (m_Authenticator != null)
			{
				if (m_Authenticator.AddCookieContainer())
				{
					if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
					{
						request.CookieContainer = m_Authenticator.GetCookieContainer();
					}
				}
			}

			// Without the vimeopro referer, no Referer header is set here.
			if (vimeoProReferer)
				request.Referer = "https://www.vimeopro.com";

			return GetResponse(request);
		}

		private string FindSignature(string pageContent)
		{
			// Returns the quoted value after the first "signature" key; the marker must be present
			// because element [1] is read.
			return pageContent.Split(new string[] { "\"signature\":\"" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('"')[0];
		}

		private string FindTimeStamp(string pageContent)
		{
			// Returns the text between the first "timestamp": key and the next comma; the marker
			// must be present.
			return pageContent.Split(new string[] { "\"timestamp\":" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(',')[0];
		}

		/// <summary>
		/// Order: og:title meta content, then the title attribute of the first clip list item, then
		/// the first JSON "title" value (only when there is no clip list), and finally the page
		/// &lt;title&gt; with " on Vimeo" removed.
		/// </summary>
		private string FindTitle(string pageContent)
		{
			string[] fBodyEnd = pageContent.Split(new string[] { "\"og:title\" content=\"" }, StringSplitOptions.RemoveEmptyEntries);
			if (fBodyEnd.Length > 1)
			{
				return WebUtility.HtmlDecode(fBodyEnd[1].Split('"')[0]);
			}
			else
			{
				fBodyEnd = pageContent.Split(new string[] { "<li id=\"clip_" }, StringSplitOptions.RemoveEmptyEntries);
				if (fBodyEnd.Length > 1)
				{
					string tmpVideoTitle = FindStringBetween(fBodyEnd[1], "title=\"", "\"");
					if (tmpVideoTitle != null)
					{
						return WebUtility.HtmlDecode(tmpVideoTitle);
					}
				}
				else
				{
					Match showcaseTitle = Regex.Match(pageContent, "\"title\"\\s*:\\s*\"(?<title>[^\"]*)\"");
					if (showcaseTitle.Success)
					{
						// Slashes are unescaped before the JSON string is decoded.
						return Utils.ParseJsonString(showcaseTitle.Groups["title"].Value.Replace("\\/", "/"));
					}
				}
			}

			return FixTitle(HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<title>", "</title>")));
		}
		#endregion
	}
}
