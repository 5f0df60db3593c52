/*
 * Contract for rendering one tab configuration as a single XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.TabConfig {
    public interface TabConfigToXmlConverter {
        XElement Convert(TabConfigDto tabConfig);
    }
}
