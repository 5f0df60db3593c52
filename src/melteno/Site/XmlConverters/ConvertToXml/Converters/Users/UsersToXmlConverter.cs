/*
 * Contract for rendering a sequence of users as a single XML document.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Users
{
    public interface UsersToXmlConverter
    {
        XDocument Convert(IEnumerable<UserDto> users);
    }
}
