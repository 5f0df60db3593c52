using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.Fields;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.RecordData
{
    public class RecordDataToXmlConverterImp : RecordDataToXmlConverter
    {
        private readonly FieldToXmlConverter _fieldToXmlConverter;

        private XElement _xElement;

        public RecordDataToXmlConverterImp(FieldToXmlConverter fieldToXmlConverter)
        {
            _fieldToXmlConverter = fieldToXmlConverter;
        }

        /// <summary>
        /// Overwrites _xElement on each call; GetFieldElements appends to it, so it must be set
        /// first.
        /// </summary>
        public XElement Convert(RecordDataDto recordData, RecordTemplateDto template)
        {
            // SingleOrDefault throws if two tabs share this name.
            var tabConfig = template.Tabs.SingleOrDefault(x => x.Name == recordData.Name);

            // Record data that matches no tab is left out. The matched tab's Id becomes the element
            // name, so it must be a valid XML name.
            if (tabConfig == null)
                return null;
            _xElement = new XElement(tabConfig.Id);

            GetFieldElements(recordData.Fields ?? new FieldDto[0]);

            return _xElement;
        }

        private void GetFieldElements(IEnumerable<FieldDto> recordData)
        {
            foreach (FieldDto field in recordData)
            {
                _xElement.Add(_fieldToXmlConverter.Convert(field));
            }
        }
    }
}
