/*
 * Contract for rendering one field as an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Fields
{
    public interface FieldToXmlConverter
    {
        XElement Convert(FieldDto field);
    }
}
