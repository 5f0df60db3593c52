/*
 * Contract for rendering a page configuration as a complete XML document.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.PageConfig
{
    public interface PageConfigToXmlConverter
    {
        XDocument Convert(PageConfigDto pageConfig);
    }
}
