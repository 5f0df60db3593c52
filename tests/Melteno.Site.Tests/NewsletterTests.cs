/*
 * Exercises newsletters through the in-process SiteHost. It serves one as a page by id, renders it
 * for a single recipient with tracking and subscription links, reads its data document, and covers
 * a newsletter whose folder is missing. One of these calls runs as a full request and the others
 * build an HttpContext directly.
 */
namespace Melteno.Site.Tests
{
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Xunit;

    public class NewsletterTests
    {
        [Fact]
        public void ServesTheNewsletterPage()
        {
            // The id names a newsletter folder below the site data, in the form the page expects
            // in its query.
            var response = SiteHost.Instance.Get("Newsletter.aspx", "id=newsletters/2026-12");

            Assert.Equal(200, response.Status);
            Assert.Contains("<h1>December 2026</h1>", response.Body);
        }

        [Fact]
        public void RendersTheNewsletterForOneRecipient()
        {
            // Arguments in order: recipient address, name, newsletter id, read-tracking image URL,
            // opt-in link, opt-out link and site host.
            var html = SiteHost.Instance.RenderNewsletter("ann@example.com", "Ann", "newsletters/2026-12",
                "http://mail.example.com/read/7", "http://mail.example.com/in/7", "http://mail.example.com/out/7", "http://www.example.com/");

            Assert.Contains("Dear Ann (ann@example.com)", html);
            Assert.Contains("<img src=\"http://mail.example.com/read/7\"", html);
            Assert.Contains("<a href=\"http://mail.example.com/in/7\">", html);
            Assert.Contains("<a href=\"http://mail.example.com/out/7\">", html);
            // The host is joined with Newsletter.aspx and the id, giving a link to the page
            // version of the same newsletter.
            Assert.Contains("http://www.example.com/Newsletter.aspx?id=newsletters/2026-12", html);
        }

        [Fact]
        public void TheDocumentNamesTheNewsletterAndItsTemplatesFolder()
        {
            var data = XDocument.Parse(SiteHost.Instance.NewsletterDocument("newsletters/2026-12"));

            Assert.Equal("newsletters/2026-12", data.XPathSelectElement("/data/newsletter").Attribute("id").Value);
            // The template folder is read from the newsletter's settings and placed under parent
            // in the data document.
            Assert.Equal("templates", data.XPathSelectElement("/data/parent/wxnlc").Attribute("templatePath").Value);
            Assert.NotNull(data.XPathSelectElement("/data/recipient/email"));
            Assert.NotNull(data.XPathSelectElement("/data/app/optout"));
        }

        [Fact]
        public void ANewsletterWithoutItsFolderAnswers404WithNothingTransformed()
        {
            var response = SiteHost.Instance.Get("Newsletter.aspx", "id=newsletters/none");

            Assert.Equal(404, response.Status);
            Assert.DoesNotContain("<html", response.Body);
            // Outside a request, a missing newsletter renders as an empty string rather than an
            // error, even with every recipient and link argument null.
            Assert.Equal("", SiteHost.Instance.RenderNewsletter(null, null, "newsletters/none", null, null, null, "http://www.example.com"));
        }
    }
}
