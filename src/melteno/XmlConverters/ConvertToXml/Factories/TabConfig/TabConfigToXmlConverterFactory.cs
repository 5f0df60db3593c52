/*
 * Contract for building tab config converters by name from a hashtable of arguments, and for
 * listing the names it accepts.
 */
using Melteno.Site.XmlConverters.ConvertToXml.Converters.TabConfig;

namespace melteno.XmlConverters.ConvertToXml.Factories.TabConfig
{
    public interface TabConfigToXmlConverterFactory
    {
        TabConfigToXmlConverter Make(string name, System.Collections.Hashtable arguments);
        string[] GetNames();
    }
}
