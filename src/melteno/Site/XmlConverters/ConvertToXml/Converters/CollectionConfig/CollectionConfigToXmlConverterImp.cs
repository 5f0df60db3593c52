/*
 * Builds an XML document whose "collections" root holds one "collection" element for each non-null
 * collection template. Each element carries id and name attributes and contains the elements the
 * injected tab converter makes for that template's non-null tabs. While walking the templates it
 * also collects their record templates, and Convert returns the document and that list together.
 * The list lives in a field that Convert replaces at the start of every call, so one instance must
 * not run two conversions at the same time. A null template array yields a document with an empty
 * root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.XmlConverters.ConvertToXml.Converters.TabConfig;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.CollectionConfig
{
    public class CollectionConfigToXmlConverterResponse
    {
        public XDocument Wxc { get; set; }
        public RecordTemplateDto[] RecordTemplates { get; set; }
    }

    public interface CollectionConfigToXmlConverter
    {
        CollectionConfigToXmlConverterResponse Convert(CollectionTemplateDto[] collectionTemplates);
    }

    public class CollectionConfigToXmlConverterImp : CollectionConfigToXmlConverter
    {
        private readonly TabConfigToXmlConverter _tabConfigToXmlConverter;

        private List<RecordTemplateDto> _recordTemplates; 

        public CollectionConfigToXmlConverterImp(TabConfigToXmlConverter tabConfigToXmlConverter)
        {
            _tabConfigToXmlConverter = tabConfigToXmlConverter;
        }

        public CollectionConfigToXmlConverterResponse Convert(CollectionTemplateDto[] collectionTemplates)
        {
            var wxc = new XElement( "collections" );
            // A fresh list for each call keeps record templates from an earlier conversion out of
            // this result.
            _recordTemplates = new List<RecordTemplateDto>();

            SetTemplateElements(collectionTemplates, wxc);

            var result = new CollectionConfigToXmlConverterResponse();
            result.Wxc = new XDocument( wxc );
            result.RecordTemplates = _recordTemplates.ToArray();
            return result;
        }

        private void SetTemplateElements(CollectionTemplateDto[] templates, XContainer element)
        {
            if (templates == null)
                return;

            foreach (var template in templates)
            {
                if (template == null)
                    continue;

                SetTemplateElement( template, element );
            }
        }

        private void SetTemplateElement(CollectionTemplateDto template, XContainer element)
        {
            var templateElement = new XElement("collection",
                SetAttribute("id", template.Id),
                SetAttribute("name", template.Name)
                );

            // One entry is added per non-null collection template, null record templates included,
            // so RecordTemplates lines up with the collection elements: templates [A, null, B]
            // give two elements and [A.RecordTemplate, B.RecordTemplate].
            AddRecordTemplateToList(template.RecordTemplate);

            SetTabElements(template.Tabs, templateElement);

            element.Add( templateElement );
        }

        private void SetTabElements(IEnumerable<TabConfigDto> tabs, XContainer collectionElement)
        {
            if (tabs == null)
                return;

            foreach (var tab in tabs)
            {
                if (tab == null)
                    continue;

                SetTabElement(tab, collectionElement);
            }
        }

        private void SetTabElement(TabConfigDto tab, XContainer collectionElement)
        {
            var element = _tabConfigToXmlConverter.Convert(tab);
            collectionElement.Add( element );
        }

        private static XAttribute SetAttribute(string attributeName, string value)
        {
            // Null and empty both become an empty value, so the attribute is always written; an
            // XAttribute built with a null value would throw.
            if (String.IsNullOrEmpty( value ))
                value = string.Empty;

            return new XAttribute( attributeName, value );
        }

        private void AddRecordTemplateToList(RecordTemplateDto recordTemplate)
        {
            _recordTemplates.Add(recordTemplate);
        }
    }
}
