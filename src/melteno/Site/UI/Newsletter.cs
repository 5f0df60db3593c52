/*
 * Supplies the data document and stylesheet path for a newsletter page. Xml builds one document
 * lazily. Its data root holds the parent folder's newsletter.wxnlc under parent, the page folder's
 * newsletter.wxnl under newsletter, and empty recipient and app placeholders. Xsl reads the
 * template path from the same newsletter.wxnlc and prefixes it with DataRoot. Both cache their
 * result in the xml and xsl fields.
 */
namespace melteno.site.UI
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Xml;

    using melteno.Site.Managers;

    public class Newsletter : Page
    {
        protected override Int32? PageId
        {
            get
            {
                // The first read fixes the id at 0 and sets ResponseCode to 200.
                if (!this.pageId.HasValue)
                {
                    this.pageId = 0;
                    this.ResponseCode = 200;
                }

                return this.pageId;
            }
        }

        protected override XmlManager Xml
        {
            get
            {
                if (this.xml == null)
                {
                    // Forward slashes in the page path become backslashes, forming a Windows
                    // folder path under DataRoot. If that folder is missing, xml stays null and
                    // the next read tries again.
                    DirectoryInfo path = new DirectoryInfo(this.DataRoot + this.PagePath.Replace("/", "\\"));
                    if (path.Exists)
                    {
                        this.xml = new XmlManager("<?xml version=\"1.0\" encoding=\"utf-8\" ?><data><parent /><newsletter /><app /></data>");
                        this.xml.Merge(new XmlManager(new FileInfo(path.FullName + "\\..\\newsletter.wxnlc")).Xml, "/data/parent");
                        this.xml.Merge(new XmlManager(new FileInfo(path.FullName + "\\newsletter.wxnl")).Xml, "/data/newsletter");

                        if (!String.IsNullOrEmpty(this.PagePath))
                        {
                            this.xml.GetNode("/data/newsletter").AddAttribute("id", this.PagePath);
                        }

                        XmlNode node = this.xml.GetNode("/data/parent/wxnlc/algemeen/template");
                        if (node != null && !String.IsNullOrEmpty(node.InnerText))
                        {
                            String value = node.InnerText;
                            // The attribute goes on the wxnlc element, two levels above template,
                            // and holds the template's folder. "mail/base/layout.xsl" gives
                            // "mail/base", and a value with no slash gives an empty string.
                            node.ParentNode.ParentNode.AddAttribute("templatePath", value.Substring(0, Math.Max(0, value.LastIndexOf("/"))));
                        }

                        // These empty nodes are placeholders for a subclass to fill, as
                        // NewsletterRenderer does.
                        this.xml.CreateFirst("/data", "recipient");
                        this.xml.CreateLast("/data/recipient", "email");
                        this.xml.CreateLast("/data/recipient", "name");

                        this.xml.CreateLast("/data/app", "read");
                        this.xml.CreateLast("/data/app", "optin");
                        this.xml.CreateLast("/data/app", "optout");
                    }
                }

                return this.xml;
            }
        }

        protected override string Xsl
        {
            get
            {
                if (this.xsl == null)
                {
                    FileInfo path = new FileInfo(this.DataRoot.FullName + this.PagePath.Replace("/", "\\") + "\\..\\newsletter.wxnlc");
                    if (path.Exists)
                    {
                        XmlManager tmp = new XmlManager(new FileInfo(path.FullName));
                        this.xsl = tmp.GetNode("/child::*[1]/algemeen/template").InnerText;

                        if (!String.IsNullOrEmpty(this.xsl))
                        {
                            // The template value is taken as relative to DataRoot.
                            this.xsl = this.DataRoot.ToString() + this.xsl;
                            this.xsl = this.xsl.Replace("/", "\\");

                            return this.xsl;
                        }
                    }

                    // String.Empty is cached when the file or template is missing, so later reads
                    // skip the disk check.
                    this.xsl = String.Empty;
                }

                return this.xsl;
            }
        }
    }
}
