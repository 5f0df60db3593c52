/*
 * Factory contract where Make takes a name and a Hashtable of arguments and returns a tab config
 * converter; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.TabConfig;

namespace Melteno.Site.ConvertToXml.Factories.TabConfig {
    public interface TabConfigToXmlConverterFactory {
        TabConfigToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
