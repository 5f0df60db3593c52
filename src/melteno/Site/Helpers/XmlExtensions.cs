/*
 * Converts between an XElement and an XmlDocument by reading one of them through an XmlReader
 * built over the other.
 */
using System.Xml;
using System.Xml.Linq;

namespace Melteno.Site.Helpers
{
    public static class XmlExtensions
    {
        public static XmlDocument ToXmlDocument(this XElement xElement)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xElement.CreateReader());
            return xmlDocument;
        }

        public static XElement ToXElement(this XmlDocument doc)
        {
            return XElement.Load(new XmlNodeReader(doc));
        }
    }
}
