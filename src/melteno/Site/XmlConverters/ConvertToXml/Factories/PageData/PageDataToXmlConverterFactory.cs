/*
 * Factory contract where Make builds a page data converter from a name and a Hashtable of
 * arguments; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.PageData;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.PageData {
    public interface PageDataToXmlConverterFactory {
        PageDataToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
