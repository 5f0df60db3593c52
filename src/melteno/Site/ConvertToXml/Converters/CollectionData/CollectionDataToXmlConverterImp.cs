/*
 * Renders one collection data item as an element named after the item's Name. The element holds
 * one child per field, and each child is produced by the injected field converter. Children follow
 * the order of the Fields array, and a null Fields array yields an empty element. The element
 * under construction is kept in a field that each call replaces.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;
using Melteno.Site.ConvertToXml.Converters.Fields;

namespace Melteno.Site.ConvertToXml.Converters.CollectionData {
    public class CollectionDataToXmlConverterImp : CollectionDataToXmlConverter {

        private readonly FieldToXmlConverter _fieldToXmlConverter;
        private XElement _xElement;

        public CollectionDataToXmlConverterImp(FieldToXmlConverter fieldToXmlConverter) {
            _fieldToXmlConverter = fieldToXmlConverter;
        }

        public XElement Convert(CollectionDataDto collectionData, CollectionTemplateDto template) {
            // The Name becomes the element name, so it must be a valid XML name. A null or invalid
            // name makes the XElement constructor throw.
            _xElement = new XElement(collectionData.Name);
            // A null Fields array is replaced by an empty one, so the loop below needs no null
            // check.
            GetFieldElements(collectionData.Fields ?? new FieldDto[0]);
            return _xElement;
        }


        private void GetFieldElements(IEnumerable<FieldDto> collectionData) {
            foreach (var data in collectionData) {
                _xElement.Add(_fieldToXmlConverter.Convert(data));
            }
        }
    }
}
