/*
 * Contract for rendering one collection data item, alongside its collection template, as an XML
 * element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.CollectionData {
    public interface CollectionDataToXmlConverter {
        XElement Convert(CollectionDataDto collectionData, CollectionTemplateDto template);
    }
}
