/*
 * Contract for rendering one record data entry, given its record template, as an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.RecordData
{
    public interface RecordDataToXmlConverter
    {
        XElement Convert(RecordDataDto recordData, RecordTemplateDto template);
    }
}
