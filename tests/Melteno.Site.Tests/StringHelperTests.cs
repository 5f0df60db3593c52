/*
 * Checks StringHelper's text-level markup tools. They whitelist and rename tags with optional
 * allow and style lists, repair HTML into well-formed XML, convert entities, and strip heads,
 * declarations, namespaces and attributes. Each method is called directly on strings, with XML
 * lists loaded by Document.
 */
namespace Melteno.Site.Tests
{
    using System.Xml;
    using Melteno.Site.Helpers;
    using Xunit;

    public class StringHelperTests
    {
        private static XmlDocument Document(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        [Fact]
        public void RemovesMarkupThatIsNotAllowed()
        {
            // An allowed element lists its permitted attributes as children, so span may keep
            // title. The style list allows h2 when its class is intro.
            var allowed = Document("<allow><span><title /></span></allow>");
            var styles = Document("<styles><style name='Intro' element='h2' class='intro' /></styles>");

            // Expected: names lowercased, b becomes strong and i becomes em, script tags dropped
            // but their text kept, unlisted attributes removed, div unwrapped, a keeps href, br
            // self-closed, and the unclosed p closed at the end.
            var html = StringHelper.RemoveMarkup("<P>Hi <B>there</B> <i>you</i> <script>x()</script><span title='t' onclick='y'>s</span> <h2 class='intro' id='q'>H</h2><div>d</div><a href='/x' onclick='z'>l</a><br class='c'>", allowed, styles, true, false);

            Assert.Equal("<p>Hi <strong>there</strong> <em>you</em> x()<span title=\"t\">s</span> <h2 class=\"intro\">H</h2>d<a href=\"/x\">l</a><br/></p>", html);
        }

        [Fact]
        public void ATagThePatternCannotParseIsRemovedAndADigitStartsNoTag()
        {
            // An attribute name with a dot stops the font tag from parsing, so the tag is removed
            // while its text stays. A less-than sign followed by a digit is left as text.
            Assert.Equal("<p>Hi there</p>", StringHelper.RemoveMarkup("<p>Hi <font data.size=2 face=\"x\">there</font></p>", null, null, true, false));
            Assert.Equal("1 <2 and 3> 2", StringHelper.RemoveMarkup("1 <2 and 3> 2", null, null, true, false));
        }

        [Fact]
        public void ParagraphsCanBecomeLineBreaks()
        {
            // With both flags true, each paragraph becomes its text followed by a br. With the
            // fourth flag false, even p and b are removed.
            Assert.Equal("one<br />two<br />", StringHelper.RemoveMarkup("<p>one</p><p>two</p>", null, null, true, true));
            Assert.Equal("onetwo", StringHelper.RemoveMarkup("<p>one</p><b>two</b>", null, null, false, false));
        }

        [Fact]
        public void RepairsAndConvertsHtmlToXml()
        {
            // Repair lowercases names, self-closes void elements and closes elements left open at
            // the end.
            Assert.Equal("<div class=\"a\"><p>x<br/><img src=\"i.png\"/></p></div>", StringHelper.RepairMarkup("<DIV Class=\"a\"><p>x<br><img src=\"i.png\">"));
            // The doctype and comment are dropped, and named entities, including amp, become hex
            // character references.
            Assert.Equal("<p>a &#x0026; b &#x00E4;</p>", StringHelper.HtmlToXml("<!DOCTYPE html><!-- <div> --><p>a &amp; b &auml;</p>"));
        }

        [Fact]
        public void AnUnhandledTagKeepsItsPlaceAndTextIsWrittenOnce()
        {
            // An unknown prefixed element stays where it was, and the text around it appears once.
            Assert.Equal("<p>Hello<o:p></o:p> world</p>", StringHelper.HtmlToXml("<p>Hello<o:p></o:p> world</p>"));
            Assert.Equal("<div>a <% x %> b</div>", StringHelper.RepairMarkup("<div>a <% x %> b</div>"));
        }

        [Fact]
        public void RemovesPartsOfADocument()
        {
            Assert.Equal("<html><body>b</body></html>", StringHelper.RemoveHeadElement("<html><head><title>t</title></head><body>b</body></html>"));
            Assert.Equal("<a/>", StringHelper.RemoveUnwantedTags("<?xml version='1.0'?><a/>"));
            Assert.Equal("x", StringHelper.RemoveNamespaceTags("<w:p><w:t>x</w:t></w:p>"));
            Assert.Equal("<a xmlns:w=\"urn:w\">b</a>", StringHelper.RemoveNamespaces("<a xmlns=\"urn:x\" xmlns:w=\"urn:w\">b</a>"));
            // Removing an attribute leaves its surrounding spaces in place.
            Assert.Equal("<input   class=\"k\" name='n'>", StringHelper.RemoveUnwantedAttributes("<input disabled width=5 class=\"k\" name='n'>"));
        }

        [Fact]
        public void NamedEntitiesAreReplacedOrDecoded()
        {
            // References that are already numeric pass through both methods unchanged.
            Assert.Equal("&#x00E4; &#x0026; &#x00E4;", StringHelper.ReplaceHtmlEntities("&auml; &amp; &#x00E4;"));
            Assert.Equal("ä & &#x00E4;", StringHelper.DecodeHtmlEntities("&auml; &amp; &#x00E4;"));
        }
    }
}
