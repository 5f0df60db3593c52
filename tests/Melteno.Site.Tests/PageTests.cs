/*
 * Checks how pages reach their output: served by path or id through the in-process SiteHost, 404
 * answers for missing pages or templates, and the data document XmlSourceBuilder builds. That
 * document covers the marked tree, linked collections, and query and form values. The checks also
 * cover how each field type becomes XML and how the XML and XSL managers load a file by its
 * physical path. The page numbers refer to the tree in the test site's data.
 */
namespace Melteno.Site.Tests
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using melteno.sdk.Models;
    using melteno.Site.Managers;
    using Melteno.Site.ConvertToXml.Converters.Fields;
    using Xunit;

    public class PageTests
    {
        /// <summary>
        /// Builds the document for pageId inside a request that carries the query and, when not
        /// null, a posted form, and parses it so XPath can select parts of it.
        /// </summary>
        private static XDocument DataDocument(int? pageId, string query = "", string form = null)
        {
            return XDocument.Parse(SiteHost.Instance.DataDocument(pageId, query, form));
        }

        [Fact]
        public void ServesTheAboutPage()
        {
            var response = SiteHost.Instance.Get("about.aspx");

            Assert.Equal(200, response.Status);
            Assert.Contains("<h1>About</h1>", response.Body);
            // The tree links each page as Default.aspx with its id, and the served page gets the
            // ispath class. The headline shows that the page's linked news collection is rendered
            // too.
            Assert.Contains("<li class=\"ispath\"><a href=\"Default.aspx?id=pages/about\">About</a>", response.Body);
            Assert.Contains("We are hiring", response.Body);
        }

        [Fact]
        public void AQueryValueWithAnAmpersandStaysOneValueWhenRewritten()
        {
            // The value decodes to text containing an ampersand and a second id naming another
            // page. The About heading shows that the rewritten request still keeps the path's own
            // id.
            var response = SiteHost.Instance.Get("about.aspx", "q=a%26id%3Dpages/team");

            Assert.Equal(200, response.Status);
            Assert.Contains("<h1>About</h1>", response.Body);
        }

        [Fact]
        public void WithoutAnIdTheTreesFirstPageIsServed()
        {
            // With no id in the query, the first page of the tree is chosen.
            var response = SiteHost.Instance.Get("Default.aspx");

            Assert.Equal(200, response.Status);
            Assert.Contains("<h1>Home</h1>", response.Body);
        }

        [Fact]
        public void APathThatNoPageHasAnswers404WithNothingTransformed()
        {
            // A path matching no page gets a 404 and the template is never run, so no HTML element
            // appears.
            var response = SiteHost.Instance.Get("nothing.aspx");

            Assert.Equal(404, response.Status);
            Assert.DoesNotContain("<html", response.Body);
        }

        [Fact]
        public void APageWhoseTypeHasNoTemplateAnswers404()
        {
            // RenderAsType overrides the page type in the document. The same page works with the
            // content type, which shows the 404 and empty body come from the type having no
            // template.
            var response = SiteHost.Instance.RenderAsType("id=pages/about", "gallery");

            Assert.Equal(404, response.Status);
            Assert.Equal("", response.Body);
            Assert.Equal(200, SiteHost.Instance.RenderAsType("id=pages/about", "content").Status);
        }

        [Fact]
        public void TheCurrentPageIsMarkedIspathAndItsAncestorsInpath()
        {
            // Page 3 is looked for directly below the root or one level down. The root pages
            // element itself must carry no inpath mark.
            var tree = DataDocument(3).XPathSelectElement("/data/tree/pages");

            Assert.Null(tree.Attribute("inpath"));
            Assert.Equal("true", tree.XPathSelectElement("wxp[@id=3]|wxp/wxp[@id=3]").Attribute("ispath")?.Value);
            Assert.Equal("true", tree.XPathSelectElement("wxp[@id=2]").Attribute("inpath")?.Value);
            // Page 1 is neither the current page nor one of its ancestors, so it gets neither
            // attribute.
            Assert.DoesNotContain(tree.XPathSelectElement("wxp[@id=1]").Attributes(), x => x.Name == "ispath" || x.Name == "inpath");
        }

        [Fact]
        public void OnlyTheCollectionsLinkedToThePageAreInItsDocument()
        {
            // Page 2 links exactly one news collection, and its records keep their stored order.
            // Page 3 links none.
            var about = DataDocument(2).XPathSelectElements("/data/collection/wxc").ToList();

            Assert.Single(about);
            Assert.Equal("news", about[0].Attribute("recordType").Value);
            Assert.Equal(new[] { "We opened an office", "We are hiring" }, about[0].XPathSelectElements("wxr/item/headline").Select(x => x.Value));
            Assert.Empty(DataDocument(3).XPathSelectElements("/data/collection/wxc"));
        }

        [Fact]
        public void QueryAndFormValuesAreInTheDocumentUnderLowercaseNames()
        {
            // A name is lowercased and a space in it becomes _x0020_, the encoding
            // XmlConvert.EncodeName uses. In the form body a plus becomes a space and %3C becomes
            // a less-than sign.
            var data = DataDocument(2, "Color=red&first%20name=Ann", "Message=a+%3C+b");

            Assert.Equal("red", data.XPathSelectElement("/data/query/color").Value);
            Assert.Equal("Ann", data.XPathSelectElement("/data/query/first_x0020_name").Value);
            Assert.Equal("a < b", data.XPathSelectElement("/data/form/message").Value);
            // currentPage holds the requested page, which for id 2 is named About.
            Assert.Equal("About", data.XPathSelectElement("/data/currentPage/wxp").Attribute("name").Value);
        }

        [Fact]
        public void FieldsAreConvertedByTheirType()
        {
            // The converter chooses its output by the Type string. The final assertion shows this:
            // a TextFieldDto typed numberField fails with an invalid cast.
            var converter = new FieldToXmlConverterImp();

            var date = converter.Convert(new DateFieldDto { Type = "dateField", Id = "d", Value = "2001-04-09T00:00:00.0000000" });
            // The date text drops leading zeros from month and day, and the day also gets its own
            // element.
            Assert.Equal("2001-4-9", date.XPathSelectElement("item/string").Value);
            Assert.Equal("9", date.XPathSelectElement("item/day").Value);
            // test.sh runs the tests in a zone west of UTC, where a UTC midnight is the day before.
            var utc = converter.Convert(new DateFieldDto { Type = "dateField", Id = "d", Value = "2026-12-13T00:00:00.0000000Z" });
            Assert.Equal("2026-12-13", utc.XPathSelectElement("item/string").Value);
            // The second converter, in the XmlConverters namespace, must give the same day for a
            // UTC midnight.
            var other = new Melteno.Site.XmlConverters.ConvertToXml.Converters.Fields.FieldToXmlConverterImp().Convert(new DateFieldDto { Type = "dateField", Id = "d", Value = "2026-12-13T00:00:00.0000000Z" });
            Assert.Equal("2026-12-13", other.XPathSelectElement("item/string").Value);

            var html = converter.Convert(new HtmlEditorFieldDto { Type = "htmlEditor", Id = "h", Value = "<p>x</p>" });
            // HTML is kept as a CDATA section rather than escaped text.
            Assert.IsType<XCData>(html.FirstNode);

            var media = converter.Convert(new MediaFieldDto { Type = "mediaField", Id = "m", Value = new[] { "a.jpg", "b.jpg" } });
            // Each media value becomes one key element under keys, in order.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, media.XPathSelectElements("keys/key").Select(x => x.Value));

            // A decimal is written with two decimal places, so 5m gives 5.00.
            Assert.Equal("5.00", converter.Convert(new DecimalFieldDto { Type = "decimalField", Id = "n", Value = 5m }).Value);
            // Lowercased because a boolean's text may be capitalised.
            Assert.Equal("true", converter.Convert(new CheckBoxFieldDto { Type = "checkBox", Id = "c", Value = true }).Value.ToLower());
            // Any other type is a text field, HTML-encoded once.
            Assert.Equal("a &amp; b", converter.Convert(new TextFieldDto { Type = "textField", Id = "t", Value = "a & b" }).Value);
            // The Type string does not match the DTO class.
            Assert.Throws<System.InvalidCastException>(() => converter.Convert(new TextFieldDto { Type = "numberField", Id = "x" }));
        }

        [Fact]
        public void AnExistingFileIsReadByItsPhysicalPathWithoutARequest()
        {
            // The path is built from WebRoot, and no HttpContext is set, so the managers must
            // resolve the file without a request.
            var path = Path.Combine(SiteHost.WebRoot, "cms/Data/templates/content.xsl");

            Assert.NotNull(new XmlManager(new FileInfo(path)).Xml);
            Assert.NotNull(new Melteno.Site.Managers.XslManager(new FileInfo(path)).Xslt);
        }
    }
}
