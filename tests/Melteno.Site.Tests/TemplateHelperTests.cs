/*
 * Checks UrlHelper and XmlHelper as XSLT extension objects, through SiteHost.Transform inside a
 * site request. It also calls their static members directly. Run wraps a fragment in a stylesheet
 * and parses the result, so each test reads one element per call. File-based calls resolve paths
 * below the web root, and the tests cover both existing and missing files and folders.
 */
namespace Melteno.Site.Tests
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Melteno.Site.Helpers;
    using Xunit;

    public class TemplateHelperTests
    {
        /// <summary>
        /// The url and x prefixes map to the namespaces that Transform binds to the helpers.
        /// exclude-result-prefixes keeps their declarations off r, and the stylesheet runs over an
        /// empty data element.
        /// </summary>
        private static XElement Run(string body)
        {
            var template = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:url='urn:melteno:url' xmlns:x='urn:melteno:xml' exclude-result-prefixes='url x'>"
                + "<xsl:output method='xml' omit-xml-declaration='yes' /><xsl:template match='/'><r>" + body + "</r></xsl:template></xsl:stylesheet>";
            return XElement.Parse(SiteHost.Instance.Transform(template));
        }

        [Fact]
        public void ATemplateBuildsLinksWithUrlHelper()
        {
            var r = Run("<path><xsl:value-of select=\"url:GetPath('~/cms/Data/fonts/default.xml')\" /></path>"
                + "<page><xsl:value-of select=\"url:GetUrl('pages/about')\" /></page>"
                + "<size><xsl:value-of select=\"url:GetFileSize('~/cms/Data/fonts/default.xml')\" /></size>");

            // GetPath appends v with 14 digits. The later test shows this is the file's last write
            // time in yyyyMMddHHmmss form.
            Assert.Matches(@"^~/cms/Data/fonts/default\.xml\?v=\d{14}$", r.Element("path").Value);
            // A page path gives only a query string, with no page name in front.
            Assert.Equal("?id=pages/about", r.Element("page").Value);
            // The size is a whole number of bytes followed by B.
            Assert.Matches(@"^\d+ B$", r.Element("size").Value);
        }

        [Fact]
        public void GetPathCutsToItsSrcOrCmsSegmentBehindLeading()
        {
            // The second argument is a prefix. Behind it, the tilde path is cut so it starts at
            // its cms segment. A path that already has a query gets the version appended with an
            // ampersand, and the prefix is joined as given, which yields a double slash.
            var r = Run("<cms><xsl:value-of select=\"url:GetPath('~/cms/Data/fonts/default.xml', 'https://cdn.example.com/')\" /></cms>"
                + "<missing><xsl:value-of select=\"url:GetPath('/nothing.css?x=1', 'L/')\" /></missing>"
                + "<found><xsl:value-of select=\"url:GetPath('/other/cms/Data/fonts/default.xml')\" /></found>");

            Assert.Matches(@"^https://cdn\.example\.com/cms/Data/fonts/default\.xml\?v=\d{14}$", r.Element("cms").Value);
            Assert.Matches(@"^L//nothing\.css\?x=1&v=\d{14}$", r.Element("missing").Value);
            var version = new System.IO.FileInfo(System.IO.Path.Combine(SiteHost.WebRoot, "cms/Data/fonts/default.xml")).LastWriteTime.ToString("yyyyMMddHHmmss");
            // Without a prefix, the path keeps its leading folder, yet its version is the web root
            // file's time, so the file is located by its cms segment.
            Assert.Equal("/other/cms/Data/fonts/default.xml?v=" + version, r.Element("found").Value);
        }

        [Fact]
        public void GetUrlMapsPagesMediaAndCollectionPaths()
        {
            // The segment ending in .wxc becomes cId without the suffix. The folder before it
            // becomes id, and a following number becomes rId.
            Assert.Equal("?id=pages/news&cId=item", UrlHelper.GetUrl("pages/news/item.wxc"));
            Assert.Equal("?id=pages/news&cId=item&rId=5", UrlHelper.GetUrl("pages/news/item.wxc/5"));
            // With no folder before the collection, id stays present but empty.
            Assert.Equal("?id=&cId=item&rId=5", UrlHelper.GetUrl("item.wxc/5"));
            // When a media path is given as the second argument, it wins and maps below the media
            // data folder, and the first argument is ignored.
            Assert.Equal("~/cms/data/media/a.jpg", UrlHelper.GetUrl("ignored", "media/a.jpg"));
            // A string with none of these shapes comes back unchanged.
            Assert.Equal("plain", UrlHelper.GetUrl("plain"));
        }

        [Fact]
        public void ProxyImageUrlsPointAtTheContentApiForTheSite()
        {
            var r = Run("<fixed><xsl:value-of select=\"url:GetProxyImageFixedSizeUrl('/cms/Data/Media/a.jpg', 10, 20)\" /></fixed>"
                + "<crop><xsl:value-of select=\"url:GetProxyImageBoxCropUrl('b.jpg', 10, 20, 0, 1)\" /></crop>"
                + "<height><xsl:value-of select=\"url:GetProxyImageConstrainProportionsUrl('c.jpg', true(), 50)\" /></height>");

            // The base is a file URL here, since the application runs from the file system rather
            // than behind a web server.
            Assert.StartsWith("file://", r.Element("fixed").Value);
            Assert.EndsWith("/content/api/v1/demo/files/a.jpg?mode=stretch&w=10&h=20", r.Element("fixed").Value);
            // Box crop sends scale both, and the last two arguments turn into the bottomleft
            // alignment.
            Assert.EndsWith("/api/v1/demo/files/b.jpg?mode=crop&scale=both&w=10&h=20&alignment=bottomleft", r.Element("crop").Value);
            // With the first argument true, only the height goes into the query.
            Assert.EndsWith("/api/v1/demo/files/c.jpg?h=50", r.Element("height").Value);
        }

        [Fact]
        public void ATemplateReadsFilesAndFoldersWithXmlHelper()
        {
            // GetNode returns the node at the XPath, and GetNodeList returns its matches under one
            // parent, so counting that parent's children counts the matches.
            var r = Run("<node><xsl:copy-of select=\"x:GetNode('~/cms/Data/newsletters/newsletter.wxnlc', '/wxnlc/algemeen/template')\" /></node>"
                + "<count><xsl:value-of select=\"count(x:GetNodeList('~/cms/Data/newsletters/newsletter.wxnlc', '/wxnlc/algemeen/*')/*)\" /></count>"
                + "<folders><xsl:copy-of select=\"x:GetFolders('~/cms/Data', false(), true())\" /></folders>"
                + "<files><xsl:copy-of select=\"x:GetFiles('~/cms/Data/fonts', '*.xml')\" /></files>");

            Assert.Equal("templates/newsletter.xsl", r.Element("node").Value);
            Assert.Equal("2", r.Element("count").Value);
            // GetFolders wraps its result in a folders element. With the second argument false no
            // subfolders are nested, and with the third true each folder lists its files.
            var fonts = r.XPathSelectElement("folders/folders/folder[@name='fonts']");
            Assert.Equal("~/cms/Data/fonts", fonts.Attribute("path").Value);
            Assert.Equal("default.xml", fonts.XPathSelectElement("files/file").Attribute("name").Value);
            Assert.Null(r.XPathSelectElement("folders/folders/folder/folders"));
            var file = r.XPathSelectElement("files/files/file");
            // GetFiles gives the path without the tilde and the extension without its dot.
            Assert.Equal("/cms/Data/fonts/default.xml", file.Attribute("path").Value);
            Assert.Equal("xml", file.Attribute("extension").Value);
        }

        [Fact]
        public void MissingFilesAndFoldersGiveEmptyResults()
        {
            var r = Run("<files><xsl:copy-of select=\"x:GetFiles('~/nothing')\" /></files>"
                + "<folders><xsl:copy-of select=\"x:GetFolders('~/nothing', true(), true())\" /></folders>"
                + "<size><xsl:value-of select=\"url:GetFileSize('~/nothing.pdf')\" /></size>");

            // A missing folder gives an empty files element, and a missing file gives an empty
            // size rather than an error.
            Assert.Equal("<files />", r.Element("files").FirstNode.ToString());
            Assert.False(r.XPathSelectElement("folders/folders").HasElements);
            Assert.Equal("", r.Element("size").Value);
        }

        [Fact]
        public void TheFormattersWriteInvariantText()
        {
            // Null gives an empty string, and text is XML-escaped.
            Assert.Equal("", XmlHelper.GetString(null));
            Assert.Equal("a &amp; &lt;b&gt;", XmlHelper.GetString("a & <b>"));
            Assert.Equal("true", XmlHelper.GetBool(true));
            Assert.Equal("", XmlHelper.GetInt(null));
            Assert.Equal("1.5", XmlHelper.GetDecimal(1.5m));
            // The separate parts drop leading zeros, while the string part keeps them in a
            // sortable ISO form.
            Assert.Equal("<year>2026</year><month>12</month><day>3</day><hour>4</hour><minute>5</minute><second>6</second><string>2026-12-03T04:05:06</string>", XmlHelper.GetDate(new DateTime(2026, 12, 3, 4, 5, 6)));
            var document = new XmlDocument();
            document.LoadXml("<a><b /></a>");
            // GetXml returns the element's outer XML as the document serialises it.
            Assert.Equal("<a><b /></a>", XmlHelper.GetXml(document.DocumentElement));
        }
    }
}
