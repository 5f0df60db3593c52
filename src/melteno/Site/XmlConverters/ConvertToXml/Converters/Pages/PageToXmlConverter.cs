/*
 * Contract for rendering a single page as a complete XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Pages
{
    public interface PageToXmlConverter
    {
        XDocument Convert(PageDto page);
    }
}
