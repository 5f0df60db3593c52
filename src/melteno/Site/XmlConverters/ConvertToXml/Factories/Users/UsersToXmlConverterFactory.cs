/*
 * Factory contract where Make builds a users converter from a name and a Hashtable of arguments;
 * GetNames returns strings.
 */
using System.Collections;
using Melteno.Site.ConvertToXml.Converters.Users;

namespace Melteno.Site.XmlConverters.ConvertToXml.Factories.Users {
    public interface UsersToXmlConverterFactory {
        UsersToXmlConverter Make(string name, Hashtable arguments);
        string[] GetNames();
    }
}
