/*
 * Contract for rendering one record, guided by a record template, as an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Records {
    public interface RecordToXmlConverter {
        XElement Convert(RecordDto record, RecordTemplateDto templateRecordTemplate);
    }
}
