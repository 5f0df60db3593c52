/*
 * Contract for rendering a page tree as a whole XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.PageTree
{
    public interface PageTreeToXmlConverter
    {
        XDocument Convert(PageTreeDto pageTree);
    }
}
