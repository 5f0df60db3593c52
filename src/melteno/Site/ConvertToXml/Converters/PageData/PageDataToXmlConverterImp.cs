/*
 * Turns one page-data entry into an element named after its Id, holding, in order, the XML the
 * injected field converter returns for each of its fields.
 */
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.Fields;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.PageData
{
    public class PageDataToXmlConverterImp : PageDataToXmlConverter
    {
        private readonly FieldToXmlConverter _fieldToXmlConverter;

        public PageDataToXmlConverterImp(FieldToXmlConverter fieldToXmlConverter)
        {
            _fieldToXmlConverter = fieldToXmlConverter;
        }

        /// <summary>
        /// Transforms PageDataDto into Xml.
        /// </summary>
        /// <param name="pageData">Page data dto to transform.</param>
        /// <returns>XElement</returns>
        public XElement Convert(PageDataDto pageData)
        {
            // The Id becomes the element name, so it must be a valid XML name or XElement throws;
            // a null Fields collection throws in the loop below.
            var xPageData = new XElement(pageData.Id);

            foreach (var field in pageData.Fields)
            {
                xPageData.Add(_fieldToXmlConverter.Convert(field));
            }

            return xPageData;
        }
    }
}
