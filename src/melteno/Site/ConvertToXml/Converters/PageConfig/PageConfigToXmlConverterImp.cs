/*
 * Builds an XDocument with a "pages" root holding one "page" element per non-null template, each
 * with name and id attributes and a "tabs" child. That child collects the XML the injected tab
 * converter returns for each non-null tab. A null template or tab collection is skipped rather
 * than causing a failure, and a null or empty name or id becomes an empty attribute, so every page
 * keeps both.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.TabConfig;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.PageConfig
{
    public class PageConfigToXmlConverterImp : PageConfigToXmlConverter
    {
        private readonly TabConfigToXmlConverter _tabConfigToXmlConverter;

        public PageConfigToXmlConverterImp(TabConfigToXmlConverter tabConfigToXmlConverter)
        {
            _tabConfigToXmlConverter = tabConfigToXmlConverter;
        }

        public XDocument Convert(PageConfigDto pageConfig)
        {
            //XML API response uses lowercase
            var pagesElement = new XElement("pages");

            SetPageElements(pageConfig.Templates, pagesElement);

            return new XDocument(pagesElement);
        }

        private void SetPageElements(IEnumerable<PageTemplateDto> templates, XElement element)
        {
            if (templates == null) return;

            foreach (var template in templates)
            {
                if (template != null) SetPageElement(template, element);
            }
        }

        private void SetPageElement(PageTemplateDto template, XElement element)
        {
            var pageElement = new XElement("page",
              SetAttribute("name", template.Name),
              SetAttribute("id", template.Id)
            );

            SetTabElements(template.Tabs, pageElement);

            element.Add(pageElement);
        }

        private void SetTabElements(IEnumerable<TabConfigDto> tabs, XContainer element)
        { 
            var tabsElement = new XElement("tabs");
            // The "tabs" element is created before this check but attached only at the end, so a
            // page whose Tabs is null gets no "tabs" child at all, while an empty list still gives
            // an empty "tabs" element.
            if (tabs == null) return;

            foreach (var tab in tabs)
            {
                if (tab != null) SetTabElement(tab, tabsElement);
            }

            element.Add(tabsElement);
        }

        private void SetTabElement(TabConfigDto tab, XElement element)
        {
            var tabElement = _tabConfigToXmlConverter.Convert(tab);
            element.Add(tabElement);
        }

        private XAttribute SetAttribute(string name, string value)
        {
            // Null and empty are both turned into an empty value, so the attribute is always
            // written; XAttribute itself throws on a null value.
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }

            return new XAttribute(name, value);
        }
    }
}
