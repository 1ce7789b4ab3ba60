/*
 * Carries the state of one page parse: the requested address, the task settings, an optional local
 * file or already-fetched page text, the referrer and how deep in a crawl the page sits. Parsers
 * read PageContent from it, so that text must be filled in before content is parsed. Clone gives a
 * separate object for parsing a related page.
 */
using Parser.Tasks;

namespace Parser.Parsers.Base
{
    public class ParseConfig
    {
        string url;
        string actualUrl;
        string referrer;
        TaskConfig config;

        /// <summary>
        /// Optional sources of page text; both stay null when the three-argument constructor is
        /// used.
        /// </summary>
        string fromFile;
        string pageContent;

        int depth;

        /// <summary>
        /// Delegates with fromFile and pageContent null and no referrer.
        /// </summary>
        public ParseConfig(string url, TaskConfig config, int depth) : this(url, config, null, null, depth)
        {
        }

        /// <summary>
        /// Builds a new instance from url, config, fromFile, pageContent, depth and referrer, so
        /// reassigning a property on the copy leaves the original untouched; the TaskConfig object
        /// itself is shared by both.
        /// </summary>
        public ParseConfig Clone()
        {
            return new ParseConfig(url, config, fromFile, pageContent, depth, referrer);
        }

        public ParseConfig(string url, TaskConfig config, string fromFile = null, string pageContent = null, int depth = 0, string referrer = null)
        {
            this.url = url;
            this.config = config;
            this.fromFile = fromFile;
            this.pageContent = pageContent;
            this.depth = depth;
            this.referrer = referrer;
        }

        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string Referrer
        {
            get { return referrer; }
            set { referrer = value; }
        }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned.
        /// </summary>
        public string ActualUrl
        {
            get { return actualUrl; }
            set { actualUrl = value; }
        }

        public TaskConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        public string FromFile
        {
            get { return fromFile; }
            set { fromFile = value; }
        }

        public string PageContent
        {
            get { return pageContent; }
            set { pageContent = value; }
        }
    }
}
