/*
 * Factory contract where Make builds a page tree converter from a name and a Hashtable of
 * arguments; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.PageTree;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.PageTree {
    public interface PageTreeToXmlConverterFactory {
        PageTreeToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
