/*
 * Builds an element named after the collection data entry's Name and appends one child per field,
 * made by the injected field converter, in field order. The element is kept in a field between
 * Convert and the loop, so one instance should not convert concurrently.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.XmlConverters.ConvertToXml.Converters.Fields;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.CollectionData
{
    public class CollectionDataToXmlConverterImp : CollectionDataToXmlConverter
    {
        private readonly FieldToXmlConverter _fieldToXmlConverter;
        private XElement _xElement;

        public CollectionDataToXmlConverterImp(FieldToXmlConverter fieldToXmlConverter)
        {
            _fieldToXmlConverter = fieldToXmlConverter;
        }

        public XElement Convert(CollectionDataDto collectionData, CollectionTemplateDto template)
        {
            _xElement = new XElement(collectionData.Name);

            // A null Fields array gives an element with no children.
            GetFieldElements(collectionData.Fields ?? new FieldDto[0]);

            return _xElement;
        }

        private void GetFieldElements(IEnumerable<FieldDto> collectionData)
        {
            foreach (var fieldDto in collectionData)
            {
                var collectionData1 = fieldDto;
                _xElement.Add(_fieldToXmlConverter.Convert(collectionData1));
            }
        }
    }
}
