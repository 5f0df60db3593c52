using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.PageData;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Pages
{
    public class PageToXmlConverterImp : PageToXmlConverter
    {
        private readonly PageDataToXmlConverter _pageDataToXmlConverter;
        /// <summary>
        /// Rebuilt at the start of every Convert; SetAttributes fills it and CreateWxpElement reads
        /// it, so these steps must run in that order within one call. Each thread has its own
        /// list, so pages converted at the same time do not share it.
        /// </summary>
        [ThreadStatic]
        private static List<XAttribute> _pageAttributes;

        public PageToXmlConverterImp(PageDataToXmlConverter pageDataToXmlConverter)
        {
            _pageDataToXmlConverter = pageDataToXmlConverter;
        }

        /// <summary>
        /// Transforms PageDto into Xml.
        /// </summary>
        /// <param name="page">Page dto to transform.</param>
        /// <returns>XDocument.</returns>
        public XDocument Convert(PageDto page)
        {
            _pageAttributes = new List<XAttribute>();
            var xDoc = new XDocument();
            var wxp = GetWxp(page);

            xDoc.Add(wxp);

            return xDoc;
        }

        /// <summary>
        /// Method to add page data to xml.
        /// </summary>
        /// <param name="page">Page dto to transform.</param>
        private XElement GetWxp(PageDto page)
        {
            SetAttributes(page);

            XElement wxp = CreateWxpElement();

            AddPageDataToXml(page, wxp);

            return wxp;
        }

        /// <summary>
        /// Method to set Xml attribute.
        /// </summary>
        /// <param name="page">Page dto.</param>
        private static void SetAttributes(PageDto page)
        {
            // Output attribute order follows these calls. Name, type and node are dropped when
            // null or empty; id, created-on and date always have a value.
            AddToPageAttribute("name", page.Name);
            AddToPageAttribute("id", GetIdValue(page.Id));
            AddToPageAttribute("type", page.TemplateId);
            AddToPageAttribute("node", page.Node);
            AddToPageAttribute("created-on", GetDateValue(page.CreatedOn));
            AddToPageAttribute("date", GetDateValue(page.ModifiedOn));
        }

        /// <summary>
        /// A 14-digit year-first timestamp; a missing date becomes DateTime.MinValue in the same
        /// form.
        /// </summary>
        private static string GetDateValue(DateTime? date)
        {
            string format = "yyyyMMddHHmmss";
            return date?.ToString(format) ?? DateTime.MinValue.ToString(format);
        }

        /// <summary>
        /// A missing id is written as "0".
        /// </summary>
        private static string GetIdValue(int? id)
        {
            return id?.ToString() ?? "0";
        }

        /// <summary>
        /// Adds property to xml attributes.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        private static void AddToPageAttribute(string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) _pageAttributes.Add(new XAttribute(name, value));
        }

        /// <summary>
        /// Method to generate xml element and set its attributes
        /// </summary>
        /// <returns>XElement with attributes based on _pageAttributes</returns>
        private static XElement CreateWxpElement()
        {
            return new XElement("wxp", _pageAttributes);
        }

        private void AddPageDataToXml(PageDto page, XElement wxp)
        {
            // A null PageData leaves the <wxp> with attributes only.
            if (page.PageData == null) return;

            foreach (var pageData in page.PageData)
            {
                wxp.Add(_pageDataToXmlConverter.Convert(pageData));
            }
        }
    }
}
