/*
 * Factory contract where Make builds a websites converter from a name and a Hashtable of
 * arguments; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Websites;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.Websites {
    public interface WebsitesToXmlConverterFactory {
        WebsitesToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
