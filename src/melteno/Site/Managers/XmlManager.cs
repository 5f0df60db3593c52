/*
 * Wraps one XmlDocument, held in Xml, and offers XPath lookups, in-place edits and XmlSerializer
 * conversion on it. The document comes from a string, a stream, a file (optionally shared through
 * the ASP.NET cache), a GET or form POST, or a SOAP call. The string, stream and web constructors
 * swallow load or response errors and leave Xml null, so callers must check Xml before using any
 * other member, since every lookup and edit goes through it. Edits change Xml in memory only; no
 * method here writes the document back to disk.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace melteno.Site.Managers
{
    public class XmlManager
    {
        /// <summary>
        /// Set only by the file constructor, and only when the file exists; it is the key the
        /// document was looked up and stored under in the cache.
        /// </summary>
        public string CacheKey { get; private set; }
        public FileInfo Path { get; private set; }
        public XmlDocument Xml { get; set; }
        private Cache cache;

        /// <summary>
        /// Backing field for Navigator. It is created on the first read while Xml is non-null, and
        /// later reads return that same navigator.
        /// </summary>
        private XPathNavigator navigator;
        public XPathNavigator Navigator
        {
            get
            {
                if (navigator == null && Xml != null)
                    navigator = Xml.CreateNavigator();
                return navigator;
            }
        }

        /// <summary>
        /// Starts with an empty document that has no root element, so lookups return null and Merge
        /// throws until content is added.
        /// </summary>
        public XmlManager()
        {
            Xml = new XmlDocument();
        }
        /// <summary>
        /// Keeps the caller's document itself rather than a copy, so every edit made here also
        /// changes that document.
        /// </summary>
        public XmlManager(XmlDocument document)
        {
            Xml = document;
        }
        /// <summary>
        /// Parses a complete XML string; malformed input is swallowed and leaves Xml null.
        /// </summary>
        public XmlManager(string xmlData)
        {
            Xml = new XmlDocument();
            try
            {
                Xml.LoadXml(xmlData);
            }
            catch
            {
                Xml = null;
            }
        }
        /// <summary>
        /// Reads the document from the stream's current position; a load error is swallowed and
        /// leaves Xml null.
        /// </summary>
        public XmlManager(Stream xmlStream)
        {
            Xml = new XmlDocument();
            try
            {
                Xml.Load(xmlStream);
            }
            catch
            {
                Xml = null;
            }
        }

        //get or post 
        public XmlManager(Uri url, string method)
            : this(url, method, null)
        {
        }

        /// <summary>
        /// Only "get" is matched case-insensitively; any other method string is passed unchanged to
        /// the request, and its parameters become a form body.
        /// </summary>
        public XmlManager(Uri url, string method, Dictionary<string, string> param)
        {
            if (param == null)
                param = new Dictionary<string, string>();

            // The timestamp query value makes each GET address unique, so no cache along the way
            // can answer it. The format gives 14 digits, and hh is a 12-hour clock. A GET sends no
            // body, so its parameters go into the query, URL-encoded, after any it already has.
            if (method.ToLower() == "get")
            {
                url = new Uri(url.ToString() + (url.Query.Length > 0 ? "&" : "?") + "dc=" + DateTime.Now.ToString("ddMMyyyyhhmmss")
                    + string.Concat(param.Select(p => "&" + HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
                // Emptying param stops the body step below from also writing the GET parameters
                // into a request body.
                param = new Dictionary<string, string>();
            }

            WebRequest wrq = WebRequest.Create(url);
            // NoCacheNoStore makes the request skip any local cache and keeps the response out of
            // it, alongside the dc value added for GET.
            wrq.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            wrq.Method = method;
            // The timeout is in milliseconds, so the request gives up after 20 seconds.
            wrq.Timeout = 20000;

            // A body is written only for a non-GET call with at least one parameter; a POST with
            // no parameters sends no body at all.
            if (param.Count > 0)
            {
                // Builds key=value pairs joined by "&". For example, {a:"1", b:"x y"} becomes
                // "a=1&b=x+y", since UrlEncode turns a space into "+".
                StringBuilder data = new StringBuilder();
                bool first = true;
                foreach (string key in param.Keys)
                {
                    if (!first)
                        data.Append("&");
                    // Keys and values are URL-encoded as UTF-8, so the data is plain ASCII.
                    data.AppendFormat("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(param[key]));
                    first = false;
                }

                wrq.ContentType = "application/x-www-form-urlencoded";
                // The encoded data is ASCII only. ContentLength must match this byte count exactly.
                byte[] bytes = new ASCIIEncoding().GetBytes(data.ToString());
                wrq.ContentLength = bytes.Length;
                // The request stream is opened only after ContentLength and ContentType are set.
                // Errors while sending are outside the try below and reach the caller.
                using (Stream requestStream = wrq.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }

            try
            {
                // Only the response is read inside the try. An error status, a network failure or
                // a body that is not XML is swallowed and leaves Xml null.
                WebResponse wrsp = wrq.GetResponse();
                Xml = new XmlDocument();
                using (Stream responseStream = wrsp.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        string data = sr.ReadToEnd();
                        Xml.LoadXml(data);
                    }
                }
            }
            catch
            {
                Xml = null;
            }
        }

        /// <summary>
        /// Sends the form POST without credentials.
        /// </summary>
        public XmlManager(string webservice, NameValueCollection parameters)
            : this(webservice, parameters, null, null)
        {
        }
        /// <summary>
        /// Posts the given SOAP envelope as a text/xml body with the SOAPAction header. Credentials
        /// are attached only when both the user name and the password are non-empty.
        /// </summary>
        public XmlManager(string webservice, string soapAction, XmlDocument soapEnvelope, string userName, string password)
        {
            Xml = new XmlDocument();

            HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(webservice);
            WebReq.Method = "POST";
            WebReq.Headers.Add("SOAPAction", soapAction);
            WebReq.ContentType = "text/xml;charset=\"utf-8\"";
            WebReq.Accept = "text/xml";
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                WebReq.Credentials = new NetworkCredential(userName, password);

            using (Stream requestStream = WebReq.GetRequestStream())
            {
                // A null envelope throws here, outside the try, so the caller sees that exception
                // rather than a null Xml.
                soapEnvelope.Save(requestStream);
            }

            try
            {
                // A SOAP fault normally arrives with an error status, which makes GetResponse
                // throw. The catch below then leaves Xml null, and the fault body is not kept.
                using (StreamReader streamRead = new StreamReader(WebReq.GetResponse().GetResponseStream()))
                {
                    Xml.LoadXml(streamRead.ReadToEnd());
                }
            }
            catch
            {
                Xml = null;
            }
        }
        /// <summary>
        /// Sends every name/value pair as a URL-encoded form body, with optional credentials, and
        /// loads the response as XML.
        /// </summary>
        public XmlManager(string webservice, NameValueCollection parameters, string userName, string password)
        {
            Xml = new XmlDocument();

            HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(webservice);
            WebReq.Method = "POST";
            WebReq.ContentType = "application/x-www-form-urlencoded";
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                WebReq.Credentials = new NetworkCredential(userName, password);

            StringBuilder parms = new StringBuilder();
            if (parameters == null)
                parameters = new NameValueCollection();
            // Adds a 17-digit timestamp with a 24-hour clock and milliseconds, so that repeated
            // posts differ. This changes the caller's collection; if it already held "__id", both
            // values are sent.
            parameters.Add("__id", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            if (parameters != null)
            {
                bool seperate = true;
                foreach (string key in parameters.Keys)
                {
                    // Each of a key's values is sent URL-encoded as its own pair. For example, a=1
                    // and a=2 become "a=1&a=2", and a single value "x,y" becomes "a=x%2cy".
                    foreach (string value in parameters.GetValues(key))
                    {
                        parms.AppendFormat("{0}{1}={2}", (seperate ? "" : "&"), HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(value));
                        seperate = false;
                    }
                }
            }
            string p = parms.ToString();
            // ContentLength counts characters, which equals the byte count only because the
            // encoded text is ASCII and the writer uses ASCII, one byte per character.
            WebReq.ContentLength = p.Length;
            using (StreamWriter myWriter = new StreamWriter(WebReq.GetRequestStream(), Encoding.ASCII))
            {
                myWriter.Write(p);
            }

            try
            {
                using (StreamReader streamRead = new StreamReader(WebReq.GetResponse().GetResponseStream()))
                {
                    Xml.LoadXml(streamRead.ReadToEnd());
                }
            }
            catch
            {
                Xml = null;
            }
        }

        /// <summary>
        /// Loads the file without caching.
        /// </summary>
        public XmlManager(FileInfo path)
            : this(path, null)
        { }
        public XmlManager(FileInfo path, Cache cache)
        {
            // A path containing '/' that is no existing file is treated as a virtual path and
            // mapped through the current request, so this needs a live HttpContext.
            if (!path.Exists && path.ToString().Contains("/"))
                path = new FileInfo(HttpContext.Current.Request.MapPath(path.ToString()));

            // When the file does not exist, nothing is set: Xml, Path and CacheKey all stay null.
            if (path.Exists)
            {
                this.cache = cache;
                Path = path;
                // Upper-casing the full path makes the key ignore case, so "c:\a.xml" and
                // "C:\A.XML" share one cache entry.
                CacheKey = path.FullName.ToUpper();

                // A cache hit hands back the shared cached document itself. Edits made through
                // this instance change what every later reader of that key receives, until the
                // file changes.
                if (cache != null && cache[CacheKey] != null)
                    Xml = (XmlDocument)cache[CacheKey];

                if (Xml == null)
                {
                    Xml = new XmlDocument();
                    // Unlike the string and stream constructors, a load error here is not caught
                    // and reaches the caller.
                    Xml.Load(Path.FullName);

                    // add to cache
                    if (cache != null)
                    {
                        using (CacheDependency dependency = new CacheDependency(Path.FullName))
                        {
                            // The file dependency removes the entry when the file changes, so the
                            // next call reloads it. Cache.Add leaves an entry that is already
                            // there in place and does not overwrite it.
                            cache.Add(CacheKey, Xml, dependency, Cache.NoAbsoluteExpiration,
                                Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                        }
                    }
                }
            }
        }

        public void Merge(XmlDocument xml, string xpath)
        {
            Merge(xml, xpath, null);
        }
        public void Merge(string xml, string xpath)
        {
            Merge(xml, xpath, null);
        }
        /// <summary>
        /// Passes only the root element's markup, so the source's XML declaration is dropped; a
        /// source with no root element throws.
        /// </summary>
        public void Merge(XmlDocument xml, string xpath, XmlNamespaceManager nsmgr)
        {
            Merge(xml.DocumentElement.OuterXml, xpath, nsmgr);
        }
        /// <summary>
        /// Appends the markup as new last children of the first node the XPath matches, and throws
        /// ArgumentNullException when nothing matches.
        /// </summary>
        public void Merge(string xml, string xpath, XmlNamespaceManager nsmgr)
        {
            XmlNode xmlNode = Xml.SelectSingleNode(xpath, nsmgr);

            // ensure target node exists
            if (xmlNode == null)
            {
                throw new ArgumentNullException("XmlNode");
            }
            // Setting InnerXml re-parses the old children along with the new markup. Nodes held
            // from before the merge are left detached, and markup that does not parse throws.
            xmlNode.InnerXml = xmlNode.InnerXml + xml;
        }

        public XmlNode GetNode(string xPath)
        {
            return GetNode(xPath, null);
        }
        public XmlNode GetNode(string xPath, XmlNamespaceManager nsmgr)
        {
            return Xml.SelectSingleNode(xPath, nsmgr);
        }

        public string GetElementValue(string xPath)
        {
            return GetElementValue(xPath, null);
        }
        public string GetElementValue(string xPath, XmlNamespaceManager nsmgr)
        {
            // Only the first node the XPath matches is used.
            XmlNode node = GetNode(xPath, nsmgr);
            if (node == null) return null;
            // Returns markup, not text, so an escaped "&amp;" stays escaped.
            return node.InnerXml;
        }

        public string GetAttributeValue(string xPath, string attribute)
        {
            return GetAttributeValue(xPath, attribute, null);
        }
        public string GetAttributeValue(string xPath, string attribute, XmlNamespaceManager nsmgr)
        {
            XmlNode node = GetNode(xPath, nsmgr);
            if (node == null) return null;
            // The attribute is matched by its qualified name; a missing attribute gives null, not
            // an empty string.
            XmlAttribute a = node.Attributes[attribute];
            if (a == null) return null;
            return a.Value;
        }

        public XmlNodeList GetNodeList(string xPath)
        {
            return GetNodeList(xPath, null);
        }
        public XmlNodeList GetNodeList(string xPath, XmlNamespaceManager nsmgr)
        {
            return Xml.SelectNodes(xPath, nsmgr);
        }

        public XPathNavigator GetNodeListNavigator(string xPath)
        {
            return GetNodeListNavigator(xPath, null);
        }
        /// <summary>
        /// Copies every matched node into a new &lt;list&gt; document and returns a navigator on
        /// that &lt;list&gt; element. Changes made through it do not reach Xml, and no match gives
        /// null.
        /// </summary>
        public XPathNavigator GetNodeListNavigator(string xPath, XmlNamespaceManager nsmgr)
        {
            XmlNodeList nodes = GetNodeList(xPath, nsmgr);

            if (nodes == null || nodes.Count == 0)
                return null;

            XmlDocument doc = new System.Xml.XmlDocument();
            StringBuilder xml = new StringBuilder();
            xml.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            xml.Append("<list>");

            foreach (XmlNode node in nodes)
            {
                xml.Append(node.OuterXml);
            }

            xml.Append("</list>");

            doc.LoadXml(xml.ToString());
            return doc.SelectSingleNode("/child::*[1]").CreateNavigator();
        }

        public XmlNodeList Delete(string xpath)
        {
            return Delete(GetNodeList(xpath));
        }
        /// <summary>
        /// Non-element nodes in the list are skipped but are still in the returned list. The nodes
        /// are read into a list first, so removing one does not end the loop early.
        /// </summary>
        public XmlNodeList Delete(XmlNodeList list)
        {
            foreach (XmlNode node in new List<XmlNode>(list.Cast<XmlNode>()))
            {
                Delete(node);
            }
            return list;
        }
        /// <summary>
        /// Removes only element nodes; a null or non-element node gives null. The root element can
        /// be removed, which leaves the document empty.
        /// </summary>
        public XmlNode Delete(XmlNode node)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                node.ParentNode.RemoveChild(node);
                return node;
            }
            return null;
        }

        public XmlNode Move(string xpathSrc, string xpathDest)
        {
            return Move(xpathSrc, xpathDest, null, "last");
        }
        public XmlNode Move(string xpathSrc, string xpathDest, string newName)
        {
            return Move(xpathSrc, xpathDest, newName, "last");
        }
        /// <summary>
        /// When newName is set, the source is renamed in place first, even when the destination is
        /// then not found. Any other position value acts as "last". The source is returned whether
        /// or not it was moved.
        /// </summary>
        public XmlNode Move(string xpathSrc, string xpathDest, string newName, string position)
        {
            XmlNode src = string.IsNullOrEmpty(newName) ? GetNode(xpathSrc) : Rename(xpathSrc, newName);
            XmlNode dest = GetNode(xpathDest);

            if (src != null && dest != null && src.NodeType == XmlNodeType.Element && dest.NodeType == XmlNodeType.Element)
            {
                switch (position)
                {
                    case "first":
                        if (dest.ChildNodes.Count == 0)
                            dest.AppendChild(src);
                        else
                            dest.InsertBefore(src, dest.ChildNodes[0]);
                        break;
                    // With the destination as the root element, "before" and "after" would give
                    // the document a second root, which XmlDocument rejects with an exception.
                    case "before":
                        dest.ParentNode.InsertBefore(src, dest);
                        break;
                    case "after":
                        dest.ParentNode.InsertAfter(src, dest);
                        break;
                    case "last":
                    default:
                        dest.AppendChild(src);
                        break;
                }
            }
            return src;
        }

        public XmlNode Rename(string xpath, string name)
        {
            XmlNode node = GetNode(xpath);
            return Rename(node, name);
        }
        /// <summary>
        /// Builds a new element with the given name, copies the attributes and children into it
        /// through Copy, and puts it where the old node was. The children are rebuilt, so
        /// references to the old children stay on the detached node.
        /// </summary>
        public XmlNode Rename(XmlNode node, string name)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                XmlElement n = Xml.CreateElement(name);
                XmlNode p = node.ParentNode;
                Copy(node, n);
                // A document allows only one root element, so the old root is removed before the
                // new one is appended; elsewhere the new node goes in first to keep its position.
                if (p.NodeType == XmlNodeType.Document)
                {
                    p.RemoveChild(node);
                    p.AppendChild(n);
                }
                else
                {
                    p.InsertBefore(n, node);
                    p.RemoveChild(node);
                }
                return n;
            }
            return null;
        }

        public XmlNode Copy(string xpathDst, XmlNode src)
        {
            // The arguments are swapped into Copy's source/destination order. An XPath that
            // matches nothing passes a null destination, and Copy then throws.
            return Copy(src, GetNode(xpathDst));
        }
        /// <summary>
        /// Replaces the destination's attributes and content with the source's. Elements are
        /// rebuilt recursively by name, while CDATA and text are copied. Other child types, such as
        /// comments, processing instructions and whitespace nodes, are not copied.
        /// </summary>
        public XmlNode Copy(XmlNode src, XmlNode dest)
        {
            dest.Attributes.RemoveAll();
            dest.RemoveAll();

            foreach (XmlAttribute a in src.Attributes)
            {
                dest.AddAttribute(a);
            }

            if (src.HasChildNodes)
            {
                foreach (XmlNode child in src.ChildNodes)
                {
                    switch (child.NodeType)
                    {
                        case XmlNodeType.Element:
                            Copy(child, dest.AppendChild(Xml.CreateElement(child.Name)));
                            break;
                        case XmlNodeType.CDATA:
                            dest.AppendChild(Xml.CreateCDataSection(child.Value));
                            break;
                        case XmlNodeType.Text:
                            try
                            {
                                // The text is added after what dest already holds.
                                dest.InnerXml += HttpContext.Current.Server.HtmlEncode(child.Value);
                            }
                            catch
                            {
                                dest.AppendChild(dest.OwnerD().CreateCDataSection(child.Value));
                            }
                            break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(src.Value))
            {
                // Covers a source with no children but a value, such as an attribute or text node.
                dest.Value = src.Value;
            }
            return dest;
        }

        public XmlAttribute CreateAttribute(string name, string value)
        {
            // The attribute is created by this document but is not attached to any node.
            XmlAttribute a = Xml.CreateAttribute(name);
            a.Value = value;
            return a;
        }

        /// <summary>
        /// New elements have no namespace. When the target is null or not an element, nothing is
        /// created and null is returned.
        /// </summary>
        public XmlNode CreateFirst(XmlNode node, string name)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                XmlElement newelement = Xml.CreateElement(name);
                if (node.HasChildNodes)
                {
                    node.InsertBefore(newelement, node.ChildNodes[0]);
                }
                else
                {
                    node.AppendChild(newelement);
                }
                return newelement;
            }
            return null;
        }
        public XmlNode CreateFirst(string xpath, string name)
        {
            return CreateFirst(GetNode(xpath), name);
        }

        public XmlNode CreateLast(XmlNode node, string name)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                XmlElement newelement = Xml.CreateElement(name);
                if (node.HasChildNodes)
                {
                    node.InsertAfter(newelement, node.ChildNodes[node.ChildNodes.Count - 1]);
                }
                else
                {
                    node.AppendChild(newelement);
                }
                return newelement;
            }
            return null;
        }
        public XmlNode CreateLast(string xpath, string name)
        {
            return CreateLast(GetNode(xpath), name);
        }

        public XmlNode CreateBefore(XmlNode node, string name)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                XmlElement newelement = Xml.CreateElement(name);
                // The same second-root rule as in Move applies: creating a sibling of the root
                // element throws.
                node.ParentNode.InsertBefore(newelement, node);
                return newelement;
            }
            return null;
        }
        public XmlNode CreateBefore(string xpath, string name)
        {
            return CreateBefore(GetNode(xpath), name);
        }
        public XmlNode CreateAfter(XmlNode node, string name)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
                XmlElement newelement = Xml.CreateElement(name);
                node.ParentNode.InsertAfter(newelement, node);
                return newelement;
            }
            return null;
        }
        public XmlNode CreateAfter(string xpath, string name)
        {
            return CreateAfter(GetNode(xpath), name);
        }

        /// <summary>
        /// The node must belong to Xml's document, or the insert throws. A node already in the tree
        /// is moved rather than copied.
        /// </summary>
        public XmlNode CreateFirst(string xpath, XmlNode node)
        {
            XmlNode exist = GetNode(xpath);
            if (exist != null && exist.NodeType == XmlNodeType.Element)
            {
                if (exist.HasChildNodes)
                {
                    exist.InsertBefore(node, exist.ChildNodes[0]);
                }
                else
                {
                    exist.AppendChild(node);
                }
                return node;
            }
            return null;
        }
        public XmlNode CreateLast(string xpath, XmlNode node)
        {
            XmlNode exist = GetNode(xpath);
            if (exist != null && exist.NodeType == XmlNodeType.Element)
            {
                if (exist.HasChildNodes)
                {
                    exist.InsertAfter(node, exist.ChildNodes[exist.ChildNodes.Count - 1]);
                }
                else
                {
                    exist.AppendChild(node);
                }
                return node;
            }
            return null;
        }
        public XmlNode CreateBefore(string xpath, XmlNode node)
        {
            XmlNode exist = GetNode(xpath);
            if (exist != null && exist.NodeType == XmlNodeType.Element)
            {
                exist.ParentNode.InsertBefore(node, exist);
                return node;
            }
            return null;
        }
        public XmlNode CreateAfter(string xpath, XmlNode node)
        {
            XmlNode exist = GetNode(xpath);
            if (exist != null && exist.NodeType == XmlNodeType.Element)
            {
                exist.ParentNode.InsertAfter(node, exist);
                return node;
            }
            return null;
        }

        public XmlNode MoveTop(string xpath)
        {
            XmlNode x = GetNode(xpath);
            if (x != null && x.NodeType == XmlNodeType.Element)
            {
                // The first child may be whitespace or text, so the element goes before every
                // other child node, not only before other elements.
                XmlNode first = x.ParentNode.FirstChild;
                if (first == null || first == x)
                    return x;

                x.ParentNode.InsertBefore(x, first);
                return x;
            }
            return null;
        }
        public XmlNode MoveBottom(string xpath)
        {
            XmlNode x = GetNode(xpath);
            if (x != null && x.NodeType == XmlNodeType.Element)
            {
                XmlNode last = x.ParentNode.LastChild;
                if (last == null || last == x)
                    return x;

                x.ParentNode.InsertAfter(x, last);
                return x;
            }
            return null;
        }

        public XmlNode MoveUp(string xpath)
        {
            return MoveUpDown(xpath, "up");
        }
        public XmlNode MoveDown(string xpath)
        {
            return MoveUpDown(xpath, "down");
        }
        /// <summary>
        /// Swaps the element with its neighbouring sibling of any node type, including whitespace.
        /// No sibling, or an unknown direction, gives null.
        /// </summary>
        private XmlNode MoveUpDown(string xpath, string direction)
        {
            XmlNode item = GetNode(xpath);

            if (item != null && item.NodeType == XmlNodeType.Element)
            {
                XmlNode next = null;
                switch (direction)
                {
                    case "up":
                        next = item.PreviousSibling;
                        break;
                    case "down":
                        next = item.NextSibling;
                        break;
                    default:
                        break;
                }
                if (next == null) return null;

                XmlNode cloneItem = item.CloneNode(true);
                XmlNode cloneNext = next.CloneNode(true);
                // Swapping through deep clones: for children A,B,C, moving B up gives B',A',C. The
                // returned item is the original B, which is no longer in the document; the tree
                // holds its clone.
                item.ParentNode.ReplaceChild(cloneItem, next);
                item.ParentNode.ReplaceChild(cloneNext, item);
                return item;
            }
            return null;
        }

        public object Deserialize(Type type)
        {
            return Deserialize(type, null);
        }
        public object Deserialize(XmlSerializer s)
        {
            return Deserialize(null, s);
        }
        public object Deserialize(Type type, string defaultNamespace)
        {
            return Deserialize(defaultNamespace, new XmlSerializer(type, defaultNamespace));
        }
        public object Deserialize(string defaultNamespace, XmlSerializer s)
        {
            // Reads from the root element; a null Xml or a document with no root element throws.
            XmlNodeReader reader = new XmlNodeReader(Xml.DocumentElement);
            return s.Deserialize(reader);
        }

        /// <summary>
        /// A null object throws at GetType.
        /// </summary>
        public void Serialize(Object o)
        {
            Serialize(o, o.GetType());
        }
        public void Serialize(Object o, Type t)
        {
            Serialize(o, new XmlSerializer(t));
        }
        public void Serialize(Object o, XmlSerializer s)
        {
            // Replaces Xml with a new document. A cached document, if any, stays as it was in the
            // cache, and a navigator already created still belongs to the old document.
            Xml = new XmlDocument();
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter xws = new XmlTextWriter(ms, System.Text.Encoding.Unicode))
                {
                    s.Serialize(xws, o);
                    //apparently .Load doesnt respect the Flush/ResetPointer perfectly, so we throw in a Flush and ResetPointer
                    ms.Flush();
                    // Writing leaves the position at the end of the stream, so it is rewound to 0
                    // before Load reads the UTF-16 output.
                    ms.Position = 0;
                    Xml.Load(ms);
                }
            }
        }
    }
}
