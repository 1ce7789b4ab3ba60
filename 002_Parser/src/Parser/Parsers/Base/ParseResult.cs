using System;
using System.Xml;
using AuthenticationManager;

namespace Parser.Parsers.Base
{
    /// <summary>
    /// What a parser found on a page: a video or a playlist
    /// </summary>
    public abstract class ParseResult
    {
        string source;
        string title;
        string image;
        string url;
        AuthenticationNeededReason result;

        /// <summary>
        /// Gets the name of the site
        /// </summary>
        public string Source { get { return source; } set { source = value; } }

        public string Title { get { return title; } set { title = value; } }

        /// <summary>
        /// Gets the address of the thumbnail
        /// </summary>
        public string Image { get { return image; } set { image = value; } }

        /// <summary>
        /// Gets the address of the page
        /// </summary>
        public string Url { get { return url; } set { url = value; } }

        /// <summary>
        /// Gets whether a login is needed to download
        /// </summary>
        public AuthenticationNeededReason Result { get { return result; } }

        protected ParseResult(string source, string title, string image, AuthenticationNeededReason result, string url)
        {
            this.source = source;
            this.title = title;
            this.image = image;
            this.result = result;
            this.url = url;
        }

        protected ParseResult(XmlElement e)
        {
            source = Read(e, "Source");
            title = Read(e, "Title");
            image = Read(e, "Image");
            url = Read(e, "Url");
            result = (AuthenticationNeededReason)Enum.Parse(typeof(AuthenticationNeededReason), Read(e, "Result"));
        }

        /// <summary>
        /// Gets the result as an XML element named ParseResult
        /// </summary>
        public virtual XmlElement GetData(XmlDocument doc)
        {
            XmlElement e = doc.CreateElement("ParseResult");
            Write(e, "Source", source);
            Write(e, "Title", title);
            Write(e, "Image", image);
            Write(e, "Url", url);
            Write(e, "Result", result.ToString());
            return e;
        }

        protected static string Read(XmlElement e, string name)
        {
            XmlElement child = e[name];
            return child == null ? null : child.InnerText;
        }

        protected static void Write(XmlElement e, string name, string value)
        {
            XmlElement child = e.OwnerDocument.CreateElement(name);
            child.InnerText = value ?? "";
            e.AppendChild(child);
        }
    }
}
