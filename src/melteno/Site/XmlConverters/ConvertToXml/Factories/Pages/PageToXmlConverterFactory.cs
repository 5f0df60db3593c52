/*
 * Factory contract where Make builds a page converter from a name and a Hashtable of arguments;
 * GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Pages;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.Pages {
    public interface PageToXmlConverterFactory {
        PageToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
