/*
 * Resolves a Vine user profile address to one of that user's posts. ParseUrl turns the profile
 * address into the timelines API address built from the user id's digits and passes it to
 * base.ParseUrl; ParserContent takes the first permalinkUrl in that response and hands it to the
 * supplied VineParser with Depth raised by one. The result is that post's parse result, or an
 * empty result when no permalink is found.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
	public class VineUserParser : ParserBase
	{
		/// <summary>
		/// Supplied by the caller and used to parse the post found in the timeline.
		/// </summary>
		private VineParser m_vineParser;

		#region Constructor
		public VineUserParser(VineParser vineParser, AuthenticationManager.AuthenticatorBase authenticator)
			: base(authenticator)
		{
			m_vineParser = vineParser;
		}
		#endregion

        public override ParserId GetParserId()
        {
            return ParserId.VineUser;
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

		public override bool IsUrlSupported(string Url)
		{
			return Url.Contains("vine.co/u/") && base.IsUrlSupported(Url);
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
		public override ParseResult ParseUrl(ParseConfig parseConfig)
		{
			string id = Utils.RemoveAllButNumbers(FindStringBetween(parseConfig.Url, "vine.co/u/", "&"));
			parseConfig.Url = "https://vine.co/api/timelines/users/" + id;
			return base.ParseUrl(parseConfig);
		}

		protected override ParseResult ParserContent(ParseConfig parseConfig)
		{
			Match urlMatch = Regex.Match(parseConfig.PageContent, "\"permalinkUrl\"\\s*:\\s*\"(?<vineLink>http[^\"]*)\"");
			if (urlMatch.Success)
			{
				// Only the first permalink is followed, and Depth is raised by one for the nested
				// parse.
				return m_vineParser.ParseUrl(new ParseConfig(urlMatch.Groups["vineLink"].Value, parseConfig.Config, parseConfig.Depth + 1));
			}

			return EmptyParseResult();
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
