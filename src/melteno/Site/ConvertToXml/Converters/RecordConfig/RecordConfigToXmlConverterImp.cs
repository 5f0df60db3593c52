/*
 * Builds an XDocument with a "records" root holding one "record" element per non-null template in
 * the array, each with id and name attributes. The XML the injected tab converter returns for each
 * non-null tab goes directly under its record element, with no wrapping element. A null array or a
 * null tab collection just produces no children.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.TabConfig;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.RecordConfig
{
    public class RecordConfigToXmlConverterImp : RecordConfigToXmlConverter
    {
        private readonly TabConfigToXmlConverter _tabConfigToXmlConverter;

        public RecordConfigToXmlConverterImp(TabConfigToXmlConverter tabConfigToXmlConverter)
        {
            _tabConfigToXmlConverter = tabConfigToXmlConverter;
        }

        public XDocument Convert(RecordTemplateDto[] recordTemplates)
        {
            //XML API response uses lowercase
            var recordsElement = new XElement("records");

            SetRecordElements(recordTemplates, recordsElement);

            return new XDocument(recordsElement);
        }

        private void SetRecordElements(RecordTemplateDto[] templates, XContainer element)
        {
            // A null array gives an empty "records" root instead of an exception.
            if (templates == null) return;

            foreach (var template in templates)
            {
                if (template != null) SetRecordTemplate(template, element);
            }
        }

        private void SetRecordTemplate(RecordTemplateDto template, XContainer element)
        {
            var recordElement = new XElement("record",
              SetAttribute("id", template.Id),
              SetAttribute("name", template.Name)
            );

            // Tabs are added after the attributes, in the order the template lists them.
            SetTabElements(template.Tabs, recordElement);

            element.Add(recordElement);
        }

        private void SetTabElements(IEnumerable<TabConfigDto> tabs, XElement recordElement)
        {
            if (tabs == null) return;

            foreach (var tab in tabs)
            {
                if (tab != null) SetTabElement(tab, recordElement);
            }
        }

        private void SetTabElement(TabConfigDto tab, XElement recordElement)
        {
            var tabElement = _tabConfigToXmlConverter.Convert(tab);
            recordElement.Add(tabElement);
        }

        private static XAttribute SetAttribute(string attributeName, string value)
        {
            // Null and empty both become an empty value, so id and name are always present on
            // every record element.
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }

            return new XAttribute(attributeName, value);
        }
    }
}
