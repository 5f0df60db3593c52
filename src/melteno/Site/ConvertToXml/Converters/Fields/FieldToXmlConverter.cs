/*
 * Contract that turns a single field of any type into one XML element.
 */
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Fields {
    public interface FieldToXmlConverter {
        XElement Convert(FieldDto field);
    }
}
