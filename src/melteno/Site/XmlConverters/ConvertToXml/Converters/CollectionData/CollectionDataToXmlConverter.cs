/*
 * Contract for turning one collection data entry, with its template, into an XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.CollectionData
{
    public interface CollectionDataToXmlConverter
    {
        XElement Convert(CollectionDataDto collectionData, CollectionTemplateDto template);
    }
}
