/*
 * Contract for rendering a page configuration as a whole XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.PageConfig {
    public interface PageConfigToXmlConverter {
        XDocument Convert(PageConfigDto pageConfig);
    }
}
