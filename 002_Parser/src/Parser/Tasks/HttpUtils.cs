/*
 * Opens one HTTP GET for a download, optionally resuming at a byte offset. Failure is reported
 * through a null response and two flags instead of an exception. The authenticator's cookies are
 * attached only when it asks for them and the trial limit allows it.
 */
using System;
using System.Net;
using AuthenticationManager;
using Configuration;

namespace Parser.Tasks
{
    internal static class HttpUtils
    {
        /// <summary>
        /// Requests a file from an offset on, with the authenticator's cookies and the referer.
        /// Returns null when it fails: isFatal when asking again cannot help (the server refused the request), isNotFound on 404.
        /// </summary>
        public static HttpWebResponse GetWebResponse(string url, long offset, out bool isFatal, out bool isNotFound, AuthenticatorBase authenticator,
            string referer = null, bool keepAlive = true, bool noCache = false)
        {
            isFatal = false;
            isNotFound = false;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
                req.KeepAlive = keepAlive;
                if (noCache)
                    req.Headers.Set(HttpRequestHeader.CacheControl, "no-cache");
                // An offset of 0 sends no Range header, so the whole file is requested.
                if (offset > 0)
                    req.AddRange(offset);
                if (referer != null)
                    req.Referer = referer;
                // Cookies are attached only when the authenticator wants a container, and in
                // limited mode only if it is not limited in trial.
                if (authenticator != null && authenticator.AddCookieContainer() && (!GlobalConfiguration.Instance.Limited || !authenticator.IsLimitedInTrial()))
                    req.CookieContainer = authenticator.GetCookieContainer();
                return (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp != null)
                {
                    int code = (int)resp.StatusCode;
                    isNotFound = resp.StatusCode == HttpStatusCode.NotFound;
                    // Client errors count as fatal except 408 and 429, which a later try can pass:
                    // 403 is fatal, while 429 and 503 are not.
                    isFatal = code >= 400 && code < 500 && resp.StatusCode != HttpStatusCode.RequestTimeout && code != 429;
                    // The error response is closed so its connection is released before returning.
                    resp.Close();
                }
                // A WebException without a response, such as a timeout, leaves both flags false,
                // so the caller may try again.
                return null;
            }
            catch (Exception ex) when (ex is UriFormatException || ex is NotSupportedException)
            {
                // A malformed url or an unsupported scheme fails the same way on every try.
                isFatal = true;
                return null;
            }
        }
    }
}
