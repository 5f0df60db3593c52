/*
 * Contract for rendering a collection and its template as a whole XML document.
 */
using System;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Collections
{
    public interface CollectionToXmlConverter
    {
        XDocument Convert(CollectionDto collection, CollectionTemplateDto template);
    }
}
