namespace melteno.site.UI
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Xml;

    using Melteno.Site;
    using Melteno.Site.Helpers;
    using Melteno.Site.Managers;
    using melteno.Site.Managers;

    /// <summary>
    /// The base of the site's pages: finds the requested page in the page tree, builds its data
    /// document and writes it transformed by the XSL template of the page's type.
    /// </summary>
    public class Page : System.Web.UI.Page
    {
        protected Int32? pageId;
        protected XmlManager xml;
        protected String xsl;
        protected DirectoryInfo website;
        protected DirectoryInfo dataRoot;
        protected String host;
        protected String applicationPath;

        private XmlManager tree;
        private Int32 responseCode = 200;

        /// <summary>
        /// True when the melteno.urlRewriting setting is "true".
        /// </summary>
        public static Boolean IsUrlRewritingActive
        {
            get
            {
                return String.Equals(ConfigurationManager.AppSettings["melteno.urlRewriting"], "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The status that the page answers with; 200 unless a page sets another.
        /// </summary>
        protected Int32 ResponseCode
        {
            get { return this.responseCode; }
            set { this.responseCode = value; }
        }

        /// <summary>
        /// The requested page's path, such as "pages/about"; empty when none is given.
        /// </summary>
        protected String PagePath
        {
            get { return this.GetPagePath() ?? String.Empty; }
        }

        protected virtual String GetPagePath()
        {
            return HttpContext.Current.Request.QueryString["id"];
        }

        protected DirectoryInfo Website
        {
            get
            {
                if (this.website == null)
                    this.website = new DirectoryInfo(HttpContext.Current.Request.PhysicalApplicationPath);
                return this.website;
            }
        }

        /// <summary>
        /// The website's cms/Data/ folder; its path ends in a separator.
        /// </summary>
        protected DirectoryInfo DataRoot
        {
            get
            {
                if (this.dataRoot == null)
                    this.dataRoot = new DirectoryInfo(HttpContext.Current.Server.MapPath("~/cms/Data/"));
                return this.dataRoot;
            }
        }

        protected String Host
        {
            get
            {
                if (this.host == null)
                    this.host = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                return this.host;
            }
        }

        protected String ApplicationPath
        {
            get
            {
                if (this.applicationPath == null)
                    this.applicationPath = HttpContext.Current.Request.ApplicationPath.TrimStart('/');
                return this.applicationPath;
            }
        }

        /// <summary>
        /// The id of the tree's page whose path is PagePath, or of the tree's first page when no
        /// path is given. Without a match it is null and the page answers 404.
        /// </summary>
        protected virtual Int32? PageId
        {
            get
            {
                if (!this.pageId.HasValue)
                {
                    XmlNode node = String.IsNullOrEmpty(this.PagePath)
                        ? this.Tree.GetNode("/*/wxp")
                        : this.Tree.GetNodeList("//wxp").Cast<XmlNode>().FirstOrDefault(x => x.Attributes["path"]?.Value == this.PagePath);

                    if (node == null)
                        this.ResponseCode = 404;
                    else
                        this.pageId = Int32.Parse(node.Attributes["id"].Value);
                }

                return this.pageId;
            }
        }

        protected virtual XmlManager Xml
        {
            get
            {
                if (this.xml == null && this.PageId.HasValue)
                    this.xml = new XmlSourceBuilder().Build(this.PageId, this.Tree);

                return this.xml;
            }
        }

        /// <summary>
        /// The physical path of templates/{type}.xsl under DataRoot, {type} being the current
        /// page's type; empty when the page has no type or its type no template file.
        /// </summary>
        protected virtual String Xsl
        {
            get
            {
                if (this.xsl == null)
                {
                    String type = this.Xml?.GetAttributeValue("/data/currentPage/wxp", "type");
                    String path = String.IsNullOrEmpty(type) ? String.Empty : Path.Combine(this.DataRoot.FullName, "templates", type + ".xsl");
                    this.xsl = File.Exists(path) ? path : String.Empty;
                }

                return this.xsl;
            }
        }

        private XmlManager Tree
        {
            get
            {
                if (this.tree == null)
                    this.tree = TreeBuilder.Build();
                return this.tree;
            }
        }

        /// <summary>
        /// Writes the data document transformed by the template. A page without a document or a
        /// template answers 404; with any status other than 200 nothing is transformed.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.PageId.HasValue && (this.Xml == null || String.IsNullOrEmpty(this.Xsl)))
                this.ResponseCode = 404;

            // Only the request that this page handles gets the status, not a caller's.
            if (HttpContext.Current != null && HttpContext.Current.Handler == this)
                HttpContext.Current.Response.StatusCode = this.ResponseCode;

            if (this.ResponseCode != 200)
                return;

            XslManager.ExtensionObjects extensions = new XslManager.ExtensionObjects();
            extensions.Add(new XslManager.ExtensionObject("urn:melteno:url", new UrlHelper()));
            extensions.Add(new XslManager.ExtensionObject("urn:melteno:xml", new XmlHelper()));
            extensions.Add(new XslManager.ExtensionObject("urn:melteno:string", new StringHelper()));

            XslManager.Params parameters = new XslManager.Params();
            parameters.Add(new XslManager.Param("host", null, this.Host));
            parameters.Add(new XslManager.Param("applicationPath", null, this.ApplicationPath));

            writer.Write(new XslManager(new FileInfo(this.Xsl), HttpRuntime.Cache).Transform(this.Xml.Xml, extensions, parameters));
        }
    }
}
