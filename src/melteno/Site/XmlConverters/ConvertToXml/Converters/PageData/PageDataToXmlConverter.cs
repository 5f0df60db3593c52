/*
 * Contract for rendering one page data entry as an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.PageData
{
    public interface PageDataToXmlConverter
    {
        XElement Convert(PageDataDto pageData);
    }
}
