/*
 * Factory contract where Make builds a field converter from a name and a Hashtable of arguments;
 * GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Fields;

namespace melteno.XmlConverters.ConvertToXml.Factories.Fields {
    public interface FieldToXmlConverterFactory {
        FieldToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
