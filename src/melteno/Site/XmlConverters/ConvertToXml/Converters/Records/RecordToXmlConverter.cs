/*
 * Contract for rendering one record as an element, which the collection converter appends under
 * its root.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Records
{
    public interface RecordToXmlConverter
    {
        XElement Convert(RecordDto record, RecordTemplateDto templateRecordTemplate);
    }
}
