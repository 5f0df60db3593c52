/*
 * Contract for rendering a sequence of websites as a single XML document.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Websites
{
    public interface WebsitesToXmlConverter
    {
        XDocument Convert(IEnumerable<WebsiteDto> sites);
    }
}
