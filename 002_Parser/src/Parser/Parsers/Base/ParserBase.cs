/*
 * Base class for parsers that fetch a URL over HTTP and turn the page into a ParseResult. ParseUrl
 * reads the page from a file or through RetrieveURL and GetResponse, stores it in
 * parseConfig.PageContent, and passes it to the abstract ParserContent. Failures go to
 * HandleParseException. Subclasses adjust requests through AddSourceSpecificHeaders, GetEncoding
 * and GetOnlineDefaultTimeout. The static Online and TestMode flags are shared by all parsers, and
 * in TestMode each fetched URL and response is collected in lastPageContent for getPageContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Configuration;
using AuthenticationManager;
using Parser.Parsers;

namespace Parser.Parsers.Base
{
    public abstract class ParserBase
	{
		/// <summary>
		/// Online applies the shorter default timeout and the depth guard in ParseUrl. TestMode
		/// makes RetrieveURL accumulate each URL and response.
		/// </summary>
		public static bool Online = false;
		public static bool TestMode = false;
        
		protected AuthenticatorBase m_Authenticator;
		protected string lastPageContent;
		/// <summary>
		/// Debug logging is on only when the process command line contains --writelogs.
		/// </summary>
		protected bool m_WriteDebugLog = Environment.CommandLine.Contains("--writelogs");
		string debugLogLocation;

		public abstract bool IsTitleSupported(string title);

		public abstract string FixTitle(string title);

		protected abstract ParseResult ParserContent(ParseConfig parseConfig);

		public abstract string GetSource();

		public abstract ParseResult EmptyParseResult();

		public AuthenticatorBase Authenticator
		{
			get
			{
				return m_Authenticator;
			}
		}
        public ParserBase(AuthenticatorBase authenticator)
		{
			this.m_Authenticator = authenticator;
            this.lastPageContent = "";
		}

        public virtual bool AllowClipboardAutoDetect()
        {
            return true;
        }

		/// <summary>
		/// Returns the text after the first occurrence of from, up to the next occurrence of to.
		/// Returns the rest of the string when to is missing, and null when from is missing. For
		/// str "a?q=cats&amp;x", from "q=" and to "&amp;": start is 2 and end is 8, so the
		/// substring starts at 4 with length 8-2-2=4, giving "cats".
		/// </summary>
		protected static string FindStringBetween(string str, string from, string to)
		{
			int start = str.IndexOf(from);
			if (start != -1)
			{
				int end = str.IndexOf(to, start + from.Length);
				if (end != -1)
				{
					return str.Substring(start + from.Length, end - from.Length - start);
				}
				else
				{
					return str.Substring(start + from.Length);
				}
			}
			else
			{
				return null;
			}
		}

		protected static string FindStringBetween(string str, string from, char to)
		{
			return FindStringBetween(str, from, to.ToString());
		}

		
		public string GetResponse(HttpWebRequest req)
		{
			string url;
			return GetResponse(req, out url);
		}

        public string GetResponse(HttpWebRequest req, out string actualUrls)
		{
			if (ParserBase.Online)
			{
				req.Timeout = GetOnlineDefaultTimeout();
			}

			HttpWebResponse resp;
			try
			{
				resp = (HttpWebResponse)req.GetResponse();
			}
			catch (Exception ex)
			{
				// Aborting releases the request before the exception is passed on to the caller.
				req.Abort();
				throw ex;
			}
			Stream s = resp.GetResponseStream();
            Encoding encode = GetEncoding();
			string pageContent;
			try
			{
				// The response is closed in finally so it is released even if reading fails. Its
				// headers and ResponseUri are still read below.
				pageContent = new StreamReader(s, encode).ReadToEnd();
			}
			finally
			{
				resp.Close();
			}

			// For mobile.twitter requests, the Set-Cookie header is appended to the page text so
			// the parser can read cookies from the content.
			if (req.RequestUri.ToString().Contains("mobile.twitter"))
			{
				pageContent += "Cookies=" + resp.Headers["Set-Cookie"];
			}


            // ResponseUri is the address reached after any redirects; ParseUrl stores it as
            // parseConfig.ActualUrl.
            actualUrls= resp.ResponseUri.ToString();
			return pageContent;
		}

        protected virtual Encoding GetEncoding()
		{
            return Encoding.GetEncoding("utf-8");
		}

		public virtual bool IsUrlSupported(string Url)
		{
			// Any parser that calls this base check refuses URLs containing
			// "talmezodownloader.com/download".
			return !Url.ToLower().Contains("talmezodownloader.com/download");
		}

		public virtual string getPageContent()
		{
            return lastPageContent;
		}

		protected string RetrieveURL(string url, int timeout = 0)
		{
            string link;
			return RetrieveURL(url, out link, timeout);
		}

		protected string RetrieveURL(string url, out string actualLink, int timeout = 0, string referrer = null)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // A timeout of 0 keeps the request's default timeout.
            if (timeout != 0)
            {
                req.Timeout = timeout;
            }

			// Cookies are attached only if the authenticator asks for a container and, in a
			// limited configuration, the authenticator is not trial-limited.
			if (this.m_Authenticator != null && this.m_Authenticator.AddCookieContainer())
			{
				if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
				{
					req.CookieContainer = this.m_Authenticator.GetCookieContainer();
				}
			}

			if (ParserBase.TestMode)
			{
                this.lastPageContent += url + Environment.NewLine + "***************" + Environment.NewLine;
			}

			// This runs after the cookie container is set, so overrides can check
			// req.CookieContainer. A Referer set here takes precedence over the referrer argument.
			AddSourceSpecificHeaders(req);

			if (req.Referer == null && referrer != null)
			{
                req.Referer = referrer;
			}
			
            string str = GetResponse(req, out actualLink);
            if (ParserBase.TestMode)
			{
                this.lastPageContent += str + Environment.NewLine;
			}
			return str;
		}

        public virtual ParseResult ParseUrl(ParseConfig parseConfig)
        {
            try
            {
                // In Online mode, more than four levels of nested parsing are treated as a loop.
                // The URL is appended to a Log/Loop file named by the current ticks, and the empty
                // result is returned.
                if (parseConfig.Depth > 4 && Online)
                {
                    System.IO.File.AppendAllText("Log/Loop" + DateTime.Now.Ticks.ToString(), parseConfig.Url);
                    return EmptyParseResult();
                }

                string pageContent;
                // FromFile lets a saved page be parsed without a network request.
                if (parseConfig.FromFile != null)
                {
                    pageContent = File.ReadAllText(parseConfig.FromFile);
                }
                else
                {
                    if (m_WriteDebugLog)
                    {
                        debugLogLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\YouTubeTalmeZo\\DebugLog.txt";
                        File.AppendAllText(debugLogLocation, "Url:" + parseConfig.Url + Environment.NewLine);
                    }

                    string actualUrls;
                    pageContent = RetrieveURL(parseConfig.Url, out actualUrls, 0, parseConfig.Referrer);
                    parseConfig.ActualUrl = actualUrls;
                    if (m_WriteDebugLog)
                    {
                        File.AppendAllText(debugLogLocation, "Content:" + pageContent + Environment.NewLine);
                    }
                }
                // ParserContent reads the page from parseConfig.PageContent, so it must be set
                // before the call.
                parseConfig.PageContent = pageContent;
                return ParserContent(parseConfig);
            }
            catch (Exception e)
            {
                // debugLogLocation is set only after a network fetch in debug mode, so errors on
                // the file path are not logged.
                if (m_WriteDebugLog && debugLogLocation != null)
                {
                    WriteError(e);
                }
                // Any failure ends in HandleParseException, which by default returns the empty
                // result instead of throwing.
                return HandleParseException(e, parseConfig.Url, parseConfig.ActualUrl);
            }
        }

        protected void WriteError(Exception e)
        {
            File.AppendAllText(debugLogLocation, " @Message: " + e.Message + "\n");
            File.AppendAllText(debugLogLocation, " @StackTrace: " + e.StackTrace + "\n");
            File.AppendAllText(debugLogLocation, " @Data: " + e.Data.ToString() + "\n");
            if (e.InnerException != null)
            {
                File.AppendAllText(debugLogLocation, " @Inner Message: " + e.InnerException.Message + "\n");
                File.AppendAllText(debugLogLocation, " @Inner StackTrace: " + e.InnerException.StackTrace + "\n");
                File.AppendAllText(debugLogLocation, " @Inner Data: " + e.InnerException.Data.ToString() + "\n");
            }
        }

        public virtual ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            return EmptyParseResult();
        }

        protected virtual int GetOnlineDefaultTimeout()
		{
			return 5000;
		}

        protected virtual void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            if (ParserBase.Online)
            {
                req.Timeout = GetOnlineDefaultTimeout();
            }
        }

		/// <summary>
		/// long.MaxValue puts no cap on bytes per request; subclasses can return a smaller size.
		/// </summary>
		public virtual long GetBytesPerRequest(long fileSize, long length)
		{
            return long.MaxValue; // no limits
		}

        public virtual bool IsPlaylist(string Url)
        {
            return false;
        }

        /// <summary>
        /// Splits the length evenly over the URLs of the last VideoLink, one playlist entry per
        /// URL. With Length 100 and 3 URLs, each part spans 100/3=33 seconds, giving 0-33, 33-66
        /// and 66-99; integer division drops the remainder. The videos list must not be empty.
        /// </summary>
        protected List<PlaylistVideo> VideoToPlayListVideos(List<VideoLink> videos, string title, string image, int Length)
        {
            List<PlaylistVideo> playlist = new List<PlaylistVideo>();
            List<string> links = videos[videos.Count - 1].Url;
            for (int i = 0; i < links.Count; i++)
            {
                int start = (Length / links.Count) * i;
                int end = (Length / links.Count) * (i+1);
                string time = Utils.SecondsToString(start) + " - " + Utils.SecondsToString(end) + " [Part " + (i+1) + "]";
                playlist.Add(new PlaylistVideo(title, links[i], time, image, ""));
            }
            return playlist;
        }
        public virtual String GetId(string Url)
        {
            return "";
        }

        public virtual ParserId GetParserId()
        {
            return ParserId.Base;
        }

        public virtual bool IsFormatSupported(string format)
        {
            return true;
        }
    }
}
