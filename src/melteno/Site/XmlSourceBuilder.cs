/*
 * Assembles one XML document per request under a data root. It holds the page tree with the
 * current page's path marked, the current page, and that page's collections. Query-string, form
 * and request/browser details are then appended directly under data. Build fixes the order:
 * AddTree runs first and stores the matched tree node in the currentPage field. One API client
 * serves both the page and collection calls and is disposed before the HttpContext-based sections
 * are added. A null pageId is treated as 0 throughout.
 */
namespace Melteno.Site
{
    using System;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Web;
    using System.Xml;
    using Melteno.Site.ConvertToXml.Converters.CollectionData;
    using Melteno.Site.ConvertToXml.Converters.Collections;
    using Melteno.Site.ConvertToXml.Converters.Fields;
    using Melteno.Site.ConvertToXml.Converters.PageData;
    using Melteno.Site.ConvertToXml.Converters.Pages;
    using Melteno.Site.ConvertToXml.Converters.RecordData;
    using Melteno.Site.ConvertToXml.Converters.Records;
    using melteno.Site.Managers;
    using melteno.sdk;
    using melteno.sdk.Models;

    public class XmlSourceBuilder
    {
        /// <summary>
        /// Set by AddTree to the tree node whose id matches the requested page, or null when
        /// nothing matches.
        /// </summary>
        private XmlNode currentPage;

        public XmlManager Build(int? pageId, XmlManager tree)
        {
            // The skeleton provides the merge targets /data/currentPage, /data/tree and
            // /data/collection; the query, form and app sections are merged into /data itself.
            var xml = new XmlManager("<?xml version=\"1.0\" encoding=\"utf-8\" ?><data><currentPage/><tree /><collection /></data>");

            this.AddTree(pageId, tree, xml);

            using (var client = MeltenoClient.Get())
            {
                AddCurrentPage(client, pageId.GetValueOrDefault(), xml);

                AddCollections(client, pageId.GetValueOrDefault(), xml);
            }

            AddQueryStrings(xml);
            AddForm(xml);
            AddApplicationData(xml);

            return xml;
        }

        private static void AddCurrentPage(IW4uapi client, int pageId, XmlManager xml)
        {
            // Both the site id and the page id go to the API as given, so a missing pageId asks
            // for page 0.
            var page = client.WebsitePage.GetPage(WebsiteId.Get(), pageId);

            // Each call builds a fresh page converter composed from a page-data converter and a
            // field converter.
            var pageToXmlConverter = new PageToXmlConverterImp(new PageDataToXmlConverterImp(new FieldToXmlConverterImp()));

            var xCurrentPage = pageToXmlConverter.Convert(page);

            xml.Merge(xCurrentPage.ToString(), "/data/currentPage");
        }

        private static void AddCollections(IW4uapi client, int pageId, XmlManager xml)
        {
            // The collection config is fetched once, and its templates are reused for every
            // collection on the page.
            var collectionConfig = client.WebsiteCollectionConfig.Get(WebsiteId.Get());
            var templates = collectionConfig.Templates;

            foreach (var collectionDto in client.WebsiteCollectionsPages.Get(WebsiteId.Get(), pageId))
            {
                var converter = new CollectionToXmlConverterImp(
                    new CollectionDataToXmlConverterImp(
                        new FieldToXmlConverterImp()),
                    new RecordToXmlConverterImp(
                        new RecordDataToXmlConverterImp(
                            new FieldToXmlConverterImp())));

                // SingleOrDefault yields null when no template has the collection's TemplateId,
                // and that null is passed on to Convert. It throws if two templates share the id.
                var template = templates.SingleOrDefault(x => x.Id == collectionDto.TemplateId);

                var xCollection = converter.Convert(collectionDto, template);

                // Collections are merged under /data/collection in the order the API returns them.
                xml.Merge(xCollection.ToString(), "/data/collection");
            }
        }

        private void AddTree(int? pageId, XmlManager tree, XmlManager xml)
        {
            // Selects wxp elements by their id attribute; a null pageId searches for id 0.
            this.currentPage = tree.GetNode($"//wxp[@id={pageId.GetValueOrDefault()}]");

            // If no page matches, the null-conditionals skip all path marking, but the tree is
            // still merged below.
            this.currentPage?.Attributes?.Append(tree.CreateAttribute("ispath", "true"));

            var parent = this.currentPage?.ParentNode;
            // Walks up from the page's parent, marking each ancestor inpath. It stops before the
            // document element, whose parent is the Document node, so the root is never marked;
            // the page itself carries ispath instead.
            while (parent != null && parent.ParentNode?.NodeType != XmlNodeType.Document)
            {
                parent.AddAttribute(tree.CreateAttribute("inpath", "true"));
                parent = parent.ParentNode;
            }

            // Merging happens after marking, so the ispath and inpath attributes appear in the
            // copy under /data/tree.
            xml.Merge(tree.Xml, "/data/tree");
        }

        private static void AddForm(XmlManager xml)
        {
            var strXml = "<form>";

            foreach (string key in HttpContext.Current.Request.Form.Keys)
            {
                // A null or empty key means a value with no name; it has no element name to use.
                if (string.IsNullOrEmpty(key))
                    continue;
                // Keys are lowercased, then EncodeLocalName escapes characters not allowed in XML
                // names: 'first name' becomes first_x0020_name, and a leading digit is encoded
                // too. Keys that differ only by case become sibling elements with the same name.
                var name = XmlConvert.EncodeLocalName(key.ToLower());
                // SecurityElement.Escape replaces <, >, &, quote and apostrophe in the value. A
                // field posted several times arrives from the Form collection as one comma-joined
                // value.
                strXml += $"<{name}>{SecurityElement.Escape(HttpContext.Current.Request.Form[key])}</{name}>";
            }

            strXml += "</form>";
            // Any failure building or merging the fragment drops the whole form block without an
            // error. An empty form still adds an empty form element.
            try
            {
                xml.Merge(new XmlManager(strXml).Xml, "/data");
            }
            catch { }
        }

        private static void AddQueryStrings(XmlManager xml)
        {
            var strXml = "<query>";

            foreach (string key in HttpContext.Current.Request.QueryString.Keys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;
                var name = XmlConvert.EncodeLocalName(key.ToLower());
                strXml += $"<{name}>{SecurityElement.Escape(HttpContext.Current.Request.QueryString[key])}</{name}>";
            }

            strXml += "</query>";

            // As in AddForm, a failure here drops the whole query block without an error, and an
            // empty query string still adds an empty query element.
            try
            {
                xml.Merge(new XmlManager(strXml).Xml, "/data");
            }
            catch { }
        }

        private void AddApplicationData(XmlManager xml)
        {
            var sb = new StringBuilder();

            var host = $"{HttpContext.Current.Request.Url.Scheme}://{(HttpContext.Current.Request.Url.Port == 80 ? HttpContext.Current.Request.Url.Host : HttpContext.Current.Request.Url.Authority)}";
            sb.Append("<app>");
            sb.Append($"<host>{SecurityElement.Escape(host)}</host>");
            // At the site root ApplicationPath is /, which yields an empty element; under /shop it
            // yields shop.
            sb.Append($"<applicationPath>{HttpContext.Current.Request.ApplicationPath.TrimStart('/')}</applicationPath>");
            // The slash check avoids a doubled slash: / gives /cms/Data and /shop gives
            // /shop/cms/Data.
            sb.Append($"<dataRoot>{HttpContext.Current.Request.ApplicationPath}{(HttpContext.Current.Request.ApplicationPath.EndsWith("/") ? "" : "/")}cms/Data</dataRoot>");

            #region Referrer

            // A request without a referrer leaves the referrer element out entirely.
            if (HttpContext.Current.Request.UrlReferrer != null)
            {
                sb.Append("<referrer>");
                sb.Append($"<host>{HttpContext.Current.Request.UrlReferrer.Scheme}://{(HttpContext.Current.Request.UrlReferrer.Port == 80 ? HttpContext.Current.Request.UrlReferrer.Host : HttpContext.Current.Request.UrlReferrer.Authority)}</host>");
                sb.Append($"<path>{HttpUtility.HtmlEncode(HttpContext.Current.Request.UrlReferrer.LocalPath)}</path>");
                sb.Append($"<query>{HttpUtility.HtmlEncode(HttpContext.Current.Request.UrlReferrer.Query)}</query>");
                sb.Append("</referrer>");
            }

            #endregion

            #region Server

            sb.Append("<server>");
            // Local server time as 14 digits, year first, so the values sort correctly as strings.
            sb.Append($"<date>{DateTime.Now.ToString("yyyyMMddHHmmss")}</date>");
            sb.Append("</server>");

            #endregion

            #region User 

            sb.Append("<user>");
            sb.Append($"<agent>{SecurityElement.Escape(HttpContext.Current.Request?.UserAgent)}</agent>");
            sb.Append($"<hostaddress>{SecurityElement.Escape(HttpContext.Current.Request?.UserHostAddress)}</hostaddress>");
            sb.Append($"<hostname>{SecurityElement.Escape(HttpContext.Current.Request?.UserHostName)}</hostname>");
            // Case-insensitive substring test for "mobile" in the user agent; a missing agent
            // gives false. This flag is separate from the browser mobile element below, which
            // comes from the browser capabilities.
            sb.Append($"<mobile>{((HttpContext.Current.Request.UserAgent?.ToLower() ?? "").Contains("mobile") ? "true" : "false")}</mobile>");
            sb.Append("</user>");

            #endregion

            #region Browser

            sb.Append("<browser>");
            sb.Append($"<name>{SecurityElement.Escape(HttpContext.Current.Request.Browser?.Browser ?? "")}</name>");
            sb.Append($"<type>{SecurityElement.Escape(HttpContext.Current.Request.Browser?.Type ?? "")}</type>");
            sb.Append($"<version>{SecurityElement.Escape(HttpContext.Current.Request.Browser?.Version ?? "")}</version>");
            // A missing browser object falls back to new Version(), which prints as 0.0.
            sb.Append($"<w3cdomversion>{HttpContext.Current.Request.Browser?.W3CDomVersion ?? new System.Version()}</w3cdomversion>");
            sb.Append($"<platform>{SecurityElement.Escape(HttpContext.Current.Request.Browser?.Platform ?? "")}</platform>");
            sb.Append($"<useragent>{SecurityElement.Escape(HttpContext.Current.Request.UserAgent ?? "")}</useragent>");
            sb.Append($"<cookies>{(HttpContext.Current.Request.Browser?.Cookies ?? false).ToString().ToLower()}</cookies>");
            sb.Append($"<javascript>{HttpContext.Current.Request.Browser?.EcmaScriptVersion?.ToString().ToLower() ?? ""}</javascript>");
            sb.Append($"<crawler>{(HttpContext.Current.Request.Browser?.Crawler ?? false).ToString().ToLower()}</crawler>");
            // The browser mobile element holds manufacturer and model children for mobile devices
            // but the plain text false otherwise, so readers of the XML meet two shapes.
            if (HttpContext.Current.Request.Browser?.IsMobileDevice ?? false)
            {
                sb.Append("<mobile>");
                sb.Append($"<manufacturer>{SecurityElement.Escape(HttpContext.Current.Request.Browser.MobileDeviceManufacturer)}</manufacturer>");
                sb.Append($"<model>{SecurityElement.Escape(HttpContext.Current.Request.Browser.MobileDeviceModel)}</model>");
                sb.Append("</mobile>");
            }
            else
            {
                sb.Append("<mobile>false</mobile>");
            }
            sb.Append("</browser>");

            #endregion

            sb.Append("</app>");

            // Unlike the query and form sections, this merge has no try/catch, so a failure
            // propagates out of Build.
            xml.Merge(new XmlManager(sb.ToString()).Xml, "/data");
        }
    }
}
