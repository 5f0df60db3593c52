/*
 * Contract for rendering an array of record templates together as one XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.RecordConfig {
    public interface RecordConfigToXmlConverter {
        XDocument Convert(RecordTemplateDto[] recordTemplates);
    }
}
