/*
 * Renders a newsletter for a given id outside a normal page request, filling in the recipient and
 * the read, opt-in and opt-out links. The constructor installs the supplied HttpContext as
 * HttpContext.Current and sets the site, data root and host fields. Xml then takes the document
 * built by Newsletter and writes the given values into its placeholder nodes.
 */
namespace melteno.site.UI
{
    using System;
    using System.IO;
    using System.Web;

    using melteno.Site.Managers;

    public class NewsletterRenderer : Newsletter
    {
        public String Id { get; private set; }
        public String RecipientEmail { get; private set; }
        public String RecipientName { get; private set; }
        public String Url { get; private set; }
        public String PhysicalApplicationPath { get; private set; }
        public String ReadUrl { get; private set; }
        public String OptInUrl { get; private set; }
        public String OptOutUrl { get; private set; }

        /// <summary>
        /// Returns the id given to the constructor as the page path.
        /// </summary>
        protected override String GetPagePath()
        {
            return this.Id;
        }

        protected override XmlManager Xml
        {
            get
            {
                if (this.xml == null)
                {
                    // base.Xml fills this.xml itself, so the placeholder nodes exist before they
                    // are written, and the values are written only on this first build. Null or
                    // empty values leave their nodes empty.
                    this.xml = base.Xml;

                    if (!String.IsNullOrEmpty(RecipientEmail))
                    {
                        this.xml.GetNode("/data/recipient/email").InnerText = RecipientEmail;
                    }
                    if (!String.IsNullOrEmpty(RecipientName))
                    {
                        this.xml.GetNode("/data/recipient/name").InnerText = RecipientName;
                    }

                    if (!String.IsNullOrEmpty(ReadUrl))
                    {
                        this.xml.GetNode("/data/app/read").InnerText = ReadUrl;
                    }
                    if (!String.IsNullOrEmpty(OptInUrl))
                    {
                        this.xml.GetNode("/data/app/optin").InnerText = OptInUrl;
                    }
                    if (!String.IsNullOrEmpty(OptOutUrl))
                    {
                        this.xml.GetNode("/data/app/optout").InnerText = OptOutUrl;
                    }
                }
                return this.xml;
            }
        }

        /// <summary>
        /// Overload with no recipient and no explicit url, so the host comes from pHost.
        /// </summary>
        public NewsletterRenderer(String id, String readUrl, String optInUrl, String optOutUrl, String physicalApplicationPath, String pHost, HttpContext context)
            : this(null, null, id, readUrl, optInUrl, optOutUrl, physicalApplicationPath, pHost, context, null)
        {
        }

        public NewsletterRenderer(String recipientEmail, String recipientName, String id, String readUrl, String optInUrl, String optOutUrl, String physicalApplicationPath, String pHost, HttpContext context, String url)
            : base()
        {
            this.Id = id;
            this.RecipientEmail = recipientEmail;
            this.RecipientName = recipientName;
            this.Url = url;
            this.ReadUrl = readUrl;
            this.OptInUrl = optInUrl;
            this.OptOutUrl = optOutUrl;

            // Later code that reads HttpContext.Current, such as the Server.MapPath call in
            // Helper.FontXml, uses this context.
            HttpContext.Current = context;
            this.website = new DirectoryInfo(physicalApplicationPath);
            // physicalApplicationPath must end in a separator: "C:\site\" gives
            // "C:\site\cms\Data\".
            this.dataRoot = new DirectoryInfo(String.Format(@"{0}cms\Data\", physicalApplicationPath));

            if (String.IsNullOrEmpty(this.Url))
            {
                this.host = pHost.EndsWith("/") ? pHost.TrimEnd(new char[] { '/' }) : pHost;
            }
            else
            {
                this.host = url;
            }

            this.applicationPath = @"";
        }
    }
}
