/*
 * Contract for rendering one page as a whole XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Pages {
    public interface PageToXmlConverter {
        XDocument Convert(PageDto page);
    }
}
