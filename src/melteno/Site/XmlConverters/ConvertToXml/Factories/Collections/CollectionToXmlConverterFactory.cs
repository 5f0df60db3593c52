/*
 * Factory contract where Make takes a name and a Hashtable of arguments and returns a collection
 * converter; GetNames returns a string array.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Collections;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.Collections {
    public interface CollectionToXmlConverterFactory {
        CollectionToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
