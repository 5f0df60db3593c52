/*
 * Factory contract where Make builds a record data converter from a name and a Hashtable of
 * arguments; GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.RecordData;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.RecordData {
    public interface RecordDataToXmlConverterFactory {
        RecordDataToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
