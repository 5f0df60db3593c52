/*
 * Contract that renders one collection, guided by its template, as a whole XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Collections {
    public interface CollectionToXmlConverter {
        XDocument Convert(CollectionDto collection, CollectionTemplateDto template);
    }
}
