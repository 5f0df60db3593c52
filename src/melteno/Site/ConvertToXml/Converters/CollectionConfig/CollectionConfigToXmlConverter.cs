/*
 * Declares the contract that turns an array of collection templates into a response carrying an
 * XML document and record templates.
 */
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.CollectionConfig {
    public interface CollectionConfigToXmlConverter {
        CollectionConfigToXmlConverterResponse Convert(CollectionTemplateDto[] collectionTemplates);
    }
}
