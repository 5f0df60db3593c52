/*
 * Contract for rendering one record data item, with its record template, as an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.RecordData {
    public interface RecordDataToXmlConverter {
        XElement Convert(RecordDataDto recordData, RecordTemplateDto template);
    }
}
