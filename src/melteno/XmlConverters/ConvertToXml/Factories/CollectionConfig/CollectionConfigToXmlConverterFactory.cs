/*
 * Factory contract where Make builds a collection config converter from a name and a Hashtable of
 * arguments; GetNames returns a string array.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.CollectionConfig;

namespace melteno.XmlConverters.ConvertToXml.Factories.CollectionConfig {
    public interface CollectionConfigToXmlConverterFactory {
        CollectionConfigToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
