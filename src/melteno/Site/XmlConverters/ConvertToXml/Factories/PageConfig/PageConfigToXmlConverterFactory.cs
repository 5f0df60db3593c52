/*
 * Factory contract where Make builds a page config converter from a name and a Hashtable of
 * arguments; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.PageConfig;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.PageConfig {
    public interface PageConfigToXmlConverterFactory {
        PageConfigToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
