/*
 * Contract for rendering one tab configuration as an element nested under each collection.
 */
using System;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.TabConfig
{
    public interface TabConfigToXmlConverter
    {
        XElement Convert(TabConfigDto tabConfig);
    }
}
