/*
 * Factory contract where Make builds a record config converter from a name and a Hashtable of
 * arguments; GetNames returns a string array.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.RecordConfig;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.RecordConfig {
    public interface RecordConfigToXmlConverterFactory {
        RecordConfigToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
