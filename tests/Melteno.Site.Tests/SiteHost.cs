namespace Melteno.Site.Tests
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.UI;
    using System.Xml;
    using melteno.site.UI;
    using melteno.Site.Managers;
    using Melteno.Site.Helpers;
    using Melteno.Site.Managers;

    /// <summary>
    /// Runs the site in-process as ASP.NET runs it under Mono: an application domain on the web
    /// root src/ with its web.config and bin/, requests through HttpRuntime.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/"));

        private static readonly Lazy<SiteHost> instance = new Lazy<SiteHost>(Create);

        public static SiteHost Instance => instance.Value;

        private static SiteHost Create()
        {
            var temp = Path.Combine(Path.GetTempPath(), "melteno-site-tests");
            var setup = new AppDomainSetup
            {
                ApplicationBase = WebRoot,
                ConfigurationFile = Path.Combine(WebRoot, "web.config"),
                PrivateBinPath = "bin",
                PrivateBinPathProbe = "*",
                ApplicationName = "melteno-site-tests",
                DynamicBase = temp,
                CachePath = temp,
            };
            var domain = AppDomain.CreateDomain("melteno-site", null, setup);
            Directory.CreateDirectory(domain.DynamicDirectory);
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", WebRoot);
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", "melteno-site");
            domain.SetData(".domainId", "melteno-site");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(HttpRuntime).Assembly.Location));
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            // Mono shares an assembly loaded from one path between domains; a copy keeps the
            // site's domain from binding the tests' references.
            var copy = Path.Combine(domain.DynamicDirectory, Path.GetFileName(typeof(SiteHost).Assembly.Location));
            File.Copy(typeof(SiteHost).Assembly.Location, copy, true);
            return (SiteHost)domain.CreateInstanceFromAndUnwrap(copy, typeof(SiteHost).FullName);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Answers a GET of the page with the query, as the host does.
        /// </summary>
        public Response Get(string page, string query = "")
        {
            var output = new StringWriter();
            var request = new Request(page, query, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromSeconds(20));
            return new Response { Status = request.Status, Body = output.ToString() };
        }

        /// <summary>
        /// The data document that XmlSourceBuilder builds for a page, with a request that carries
        /// the query and, when given, a posted form.
        /// </summary>
        public string DataDocument(int? pageId, string query, string form = null)
        {
            HttpContext.Current = new HttpContext(new Request("Default.aspx", query, new StringWriter(), form));
            return new XmlSourceBuilder().Build(pageId, TreeBuilder.Build()).Xml.OuterXml;
        }

        /// <summary>
        /// A newsletter for one recipient, rendered as a caller outside any page request does.
        /// </summary>
        public string RenderNewsletter(string email, string name, string id, string read, string optIn, string optOut, string host)
        {
            var context = new HttpContext(new Request("Default.aspx", "", new StringWriter()));
            var html = new StringWriter();
            new NewsletterRenderer(email, name, id, read, optIn, optOut, HttpRuntime.AppDomainAppPath, host, context, null).RenderControl(new HtmlTextWriter(html));
            return html.ToString();
        }

        /// <summary>
        /// The data document of a newsletter.
        /// </summary>
        public string NewsletterDocument(string id)
        {
            var context = new HttpContext(new Request("Default.aspx", "", new StringWriter()));
            return new NewsletterProbe(id, HttpRuntime.AppDomainAppPath, context).Document;
        }

        /// <summary>
        /// Validates a posted form against the rules inside a request of the site, as a page does,
        /// and gives the rule document afterwards.
        /// </summary>
        public string Validate(string rules, string form, string botCheck)
        {
            HttpContext.Current = new HttpContext(new Request("Default.aspx", "", new StringWriter(), form));
            var validator = new Melteno.Site.Helpers.Validator(new XmlManager(rules), HttpContext.Current.Request.Form, true);
            validator.IsValid(botCheck);
            return validator.Xml.Xml.OuterXml;
        }

        /// <summary>
        /// Transforms a data document with a template inside a request of the site, the helpers
        /// bound to the extension namespaces that the site's pages give them.
        /// </summary>
        public string Transform(string template, string data = "<data />")
        {
            HttpContext.Current = new HttpContext(new Request("Default.aspx", "", new StringWriter()));
            var extensions = new XslManager.ExtensionObjects
            {
                new XslManager.ExtensionObject("urn:melteno:url", new UrlHelper()),
                new XslManager.ExtensionObject("urn:melteno:xml", new XmlHelper()),
                new XslManager.ExtensionObject("urn:melteno:string", new StringHelper()),
            };
            return new XslManager(new XmlManager(template).Xml).Transform(new XmlManager(data).Xml, extensions, null);
        }

        /// <summary>
        /// Sets, reads and deletes cookies in one request that carries the cookie header, or none.
        /// </summary>
        public string[] Cookies(string cookieHeader)
        {
            HttpContext.Current = new HttpContext(new Request("Default.aspx", "", new StringWriter(), cookies: cookieHeader));
            var before = CookieHelper.Get("seen")?.Value;
            var set = CookieHelper.Set("theme", "dark");
            CookieHelper.Delete("seen");
            var response = HttpContext.Current.Response.Cookies;
            return new[] { before, CookieHelper.Get("theme")?.Value, set.Path, response["theme"].Value, response["seen"].Expires < DateTime.Now ? "expired" : "kept", CookieHelper.Get("seen")?.Value };
        }

        /// <summary>
        /// Renders the requested page as the site's page does, with its type read as the given one.
        /// </summary>
        public Response RenderAsType(string query, string type)
        {
            var context = HttpContext.Current = new HttpContext(new Request("Default.aspx", query, new StringWriter()));
            var html = new StringWriter();
            var page = new TypedPage(type);
            context.Handler = page;
            page.RenderControl(new HtmlTextWriter(html));
            return new Response { Status = context.Response.StatusCode, Body = html.ToString() };
        }

        private class TypedPage : melteno.site.UI.Page
        {
            private readonly string type;

            public TypedPage(string type)
            {
                this.type = type;
            }

            protected override XmlManager Xml
            {
                get
                {
                    if (xml == null && base.Xml != null)
                        ((XmlElement)xml.Xml.SelectSingleNode("/data/currentPage/wxp")).SetAttribute("type", type);
                    return xml;
                }
            }
        }

        private class NewsletterProbe : NewsletterRenderer
        {
            public NewsletterProbe(string id, string physicalApplicationPath, HttpContext context)
                : base(id, null, null, null, physicalApplicationPath, "http://localhost", context)
            {
            }

            public string Document => Xml?.Xml.OuterXml;
        }

        [Serializable]
        public class Response
        {
            public int Status { get; set; }
            public string Body { get; set; }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] form;

            private readonly string cookies;

            public Request(string page, string query, TextWriter output, string form = null, string cookies = null)
                : base(page, query, output)
            {
                this.form = form == null ? null : Encoding.UTF8.GetBytes(form);
                this.cookies = cookies;
            }

            public ManualResetEvent Done { get; } = new ManualResetEvent(false);

            public int Status { get; private set; } = 200;

            public override string GetHttpVerbName() => form == null ? "GET" : "POST";

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderCookie && cookies != null)
                    return cookies;
                if (form == null)
                    return base.GetKnownRequestHeader(index);
                if (index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                return index == HeaderContentLength ? form.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() => form;

            public override int GetPreloadedEntityBodyLength() => form?.Length ?? 0;

            public override bool IsEntireEntityBodyIsPreloaded() => form != null;

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
                base.SendStatus(statusCode, statusDescription);
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                Done.Set();
            }
        }
    }
}
