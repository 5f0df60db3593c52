/*
 * Exercises XmlManager and the XmlNode extension methods on small in-memory documents. Documents
 * are loaded from strings, streams, files and URLs. They are reshaped with merge, create, move,
 * copy, rename and delete calls, then checked through the Names helper or through XPath lookups.
 * The URL test starts a loopback Listener that echoes each request back as an answer element, so
 * the assertions can see the method, query string, SOAPAction header and body that XmlManager
 * sent.
 */
namespace Melteno.Site.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml;
    using System.Xml.Linq;
    using melteno.Site.Managers;
    using Melteno.Site.Helpers;
    using Xunit;

    public class XmlManagerTests
    {
        /// <summary>
        /// Plain class whose public properties are written to and read back from XML.
        /// </summary>
        public class Note
        {
            public string Title { get; set; }
            public int Count { get; set; }
        }

        private static string Names(XmlManager xml)
        {
            // Lists the element names directly under r in document order, for example "a,a2,b".
            return string.Join(",", xml.GetNodeList("/r/*").Cast<XmlNode>().Select(x => x.Name));
        }

        [Fact]
        public void LoadsFromTextStreamAndFileWithTheCache()
        {
            Assert.Equal("1", new XmlManager("<r a='1' />").GetAttributeValue("/r", "a"));
            // Malformed text leaves Xml null instead of throwing, and a stream that does not hold
            // XML does the same.
            Assert.Null(new XmlManager("<r>").Xml);
            Assert.Equal("s", new XmlManager(new MemoryStream(Encoding.UTF8.GetBytes("<r>s</r>"))).GetElementValue("/r"));
            Assert.Null(new XmlManager(new MemoryStream(Encoding.UTF8.GetBytes("no xml"))).Xml);

            var file = Path.Combine(Path.GetTempPath(), "melteno-cached.xml");
            File.WriteAllText(file, "<r><a /></r>");
            // With a cache, the document is stored under the file's path, so the second manager
            // gets the very same XmlDocument.
            var first = new XmlManager(new FileInfo(file), HttpRuntime.Cache);
            var second = new XmlManager(new FileInfo(file), HttpRuntime.Cache);

            // The cache key is the full path in upper case, so paths that differ only in case
            // share an entry.
            Assert.Equal(file.ToUpper(), first.CacheKey);
            Assert.Same(first.Xml, second.Xml);
            // Without a cache, the file is parsed into a new document each time.
            Assert.NotSame(first.Xml, new XmlManager(new FileInfo(file)).Xml);
        }

        [Fact]
        public void MergesAndCreatesElements()
        {
            var xml = new XmlManager("<r><b /></r>");
            // Merge appends the parsed fragment as the last child of the node at the path.
            xml.Merge("<m>1</m>", "/r");
            xml.CreateFirst("/r", "a");
            xml.CreateLast("/r", "z");
            xml.CreateBefore("/r/z", "y");
            xml.CreateAfter("/r/a", "a2");

            // The order follows each call: a first, a2 after a, the original b, the merged m, and
            // y placed before z at the end.
            Assert.Equal("a,a2,b,m,y,z", Names(xml));
            // A target path that matches nothing makes Merge throw, while CreateLast returns null
            // instead.
            Assert.Throws<ArgumentNullException>(() => xml.Merge("<m />", "/r/none"));
            Assert.Null(xml.CreateLast("/r/none", "x"));
            Assert.Equal("v", xml.CreateAttribute("k", "v").Value);
        }

        [Fact]
        public void MovesRenamesCopiesAndDeletes()
        {
            var xml = new XmlManager("<r><a x='1'><i>t</i></a><b /><c /><d /></r>");

            // The fourth argument chooses where the node goes relative to the target; "after"
            // places a after c.
            xml.Move("/r/a", "/r/c", null, "after");
            Assert.Equal("b,c,a,d", Names(xml));
            // The third argument renames the moved node, so d lands as e, the first child of b.
            xml.Move("/r/d", "/r/b", "e", "first");
            Assert.Equal("e", xml.GetNode("/r/b/*").Name);
            // With a missing target, Move still returns a node and leaves the source where it was;
            // the names below lack d only because d moved into b.
            Assert.NotNull(xml.Move("/r/c", "/r/none"));
            Assert.Equal("b,c,a", Names(xml));

            // Rename gives a new element with the new name that keeps the old attributes and
            // children.
            var renamed = xml.Rename("/r/a", "f");
            Assert.Equal("1", renamed.Attributes["x"].Value);
            Assert.Equal("t", xml.GetNode("/r/f/i").InnerText);

            // Copy gives c the attributes and children of f; outside a web request the text is
            // written as CDATA.
            xml.Copy("/r/c", xml.GetNode("/r/f"));
            Assert.Equal("<c x=\"1\"><i><![CDATA[t]]></i></c>", xml.GetNode("/r/c").OuterXml);

            // The order b,c,f becomes b,f,c after MoveUp, then c,b,f after MoveTop.
            xml.MoveUp("/r/f");
            xml.MoveTop("/r/c");
            Assert.Equal("c,b,f", Names(xml));
            xml.MoveBottom("/r/c");
            Assert.Equal("b,f,c", Names(xml));

            // A union path deletes every match and returns the removed nodes.
            Assert.Equal(2, xml.Delete("/r/c|/r/f").Count);
            // GetNode on a missing attribute gives null, and deleting null returns null without
            // throwing.
            Assert.Null(xml.Delete(xml.GetNode("/r/@none")));
            Assert.Equal("b", Names(xml));
        }

        [Fact]
        public void SerializesAndDeserializesObjects()
        {
            var xml = new XmlManager();
            // The root element takes the class name, and the properties become child elements.
            xml.Serialize(new Note { Title = "Hi", Count = 3 });

            Assert.Equal("Hi", xml.GetElementValue("/Note/Title"));
            var note = (Note)xml.Deserialize(typeof(Note));
            Assert.Equal(3, note.Count);
            var named = new XmlManager("<Note xmlns='urn:notes'><Count>4</Count></Note>");
            // The namespace argument lets a document whose elements lie in a namespace be read
            // into the same class.
            Assert.Equal(4, ((Note)named.Deserialize(typeof(Note), "urn:notes")).Count);
        }

        [Fact]
        public void ListsNodesUnderANewRoot()
        {
            // Every match is copied under a new root named list; its Value joins their texts, so
            // "1" and "2" give "12".
            var navigator = new XmlManager("<r><a>1</a><b /><a>2</a></r>").GetNodeListNavigator("//a");

            Assert.Equal("list", navigator.Name);
            Assert.Equal("12", navigator.Value);
            // With no match the navigator is null rather than an empty list.
            Assert.Null(new XmlManager("<r />").GetNodeListNavigator("//a"));
        }

        [Fact]
        public void TheExtensionsReadAndChangeNodes()
        {
            var xml = new XmlManager("<r n='5' b='True' d='2026-12-03' x='no'><c>1</c><c>2</c></r>");
            var r = xml.GetNode("/r");

            // ChildNode matches names case-sensitively.
            Assert.Equal("1", r.ChildNode("c").InnerText);
            Assert.Null(r.ChildNode("C"));
            Assert.Equal(5, r.GetInt("n"));
            // GetInt gives null when the attribute cannot be converted, while GetBool gives false.
            Assert.Null(r.GetInt("x"));
            Assert.True(r.GetBool("b"));
            Assert.False(r.GetBool("x"));
            Assert.Equal(new DateTime(2026, 12, 3), r.GetDateTime("d"));
            Assert.Null(r.GetString("none"));
            // AddAttribute overwrites an attribute that already exists.
            r.AddAttribute("n", "6");
            Assert.Equal("6", r.GetString("n"));
            // NoChildsString renders the element with its attributes but without its children.
            Assert.Equal("<r n=\"6\" b=\"True\" d=\"2026-12-03\" x=\"no\" />", r.NoChildsString());

            var other = new XmlManager("<o k='v'><p>t</p></o>").GetNode("/o");
            // Merging other into r copies the attribute k and appends p after r's own children.
            other.Merge(r);
            Assert.Equal("v", r.GetString("k"));
            Assert.Equal("c,c,p", string.Join(",", r.ChildNodes.Cast<XmlNode>().Select(x => x.Name)));
            r.CreateLast(xml, "z").CreateCData(xml, "<raw>");
            // GetElementValue returns the CDATA section's markup, delimiters included.
            Assert.Equal("<![CDATA[<raw>]]>", xml.GetElementValue("/r/z"));

            var cdata = new XmlManager("<o k='v'><![CDATA[x]]></o>").GetNode("/o");
            // When the source holds a CDATA section, its attributes are still merged and r's own n
            // is kept.
            cdata.Merge(r);
            Assert.Equal("v", r.GetString("k"));
            Assert.Equal("6", r.GetString("n"));
            var empty = new XmlDocument();
            // Merging into an empty XmlDocument imports the source's root element whole.
            new XmlManager("<o k='v'><p /></o>").Xml.Merge(empty);
            Assert.Equal("<o k=\"v\"><p /></o>", empty.OuterXml);

            // The two conversion extensions round-trip between XElement and XmlDocument.
            var document = XElement.Parse("<a><b>1</b></a>").ToXmlDocument();
            Assert.Equal("1", document.ToXElement().Element("b").Value);
        }

        [Fact]
        public void InARequestTextIsAddedAfterTheChildrenAlreadyThere()
        {
            // Sets a request context so XmlManager runs as it would inside a request; the finally
            // block clears it again for the other tests.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                var xml = new XmlManager("<r><o><b />a &amp; b</o><c /><m><k /></m></r>");
                xml.Copy("/r/c", xml.GetNode("/r/o"));
                // Inside a request the copied text stays escaped text rather than CDATA, unlike
                // the copy made outside a request.
                Assert.Equal("<c><b />a &amp; b</c>", xml.GetNode("/r/c").OuterXml);
                xml.GetNode("/r/o").Copy(xml.GetNode("/r/c"));
                Assert.Equal("<c><b />a &amp; b</c>", xml.GetNode("/r/c").OuterXml);
                xml.GetNode("/r/o").Merge(xml.GetNode("/r/m"));
                // Merge keeps the existing k first in m and adds the children and text of o after
                // it.
                Assert.Equal("<m><k /><b />a &amp; b</m>", xml.GetNode("/r/m").OuterXml);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void GetsAndPostsToAUrl()
        {
            using (var server = new Listener())
            {
                var get = new XmlManager(new Uri(server.Url + "get"), "GET");
                Assert.Equal("GET", get.GetAttributeValue("/answer", "method"));
                // A GET without parameters still gets a dc query value of fourteen digits.
                Assert.Matches(@"^\?dc=\d{14}$", get.GetAttributeValue("/answer", "query"));
                var query = new XmlManager(new Uri(server.Url + "get?a=1"), "GET", new Dictionary<string, string> { ["b"] = "x&y é" });
                // Extra parameters are URL-encoded and joined to the query already in the URL.
                var sent = HttpUtility.ParseQueryString(query.GetAttributeValue("/answer", "query"));
                Assert.Equal(new[] { "1", "x&y é" }, new[] { sent["a"], sent["b"] });
                Assert.Matches(@"^\d{14}$", sent["dc"]);

                var post = new XmlManager(new Uri(server.Url + "post"), "POST", new Dictionary<string, string> { ["a"] = "1", ["b"] = "2&c=é" });
                // A POST sends the parameters form-encoded in the body with lowercase escapes, and
                // é becomes its two UTF-8 bytes.
                Assert.Equal("a=1&b=2%26c%3d%c3%a9", post.GetNode("/answer").InnerText);

                var form = new XmlManager(server.Url + "form", new NameValueCollection { { "tags", "x" }, { "tags", "y,z" } });
                // A repeated key is sent once per value, the comma is escaped, and an __id field
                // follows.
                Assert.StartsWith("tags=x&tags=y%2cz&__id=", form.GetNode("/answer").InnerText);

                var envelope = new XmlDocument();
                envelope.LoadXml("<Envelope><Body>ping</Body></Envelope>");
                // The SOAP constructor sends the action as the SOAPAction header and the envelope
                // as the body.
                var soap = new XmlManager(server.Url + "soap", "urn:ping", envelope, null, null);
                Assert.Equal("urn:ping", soap.GetAttributeValue("/answer", "soapAction"));
                Assert.Contains("<Body>ping</Body>", soap.GetNode("/answer").InnerText);

                // An error status leaves Xml null.
                Assert.Null(new XmlManager(new Uri(server.Url + "fail"), "GET").Xml);
            }
        }

        /// <summary>
        /// An HTTP server on loopback that answers what it received as XML, and 500 for /fail.
        /// </summary>
        private sealed class Listener : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public Listener()
            {
                // Binding a socket to port 0 lets the system choose a free port; the socket is
                // stopped so that HttpListener can take that port.
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
                socket.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves requests in the background until Dispose stops the listener. GetContext
                // then throws, the catch swallows the exception, and IsListening ends the loop.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            Answer(listener.GetContext());
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }

            public string Url { get; }

            private static void Answer(HttpListenerContext context)
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The answer echoes the request so that tests can assert on what was sent; the
                // body becomes the element's text, so any markup in it is escaped.
                var answer = new XElement("answer",
                    new XAttribute("method", context.Request.HttpMethod),
                    new XAttribute("query", context.Request.Url.Query),
                    new XAttribute("soapAction", context.Request.Headers["SOAPAction"] ?? ""),
                    body);
                // Only the /fail path gets status 500; every other path gets 200.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response ends it, so the client's read can finish.
                context.Response.Close();
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
