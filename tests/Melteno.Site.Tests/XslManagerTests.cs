/*
 * Checks that XslManager loads stylesheets from files, documents and embedded resources and
 * transforms input documents to text. It also checks that compiled stylesheets and results are
 * reused through the cache. Stylesheet wraps a template body in a text-output stylesheet that
 * declares the parameter p and binds the g prefix to the namespace under which a Greeter is
 * registered. The last test uses XslManager.Context directly to resolve string functions in plain
 * XPath.
 */
namespace Melteno.Site.Tests
{
    using System.IO;
    using System.Web;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Xsl;
    using melteno.Site.Managers;
    using Melteno.Site.Managers;
    using Xunit;

    public class XslManagerTests
    {
        public class Greeter
        {
            /// <summary>
            /// Called from the stylesheet as g:Hello through the extension object registered for
            /// its namespace.
            /// </summary>
            public string Hello(string name) => "Hello " + name;
        }

        private static XmlDocument Data(string xml = "<r>x</r>") => new XmlManager(xml).Xml;

        private static XmlDocument Stylesheet(string body)
        {
            return Data("<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:g='urn:greet'><xsl:output method='text' /><xsl:param name='p' />" + body + "</xsl:stylesheet>");
        }

        [Fact]
        public void TransformsWithAFileAndItsIncludes()
        {
            // Creates the temp folder together with its parts subfolder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "melteno-xsl", "parts"));
            File.WriteAllText(Path.Combine(folder.FullName, "part.xsl"), "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='r'>part:<xsl:value-of select='.' /></xsl:template></xsl:stylesheet>");
            var main = Path.Combine(folder.Parent.FullName, "main.xsl");
            // The include href is relative, so it resolves against the folder of main.xsl.
            File.WriteAllText(main, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:include href='parts/part.xsl' /><xsl:output method='text' /></xsl:stylesheet>");

            var xsl = new XslManager(new FileInfo(main), HttpRuntime.Cache);

            Assert.Equal("part:x", xsl.Transform(Data()));
            // The include is listed with its path resolved against the main file's folder.
            Assert.Equal(Path.Combine(folder.FullName, "part.xsl"), Path.GetFullPath(xsl.Includes[0].FullName));
            // The compiled stylesheet is cached by file path, so both managers share it.
            Assert.Same(xsl.Xslt, new XslManager(new FileInfo(main), HttpRuntime.Cache).Xslt);
        }

        [Fact]
        public void TransformsWithParametersAndExtensionObjects()
        {
            var xsl = new XslManager(Stylesheet("<xsl:template match='/'><xsl:value-of select='g:Hello(string(/r))' />,<xsl:value-of select='$p' /></xsl:template>"));
            var extensions = new XslManager.ExtensionObjects { new XslManager.ExtensionObject("urn:greet", new Greeter()) };
            var parameters = new XslManager.Params { new XslManager.Param("p", null, "v") };

            // The parameter fills $p; with null parameters, $p is empty, which gives "Hello y,".
            Assert.Equal("Hello x,v", xsl.Transform(Data(), extensions, parameters));
            Assert.Equal("Hello y,", xsl.Transform(Data("<r>y</r>"), extensions, null));
        }

        [Fact]
        public void KeepsAStylesheetFromADocumentInTheCache()
        {
            // Both managers use one cache key, so the second one's stylesheet is ignored and it
            // reuses the first.
            var cached = new XslManager(Stylesheet("<xsl:template match='/'>a</xsl:template>"), HttpRuntime.Cache, "melteno-xsl-a");
            var again = new XslManager(Stylesheet("<xsl:template match='/'>b</xsl:template>"), HttpRuntime.Cache, "melteno-xsl-a");

            Assert.Same(cached.Xslt, again.Xslt);
            // The result "a" comes from the first stylesheet, which confirms the reuse.
            Assert.Equal("a", again.Transform(Data(), HttpRuntime.Cache, "melteno-result-a"));

            var uncached = new XslManager(Stylesheet("<xsl:template match='/'>c</xsl:template>"));
            Assert.Equal("c", uncached.Transform(Data(), HttpRuntime.Cache, "melteno-result-c"));
            // The transformed text is stored under the result key even though the stylesheet
            // itself was not cached.
            Assert.Equal("c", HttpRuntime.Cache["melteno-result-c"]);
        }

        [Fact]
        public void LoadsAStylesheetFromAnEmbeddedResource()
        {
            Assert.Equal("resource:x", new XslManager(typeof(XslManagerTests).Assembly, "echo.xsl").Transform(Data()));
            // A null resource name throws ArgumentNullException.
            Assert.Throws<System.ArgumentNullException>(() => new XslManager(typeof(XslManagerTests).Assembly, null));
        }

        [Fact]
        public void TheContextResolvesItsStringFunctions()
        {
            var navigator = Data("<r>MiXed</r>").CreateNavigator();
            // Compiled into each expression, the context lets XPath 1.0 call lower-case and
            // upper-case, which it does not define by itself; contains still resolves as before.
            var context = new XslManager.Context(new NameTable());

            Assert.Equal("mixed", navigator.Evaluate(XPathExpression.Compile("lower-case(/r)", context)));
            Assert.Equal("MIXED", navigator.Evaluate(XPathExpression.Compile("upper-case(string(/r))", context)));
            Assert.Equal(true, navigator.Evaluate(XPathExpression.Compile("contains(/r, 'Xe')", context)));
        }
    }
}
