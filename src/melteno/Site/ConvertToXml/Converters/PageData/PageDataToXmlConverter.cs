/*
 * Contract for rendering one page data item as a single XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.PageData {
    public interface PageDataToXmlConverter {
        XElement Convert(PageDataDto pageData);
    }
}
