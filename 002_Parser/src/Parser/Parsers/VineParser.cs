/*
 * Extracts one MP4 link, a title and a thumbnail from Vine post pages. ParserContent first
 * searches the page content it is given; if no media link is found there, it downloads the post's
 * JSON from the archive endpoint named by GetId and parses that instead, using JSON-specific title
 * and thumbnail lookups. Duration is always reported as 6. FindMediaUrls tries meta-tag patterns
 * first, then picks the highest "rate" among JSON objects that carry a videoUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
	public class VineParser : ParserBase
	{
		#region Constructor
		public VineParser(AuthenticationManager.AuthenticatorBase authenticator)
			: base(authenticator)
		{
		}
		#endregion

		protected override void AddSourceSpecificHeaders(HttpWebRequest req)
		{
			base.AddSourceSpecificHeaders(req);
			req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			req.UserAgent = AuthenticationManager.AuthenticatorBase.GetDefaultUserAgent();
			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
		}

		#region Get Id and Validation
		public override string GetId(string Url)
		{
			if (Url.EndsWith("/"))
			{
				Url = Url.Substring(0, Url.Length - 1);
			}
			return Url.Split('/').Last();
		}

        public override ParserId GetParserId()
        {
            return ParserId.Vine;
        }

		public override bool IsUrlSupported(string Url)
		{
			// Only post addresses ("/v/") are handled here; user addresses ("/u/") belong to
			// VineUserParser.
			return Url.Contains("vine.co/v/") && base.IsUrlSupported(Url);
		}

		public override bool IsTitleSupported(string title)
		{
			return title.Contains(" Vine");
		}

		public override string FixTitle(string title)
		{
			return title;
		}
		#endregion

		#region Parse
		protected override ParseResult ParserContent(ParseConfig parseConfig)
		{
			var results = FindMediaUrls(parseConfig.PageContent);
			if (results.Count > 0)
			{
				// Duration is fixed at 6 for every post.
				return new VideoParseResult(null,
					results,
					null,
					GetSource(),
					FindTitle(parseConfig.PageContent),
					6,
					FindImageUrl(parseConfig.PageContent),
					"",
					AuthenticationManager.AuthenticationNeededReason.None,
					parseConfig.Url,
					"",
					"");
			}
			else
			{
				parseConfig.PageContent = RetrieveURL("https://archive.vine.co/posts/" + GetId(parseConfig.Url) + ".json");
				return new VideoParseResult(null,
					FindMediaUrls(parseConfig.PageContent),
					null,
					GetSource(),
					FindTitleFromFullResponse(parseConfig.PageContent),
					6,
					FindThumbnailFromFullResponse(parseConfig.PageContent),
					"",
					AuthenticationManager.AuthenticationNeededReason.None,
					parseConfig.Url,
					"",
					"");
			}
		}

		private string FindThumbnailFromFullResponse(string pageContent)
		{
			Match urlMatch = Regex.Match(pageContent, "\"thumbnailUrl\"\\s*:\\s*\"(?<image>[^\"]*)\"");
			if (urlMatch.Success)
			{
				return urlMatch.Groups["image"].Value.Replace("\\/", "/");
			}
			return null;
		}

		private string FindTitleFromFullResponse(string pageContent)
		{
			// The description is preferred and the username is the fallback; "+" in the pattern
			// means an empty description is skipped, and null is returned when neither exists.
			Match urlMatch = Regex.Match(pageContent, "\"description\"\\s*:\\s*\"(?<title>[^\"]+)\"");
			if (urlMatch.Success)
			{
				return Utils.ParseJsonString(urlMatch.Groups["title"].Value.Replace("\\/", "/"));
			}

			urlMatch = Regex.Match(pageContent, "\"username\"\\s*:\\s*\"(?<title>[^\"]+)\"");
			if (urlMatch.Success)
			{
				return Utils.ParseJsonString(urlMatch.Groups["title"].Value.Replace("\\/", "/"));
			}

			return null;
		}

		/// <summary>
		/// Tries a content value ending in ".mp4.jpg", then an image meta tag whose content
		/// contains ".mp4", then a JSON thumbnailUrl starting with http; returns an empty string
		/// when none matches, unlike FindThumbnailFromFullResponse, which returns null.
		/// </summary>
		private string FindImageUrl(string pageContent)
		{
			// Find image url
			Match imageMatch = Regex.Match(pageContent, "content=\"(?<image>[^\"]*\\.mp4\\.jpg[^\"]*)\"");
			if (imageMatch.Success == true)
			{
				return imageMatch.Groups["image"].Value;
			}
			imageMatch = Regex.Match(pageContent, "<meta[^>]*image[^>]*content=\"(?<image>[^\"]*\\.mp4[^\"]*)\"");
			if (imageMatch.Success == true)
			{
				return imageMatch.Groups["image"].Value;
			}
			imageMatch = Regex.Match(pageContent, "\"thumbnailUrl\"\\s*:\\s*\"(?<image>http[^\"]*)\"");
			if (imageMatch.Success)
			{
				return imageMatch.Groups["image"].Value;
			}
			return "";
		}

		/// <summary>
		/// Falls back from the description paragraph to the twitter:description meta tag, then to
		/// the page &lt;title&gt;, each HTML-decoded.
		/// </summary>
		private string FindTitle(string pageContent)
		{
			string title = HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<p class=\"description\">", "</p>"));
			if (string.IsNullOrEmpty(title))
			{
				title = HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<meta property=\"twitter:description\" content=\"", "\""));
			}
			if (string.IsNullOrEmpty(title))
			{
				return HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<title>", "</title>"));
			}
			return title;
		}

		/// <summary>
		/// The returned list holds at most one link, and every link is labelled mp4 at quality 360
		/// whatever its rate.
		/// </summary>
		private List<VideoLink> FindMediaUrls(string pageContent)
		{
			Match linkMatch = Regex.Match(pageContent, "content=\"(?<link>[^\"]*\\.mp4)\"");

			List<VideoLink> videoLinks = new List<VideoLink>();
			if (linkMatch.Success == true)
			{
				VideoLink link = new VideoLink(linkMatch.Groups["link"].Value,
					new FormatInfo("mp4", 360, 128, false, false));
				videoLinks.Add(link);

				return videoLinks;
			}

			linkMatch = Regex.Match(pageContent, "<meta[^>]*stream[^>]*content=\"(?<link>[^\"]*\\.mp4[^\"]*)\"");
			if (linkMatch.Success == true)
			{
				VideoLink link = new VideoLink(linkMatch.Groups["link"].Value,
					new FormatInfo("mp4", 360, 128, false, false));
				videoLinks.Add(link);

				return videoLinks;
			}

			// Rate and videoUrl can appear in either order within one brace-free object, so both
			// orders are matched and combined.
			MatchCollection rateFirstMatches = Regex.Matches(pageContent, @"\{[^\}]*""rate""\s*:\s*(?<rate>\d+)[^\}]*\,[^\}]*""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""");
			var allMatches = Regex.Matches(pageContent, @"\{[^\}]*""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""[^\}]*\,[^\}]*""rate""\s*:\s*(?<rate>\d+)[^\d]").OfType<Match>().Concat(rateFirstMatches.OfType<Match>()).Where(a => a.Success);

			int maxRate = -1;
			VideoLink selectedVideoLink = null;
			foreach (Match aMatch in allMatches)
			{
				if (aMatch.Success)
				{
					// The comparison is strictly greater, so with equal rates the earlier match
					// wins; e.g. rates 200 and 1000 select the 1000 link.
					if (int.Parse(aMatch.Groups["rate"].Value) > maxRate)
					{
						maxRate = int.Parse(aMatch.Groups["rate"].Value);
						selectedVideoLink = new VideoLink(aMatch.Groups["link"].Value.Replace("\\/", "/"),
							new FormatInfo("mp4", 360, 128, false, false));
					}
				}
			}
			if (selectedVideoLink == null)
			{
				// When no object carries a rate, the first videoUrl in the content is used.
				linkMatch = Regex.Match(pageContent, @"""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""");
				if (linkMatch.Success)
				{
					selectedVideoLink = new VideoLink(linkMatch.Groups["link"].Value.Replace("\\/", "/"),
						new FormatInfo("mp4", 360, 128, false, false));
				}
			}
			if (selectedVideoLink != null)
			{
				videoLinks.Add(selectedVideoLink);
			}
			return videoLinks;
		}

		public override string GetSource()
		{
			return "Vine";
		}

		public override ParseResult EmptyParseResult()
		{
			return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationManager.AuthenticationNeededReason.None, "", "", "");
		}
		#endregion
	}
}
