using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Parser.Tests
{
    /// <summary>
    /// Serves the sites' pages on 127.0.0.1: the files under Data/&lt;host&gt;/&lt;path&gt; (a query is looked up as &lt;path&gt;@&lt;query&gt; first),
    /// and media added at test time. WebRequest is routed here for each host named in Route, so the parsers run unchanged.
    /// </summary>
    public class SiteServer : IWebRequestCreate
    {
        /// <summary>
        /// One server serves every test. Route registers this instance as the creator for each
        /// host.
        /// </summary>
        public static readonly SiteServer Instance = new SiteServer();

        private readonly HttpListener m_Listener = new HttpListener();
        /// <summary>
        /// Keys are "/host/path", with the query when one is given. This matches the path that
        /// Create builds.
        /// </summary>
        private readonly Dictionary<string, Func<byte[]>> m_Added = new Dictionary<string, Func<byte[]>>();
        private readonly Dictionary<string, int> m_Delays = new Dictionary<string, int>();
        private readonly string m_DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public int Port { get; private set; }

        private SiteServer()
        {
            // The port starts at a random value from 18000 to 37999, so parallel runs on one
            // machine rarely collide. A port that fails to start moves on to the next.
            for (Port = 18000 + new Random().Next(20000); ; Port++)
            {
                try
                {
                    // Clearing first drops the prefix of a port that failed to start.
                    m_Listener.Prefixes.Clear();
                    m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                    m_Listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                }
            }
            // Background, so the serving thread never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the requests of these hosts (http and https) to this server
        /// </summary>
        public static void Route(params string[] hosts)
        {
            foreach (string host in hosts)
            {
                // Registration is process-wide: a routed host stays routed for every later test.
                // https is served as plain http on 127.0.0.1.
                WebRequest.RegisterPrefix("http://" + host + "/", Instance);
                WebRequest.RegisterPrefix("https://" + host + "/", Instance);
            }
        }

        /// <summary>
        /// Serves content at http://host/path; with a delay after each 16 KB, for downloads that must still run while a test acts
        /// </summary>
        public static void Add(string host, string path, byte[] content, int delayPerChunkMs = 0)
        {
            Add(host, path, () => content, delayPerChunkMs);
        }

        public static void Add(string host, string path, Func<byte[]> content, int delayPerChunkMs = 0)
        {
            lock (Instance.m_Added)
            {
                // A later Add on the same key replaces the content for every test.
                Instance.m_Added["/" + host + path] = content;
                Instance.m_Delays["/" + host + path] = delayPerChunkMs;
            }
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri("http://127.0.0.1:" + Port + "/" + uri.Host + uri.PathAndQuery));
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context = m_Listener.GetContext();
                // Each request is answered on a pool thread, so a slowed download never blocks
                // other requests.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string key = context.Request.Url.AbsolutePath;
                string query = context.Request.Url.Query;
                byte[] content = null;
                int delay = 0;
                lock (m_Added)
                {
                    Func<byte[]> added;
                    // Path plus query is tried first, so a content added with a query wins over
                    // one added for the path alone.
                    if (m_Added.TryGetValue(key + query, out added) || m_Added.TryGetValue(key, out added))
                    {
                        // The function is called for every request, under the lock.
                        content = added();
                        // The delay comes from the same key that matched the content.
                        delay = m_Delays.ContainsKey(key + query) ? m_Delays[key + query] : m_Delays[key];
                    }
                }
                if (content == null)
                {
                    // AbsolutePath is escaped, so it is unescaped to find the file. A query is
                    // tried as a file name suffix: /watch?v=x becomes watch@v=x.
                    string file = m_DataFolder + Uri.UnescapeDataString(key);
                    if (query.Length > 1 && File.Exists(file + "@" + Uri.UnescapeDataString(query.Substring(1))))
                        file = file + "@" + Uri.UnescapeDataString(query.Substring(1));
                    if (File.Exists(file))
                        content = File.ReadAllBytes(file);
                }
                if (content == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }

                long from = 0;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    // Only the start of the range is read; the answer always runs to the end.
                    // "bytes=100-" on 300 bytes gives 206 and "bytes 100-299/300".
                    from = long.Parse(range.Substring(6).Split('-')[0]);
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (content.Length - 1) + "/" + content.Length);
                }
                // The length counts only the bytes from the range start onward.
                context.Response.ContentLength64 = content.Length - from;
                using (Stream output = context.Response.OutputStream)
                {
                    // Content is sent in 16 KB chunks, flushed one by one, so the client gets data
                    // during the delays. 40000 bytes make three chunks.
                    for (long i = from; i < content.Length; i += 16 * 1024)
                    {
                        output.Write(content, (int)i, (int)Math.Min(16 * 1024, content.Length - i));
                        output.Flush();
                        if (delay > 0)
                            Thread.Sleep(delay);
                    }
                }
            }
            catch (Exception)
            {
                // the client went away (a paused download)
            }
        }
    }
}
