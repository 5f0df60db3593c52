/*
 * Factory contract where Make builds a record converter from a name and a Hashtable of arguments;
 * GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Records;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.Records {
    public interface RecordToXmlConverterFactory {
        RecordToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
