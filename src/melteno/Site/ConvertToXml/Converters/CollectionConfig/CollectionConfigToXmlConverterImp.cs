/*
 * Builds a document with a "collections" root that holds one "collection" element per non-null
 * template, each with id and name attributes. Each non-null tab of a template becomes a child
 * element produced by the injected tab converter. While walking the templates, the code gathers
 * each template's record template into a list. That list is returned beside the document in the
 * response. The list lives in a field that Convert replaces at the start of each call, so entries
 * from an earlier call do not carry over.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;
using Melteno.Site.ConvertToXml.Converters.TabConfig;

namespace Melteno.Site.ConvertToXml.Converters.CollectionConfig {
    public class CollectionConfigToXmlConverterResponse {
        public XDocument Wxc { get; set; }
        public RecordTemplateDto[] RecordTemplates { get; set; }
    }

    public class CollectionConfigToXmlConverterImp : CollectionConfigToXmlConverter {

        private readonly TabConfigToXmlConverter _tabConfigToXmlConverter;
        /// <summary>
        /// Filled only during a Convert call, one entry per non-null template, in template order.
        /// </summary>
        private List<RecordTemplateDto> _recordTemplates;

        public CollectionConfigToXmlConverterImp(TabConfigToXmlConverter tabConfigToXmlConverter) {
            _tabConfigToXmlConverter = tabConfigToXmlConverter;
        }

        public CollectionConfigToXmlConverterResponse Convert(CollectionTemplateDto[] collectionTemplates) {
            var element = new XElement("collections");
            // Must run before SetTemplateElements, because AddRecordTemplateToList appends to this
            // list and would fail on a list that was never created.
            _recordTemplates = new List<RecordTemplateDto>();

            SetTemplateElements(collectionTemplates, element);

            return new CollectionConfigToXmlConverterResponse {
                Wxc = new XDocument(element),
                RecordTemplates = _recordTemplates.ToArray()
            };
        }

        /// <summary>
        /// A null array yields an empty "collections" root and an empty RecordTemplates array. Null
        /// entries are skipped and add nothing to either the XML or the record list.
        /// </summary>
        private void SetTemplateElements(CollectionTemplateDto[] templates, XContainer element) {
            if (templates == null)
                return;

            foreach (var template in templates) {
                if (template == null)
                    continue;

                SetTemplateElement(template, element);
            }
        }

        private void SetTemplateElement(CollectionTemplateDto template, XContainer element) {
            var templateElement = new XElement(
                "collection", 
                SetAttribute("id", template.Id),
                SetAttribute("name", template.Name));
            
            // Added even when the template's RecordTemplate is null, so the returned array can
            // hold nulls. Its length always equals the number of non-null templates.
            AddRecordTemplateToList(template.RecordTemplate);
            
            // Tabs are added in their given order beneath this collection element, not beneath the
            // root.
            SetTabElements(
                template.Tabs,
                templateElement);

            element.Add(templateElement);
        }

        private void SetTabElements(
            IEnumerable<TabConfigDto> tabs,
            XContainer collectionElement) {
            if (tabs == null)
                return;

            foreach (var tab in tabs) {
                if (tab == null)
                    continue;

                SetTabElement(tab, collectionElement);
            }
        }

        private void SetTabElement(TabConfigDto tab, XContainer collectionElement) {
            var tabElement = _tabConfigToXmlConverter.Convert(tab);
            collectionElement.Add(tabElement);
        }

        /// <summary>
        /// Null or empty text becomes an empty attribute rather than being left out, so every
        /// collection element carries both id and name. For example, a null Name gives name="".
        /// </summary>
        private static XAttribute SetAttribute(string attributeName, string value) {
            if (string.IsNullOrEmpty(value))
                value = string.Empty;

            return new XAttribute(attributeName, value);
        }
        /// <summary>
        /// Keeps entries in call order, which matches the order of the "collection" elements in the
        /// document.
        /// </summary>
        private void AddRecordTemplateToList(RecordTemplateDto recordTemplate) {
            _recordTemplates.Add(recordTemplate);
        }
    }
}
