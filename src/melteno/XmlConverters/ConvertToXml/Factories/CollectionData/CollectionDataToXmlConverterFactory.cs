/*
 * Factory contract where Make builds a collection data converter from a name and a Hashtable of
 * arguments; GetNames returns a string array.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.CollectionData;
namespace melteno.XmlConverters.ConvertToXml.Factories.CollectionData {
    public interface CollectionDataToXmlConverterFactory {
        CollectionDataToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
